/*
 * End-to-end tests of the album-art screensaver. Settings are written through Settings or through
 * the dialog, and then Screensaver.Run runs the saver in windowed or full-screen mode on a real
 * message loop, with Update callbacks checking the pixels drawn in Window0. Further tests check
 * the animators, the grid geometry in Coords and the reading of the command line. Sandbox
 * redirects the settings and the music folder, and the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Screensavers;
using selrelin;
using selrelin.Properties;
using Xunit;

namespace Tests
{
	public class SaverTests
	{
		/// <summary>
		/// ARGB values of the three covers: the red and lime PNG files and the blue picture inside
		/// the MP3 tag.
		/// </summary>
		static readonly int[] Covers = { Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Blue.ToArgb() };

		/// <summary>
		/// Writes the settings with Save, so the saver's own Settings instance reads them: 2 rows,
		/// and Animator 1, which the settings describe as zoom.
		/// </summary>
		static void Configure(int imageSource, string directory, int refreshInterval)
		{
			Settings settings = new Settings();
			settings.Rows = 2;
			settings.ImageSource = imageSource;
			settings.Directories = new StringCollection { directory };
			settings.RefreshInterval = refreshInterval;
			settings.Animator = 1;
			settings.Save();
		}

		/// <summary>
		/// Runs the saver in mode arg until done holds for what it has drawn, or for at most 20 seconds.
		/// </summary>
		static AlbumArtScreenSaver RunSaver(string arg, Func<Bitmap, bool> done, Action<Form> end)
		{
			// Run blocks in Application.Run until the window closes; the Update handler runs on
			// each timer tick on that thread.
			AlbumArtScreenSaver saver = new AlbumArtScreenSaver();
			DateTime start = DateTime.Now;
			bool ended = false;
			saver.Update += delegate
			{
				Form form = saver.Window0.FindForm();
				// After 20 seconds the window is closed anyway, so Run returns and the assertion
				// below reports the timeout.
				if (DateTime.Now - start > TimeSpan.FromSeconds(20))
					form.Close();
				else if (!ended && done((Bitmap) saver.Window0.Image))
				{
					// Makes sure end runs only once, even if more ticks come before the close
					// takes effect.
					ended = true;
					end(form);
				}
			};
			saver.Run(arg, "");
			Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(20), "the saver did not get there in time");
			return saver;
		}

		static bool AnyDrawn(Bitmap image)
		{
			// Samples every second pixel in each direction; any pixel that is not black counts as
			// drawn.
			for (int x = 0; x < image.Width; x += 2)
				for (int y = 0; y < image.Height; y += 2)
					if (image.GetPixel(x, y).ToArgb() != Color.Black.ToArgb())
						return true;
			return false;
		}

		static bool AllCoversInGrid(Bitmap image)
		{
			// Uses the same grid the saver uses, 2 rows and not stretched, to find each cell.
			Coords coords = new Coords(image.Width, image.Height, 2, false);
			HashSet<int> seen = new HashSet<int>();
			for (int i = 0; i < coords.NumberOfPoints; i++)
			{
				Point p = coords.GetRandomPoint();
				// Reads the centre of each cell by adding half the cell size to its corner.
				int color = image.GetPixel(p.X + coords.ImageXSize / 2, p.Y + coords.ImageYSize / 2).ToArgb();
				if (Array.IndexOf(Covers, color) < 0)
					return false;
				seen.Add(color);
			}
			// Passes only if every cell shows a known cover and all three covers appear.
			return seen.Count == Covers.Length;
		}

		static string CoverFolder()
		{
			// Spreads the covers over the folder, a subfolder and an MP3 tag; the subfolder holds
			// two images.
			string dir = Sandbox.Folder("covers");
			File.WriteAllBytes(Path.Combine(dir, "red.png"), Sandbox.Picture(Color.Red));
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			File.WriteAllBytes(Path.Combine(dir, "sub", "green.png"), Sandbox.Picture(Color.Lime));
			Sandbox.Mp3(Path.Combine(dir, "sub", "song.mp3"), Color.Blue);
			return dir;
		}

		[Fact]
		public void SettingsDialogSetsTheFolderThatTheWindowedSaverFillsItsGridFrom()
		{
			string dir = CoverFolder();
			SettingsForm form = new SettingsForm();
			form.Show();
			form.rows.Value = 2;
			form.animator.SelectedItem = AnimatorType.FlipAnimatorType;
			form.imageSource.SelectedItem = ImageSourceType.FileSystemScan;
			form.directories.Lines = new string[] { dir };
			// With this flag off, both images in the subfolder may be used.
			form.maxOneImagePerDirectory.Checked = false;
			form.ok.PerformClick();

			RunSaver("/w", AllCoversInGrid, f => f.Close());
		}

		[Fact]
		public void SettingsDialogCancelDropsTheChanges()
		{
			// Stores 2 rows, which must still be there after the dialog is cancelled with 7.
			Configure(3, "", 5);
			SettingsForm form = new SettingsForm();
			form.Show();
			form.rows.Value = 7;
			form.stretch.Checked = true;
			form.cancel.PerformClick();
			Settings settings = new Settings();
			Assert.Equal(2, settings.Rows);
			Assert.False(settings.Stretch);
		}

		[Fact]
		public void FullScreenSaverEndsOnAKeyPress()
		{
			// Image source 3 is neither library value, so the saver scans the folders.
			Configure(3, CoverFolder(), 5);
			// The key comes in as the window's KeyDown, as X delivers it.
			RunSaver("/s", AllCoversInGrid, f => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(f, new object[] { new KeyEventArgs(Keys.Space) }));
		}

		[Fact]
		public void NoImagesShowTheMessage()
		{
			// An empty folder gives no covers, so anything drawn must be the message.
			Configure(3, Sandbox.Folder("empty"), 1);
			RunSaver("/w", AnyDrawn, f => f.Close());
		}

		[Fact]
		public void SlowSearchShowsTheLookingMessageAndExitStopsIt()
		{
			// A pipe that nobody writes keeps the library load waiting.
			string library = Path.Combine(Sandbox.Folder("Music", "itunes"), "iTunes Music Library.xml");
			// mkfifo makes a named pipe where the library file is expected; reading it blocks
			// because no writer ever opens it.
			Process.Start("mkfifo", "\"" + library + "\"").WaitForExit();
			try
			{
				// Image source 1 is the music library, which makes the saver read the blocked
				// file.
				Configure(1, "", 5);
				AlbumArtScreenSaver saver = RunSaver("/w", AnyDrawn, f => f.Close());
				// The loader is a private field, so it is read through reflection and polled for
				// up to 5000 ms.
				ImageLoader images = (ImageLoader) typeof(AlbumArtScreenSaver)
					.GetField("images", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(saver);
				Assert.True(SpinWait.SpinUntil(images.isInitialized, 5000));
			}
			finally
			{
				// Removes the pipe even if the test fails.
				File.Delete(library);
			}
		}

		[Fact]
		public void EachAnimatorRunsToItsEndWithTheNewCoverWhole()
		{
			// 2 is neither flip nor zoom; the assertion expects flip for every type except 1.
			foreach (int type in new int[] { 0, 1, 2 })
			{
				Animator animator = Animator.getInstance(type);
				Assert.IsType(type == 1 ? typeof(ZoomAnimator) : typeof(FlipAnimator), animator);
				using (Bitmap image = new Bitmap(60, 60))
				using (Graphics g = Graphics.FromImage(image))
				{
					// Red is the old cover and blue the new one, in a 30 by 30 cell at (10, 10),
					// which spans pixels 10 to 39.
					animator.init(new Bitmap(new MemoryStream(Sandbox.Picture(Color.Red))),
						new Bitmap(new MemoryStream(Sandbox.Picture(Color.Blue))), 30, 30, new Point(10, 10));
					// Steps through frames 0 to 100 at twice the animator's rate, so the final
					// frame shows the finished animation.
					for (long frame = 0; frame <= 100; frame += 2 * animator.getAnimationrate())
						animator.animate(g, frame);
					// A broken Graphics throws here.
					g.FillRectangle(Brushes.Black, 0, 0, 5, 5);
					// (11, 11) and (38, 38) lie just inside two opposite corners of the cell, so
					// the new cover must cover the whole cell.
					Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(11, 11).ToArgb());
					Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(38, 38).ToArgb());
				}
			}
		}

		[Fact]
		public void GridIsSquareOrStretched()
		{
			// 1080 over 3 rows gives 360 px cells; 1920 / 360 gives 5 whole columns, so 15 cells,
			// and the 120 px left over splits 60 per side.
			Coords square = new Coords(1920, 1080, 3, false);
			Assert.Equal(15, square.NumberOfPoints);
			Assert.Equal(360, square.ImageXSize);
			Assert.Equal(360, square.ImageYSize);
			HashSet<Point> points = new HashSet<Point>();
			for (int i = 0; i < 15; i++)
				points.Add(square.GetRandomPoint());
			// The first column starts at x = 60, and the last cell sits at 60 + 4 × 360 = 1500 and
			// 2 × 360 = 720.
			Assert.Contains(new Point(60, 0), points);
			Assert.Contains(new Point(1500, 720), points);
			// Stretched, the width splits evenly over the 5 columns: 1920 / 5 = 384.
			Assert.Equal(384, new Coords(1920, 1080, 3, true).ImageXSize);
		}

		[Fact]
		public void CommandLinePicksTheMode()
		{
			AlbumArtScreenSaver saver = new AlbumArtScreenSaver();
			// An empty argument and "/c:1234" both fall through to Settings, and "/S" matches
			// after lower-casing.
			Assert.Equal(ScreensaverMode.Settings, saver.ReadMode("", ""));
			Assert.Equal(ScreensaverMode.Settings, saver.ReadMode("/c:1234", ""));
			Assert.Equal(ScreensaverMode.Normal, saver.ReadMode("/S", ""));
			Assert.Equal(ScreensaverMode.Windowed, saver.ReadMode("/w", ""));
			Assert.Equal(ScreensaverMode.Preview, saver.ReadMode("/p", "1234"));
			// In "/p:1234" the handle is read from the fourth character on, so the second argument
			// is not needed.
			Assert.Equal(ScreensaverMode.Preview, saver.ReadMode("/p:1234", ""));
		}
	}
}
