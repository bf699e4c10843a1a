using System;
using System.Drawing;

namespace selrelin
{
	public class FlipAnimator : Animator
	{
		private Brush brush = Brushes.Black;

		public override void animate(Graphics g, long frame)
		{
			// The first half shrinks the old cover's width to zero, and the second half widens the
			// new one back to full size.
			bool first = frame>=50;
			// For example, frame 25 maps to 50 and frame 75 also maps to 50, so both halves share
			// one 0 to 100 scale.
			long adjFrame = first?(frame-50)*2:100-2*frame;
			double currPercent = adjFrame/100.0F;
		
			double radians = Math.PI/2 *(1.0-(currPercent));
			// Whole pixels: under Mono a width of about 1e-14 at frame 50 leaves the Graphics broken.
			double newWidth = Math.Round(Math.Cos(radians)*xSize);
			double newSpacer = (xSize-newWidth)/2;
			double x2=p.X+newSpacer;
			double y2 = p.Y;
			Image img = first?to:from;

			if (!first)
			{
				// Fill the rest in black
				g.FillRectangle( brush, new RectangleF(p.X,p.Y,(float)newSpacer,ySize));
				g.FillRectangle( brush, new RectangleF((float)(p.X+xSize-newSpacer),p.Y,(float)newSpacer,ySize));
			}
			if (img!=null)
			{
				g.DrawImage( img, new RectangleF( (float)x2, (float)y2, (float)newWidth, ySize ));
			}

		}

		public override int getAnimationrate()
		{
			return 1;
		}
	}
}
