/*
 * Clickable rectangles for the side panel. The base Button stores on and off textures, an icon, a
 * top-left position and a size, and tests the shared GWGame.cursorPos against that rectangle.
 * ResearchButton and TechButton take their textures from GWGame when built, and they hide
 * CurrentTexture so that it returns on or off from the state of the Technology they hold.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Alternex {
	public class Button {

		// A button has a texture and a position, plus the mouse-pos functions
		protected Texture2D onTex; protected Texture2D offTex;
		protected Texture2D icon;

		protected Vector2 pos, size;
		protected bool mouseOver;

		public Button (Texture2D on, Texture2D off, Texture2D i, Vector2 p, Vector2 s) {
			onTex = on;
			offTex = off;
			icon = i;
			pos = p;
			size = s;
		}
		public Button() {
		}

		/// <summary>
		/// Inclusive rectangle test from the top-left corner; with pos (10,10) and size (40,24) the
		/// cursor counts as over for X from 10 to 50 and Y from 10 to 34.
		/// </summary>
		public bool mouseIsOver () {
			return GWGame.cursorPos.X >= pos.X && GWGame.cursorPos.X <= pos.X + size.X &&
				GWGame.cursorPos.Y >= pos.Y && GWGame.cursorPos.Y <= pos.Y + size.Y;
		}

		// Properties
		public bool MouseOver { get { return mouseOver; } set { mouseOver = value; } }
		/// <summary>
		/// The base version always returns the on texture; the subclasses hide it with new, so a
		/// caller that holds a Button-typed reference gets this version.
		/// </summary>
		public Texture2D CurrentTexture { get { return onTex; } }
		public Texture2D Icon { get { return icon; } }
		public Vector2 Position { get {return pos;} }
		public Vector2 Size { get {return size;} }
	}

	public class ResearchButton : Button {
		private int speed;

		// Researches a Technology at a certain speed
		private Technology tech;
		private int researchLevel;

		public ResearchButton(Vector2 p, Technology t, int l) {
			onTex = GWGame.researchButtonGreen;
			offTex = GWGame.researchButtonGray;
			researchLevel = l;
			// Levels 1 to 3 get their own icon; 0 and any other value fall back to researchIcon0.
			if (l == 1)
				icon = GWGame.researchIcon1;
			else if (l == 2)
				icon = GWGame.researchIcon2;

			else if (l == 3)
				icon = GWGame.researchIcon3;
			else
				icon = GWGame.researchIcon0;
			speed = l;
			pos = p;
			size = new Vector2(40, 24);
			tech = t;
		}

		new public Texture2D CurrentTexture {
			get {
				// Shows "on" if currently researching the same tech it researches
				if (tech.ResearchingLevel >= researchLevel && tech.ResearchingLevel > 0) {
					return onTex;
				}
				else {
					return offTex;
				}
			}
		}
		public int ResearchLevel {get {return researchLevel;}}
	}

	public class TechButton : Button {
		private Technology tech;

		public TechButton(Vector2 p, Technology t) {
			// Set colors
			if (t.Type == TechType.Clean) {
				onTex = GWGame.redButton;
				offTex = GWGame.redDarkButton;
			} else if (t.Type == TechType.Efficient) {
				onTex = GWGame.yellowButton;
				offTex = GWGame.yellowDarkButton;
			} else {
				onTex = GWGame.greenButton;
				offTex = GWGame.greenDarkButton;
			}
			icon = t.Icon;
			pos = p;
			size = new Vector2(75, 75);
			tech = t;
		}

		public Technology AssociatedTech {get {return tech;}}
		new public Texture2D CurrentTexture {
			get {
				// The tech's Active flag alone picks the colour.
				if (tech.Active)
					return onTex;
				else
					return offTex;
			}
		}
	}
}
