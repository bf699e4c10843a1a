using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Screensavers
{
	/// <summary>
	/// Base class of a screensaver: picks the mode from the command line, makes the window(s) and
	/// raises Initialize once, Update Framerate times a second and Exit when the saver ends.
	/// </summary>
	public abstract class Screensaver
	{
		private FullscreenMode fullscreenMode;
		private IntPtr previewParent;
		private Form[] forms;
		private PictureBox window0;
		private Graphics graphics0;
		private Timer timer;
		private int framerate = 30;
		private bool mouseSeen;
		private Point mouseStart;

		public event EventHandler Initialize;
		public event EventHandler Update;
		public event EventHandler Exit;

		protected Screensaver(FullscreenMode fullscreenMode)
		{
			this.fullscreenMode = fullscreenMode;
		}

		/// <summary>
		/// Updates a second.
		/// </summary>
		public int Framerate
		{
			get { return framerate; }
			set { framerate = value; }
		}

		/// <summary>
		/// The drawing area of the primary window; it shows what Graphics0 draws.
		/// </summary>
		public PictureBox Window0
		{
			get { return window0; }
		}

		/// <summary>
		/// Draws on a back buffer that Window0 paints, so what is drawn stays until drawn over.
		/// </summary>
		public Graphics Graphics0
		{
			get { return graphics0; }
		}

		public void Run()
		{
			string[] args = Environment.GetCommandLineArgs();
			Run(args.Length > 1 ? args[1] : "", args.Length > 2 ? args[2] : "");
		}

		internal void Run(string arg, string handle)
		{
			switch (ReadMode(arg, handle))
			{
				case ScreensaverMode.Normal:
					Rectangle[] bounds;
					if (fullscreenMode == FullscreenMode.SingleWindow)
						bounds = new Rectangle[] { SystemInformation.VirtualScreen };
					else
					{
						// The primary screen comes first, so it holds Window0.
						bounds = new Rectangle[Screen.AllScreens.Length];
						bounds[0] = Screen.PrimaryScreen.Bounds;
						int i = 1;
						foreach (Screen screen in Screen.AllScreens)
							if (!screen.Primary)
								bounds[i++] = screen.Bounds;
					}
					forms = new Form[bounds.Length];
					for (int i = 0; i < bounds.Length; i++)
					{
						forms[i] = MakeForm(bounds[i].Size);
						forms[i].FormBorderStyle = FormBorderStyle.None;
						forms[i].Location = bounds[i].Location;
						forms[i].TopMost = true;
						forms[i].KeyPreview = true;
						forms[i].KeyDown += new KeyEventHandler(OnInput);
						forms[i].Controls[0].MouseDown += new MouseEventHandler(OnInput);
						forms[i].Controls[0].MouseMove += new MouseEventHandler(OnMouseMove);
						if (i > 0)
							forms[i].Show();
					}
					Cursor.Hide();
					break;
				case ScreensaverMode.Windowed:
					forms = new Form[] { MakeForm(new Size(800, 600)) };
					forms[0].Text = Application.ProductName;
					break;
				case ScreensaverMode.Preview:
					forms = new Form[] { MakeForm(Size.Empty) };
					forms[0].FormBorderStyle = FormBorderStyle.None;
					Rectangle client;
					GetClientRect(previewParent, out client);
					SetParent(forms[0].Handle, previewParent);
					SetWindowLong(forms[0].Handle, -16, 0x50000000); // GWL_STYLE: WS_CHILD | WS_VISIBLE
					forms[0].Location = Point.Empty;
					forms[0].ClientSize = client.Size; // RECT's right and bottom, as left and top are 0
					break;
				default:
					ShowSettingsDialog();
					return;
			}
			window0 = (PictureBox) forms[0].Controls[0];
			forms[0].Shown += new EventHandler(OnShown);
			forms[0].FormClosed += new FormClosedEventHandler(OnClosed);
			Application.Run(forms[0]);
		}

		internal ScreensaverMode ReadMode(string arg, string handle)
		{
			// Windows passes "/c:HANDLE" or "/p HANDLE"; only the first two characters pick the mode.
			arg = arg.ToLowerInvariant();
			if (arg.StartsWith("/s"))
				return ScreensaverMode.Normal;
			if (arg.StartsWith("/w"))
				return ScreensaverMode.Windowed;
			if (arg.StartsWith("/p"))
			{
				previewParent = new IntPtr(long.Parse(arg.Length > 3 ? arg.Substring(3) : handle));
				return ScreensaverMode.Preview;
			}
			return ScreensaverMode.Settings;
		}

		protected virtual void ShowSettingsDialog()
		{
		}

		private Form MakeForm(Size clientSize)
		{
			Form form = new Form();
			form.BackColor = Color.Black;
			form.StartPosition = FormStartPosition.Manual;
			form.ClientSize = clientSize;
			PictureBox box = new PictureBox();
			box.Dock = DockStyle.Fill;
			form.Controls.Add(box);
			return form;
		}

		private void OnShown(object sender, EventArgs e)
		{
			window0.Image = new Bitmap(Math.Max(1, window0.Width), Math.Max(1, window0.Height));
			graphics0 = Graphics.FromImage(window0.Image);
			graphics0.Clear(Color.Black);
			if (Initialize != null)
				Initialize(this, EventArgs.Empty);
			timer = new Timer();
			timer.Interval = Math.Max(1, 1000 / framerate);
			timer.Tick += new EventHandler(OnTick);
			timer.Start();
		}

		private void OnTick(object sender, EventArgs e)
		{
			if (Update != null)
				Update(this, EventArgs.Empty);
			window0.Invalidate();
		}

		private void OnInput(object sender, EventArgs e)
		{
			for (int i = forms.Length - 1; i >= 0; i--)
				forms[i].Close();
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			// A window that appears under the cursor gets a move event too; only a move of more than
			// a few pixels from the first position seen ends the saver.
			if (!mouseSeen)
			{
				mouseSeen = true;
				mouseStart = Cursor.Position;
			}
			else if (Math.Abs(Cursor.Position.X - mouseStart.X) + Math.Abs(Cursor.Position.Y - mouseStart.Y) > 5)
				OnInput(sender, e);
		}

		private void OnClosed(object sender, FormClosedEventArgs e)
		{
			if (timer != null)
				timer.Stop();
			if (Exit != null)
				Exit(this, EventArgs.Empty);
		}

		[DllImport("user32.dll")]
		private static extern IntPtr SetParent(IntPtr child, IntPtr parent);

		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr window, int index, int value);

		[DllImport("user32.dll")]
		private static extern bool GetClientRect(IntPtr window, out Rectangle rect);
	}
}
