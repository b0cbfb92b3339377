/*
 * Starts the hexagon map at its centre cell and adds moving outlines from there, chosen at random:
 * either one long pattern, or two straight patterns whose directions are three steps apart.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abi_2_Library.Visualizer;
using Abi_2_Library.Media;
using Abi_2_Library.Graphics;
using Abi_2.Stage;

namespace Abi_2.Visualizer.Hexa.Objects {
	public class AtrandomHexagons : Hexagons {
		/// <param name="mapWidth"></param>
		/// <param name="mapHeight"></param>
		/// <param name="rand"></param>
		public AtrandomHexagons(int mapWidth, int mapHeight, System.Random rand)
			: base(mapWidth, mapHeight, rand) {
		}

		public override void Initialize() {
			base.Initialize();

			int x = MapWidth / 2;
			int y = MapHeight / 2;

			StartOutlines(x, y);

			int r = Rand.Next(100);
			int dir = Rand.Next(6);

			// r is 0 to 99, so about 60% of runs take one long pattern. Otherwise the two straight
			// directions differ by three, e.g. dir 1 gives 2 and 5, and dir 4 gives 5 and 2.
			if (r < 60) {
				AddMovePattern(x, y, MovePattern.PATTERN.PATTERN_LONG, (DIRECTION)(dir % 6 + 1 /*1～6*/));
			}
			else {
				AddMovePattern(x, y, MovePattern.PATTERN.PATTERN_STRAIGHT, (DIRECTION)(dir % 6 + 1)/*1～6*/);
				AddMovePattern(x, y, MovePattern.PATTERN.PATTERN_STRAIGHT, (DIRECTION)((dir + 3) % 6 + 1)/*1～6*/);
			}
		}

		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime) {
			base.Update(gameTime);
		}
	}
}
