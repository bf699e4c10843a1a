/*
 * Splits the screen into a grid of equal cells and deals out cell origins in random order. For
 * 1920x1080 with 4 rows, there are 7 columns of 270-pixel-high cells. With stretch, cells are 274
 * wide; without stretch, they are 270 wide and offset 15 to center the grid.
 */
using System.Drawing;

namespace selrelin
{
	/// <summary>
	/// Datastructure for the coordiantes of the spread.
	/// </summary>
	internal class Coords
	{
		private RandomizedCollection Points;


		public int NumberOfPoints;
		public int ImageXSize;
		public int ImageYSize;

		public Coords(double xRes, double yRes, int rows, bool stretch) {
			int cols = (int) (xRes / yRes * rows);
			
			double y = yRes / rows;
			double x = stretch ? xRes / cols : y;
			double xOffset = stretch ? 0 : (xRes - y * cols) / 2;

			Points = new RandomizedCollection();
			for (int i = 0; i < cols; i++) {
				int xPoint = (int) (i * x + xOffset);
				int yPoint;
				for (int j = 0; j < rows; j++) {
					yPoint = (int) (j * y);
					Points.Add(new Point(xPoint,yPoint));
				}
			}
			NumberOfPoints = cols * rows;
			ImageXSize = (int) x;
			ImageYSize = (int) y;
		}

		public Point GetRandomPoint() {
			return (Point) Points.GetRandomItem();
		}
	}
}
