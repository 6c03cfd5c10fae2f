/*
 * Data for a message box: a title, lines of text, and tutorial flags given at construction.
 * UpgradeDialogue also carries a technology and its waste, cost and power rates plus its
 * prospects, which Technology.levelUp fills in and adds to GWGame.dialogues.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Alternex {
    public class Dialogue {
		// Title and list of strings to show in the box
		protected string title;
		/// <summary>
		/// Starts empty. Callers add the lines they want shown, and levelUp adds two.
		/// </summary>
		protected List<string> mystrings = new List<string>();
        protected bool tutorial; // Is this a tutorial dialogue?
        /// <summary>
        /// Set only by the three-argument constructor. The parameterless one leaves false and 0.
        /// </summary>
        protected int tutorialDisplayStage; // Stage of tutorial

        public Dialogue (string t, bool tut, int tutd) {
           title = t;
           tutorial = tut;
           tutorialDisplayStage = tutd;
        }

        public Dialogue() {

        }

        // Properties
		public List<string> Strings { get { return mystrings; } set { mystrings = value; } }
		public string Title { get { return title; } }
        public bool IsTutorial { get { return tutorial; }}
        public int TutorialDisplayStage { get { return tutorialDisplayStage; }}

	}

	public class UpgradeDialogue : Dialogue {
		private double waste;
		private double cost;
		private double power;
		private ResearchProspects prospects;
		private Technology technology;

		/// <summary>
		/// The base() call leaves the tutorial flag false and the stage 0. In levelUp the rates are
		/// captured before the upgrade changes them, so they hold the old stats.
		/// </summary>
		public UpgradeDialogue(Technology tech, string t, double w, double c, double p, ResearchProspects pros) : base() {
			technology = tech;
			title = t;
			waste = w;
			cost = c;
			power = p;
			prospects = pros;
		}

		// Properties
		public double WasteRate { get { return waste; } }
		public double CostRate { get { return cost; } }
		public double PowerRate { get { return power; } }
		public ResearchProspects OldProspects { get { return prospects; } }
		public Technology AssociatedTech { get { return technology; } }
	}
}
