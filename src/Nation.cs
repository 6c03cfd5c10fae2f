/*
 * Holds a nation's map images and turns a 720×720 collision texture into a grid of terrain types
 * that the rest of the game reads through ValidPlaces.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Alternex {
	public class Nation {
		private Texture2D image, backdrop, collisionDisplay;
		/// <summary>
		/// Indexed [x, y], with x from 0 to 719 across and y from 0 to 719 down.
		/// </summary>
		private TerrainType[,] validPlaces = new TerrainType[720, 720];

		public Nation(Texture2D nationImage, Texture2D nationBackdrop, Texture2D collisionData, Texture2D colDisplay) {
			image = nationImage;
			backdrop = nationBackdrop;
			collisionDisplay = colDisplay;

			buildValidPlaces(validPlaces, collisionData);
		}

		private void buildValidPlaces(TerrainType[,] array, Texture2D map) {
			// Pixels come back in row order, so the counter c walks each row from left to right
			// before moving down.
			Color[] map_colors = new Color[720 * 720];
			map.GetData<Color>(map_colors);
			int c = 0;

			for (int h = 0; h < 720; ++h) {
				for (int w = 0; w < 720; ++w) {
					Color mycolor = map_colors[c];
					// Green wins over blue and blue over red, so a pixel (200,0,200) is River. A
					// pixel with no channel above 128 is Invalid.
					if (mycolor.G > 128) {
						array[w, h] = TerrainType.Regular;
					} else if (mycolor.B > 128) {
						array[w, h] = TerrainType.River;
					} else if (mycolor.R > 128) {
						array[w, h] = TerrainType.Mountain;
					} else {
						array[w, h] = TerrainType.Invalid;
					}
					c++;
				}
			}
		}

		public TerrainType[,] ValidPlaces { get { return validPlaces; } }
		public Texture2D Image { get { return image; } }
		public Texture2D Backdrop { get { return backdrop; } }
		public Texture2D CollisionDisplay { get { return collisionDisplay; } }
	}
}
