/*
 * Fills the window with a grid of album images, adding them one at a time with an animated
 * transition. Initialize builds the grid from the window size and settings, picks an image source
 * and starts an ImageLoader, whose sources initialize on a background thread. Until that thread
 * ends, Update only shows a notice, after two seconds. Then each frame goes to DoUpdate, which
 * puts a new image in a random cell and runs the animator to completion. Exit aborts the loader
 * thread.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Screensavers;
using selrelin.Properties;

namespace selrelin
{
    internal class AlbumArtScreenSaver : Screensaver
	{
		private DateTime lastNewAlbum;
		/// <summary>
		/// Milliseconds. Initialize replaces it with the settings value in seconds times 1000, so 5
		/// becomes 5000.
		/// </summary>
		private int refreshInterval = 5000;
		private DateTime startTime;
		private int totalSquares;
		private int initializedSquares;
		private ImageLoader images;
		private Coords coords;
		/// <summary>
		/// Maps each filled cell's Point to the Image now shown there. It is used to hand back
		/// replaced images and for the full redraw.
		/// </summary>
		private Hashtable drawnImages;
		private Animator animator;
		private int animatorType;
		private Point currentPoint;
		private long animationFrame;
		private bool error = false;
		private bool initMessageShown = false;


		public AlbumArtScreenSaver() : base(FullscreenMode.SingleWindow)
		{
			this.Initialize += new EventHandler(this.AlbumArtScreenSaver_Initialize);
			this.Update += new EventHandler(this.AlbumArtScreenSaver_Update);
			this.Exit += new EventHandler(this.AlbumArtScreenSaver_Exit);
			this.Framerate = 100;
		}

		private void AlbumArtScreenSaver_Initialize(object sender, EventArgs e)
		{
			error = false;
			Settings settings = new Settings();
			coords = new Coords(Window0.Size.Width, Window0.Size.Height, settings.Rows, settings.Stretch);
			refreshInterval = settings.RefreshInterval * 1000;

			Directory.SetCurrentDirectory(System.Windows.Forms.Application.StartupPath);
			ImageSource source;
			// iTunes6 is 1 and iTunes7 is 2. Any other value, including FileSystemScan (3) or 0,
			// falls through to the file system scan.
			switch (settings.ImageSource) {
				case (int) ImageSourceType.iTunes6 :
					source = new ITunesLibraryImageSource();
					break;
				case (int) ImageSourceType.iTunes7 :
					source = new ITCImageSource();
					break;
				default :
					source = new FileSystemImageSource(settings.Directories, 
						settings.SearchPatterns, settings.MaxOneImagePerDirectory);
					break;
			}
			images = new ImageLoader(coords.ImageXSize, coords.ImageYSize, source);
			totalSquares = coords.NumberOfPoints;
			initializedSquares = 0;
			drawnImages = new Hashtable();
			this.lastNewAlbum = DateTime.Now;
			this.animatorType = settings.Animator;
			this.startTime = DateTime.Now;
		}

		private void AlbumArtScreenSaver_Update(object sender, EventArgs e)
		{
			if (images.isInitialized()) {
				// Clears the notice once before the first image is drawn.
				if (initMessageShown)
					Graphics0.Clear(Color.Black);
				initMessageShown = false;
				DoUpdate(sender, e);
			} else {
				if (DateTime.Now - this.startTime > new TimeSpan(0,0,0,0,2000)) {
					Graphics0.DrawString("Looking for artwork ...", SystemFonts.DefaultFont, Brushes.White, 20, 20);
					initMessageShown = true;
				}
			}
		}

		private void DoUpdate(object sender, EventArgs e)
		{
			TimeSpan songTime = DateTime.Now - lastNewAlbum;
			bool shouldAddNewImage = songTime.TotalMilliseconds >= refreshInterval;
			bool allImagesDrawn = initializedSquares >= totalSquares;
			bool isAnimating = animator != null;

			// With 12 cells of which 3 are filled, a pick happens on the next idle frame whatever
			// the time. Once all 12 are filled, a pick waits until refreshInterval ms have passed
			// since lastNewAlbum. There is no pick while an animator exists.
			bool pickImage = (shouldAddNewImage || !allImagesDrawn) && !isAnimating;

			// Add a new image
			if (pickImage) {
				try {
					Image newImage = images.borrowImage();
					currentPoint = coords.GetRandomPoint();
					// GetRandomPoint deals every cell once before repeating any, so when this
					// count reaches totalSquares every cell holds an image.
					initializedSquares++;

					// Return previous image taken from this point
					// Do this before additions, since images can return the same image (if that is the mode)
					Image oldImage = null;
					// For a cell not yet filled, oldImage stays null and the animator gets null as
					// the old image.
					if (drawnImages.ContainsKey(currentPoint)) {
						oldImage = (Image)drawnImages[currentPoint];
						images.returnImage(oldImage);
					}
					
					drawnImages[currentPoint] = newImage;

					// Create new animator
					animator = Animator.getInstance(animatorType);
					animator.init(oldImage, newImage, coords.ImageXSize, coords.ImageYSize, currentPoint);
				} catch (NoImagesFoundException) {
					error = true;
				}
				// Once error is set, only Initialize clears it. drawErrorMessage resets
				// lastNewAlbum, so the message is redrawn each refresh interval.
				if (error) {
					if (shouldAddNewImage)
						drawErrorMessage();
				}
			}

			//Animate if need be
			if (animator != null) {
				animator.animate(Graphics0, animationFrame);
				// With a rate of 5, the frame goes 0, 10, …, 100, so animate runs 11 times before
				// the value 110 ends the animation.
				animationFrame += 2 * animator.getAnimationrate();
				if (animationFrame > 100) 	{
					// Run a complete redraw to remove cycles from flip animation
					foreach (Point point in drawnImages.Keys) {
						Image image = (Image)drawnImages[point];
						Graphics0.DrawImage(image, new RectangleF(point.X, point.Y, coords.ImageXSize, coords.ImageYSize));
					}

					// Finish animation
					animationFrame = 0;
					animator = null;
					// The refresh interval is counted from the end of the last transition, not its
					// start.
					lastNewAlbum = DateTime.Now;
				}
			}
		}

		private void AlbumArtScreenSaver_Exit(object sender, EventArgs e)
		{
			// Exit can run before Initialize has created the loader.
			if (images != null) {
				images.abortInit();
			}
		}

		private void drawErrorMessage() {
			Point point = coords.GetRandomPoint();
			Graphics0.Clear(Color.Black);
			Graphics0.DrawString("No album artwork found!", SystemFonts.DefaultFont, Brushes.White, point.X, point.Y);
			lastNewAlbum = DateTime.Now;
		}

		[STAThread]
		static void Main()
		{
			Screensaver albumArtSaver = new AlbumArtScreenSaver();
            albumArtSaver.Run();
		}

		protected override void ShowSettingsDialog() {
			SettingsForm settingsForm = new SettingsForm();
			System.Windows.Forms.Application.Run(settingsForm);
		}
	}
}
