/*
 * A fading on-screen label whose alpha drops by a fixed amount on each tick until Done reports it
 * faded out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;

namespace Alternex {
	public class Effect {
		protected int fadeRate;
		protected Vector2 pos;
		protected Color color;
		protected int alpha = 255; // 255 to be shown, fades to zero then deletes

		public Effect ()  {
		}

		/// <summary>
		/// Each call lowers alpha by fadeRate; at rate 15, seventeen ticks take 255 down to 0, and
		/// Done turns true.
		/// </summary>
		public void tick() {
			alpha -= fadeRate;
			color.A = (byte)alpha;
		}

		// Properties
		public Color MyColor { get { return color; } }
		public Vector2 Position { get { return pos; } }
		public bool Done { get { return (alpha <= 0); } }
	}

	public class TextEffect : Effect {
		private string text;

		public TextEffect(string t, Color c, Vector2 p, int rate) : base() {
			text = t;
			color = c;
			pos = p;
			fadeRate = rate;
		}

		public string Text { get { return text; } }
	}
}
