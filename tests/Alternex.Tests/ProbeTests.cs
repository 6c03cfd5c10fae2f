using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Alternex;

public class ProbeTests {
	[Fact]
	public void Probe() {
		var game = new GWGame();
		game.RunOneFrame();
		Mouse.SetPosition(123, 456);
		var s = Mouse.GetState();
		Assert.Equal(123, s.X);
		Assert.Equal(456, s.Y);
		var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		keys.Add(Keys.Escape);
		Assert.True(Keyboard.GetState().IsKeyDown(Keys.Escape));
		Assert.Equal(MenuState.Title, GWGame.menuState);
	}
}
