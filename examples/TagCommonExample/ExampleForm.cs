/*
 * Builds a window whose File menu items and toolbar buttons share command names through one
 * CommandProvider, so one click handler serves both. The provider's Command event routes every
 * click to OnCommand, which saves or loads ExampleOptions as XML, switches the toolbar between
 * small and large buttons, or closes the window. Texts, tips and icons come from a resource set
 * that is applied once, after every item has its keys. The Load command stays disabled until an
 * options file exists.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Orthogonal.TagCommon;

namespace TagCommonExample {
	/// <summary>
	/// Options shown in the property grid under their short names, and saved and read back with
	/// XmlCustomSerializer.
	/// </summary>
	public class ExampleOptions : OptionTypeDescriptor {
		/// <summary>
		/// Written as an XML attribute and shown in the property grid as "Title".
		/// </summary>
		[XmlAttribute, ShortName("Title")]
		public string WindowTitle { get; set; } = "Example";
		[XmlElement, ShortName("Volume")]
		public double Volume { get; set; } = 0.5;
		[XmlElement, ShortName("Recent files")]
		public string[] RecentFiles { get; set; } = new string[] { "first.mp3", "second.mp3" };
		}

	/// <summary>
	/// A host of the components: menu items and tool buttons wired through one CommandProvider.
	/// </summary>
	public class ExampleForm : Form {
		public CommandProvider Commands = new CommandProvider();
		public ToolStrip Tools = new ToolStrip();
		public PropertyGrid Grid = new PropertyGrid();
		public ExampleOptions Options = new ExampleOptions();
		/// <summary>
		/// The file sits in the per-user application data folder; the field is public, and the
		/// tests point it at their own folder.
		/// </summary>
		public string OptionsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TagCommonExample.xml");
		ToolButtonSize buttonSize = ToolButtonSize.Small;

		public ExampleForm() {
			Text = "Orthogonal.TagCommon example";
			ClientSize = new System.Drawing.Size(480, 360);
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			menu.Items.Add(file);
			// Each call adds one button, so the toolbar holds save, load and large at indexes 0, 1
			// and 2, in this order.
			AddCommand(file, "save", "SaveText", "SaveTip");
			AddCommand(file, "load", "LoadText", "LoadTip");
			AddCommand(file, "large", "LargeText", "LargeTip");
			// Exit gets a menu item only, with no button and no icon key.
			ToolStripMenuItem exit = new ToolStripMenuItem("exit");
			Commands.SetCommandName(exit, "exit");
			Commands.SetTextKey(exit, "ExitText");
			file.DropDownItems.Add(exit);

			Grid.Dock = DockStyle.Fill;
			Grid.SelectedObject = Options;
			Controls.Add(Grid);
			// WinForms docks controls in reverse order of addition, so the menu and toolbar take
			// the top before the grid fills the rest.
			Controls.Add(Tools);
			Controls.Add(menu);
			MainMenuStrip = menu;

			Commands.Command += new CommandEventHandler(OnCommand);
			// Runs after every text, icon and tip key above has been set.
			Commands.ApplyResources(new ResourceManager("TagCommonExample.Resources", typeof(ExampleForm).Assembly, typeof(ResXResourceSet)));
			// Saving enables it later.
			Commands.SetEnabled("load", File.Exists(OptionsFile));
			}

		void AddCommand(ToolStripMenuItem menu, string name, string textKey, string tipKey) {
			ToolStripMenuItem item = new ToolStripMenuItem(name);
			Commands.SetCommandName(item, name);
			Commands.SetTextKey(item, textKey);
			Commands.SetMenuIconKey(item, "Disc");
			menu.DropDownItems.Add(item);

			SizableToolButton button = new SizableToolButton();
			// With no scaling, the button shows its image at the image's own size, 16 or 32 pixels
			// as the tests check.
			button.ImageScaling = ToolStripItemImageScaling.None;
			Commands.SetCommandName(button, name);
			Commands.SetButtonIconKey(button, "Disc");
			Commands.SetButtonTipKey(button, tipKey);
			Tools.Items.Add(button);
			}

		void OnCommand(object sender, CommandEventArgs e) {
			switch (e.CommandName) {
				case "save":
					// The using block closes the file before a later load reads it.
					using (XmlWriter writer = XmlWriter.Create(OptionsFile, new XmlWriterSettings { Indent = true }))
						XmlCustomSerializer.Serialize(Options, writer);
					Commands.SetEnabled("load", true);
					break;
				case "load":
					// Deserializing yields a new object, so the grid has to be pointed at it
					// again.
					Options = (ExampleOptions) XmlCustomSerializer.Deserialize(OptionsFile);
					Grid.SelectedObject = Options;
					break;
				case "large":
					// Toggles the size: Small becomes Large and Large becomes Small.
					buttonSize = buttonSize == ToolButtonSize.Small ? ToolButtonSize.Large : ToolButtonSize.Small;
					Commands.SetButtonSize(buttonSize);
					Commands.SetChecked("large", buttonSize == ToolButtonSize.Large);
					break;
				case "exit":
					Close();
					break;
				}
			}

		[STAThread]
		static void Main() {
			Application.Run(new ExampleForm());
			}
		}
}
