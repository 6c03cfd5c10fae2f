/*
 * Draws a power line from a plant to an end point as evenly spaced link positions along the
 * segment, with one rotation shared by all of them. The constructor attaches itself to the plant,
 * and assigning DemandCity then records the plant as one of that city's suppliers.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.ObjectModel;

namespace Alternex
{
	public class Connector
	{
		private PowerPlant plant;
		private City city;
		private Vector2 endingPos;
		private double rotation;
		private Collection<Vector2> links = new Collection<Vector2>();

		public Connector(PowerPlant p, Vector2 e) {
			// Linked back to the plant first, so PowerPlant.SellPrice can include this line's
			// length.
			p.Connection = this;
			plant = p;
			endingPos = e;

			double distance = Vector2.Distance(p.Position, e);

			// Get remainder to center
			double rem = (distance % 30.0) / 2;

			// One link per full 30 units, and half of the leftover shifts the row to the middle:
			// at distance 100 there are 3 slots with rem 5, and the loop places links at 35 and 65
			// from the plant.
			int numLinks = (int)(distance / 30.0);

			// Find the unit vector
			Vector2 unit = new Vector2(p.Position.X - e.X,p.Position.Y - e.Y);

			// The difference is plant minus end, so the sign flip makes the unit point from the
			// plant toward the end.
			unit.Normalize();
			unit *= -1;

			// Radians with 0 for a line going right: unit (1,0) gives Atan2(-1,0)+π/2 = 0, and
			// unit (0,1), pointing down, gives π/2.
			rotation = Math.Atan2(-unit.X,unit.Y)+(Math.PI/2);


			// Base for offset
			Vector2 adder = unit * (float)rem;

			// Make links
			for (int i = 1; i < numLinks; ++i) {
				// From the "base link"
				Vector2 newLink = unit * (i * 30);

				// Center
				newLink += adder;

				// Now from the plant
				newLink += plant.Position;

				// Add
				links.Add(newLink);
			}
		}

		// Rotation needed to display
		public double Rotation { get { return rotation; } }

		// Properties
		public double Length { get { return Vector2.Distance(plant.Position, endingPos); } }
		public Collection<Vector2> Links { get { return links; } }
		public PowerPlant SupplyPlant { get { return plant; } }
		public City DemandCity {
			get { return city; }
			// Every assignment adds the plant to Suppliers once more, even for the same city.
			// Links stay as the constructor built them from the first end point.
			set {
				city = value;
				endingPos = city.Position;
				city.Suppliers.Add(plant);
			}
		}
	}
}
