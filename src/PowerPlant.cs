using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Alternex
{
	public class PowerPlant : Building
	{
		// A power plant has 3 stats:
		// - Rate of waste created (Compare to cities)
		// - Upkeep cost (number displayed on top)
		// - Output to cities built (1.0 per city)

		private Technology tech;
		private double waste;
		private double upkeep;
		private double output;
		private Connector connector;


		/// <summary>
		/// Stats are copied from the tech when the plant is created, so later upgrades do not
		/// change existing plants.
		/// </summary>
		public PowerPlant (Vector2 p, Technology t) {
			pos = p;
			tech = t;
			waste = t.WasteRate;
			upkeep = t.CostRate;
			output = t.PowerRate;
        }

		// Properties
		public Connector Connection { get { return connector; } set {connector = value;} }
        public double Output { get { return output; } }
		public Technology AssociatedTech { get { return tech; } }
		public double Waste { get { return waste; } }
		public double Upkeep { get { return upkeep; } }
		public double Cost { get { return upkeep * 10; } }
		public double SellPrice {
			get {
				if (connector == null)
					return upkeep * 5;
				// Refunds half of the build cost of 10 times upkeep, plus half the connector's
				// cost per unit length.
				return upkeep * 5 + connector.Length * (GWGame.connectorCostFactor / 2.0);
			}
		}

	}
}
