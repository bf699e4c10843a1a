/*
 * Holds the two images, drawing size and top-left point that subclasses paint from, so init must
 * run before animate.
 */
using System.Drawing;

namespace selrelin
{
	public abstract class Animator
	{
		protected int xSize, ySize;
		protected Image from, to;
		protected Point p;

		/// <summary>
		/// Any type other than the zoom value yields a FlipAnimator.
		/// </summary>
		public static Animator getInstance( int type )
		{
			if (type==(int)AnimatorType.ZoomAnimatorType)
				return new ZoomAnimator();
			else
				return new FlipAnimator();
		}
		public void init( Image from, Image to, int xSize, int ySize, Point p )
		{
			this.from=from;
			this.to=to;
			this.xSize=xSize;
			this.ySize=ySize;
			this.p=p;
		}
		public abstract void animate( Graphics g, long frame );
		public abstract int getAnimationrate();
	}
}
