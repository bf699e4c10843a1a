/*
 * Draws the target image growing out from the centre of the area.
 */
using System.Drawing.Drawing2D;
using System.Drawing;

namespace selrelin
{
	public class ZoomAnimator : Animator
	{
		public override void animate(Graphics g, long frame)
		{
			float percent = frame/100.0F;
			// At frame 50, percent is 0.5, so the image is half size and inset by a quarter on
			// each side.
			float xNew = xSize*(1-percent)/2;
			float yNew = ySize*(1-percent)/2;
			float x2=p.X + xNew;
			float y2=p.Y + yNew;
			g.DrawImage(to, new RectangleF(x2,y2,xSize*percent, ySize*percent));
		}
		public override int getAnimationrate()
		{
			return 2;
		}
	}
}
