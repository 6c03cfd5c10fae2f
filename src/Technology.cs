/*
 * Keeps one research line: its type, its waste and cost rates, its prospects, its level and its
 * buttons. The constructor rolls starting rates and prospects, picks terrain and icon from the
 * name, and places a TechButton plus four ResearchButtons in the row for its list place. Update
 * adds research points and charges GWGame.playerMoney on every call. Crossing the threshold runs
 * levelUp, which lowers the rates, rerolls the prospects, queues an UpgradeDialogue and rebuilds
 * GWGame.builtPlant.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.ObjectModel;

namespace Alternex {
	public class Technology {
		private TechType type;
		private TerrainType preferredTerrain;

		private Texture2D icon;
		private TechButton mybutton;
		/// <summary>
		/// Points needed per level. ResearchProgress divides by this.
		/// </summary>
		private double nextlevel = 100;
		private double currentResearch = 0;
		/// <summary>
		/// Chosen through the research buttons (0 to 3), and used as an index into
		/// GWGame.researchCostLevels.
		/// </summary>
		private int researchLevel = 0;

		private Collection<ResearchButton> researchbuttons = new Collection<ResearchButton>();

		private int level = 1;
		private bool active;

		// Stats used in calculation of a plant's output,
		private double wasteRate = 100, costRate = 50, powerRate = 1;

		// Research prospects
		private ResearchProspects prospects;

		// Naming
		private string name = "Cobalt Fusion";

		// Ctor for a new tech given a place in a list
		public Technology(TechType t, int place, string n) {
			// Set type
			type = t;
			name = n;
			// Set rates and colors according to type
			if (type == TechType.Clean) {
				// Clean starts at level 0, which shows as "Undiscovered"; its first levelUp takes
				// the discovery branch.
				level = 0;
				// t1 Clean
				wasteRate = 0.5 + GWGame.rand.NextDouble() * 0.5;
				costRate = 10 + GWGame.rand.NextDouble() * 2.5;
			} else if (type == TechType.Efficient) {
				// t1 Efficient
				wasteRate = 5.5 + GWGame.rand.NextDouble() * 1;
				costRate = 5 + GWGame.rand.NextDouble() * 1;
			} else {
				// t1 Terrain
				wasteRate = 12.5 + GWGame.rand.NextDouble() * 2.5;
				costRate = 1 + GWGame.rand.NextDouble() * 0.5;
			}

			// Prospects are randomly determined
			double pr = GWGame.rand.NextDouble();
			// Bad 30%, Average 40%, Good 30%.
			if (pr < 0.3) {
				prospects = ResearchProspects.Bad;
			} else if (pr < 0.7) {
				prospects = ResearchProspects.Average;
			} else {
				prospects = ResearchProspects.Good;
			}

			// Hard code the fact that water, wind, and some clean techs have terrain preferences
			if (name == "LiquiCarbon" || name == "Dam Refinery" || name == "Hydrothermal") {
				preferredTerrain = TerrainType.River;
			} else if (name == "Air Mining" || name == "Aerovergence" || name == "Geodynamos") {
				preferredTerrain = TerrainType.Mountain;
            } else {
				preferredTerrain = TerrainType.Regular;
			}

			// Determine icon according to terrain preference
			if (preferredTerrain == TerrainType.Mountain) {
				icon = GWGame.windIcon;

				// Level up twice but then subtract
				levelUp(false);
				levelUp(false);

				level -= 2;
			} else if (preferredTerrain == TerrainType.River) {
				icon = GWGame.waterIcon;

				// Level up twice but then subtract
				levelUp(false);
				levelUp(false);

				level -= 2;
			} else if (name == "Graphite Fuel" || name == "Filtered Fuel" || name == "Wonderflonium") {
                // Efficient Regular techs
				icon = GWGame.boltIcon;
			} else if (name == "Petrol Torch" || name == "Distilled Gas" || name == "Nitrogen Cells") {
                // Dirty techs
				icon = GWGame.fireIcon;
			} else {
                // Clean techs
				icon = GWGame.nukeIcon;
			}

			// Finally, build buttons
			for (int i = 0; i < 4; ++i) {
				// Levels 0 to 3 sit 42 px apart; for place 2 the row is at y 340, with x at 1096,
				// 1138, 1180 and 1222.
				researchbuttons.Add (new ResearchButton(new Vector2(1096 + i * 42, 110*place + 120), this, i));
			}

			mybutton = new TechButton(new Vector2(1012, 110 * place + 62), this);
        }

		// Update, asks for money on its own
		public void Update (GameTime gameTime) {
			// Each call adds researchLevel × researchFactor / 60 points and charges a sixtieth of
			// that level's cost, so level 0 still pays researchCostLevels[0] / 60.
			currentResearch += researchLevel * GWGame.researchFactor / 60.0;
			GWGame.playerMoney -= GWGame.researchCostLevels[researchLevel] / 60.0;

			// Strictly greater, so exactly 100 doesn't level up. Points past the threshold are
			// lost when levelUp resets the count.
			if (currentResearch > nextlevel) {
				levelUp(true);
			}
		}

		private void levelUp(bool report) { // True to show report dialogue

			// New dialogue for this researched technology, preset in case of bad outcomes
			UpgradeDialogue myDialogue = new UpgradeDialogue(this, name + " Upgrade", wasteRate, costRate, powerRate, prospects);

			// New efficieny rolls
			double wasteRoll;
			double costRoll;

			// Set according to type
			if (type == TechType.Clean) {
				// Ranges subtracted per upgrade: Clean waste 0–0.1 and cost 0.75–1.25; Efficient
				// both 0.3–0.5; others waste 0.5–0.7 and cost 0.1–0.3.
				wasteRoll = 0.1 * GWGame.rand.NextDouble();
				costRoll = 0.75 + GWGame.rand.NextDouble() * 0.5;
			} else if (type == TechType.Efficient) {
				wasteRoll = 0.3 + GWGame.rand.NextDouble() * 0.2;
				costRoll = 0.3 + GWGame.rand.NextDouble() * 0.2;
			} else {
				wasteRoll = 0.5 + GWGame.rand.NextDouble() * 0.2;
				costRoll = 0.1 + GWGame.rand.NextDouble() * 0.2;
			}

			// Prospects again determine roll
			if (prospects == ResearchProspects.Bad) {
				// Bad halves both rolls and Good multiplies them by 1.5, so a Good Efficient cost
				// roll falls between 0.45 and 0.75.
				wasteRoll *= 0.5;
				costRoll *= 0.5;
			}

			if (prospects == ResearchProspects.Good) {
				wasteRoll *= 1.5;
				costRoll *= 1.5;
			}

			wasteRate -= wasteRoll;
			costRate -= costRoll;

			// Cap efficiency improvement
			if (wasteRate < 0)
				wasteRate = 0;
			if (costRate < 0.2)
				costRate = 0.2;

			// Limits on clean techs
			if (wasteRate < 5 && type == TechType.Clean) {
				wasteRate = 5;
			}

			// Now text and potentially new prospects
			double roll = GWGame.rand.NextDouble();
			string dialogueText;
			// Checked before level++ below, so a level-0 tech takes this discovery branch.
			// Prospects become Average, and the dialogue is replaced with waste 100, cost 100 and
			// power 0.
			if (level == 0) {
				prospects = ResearchProspects.Average;
				myDialogue = new UpgradeDialogue(this, name, 100, 100, 0, ResearchProspects.Average);
				dialogueText = "\"We have discovered a new source of power.\"";
			} else if (prospects == ResearchProspects.Bad) {
				if (roll < 0.5) {
					prospects = ResearchProspects.Average;
					dialogueText = "\"We couldn't make much progress, but that may change.\"";
				} else {
					prospects = ResearchProspects.Good;
					dialogueText = "\"After much futile effort, we're on the verge of a breakthrough!\"";
				}
			} else if (prospects == ResearchProspects.Average) {
				// Bad goes to Average or Good at even odds. Average goes 30% Bad, 40% Average, 30%
				// Good. Good never stays Good.
				if (roll < 0.3) {
					prospects = ResearchProspects.Bad;
					dialogueText = "\"Research has proceeded normally, but it's slowing down.\"";
				} else if (roll < 0.7) {
					prospects = ResearchProspects.Average;
					dialogueText = "\"We've made some improvements, and there's more to be done.\"";
				} else {
					prospects = ResearchProspects.Good;
					dialogueText = "\"This work went well, but our future prospects look even better!\"";
				}
			} else {
				if (roll < 0.5) {
					prospects = ResearchProspects.Average;
					dialogueText = "\"Great progress was made. We recommend continuing research.\"";
				} else {
					prospects = ResearchProspects.Bad;
					dialogueText = "\"We made fantastic progress, but future work will be difficult.\"";
				}
			}

			// Upgrade!
			currentResearch = 0;
			// The level goes up for every call, even one made with report false.
			level++;

			if (report) {
				myDialogue.Strings.Add ("Scientists have upgraded this technology. They report:");
				myDialogue.Strings.Add (dialogueText);
				GWGame.dialogues.Enqueue(myDialogue);
			}
			// Rebuild the plant being placed so it reflects the active tech's current stats
			if (GWGame.builtPlant != null) {
				// Rebuilt at the same position from GWGame.activeTech, whichever tech ran this
				// upgrade.
				GWGame.builtPlant = new PowerPlant(GWGame.builtPlant.Position, GWGame.activeTech);
			}
		}

		/// <summary>
		/// Covers 1 to 10 only. Any other number gives an empty string, so level 11 shows the name
		/// followed by a trailing space.
		/// </summary>
		private string toRoman (int num) {
			switch (num)
			{
				case 1:
					return "I";

				case 2:
					return "II";

				case 3:
					return "III";

				case 4:
					return "IV";
				case 5:
					return "V";
				case 6:
					return "VI";
				case 7:
					return "VII";
				case 8:
					return "VIII";
				case 9:
					return "IX";
				case 10:
					return "X";

				default:
					return "";
			}
		}

		// Properties
		public bool Active { get { return active; } set {active = value; } }
		/// <summary>
		/// The setter accepts any value, and Update uses it as an index into researchCostLevels.
		/// </summary>
		public int ResearchingLevel { get { return researchLevel; } set {researchLevel = value; } }
		public TechType Type {get {return type;} }
		public Texture2D Icon {get {return icon;} }
		public TechButton MyButton {get {return mybutton;} }
		public Collection<ResearchButton> ResearchButtons {get {return researchbuttons;} }
		public double WasteRate {get {return wasteRate;}}
		public double PowerRate {get {return powerRate;}}
		public double CostRate {get {return costRate;}}
		public ResearchProspects Prospects {get {return prospects;}}
		public double ResearchProgress {get {return currentResearch/nextlevel;}}
		public string NameAndLevel { get {
				// Level 0 shows "Undiscovered" whatever the name, and so does Name below.
				if (level == 0)
					return "Undiscovered";
				else
					return name + " " + toRoman(level);
			}}
		public string Name {get {
				if (level == 0)
					return "Undiscovered";
				else
					return name;
			}
		}
		public TerrainType PreferredTerrain { get { return preferredTerrain; } }
		public int Level {get {return level;}}
	}
}
