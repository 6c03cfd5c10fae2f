/*
 * These tests drive the one shared game instance through its menus, level choices, building,
 * selling, research, the clock and the high-score file, checking the game's static fields after
 * each step. Each test starts by reaching a screen through GoTo or NewGame, which also clears any
 * dialogues left behind by an earlier test. It then acts through the Play helpers: Click and Press
 * feed input into one Update each, Step runs whole updates of 1/60 s, and StartClock and
 * FinishResearch force states that would otherwise take many updates. Because every test shares
 * one game, several of them first delete the score file so that the ranks and tables they expect
 * do not depend on test order.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Alternex.Tests {
	/// <summary>
	/// Joins the collection that shares one GameFixture, so xUnit runs these tests one at a time
	/// against the same game rather than in parallel.
	/// </summary>
	[Collection("game")]
	public class GameTests : Play {
		// The file name that the game itself uses.
		const string ScoreFile = "Content\\highscore.data";

		public GameTests(GameFixture fixture) : base(fixture) {
		}

		/// <summary>
		/// Reads the saved table as ten 32-bit integers, highest rank first.
		/// </summary>
		static int[] Scores() {
			using (BinaryReader reader = new BinaryReader(File.OpenRead(ScoreFile))) {
				// Ten 4-byte integers make 40 bytes, so a table of any other size fails here
				// before anything is read.
				Assert.Equal(40, reader.BaseStream.Length);
				// ToArray forces every read while the reader is still open; a lazy sequence
				// returned past the using would read from a disposed stream.
				return Enumerable.Range(0, 10).Select(i => reader.ReadInt32()).ToArray();
			}
		}

		[Fact]
		public void TitleIsDrawnAndTheMainMenuLeadsToEveryScreen() {
			GoTo(MenuState.Title);
			// Call finds the private Draw by its argument types, so it needs a real GameTime
			// instance rather than null.
			Call("Draw", new GameTime());
			// Sized for a 1280 by 720 back buffer, and the row indexing below (row × 1280 +
			// column) assumes that width.
			Color[] screen = new Color[1280 * 720];
			game.GraphicsDevice.GetBackBufferData(screen);
			// Black, with "click anywhere to continue" near the bottom.
			Assert.Equal(Color.Black, screen[100 * 1280 + 100]);
			// Skip(670 × 1280) starts at row 670 and Take covers 20 rows; any pixel with red above
			// 60 counts as the text.
			Assert.Contains(screen.Skip(670 * 1280).Take(20 * 1280), c => c.R > 60);

			// Each click and the screen that it leads to.
			int[,] clicks = { { 100, 100 }, { 640, 300 }, { 30, 20 }, { 640, 420 }, { 640, 420 }, { 640, 480 }, { 640, 480 }, { 640, 360 } };
			// Each screens[i] pairs with the click clicks[i]. The route returns to the main menu
			// between visits, for example (30, 20) goes from level selection back to the menu, and
			// the two clicks at (640, 420) open the scoreboard and then leave it.
			MenuState[] screens = { MenuState.MainMenu, MenuState.LevelSelection, MenuState.MainMenu, MenuState.Scoreboard,
				MenuState.MainMenu, MenuState.Credits, MenuState.MainMenu, MenuState.Playing };
			for (int i = 0; i < screens.Length; i++) {
				Click(clicks[i, 0], clicks[i, 1]);
				Settle();
				Assert.Equal(screens[i], GWGame.menuState);
			}
			// The last click, at (640, 360) on the main menu, starts the tutorial, so it begins at
			// stage 1.
			Assert.Equal(1, GWGame.tutorialStage);

			GoTo(MenuState.MainMenu);
			Click(640, 540);
			// Exit only sets MonoGame's private flag here, so the test reads that flag to see the
			// request.
			FieldInfo exit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
			Assert.True((bool)exit.GetValue(game));
			// Both flags are cleared so that the shared game keeps updating and drawing for the
			// tests that follow.
			exit.SetValue(game, false);
			typeof(Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, false);
		}

		[Fact]
		public void EachLevelTileStartsThatLevelWithSevenCitiesOnLand() {
			// Tiles in screen order: the top row is levels 1, 5, 3 and the bottom row 4, 6, 2.
			int[,] tiles = { { 400, 276, 1 }, { 637, 276, 5 }, { 877, 276, 3 }, { 400, 507, 4 }, { 637, 507, 6 }, { 877, 507, 2 } };
			// Starts as null, so the first level always passes the NotSame check; after that, each
			// level must load a different map image from the one before.
			Texture2D lastMap = null;
			for (int i = 0; i < 6; i++) {
				NewGame(tiles[i, 0], tiles[i, 1]);
				Assert.Equal(MenuState.Playing, GWGame.menuState);
				Assert.Equal(tiles[i, 2], GWGame.chosenLevel);
				Assert.NotSame(lastMap, GWGame.nation.Image);
				lastMap = GWGame.nation.Image;

				Assert.Equal(7, GWGame.cities.Count);
				foreach (City city in GWGame.cities) {
					Assert.Equal(TerrainType.Regular, Terrain(city.Position));
					// Every pair of cities must be more than 60 apart.
					Assert.All(GWGame.cities.Where(c => c != city), c => Assert.True(Vector2.Distance(c.Position, city.Position) > 60));
				}
				Assert.Equal(new[] { TechType.Dirty, TechType.Dirty, TechType.Efficient, TechType.Efficient, TechType.Clean, TechType.Clean },
					GWGame.techs.Select(t => t.Type));
				// The last two technologies start at level 0, that is, still undiscovered.
				Assert.Equal(new[] { 1, 1, 1, 1, 0, 0 }, GWGame.techs.Select(t => t.Level));
				Assert.Equal("Undiscovered", GWGame.techs[5].Name);
				Assert.Equal(1500, GWGame.playerMoney);
				// secondsLeft is a double, so it is truncated before the comparison.
				Assert.Equal(300, (int)GWGame.secondsLeft);
				Assert.Equal("WELCOME", GWGame.dialogues.Single().Title);
				Ok();
				Assert.Empty(GWGame.dialogues);
			}
		}

		[Fact]
		public void EachTechnologyBuildsOnlyOnItsTerrainOnEveryLevel() {
			int[,] tiles = { { 400, 276 }, { 637, 276 }, { 877, 276 }, { 400, 507 }, { 637, 507 }, { 877, 507 } };
			for (int i = 0; i < 6; i++) {
				NewGame(tiles[i, 0], tiles[i, 1]);
				Ok();
				// Replaced with three technologies whose preferred terrains are fixed, so the same
				// cases hold on every map.
				GWGame.techs = new Collection<Technology> {
					new Technology(TechType.Dirty, 0, "LiquiCarbon"),
					new Technology(TechType.Efficient, 1, "Aerovergence"),
					new Technology(TechType.Dirty, 2, "Mudburners"),
				};
				// Row t gives tech t's preferred terrain, then a wrong terrain. For example,
				// LiquiCarbon must prefer River: a click on Regular land leaves the game in
				// Building, and a click on River moves it on to Connecting.
				TerrainType[,] cases = {
					{ TerrainType.River, TerrainType.Regular },
					{ TerrainType.Mountain, TerrainType.Regular },
					{ TerrainType.Regular, TerrainType.River },
				};
				for (int t = 0; t < 3; t++) {
					SelectAndBuild(GWGame.techs[t]);
					Assert.Equal(cases[t, 0], GWGame.activeTech.PreferredTerrain);
					Click(Place(cases[t, 1]));
					Assert.Equal(GameState.Building, GWGame.gameState);
					Click(Place(cases[t, 0]));
					Assert.Equal(GameState.Connecting, GWGame.gameState);
					// A right click at (0, 0) leaves Connecting and returns the game to Regular.
					Click(0, 0, true);
					Assert.Equal(GameState.Regular, GWGame.gameState);
				}
			}
		}

		[Fact]
		public void BuildingAPlantPaysForItAndItsGridAndSuppliesTheCity() {
			NewGame();
			Ok();
			Technology tech = RegularTech();
			City city = GWGame.cities[0];
			Vector2 spot = Place(TerrainType.Regular);
			PowerPlant plant = Build(tech, spot, city);

			Assert.Equal(spot, plant.Position);
			Assert.Equal(GameState.Regular, GWGame.gameState);
			// Build cost is CostRate × 10 plus half a unit per unit of grid line. With a CostRate
			// of 50 and a city 200 away, 1500 − 500 − 100 gives 900. Compared to 6 decimal places
			// because money is a double.
			Assert.Equal(1500 - tech.CostRate * 10 - Vector2.Distance(spot, city.Position) * 0.5, GWGame.playerMoney, 6);
			Assert.Same(plant, city.Suppliers.Single());
			Assert.Same(city, GWGame.connectors.Single().DemandCity);
			Assert.Equal(0, city.Penalty);

			// A second plant for the same city is a surplus, a negative penalty.
			Build(tech, Place(TerrainType.Regular), city);
			Assert.Equal(2, city.Suppliers.Count);
			Assert.Equal(-1, city.Penalty);
		}

		[Fact]
		public void BuildingIsRefusedOnWrongTerrainOrTooCloseAndARightClickCancels() {
			NewGame();
			Ok();
			Technology tech = RegularTech();
			City city = GWGame.cities[0];
			PowerPlant plant = Build(tech, Place(TerrainType.Regular), city);

			SelectAndBuild(tech);
			Click(Place(TerrainType.River));
			Click(city.Position);
			// The third refused spot passes the terrain and city-distance tests but lies 35 to 60
			// from the first plant, so closeness is the only reason it is refused.
			Click(Find(p => Terrain(p) == TerrainType.Regular && Vector2.Distance(p, plant.Position) > 35
				&& Vector2.Distance(p, plant.Position) < 60 && GWGame.cities.All(c => Vector2.Distance(c.Position, p) > 60)));
			Assert.Equal(GameState.Building, GWGame.gameState);
			// Still null after all three clicks, so no plant was placed.
			Assert.Null(GWGame.builtPlant);
			Click(0, 0, true);
			Assert.Equal(GameState.Regular, GWGame.gameState);
			Assert.Single(GWGame.plants);
		}

		[Fact]
		public void TooLittleCashResetsTheGameBeforeTheClockAndIsRefusedAfter() {
			NewGame();
			Ok();
			Technology tech = RegularTech();
			City city = GWGame.cities[0];
			Build(tech, Place(TerrainType.Regular), city);
			// Before the clock runs, a shortfall resets the game: the plants, connectors and
			// suppliers are gone and money is set to 1000.
			GWGame.playerMoney = 1;
			Build(tech, Place(TerrainType.Regular), GWGame.cities[1]);
			Assert.Equal("BANKRUPT", GWGame.dialogues.Single().Title);
			Assert.Empty(GWGame.plants);
			Assert.Empty(GWGame.connectors);
			Assert.Empty(city.Suppliers);
			Assert.Equal(1000, GWGame.playerMoney);
			Ok();

			// Once the clock is running, the same shortfall is refused instead, and the game stays
			// in Regular.
			StartClock();
			GWGame.playerMoney = 1;
			Build(tech, Place(TerrainType.Regular), city);
			Assert.Equal("INSUFFICIENT CASH", GWGame.dialogues.Single().Title);
			Assert.Empty(GWGame.plants);
			Assert.Null(GWGame.builtPlant);
			Assert.Equal(GameState.Regular, GWGame.gameState);
		}

		[Fact]
		public void SellingRefundsAPlantAndBuildingOnTopReplacesIt() {
			NewGame();
			Ok();
			Technology tech = RegularTech();
			City city = GWGame.cities[0];
			PowerPlant plant = Build(tech, Place(TerrainType.Regular), city);
			double money = GWGame.playerMoney;
			// The refund is five times the upkeep plus a quarter per unit of grid, which is half
			// the half-unit charged per unit of grid when building.
			Assert.Equal(plant.Upkeep * 5 + plant.Connection.Length * 0.25, plant.SellPrice, 6);

			// The sell button; the next click on a plant sells it.
			Click(140, 595);
			Assert.Equal(GameState.Selling, GWGame.gameState);
			Click(plant.Position);
			Assert.Empty(GWGame.plants);
			Assert.Empty(GWGame.connectors);
			Assert.Empty(city.Suppliers);
			Assert.Equal(money + plant.SellPrice, GWGame.playerMoney, 6);

			plant = Build(tech, Place(TerrainType.Regular), city);
			// Expected money: the current money plus the old plant's refund, because building on
			// top of a plant sells it first.
			money = GWGame.playerMoney + plant.SellPrice;
			// An offset of (10, 10) still lands on the old plant, and the replacement takes its
			// exact position.
			PowerPlant replacement = Build(tech, plant.Position + new Vector2(10, 10), GWGame.cities[1]);
			Assert.NotSame(plant, replacement);
			Assert.Equal(plant.Position, replacement.Position);
			Assert.Same(replacement, GWGame.plants.Single());
			Assert.Empty(city.Suppliers);
			Assert.Same(replacement, GWGame.cities[1].Suppliers.Single());
			Assert.Equal(money - replacement.Cost - replacement.Connection.Length * 0.5, GWGame.playerMoney, 6);
		}

		[Fact]
		public void ResearchCostsPerSecondProgressesAndUpgradesWithADialogue() {
			NewGame();
			Ok();
			StartClock();
			Technology tech = GWGame.techs[0];
			// The offset (20, 12) lands inside research button 3, the fastest rate used here.
			Click(tech.ResearchButtons[3].Position + new Vector2(20, 12));
			Assert.Equal(3, tech.ResearchingLevel);
			double money = GWGame.playerMoney, progress = tech.ResearchProgress;
			// 60 updates of 1/60 s make one second of play.
			Step(60);
			// Income of 7 cities at 5 a second, less fast research at 10 a second.
			Assert.Equal(money + 35 - 10, GWGame.playerMoney, 6);
			// At this rate, research advances 0.03 a second.
			Assert.Equal(progress + 0.03, tech.ResearchProgress, 6);

			double waste = tech.WasteRate, cost = tech.CostRate;
			FinishResearch(tech);
			Step();
			UpgradeDialogue dialogue = Assert.IsType<UpgradeDialogue>(GWGame.dialogues.Single());
			Assert.Same(tech, dialogue.AssociatedTech);
			// The dialogue keeps the old waste rate, so the player can compare it with the new
			// one.
			Assert.Equal(waste, dialogue.WasteRate);
			Assert.Equal(2, tech.Level);
			Assert.EndsWith(" II", tech.NameAndLevel);
			Assert.True(tech.WasteRate < waste && tech.CostRate < cost);
			// Progress starts again from near zero after the upgrade.
			Assert.True(tech.ResearchProgress < 0.01);
		}

		[Fact]
		public void ResearchDiscoversAnUndiscoveredTechnology() {
			NewGame();
			Ok();
			StartClock();
			Technology tech = GWGame.techs[4];
			// Clicking an undiscovered technology's button does not select it.
			Click(tech.MyButton.Position + new Vector2(37, 37));
			Assert.Null(GWGame.activeTech);
			Click(tech.ResearchButtons[1].Position + new Vector2(20, 12));
			FinishResearch(tech);
			Step();
			Assert.Equal(1, tech.Level);
			Assert.NotEqual("Undiscovered", tech.Name);
			// The dialogue's title is the newly discovered name.
			Assert.Equal(tech.Name, GWGame.dialogues.Single().Title);
			Ok();
			Click(tech.MyButton.Position + new Vector2(37, 37));
			Assert.Same(tech, GWGame.activeTech);
		}

		[Fact]
		public void TheClockStartsWhenEveryCityIsPoweredAndRunsTheEconomy() {
			NewGame();
			Ok();
			PowerPlant plant = Build(RegularTech(), Place(TerrainType.Regular), GWGame.cities[0]);
			// One powered city of seven is not enough, so the clock holds at 300 and the game
			// stays paused in StartGame.
			Step(60);
			Assert.Equal(300, (int)GWGame.secondsLeft);
			Assert.Equal(PauseState.StartGame, GWGame.pauseState);
			StartClock();

			double seconds = GWGame.secondsLeft, money = GWGame.playerMoney, waste = GWGame.playerWaste;
			double need = GWGame.cities[1].PowerNeeds;
			Step(60);
			Assert.Equal(seconds - 1, GWGame.secondsLeft, 4);
			Assert.Equal(money + 35 - plant.Upkeep, GWGame.playerMoney, 6);
			Assert.Equal(waste + plant.Waste, GWGame.playerWaste, 6);
			// A city's need grows by 1/9000 each update, so 60 updates add 60/9000.
			Assert.Equal(need + 60 / 9000.0, GWGame.cities[1].PowerNeeds, 6);

			// A city that outgrows its supply warns once, and wastes 20 a second for each missing plant.
			GWGame.cities[1].PowerNeeds = 1.9999 - 0.5 / 9000;
			Step();
			Assert.Equal("POPULATION GROWTH", GWGame.dialogues.Single().Title);
			Ok();
			waste = GWGame.playerWaste;
			GWGame.cities[2].PowerNeeds = 1.9999 - 0.5 / 9000;
			Step(60);
			// A second city outgrowing its supply brings no new dialogue; only the first one
			// warns.
			Assert.Empty(GWGame.dialogues);
			// Cities 1 and 2 are each one plant short, so 2 × 20 waste is added over one second,
			// on top of the plant's own waste.
			Assert.Equal(waste + plant.Waste + 2 * 20, GWGame.playerWaste, 6);

			// Out of money with no income: play pauses until the rate is positive again.
			foreach (Technology tech in GWGame.techs)
				Click(tech.ResearchButtons[3].Position + new Vector2(20, 12));
			// With every technology researching at the fastest rate, expenses outrun income, so
			// negative money pauses the game.
			GWGame.playerMoney = -1;
			Step();
			Assert.Equal(PauseState.Recapitalizing, GWGame.pauseState);
			Assert.Equal("BANKRUPT", GWGame.dialogues.Single().Title);
			Ok();
			seconds = GWGame.secondsLeft;
			Step(30);
			// While the game is paused, the clock does not move.
			Assert.Equal(seconds, GWGame.secondsLeft);
			foreach (Technology tech in GWGame.techs)
				Click(tech.ResearchButtons[0].Position + new Vector2(20, 12));
			Step();
			Assert.Equal(PauseState.Unpaused, GWGame.pauseState);
		}

		[Fact]
		public void WhenTimeRunsOutTheScoreIsRankedIntoTheBestScores() {
			File.Delete(ScoreFile);
			// The default table runs 25000 to 70000. Waste 30000 takes index 1. Waste 100 then
			// takes index 0 and pushes 65000 off the end. Waste 99999 ranks 10, past the last
			// index, so the table stays as it was.
			int[] wastes = { 30000, 100, 99999 };
			int[] ranks = { 1, 0, 10 };
			int[][] tables = {
				new[] { 25000, 30000, 30000, 35000, 40000, 45000, 50000, 55000, 60000, 65000 },
				new[] { 100, 25000, 30000, 30000, 35000, 40000, 45000, 50000, 55000, 60000 },
				new[] { 100, 25000, 30000, 30000, 35000, 40000, 45000, 50000, 55000, 60000 },
			};
			for (int i = 0; i < 3; i++) {
				NewGame();
				Ok();
				StartClock();
				GWGame.playerWaste = wastes[i];
				// One update of 1/60 s uses up the 0.01 s that is left, which ends the game.
				GWGame.secondsLeft = 0.01;
				Step();
				Assert.Equal(GameState.EndGame, GWGame.gameState);
				Assert.Equal(ranks[i], (int)Field(game, "highScorePlace"));
				Assert.Equal(tables[i], Scores());
				// The end screen's button at (640, 600) leads back to the title.
				Click(640, 600);
				Settle();
				Assert.Equal(MenuState.Title, GWGame.menuState);
			}
		}

		[Fact]
		public void TheScoreboardCreatesTheDefaultTableWhenThereIsNone() {
			File.Delete(ScoreFile);
			GoTo(MenuState.Scoreboard);
			// One frame lets the scoreboard write its default table: 25000, 30000, up to 70000.
			game.RunOneFrame();
			Assert.Equal(Enumerable.Range(0, 10).Select(i => 25000 + i * 5000), Scores());
			Click(640, 400);
			Settle();
			Assert.Equal(MenuState.MainMenu, GWGame.menuState);
		}

		[Fact]
		public void TheTutorialMovesOnWithEachStepAndEndsInARegularGame() {
			File.Delete(ScoreFile);
			GoTo(MenuState.MainMenu);
			Click(640, 360);
			Settle();
			// The tutorial uses 5 cities and a 120-second clock, and queues its first four
			// dialogues.
			Assert.Equal(5, GWGame.cities.Count);
			Assert.Equal(120, (int)GWGame.secondsLeft);
			Assert.Equal(new[] { "TUTORIAL 1/18", "TUTORIAL 2/18", "TUTORIAL 3/18", "TUTORIAL 4/18" },
				GWGame.dialogues.Select(d => d.Title));
			DismissAll();

			Technology tech = RegularTech();
			SelectAndBuild(tech);
			Assert.Equal(2, GWGame.tutorialStage);
			Assert.Equal("TUTORIAL 6/18", GWGame.dialogues.Last().Title);
			DismissAll();
			Click(Place(TerrainType.Regular));
			Click(GWGame.cities[0].Position);
			Assert.Equal(3, GWGame.tutorialStage);
			Assert.Equal("TUTORIAL 10/18", GWGame.dialogues.Last().Title);
			DismissAll();
			foreach (City city in GWGame.cities.Skip(1))
				city.Suppliers.Add(new PowerPlant(city.Position, tech));
			Step();
			Assert.Equal(4, GWGame.tutorialStage);
			Assert.Equal(PauseState.Unpaused, GWGame.pauseState);
			Assert.Equal("TUTORIAL 14/18", GWGame.dialogues.Last().Title);
			DismissAll();
			Click(tech.ResearchButtons[1].Position + new Vector2(20, 12));
			Assert.Equal(5, GWGame.tutorialStage);
			Assert.Equal("TUTORIAL 18/18", GWGame.dialogues.Last().Title);
			DismissAll();

			GWGame.secondsLeft = 0.01;
			Step();
			Assert.Equal(GameState.EndGame, GWGame.gameState);
			// Finishing the tutorial writes no score file.
			Assert.False(File.Exists(ScoreFile));
			Click(640, 600);
			Settle();
			Assert.Equal(MenuState.Playing, GWGame.menuState);
			// Leaving the end screen starts a regular game at stage 20, with 7 cities and 300
			// seconds.
			Assert.Equal(20, GWGame.tutorialStage);
			Assert.Equal(7, GWGame.cities.Count);
			Assert.Equal(300, (int)GWGame.secondsLeft);
			Assert.Equal("WELCOME", GWGame.dialogues.Single().Title);
		}

		[Fact]
		public void HelpStopsTheClockAndEscapeAsksBeforeQuitting() {
			NewGame();
			Ok();
			StartClock();
			// Press holds the key for one update and releases it on the next; each press toggles
			// help.
			Press(Keys.Enter);
			Assert.True(GWGame.helpMode);
			double seconds = GWGame.secondsLeft;
			Step(30);
			Assert.Equal(seconds, GWGame.secondsLeft);
			Press(Keys.Enter);
			Assert.False(GWGame.helpMode);
			Assert.True(GWGame.secondsLeft < seconds);

			Press(Keys.Escape);
			Assert.Equal("QUIT TO MENU?", GWGame.dialogues.Single().Title);
			Ok();
			Assert.Empty(GWGame.dialogues);
			// Ok closes the question and play goes on. A second Escape while the question is open
			// leads back to the main menu.
			Settle();
			Assert.Equal(MenuState.Playing, GWGame.menuState);
			Press(Keys.Escape);
			Press(Keys.Escape);
			Settle();
			Assert.Equal(MenuState.MainMenu, GWGame.menuState);
		}
	}
}
