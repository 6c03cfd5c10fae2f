using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Alternex.Tests {
	// One game for all the tests, started under Xvfb as Program.Main starts it.
	public class GameFixture : IDisposable {
		public GWGame Game = new GWGame();

		public GameFixture() {
			Game.RunOneFrame();
		}

		public void Dispose() {
			Game.Dispose();
		}
	}

	[CollectionDefinition("game")]
	public class GameCollection : ICollectionFixture<GameFixture> {
	}

	// Drives the game through its own Update: clicks, keys and whole updates.
	public class Play {
		protected GWGame game;
		TimeSpan total;
		static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard)
			.GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		public Play(GameFixture fixture) {
			game = fixture.Game;
		}

		// Calls one of the game's private methods.
		protected object Call(string name, params object[] args) {
			return typeof(GWGame).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null,
				args.Select(a => a.GetType()).ToArray(), null).Invoke(game, args);
		}

		protected static object Field(object owner, string name) {
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		// Brings a technology's research to the threshold, so that its next update levels it up.
		protected static void FinishResearch(Technology tech) {
			typeof(Technology).GetField("currentResearch", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tech, 100.0);
		}

		protected void Step(int updates = 1) {
			for (int i = 0; i < updates; i++) {
				total += TimeSpan.FromSeconds(1 / 60.0);
				// As the game loop does before each update: frees the sounds that have ended.
				FrameworkDispatcher.Update();
				Call("Update", new GameTime(total, TimeSpan.FromSeconds(1 / 60.0)));
			}
		}

		// A click as UpdateMouse sees one: the button was down in the last state and is up now.
		protected void Click(int x, int y, bool right = false) {
			Mouse.SetPosition(x, y);
			ButtonState left = right ? ButtonState.Released : ButtonState.Pressed;
			GWGame.mouse = new MouseState(x, y, 0, left, ButtonState.Released,
				right ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released);
			Step();
		}

		protected void Click(Vector2 position) {
			Click((int)position.X, (int)position.Y);
		}

		protected void Press(Keys key) {
			keys.Add(key);
			Step();
			keys.Remove(key);
			Step();
		}

		// Runs updates until the screen transition has ended.
		protected void Settle() {
			for (int i = 0; i < 500 && GWGame.stateChanging; i++)
				Step();
			Assert.False(GWGame.stateChanging);
		}

		// Goes to a screen with no dialogue left over from an earlier test.
		protected void GoTo(MenuState state) {
			GWGame.dialogues.Clear();
			Call("changeState", state, Color.Lime, 1, 1, 1);
			Settle();
		}

		// Starts a game from the level-selection tile at x, y.
		protected void NewGame(int x = 400, int y = 276) {
			GoTo(MenuState.LevelSelection);
			Click(x, y);
			Settle();
		}

		protected void Ok() {
			Click(640, 465);
		}

		protected void DismissAll() {
			for (int i = 0; i < 10 && GWGame.dialogues.Count > 0; i++)
				Ok();
			Assert.Empty(GWGame.dialogues);
		}

		// The first discovered technology made a regular-terrain one.
		protected static Technology RegularTech() {
			GWGame.techs[0] = new Technology(TechType.Dirty, 0, "Mudburners");
			return GWGame.techs[0];
		}

		protected void SelectAndBuild(Technology tech) {
			Click(tech.MyButton.Position + new Vector2(37, 37));
			Click(140, 535);
		}

		protected PowerPlant Build(Technology tech, Vector2 spot, City city) {
			SelectAndBuild(tech);
			Click(spot);
			Click(city.Position);
			return GWGame.plants.LastOrDefault();
		}

		protected static TerrainType Terrain(Vector2 p) {
			return GWGame.nation.ValidPlaces[(int)p.X - 280, (int)p.Y];
		}

		// The first screen position on the map that passes the test.
		protected static Vector2 Find(Func<Vector2, bool> test) {
			for (int y = 5; y < 715; y += 5)
				for (int x = 5; x < 715; x += 5)
					if (test(new Vector2(x + 280, y)))
						return new Vector2(x + 280, y);
			throw new InvalidOperationException("no such place on the map");
		}

		// A place of that terrain, away from every city and plant.
		protected static Vector2 Place(TerrainType terrain) {
			return Find(p => Terrain(p) == terrain
				&& GWGame.cities.All(c => Vector2.Distance(c.Position, p) > 60)
				&& GWGame.plants.All(c => Vector2.Distance(c.Position, p) > 60));
		}

		// Gives every city a supplier, so that the next update starts the clock.
		protected void StartClock() {
			foreach (City city in GWGame.cities)
				if (city.Penalty > 0)
					city.Suppliers.Add(new PowerPlant(city.Position, GWGame.techs[0]));
			Step();
			Assert.Equal(PauseState.Unpaused, GWGame.pauseState);
			Assert.Equal("Starting", GWGame.dialogues.Peek().Title);
			Ok();
		}
	}
}
