/*
 * Runs the settings dialog: each setting is read once from one Settings instance into a control,
 * and the controls are laid out as label and control rows in a two-column table. OK copies every
 * control back into that instance and saves it. Cancel only closes the dialog, so edited values go
 * nowhere. Collection settings are shown as one entry per line and are trimmed on the way back.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using selrelin.Properties;

namespace selrelin
{
	/// <summary>
	/// The settings dialog: one control a setting; OK saves them, Cancel drops them.
	/// </summary>
	internal class SettingsForm : Form
	{
		/// <summary>
		/// Read while the constructor runs and written only by ok_Click.
		/// </summary>
		private Settings settings = new Settings();
		private TableLayoutPanel table = new TableLayoutPanel();
		/// <summary>
		/// The controls are internal so that tests can set them directly.
		/// </summary>
		internal NumericUpDown rows = new NumericUpDown();
		internal CheckBox stretch = new CheckBox();
		internal NumericUpDown refreshInterval = new NumericUpDown();
		internal ComboBox animator = new ComboBox();
		internal ComboBox imageSource = new ComboBox();
		internal TextBox directories = new TextBox();
		internal TextBox searchPatterns = new TextBox();
		internal CheckBox maxOneImagePerDirectory = new CheckBox();
		internal Button ok = new Button();
		internal Button cancel = new Button();

		public SettingsForm()
		{
			Text = "Album art screensaver settings";
			ClientSize = new System.Drawing.Size(460, 440);
			table.Dock = DockStyle.Fill;
			table.ColumnCount = 2;
			// The label column takes only the width it needs, and the control column takes the
			// rest.
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			Controls.Add(table);

			rows.Minimum = 1;
			// NumericUpDown throws when its value is below Minimum, so a stored 0 or a negative
			// count is shown as 1.
			rows.Value = Math.Max(1, settings.Rows);
			AddRow("Rows", rows);
			stretch.Checked = settings.Stretch;
			AddRow("Stretch covers", stretch);
			refreshInterval.Minimum = 1;
			refreshInterval.Maximum = 3600;
			// A stored interval below 1 is shown as 1, which keeps the value inside the 1 to 3600
			// range.
			refreshInterval.Value = Math.Max(1, settings.RefreshInterval);
			AddRow("Seconds between covers", refreshInterval);
			foreach (object type in Enum.GetValues(typeof(AnimatorType)))
				animator.Items.Add(type);
			// Any stored number other than the zoom value, such as 2, shows as flip.
			animator.SelectedItem = settings.Animator == (int) AnimatorType.ZoomAnimatorType
				? AnimatorType.ZoomAnimatorType : AnimatorType.FlipAnimatorType;
			AddRow("Animation", animator);
			foreach (object type in Enum.GetValues(typeof(ImageSourceType)))
				imageSource.Items.Add(type);
			// Only the two iTunes values are kept as they are; a stored 3 or any other number
			// shows as FileSystemScan.
			imageSource.SelectedItem = settings.ImageSource == (int) ImageSourceType.iTunes6
				|| settings.ImageSource == (int) ImageSourceType.iTunes7
				? (ImageSourceType) settings.ImageSource : ImageSourceType.FileSystemScan;
			AddRow("Image source", imageSource);
			directories.Lines = ToLines(settings.Directories);
			AddRow("Folders (one a line)", directories);
			searchPatterns.Lines = ToLines(settings.SearchPatterns);
			AddRow("Search patterns (one a line)", searchPatterns);
			maxOneImagePerDirectory.Checked = settings.MaxOneImagePerDirectory;
			AddRow("One image per folder", maxOneImagePerDirectory);

			ok.Text = "OK";
			ok.Click += new EventHandler(ok_Click);
			cancel.Text = "Cancel";
			cancel.Click += new EventHandler(cancel_Click);
			// The two buttons share one row, with OK in the label column and Cancel in the control
			// column.
			AddRow(ok, cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void AddRow(string label, Control control)
		{
			Label text = new Label();
			text.Text = label;
			text.AutoSize = true;
			// Text boxes hold one entry per line, so they become multiline with a vertical scroll
			// bar and a fixed height.
			if (control is TextBox)
			{
				((TextBox) control).Multiline = true;
				((TextBox) control).ScrollBars = ScrollBars.Vertical;
				control.Height = 90;
			}
			// A drop-down list admits only the listed enum values, so SelectedItem stays an enum
			// that ok_Click can cast to int.
			if (control is ComboBox)
				((ComboBox) control).DropDownStyle = ComboBoxStyle.DropDownList;
			control.Dock = DockStyle.Fill;
			AddRow(text, control);
		}

		private void AddRow(Control left, Control right)
		{
			// RowCount starts at 0 and serves as the next free row, so rows appear in call order.
			table.Controls.Add(left, 0, table.RowCount);
			table.Controls.Add(right, 1, table.RowCount);
			table.RowCount++;
		}

		private void ok_Click(object sender, EventArgs e)
		{
			settings.Rows = (int) rows.Value;
			settings.Stretch = stretch.Checked;
			settings.RefreshInterval = (int) refreshInterval.Value;
			// The selected item is a boxed enum, and unboxing it to int gives its numeric value.
			settings.Animator = (int) animator.SelectedItem;
			settings.ImageSource = (int) imageSource.SelectedItem;
			// New collections are assigned, as Mono saves a collection setting only then.
			settings.Directories = ToCollection(directories.Lines);
			settings.SearchPatterns = ToCollection(searchPatterns.Lines);
			settings.MaxOneImagePerDirectory = maxOneImagePerDirectory.Checked;
			// Save writes the values to the user settings store; a new Settings instance reads
			// them back.
			settings.Save();
			Close();
		}

		private void cancel_Click(object sender, EventArgs e)
		{
			// Closing without Save leaves the stored settings as they were.
			Close();
		}

		private static string[] ToLines(StringCollection collection)
		{
			// Copies the entries into an array in order, for the text box's Lines.
			string[] lines = new string[collection.Count];
			collection.CopyTo(lines, 0);
			return lines;
		}

		private static StringCollection ToCollection(string[] lines)
		{
			StringCollection collection = new StringCollection();
			// Each line is trimmed and blank lines are dropped: "  /music ", "" and "   " give
			// only "/music".
			foreach (string line in lines)
				if (line.Trim().Length > 0)
					collection.Add(line.Trim());
			return collection;
		}
	}
}
