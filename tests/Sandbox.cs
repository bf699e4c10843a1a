using System;
using System.Drawing;
using System.IO;
using Xunit;

// WinForms and the saver's settings are shared by the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Points the user settings and the music folder at a fresh folder, and makes test files there.
	/// </summary>
	static class Sandbox
	{
		public static readonly string Dir = Make();

		static string Make()
		{
			string dir = Path.Combine(Path.GetTempPath(), "selrelin-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "config"));
			Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", Path.Combine(dir, "Music"));
			return dir;
		}

		public static string Folder(params string[] names)
		{
			string path = Path.Combine(Dir, Path.Combine(names));
			Directory.CreateDirectory(path);
			return path;
		}

		public static byte[] Picture(Color color)
		{
			using (Bitmap bitmap = new Bitmap(30, 30))
			using (MemoryStream stream = new MemoryStream())
			{
				using (Graphics g = Graphics.FromImage(bitmap))
					g.Clear(color);
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// A few silent MPEG frames with the picture embedded in its tag.
		/// </summary>
		public static void Mp3(string path, Color cover)
		{
			byte[] frame = new byte[417];
			frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90;
			using (FileStream stream = File.Create(path))
				for (int i = 0; i < 4; i++)
					stream.Write(frame, 0, frame.Length);
			using (TagLib.File file = TagLib.File.Create(path))
			{
				file.Tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(Picture(cover))) };
				file.Save();
			}
		}

		public static Color ColorOf(Stream stream)
		{
			using (Bitmap bitmap = new Bitmap(stream))
				return bitmap.GetPixel(5, 5);
		}
	}
}
