using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.ObjectModel;

namespace Alternex {
	public class Building {

		// Like a button, but for city/plants

		protected Vector2 pos;
		/// <summary>
		/// Fixed size of 30 by 30.
		/// </summary>
		protected Vector2 size = new Vector2(30,30);

		public Building (Vector2 p) {
			pos = p;
		}

		public Building() {
		}

		public bool isMouseOver () {
			// A round hit area of radius 15, matching half the size.
			return Vector2.Distance(GWGame.cursorPos, pos) < 15;
		}

		// Properties
		public Vector2 Position { get { return pos; } }
		public Vector2 DrawingPosition { get { return pos - size / 2; } } // Doesn't account for image size though
	}

	public class City : Building {
		// A city has only one stat: How much power it needs

		private double powerNeeds = 1;
		private Collection<PowerPlant> suppliers = new Collection<PowerPlant>();

		public City (Vector2 p, double inputReq) {
			pos = p;
			powerNeeds = inputReq;
		}

		public double PowerNeeds {
			get {
				return powerNeeds;
			}

			set {
				powerNeeds = value;
			}
		}

		public Collection<PowerPlant> Suppliers {
			get {
				return suppliers;
			}

			set {
				suppliers = value;
			}
		}

		/// <summary>
		/// Each supplier counts as one unit of power no matter its output. A small epsilon protects
		/// against float error before rounding down; for example, needs 2.9999 with 0 suppliers
		/// gives 3, and surplus supply gives a negative penalty.
		/// </summary>
		public int Penalty {
			get {
				double diff = powerNeeds - suppliers.Count;
				return (int) System.Math.Floor(diff + 0.0001);
			}
		}
	}
}
