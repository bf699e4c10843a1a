/*
 * xUnit tests of the TagCommon components, run through ExampleForm and by direct use. They cover
 * CommandProvider wiring of menus and buttons, SizableToolButton images, saving and loading
 * options, short display names in property descriptors, applying resources, and an
 * XmlCustomSerializer round trip under a non-invariant culture. Every file a test writes goes
 * under a Sandbox folder.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Orthogonal.TagCommon;
using TagCommonExample;
using Xunit;

namespace Tests {
	/// <summary>
	/// Nested in SerializedSample through the XmlParent property, which exercises writing a child
	/// object.
	/// </summary>
	public class SerializedChild {
		[XmlAttribute]
		public int Depth { get; set; }
		[XmlElement]
		public DateTime When { get; set; }
		}

	public class SerializedSample {
		[XmlAttribute]
		public double Ratio { get; set; }
		[XmlElement]
		public string[] Names { get; set; }
		[XmlParent]
		public SerializedChild Child { get; set; }
		/// <summary>
		/// Has no XML attribute, so the serializer is expected to skip it on write and leave it
		/// null on read.
		/// </summary>
		public string Unmarked { get; set; }
		}

	public class ComponentTests {
		static ExampleForm MakeExample() {
			ExampleForm form = new ExampleForm();
			// The options file is redirected into the sandbox and deleted, so each test starts
			// with Load disabled.
			form.OptionsFile = Path.Combine(Sandbox.Folder("example"), "options.xml");
			File.Delete(form.OptionsFile);
			return form;
			}

		static ToolStripMenuItem MenuItem(ExampleForm form, string text) {
			// The first menu is File; items are matched by the text taken from the resources, such
			// as "&Save options".
			foreach (ToolStripMenuItem item in ((ToolStripMenuItem) form.MainMenuStrip.Items[0]).DropDownItems)
				if (item.Text == text)
					return item;
			// Returns null when no item matches, so the test fails at its first use of the item.
			return null;
			}

		[Fact]
		public void CommandProviderWiresTheExampleMenuAndButtons() {
			ExampleForm form = MakeExample();
			string command = null;
			// This handler records the last command name raised, next to the form's own handler.
			form.Commands.Command += delegate(object sender, CommandEventArgs e) { command = e.CommandName; };
			ToolStripMenuItem save = MenuItem(form, "&Save options");
			ToolStripMenuItem load = MenuItem(form, "&Load options");
			Assert.NotNull(save.Image);
			// Toolbar index 0 is the save button, whose tip comes from the resources.
			Assert.Equal("Save the options to a file", form.Tools.Items[0].ToolTipText);
			Assert.False(load.Enabled);

			// Clicking the save button writes the file and enables load on both its menu item and
			// its button.
			form.Tools.Items[0].PerformClick();
			Assert.Equal("save", command);
			Assert.True(load.Enabled);
			Assert.True(form.Tools.Items[1].Enabled);
			MenuItem(form, "L&arge buttons").PerformClick();
			Assert.Equal("large", command);
			// The large command checks its menu item.
			Assert.True(MenuItem(form, "L&arge buttons").Checked);
			}

		[Fact]
		public void SizableToolButtonImageFollowsTheButtonSize() {
			ExampleForm form = MakeExample();
			// Index 2 is the large button; each click toggles the size, 16 to 32 and back to 16.
			ToolStripItem button = form.Tools.Items[2];
			Assert.Equal(new Size(16, 16), button.Image.Size);
			button.PerformClick();
			Assert.Equal(new Size(32, 32), button.Image.Size);
			button.PerformClick();
			Assert.Equal(new Size(16, 16), button.Image.Size);
			}

		[Fact]
		public void ExampleSavesAndReadsBackItsOptions() {
			ExampleForm form = MakeExample();
			form.Options.WindowTitle = "Saved";
			// A null array element must survive the round trip.
			form.Options.RecentFiles = new string[] { "a.mp3", null };
			form.Tools.Items[0].PerformClick();
			// Changed after saving, so the assertions prove that load replaced the object.
			form.Options.WindowTitle = "Changed";
			form.Tools.Items[1].PerformClick();
			Assert.Equal("Saved", form.Options.WindowTitle);
			Assert.Equal(new string[] { "a.mp3", null }, form.Options.RecentFiles);
			// Load must point the grid at the new object.
			Assert.Same(form.Options, form.Grid.SelectedObject);
			}

		[Fact]
		public void OptionsShowUnderTheirShortNames() {
			ExampleOptions options = new ExampleOptions();
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(options);
			Assert.Equal("Title", props["WindowTitle"].DisplayName);
			// The name comes from ShortName, and SetValue and GetValue go through the real
			// property.
			Assert.IsType<OptionPropertyDescriptor>(props["WindowTitle"]);
			props["Volume"].SetValue(options, 0.25);
			Assert.Equal(0.25, options.Volume);
			Assert.Equal(0.25, props["Volume"].GetValue(options));
			}

		[Fact]
		public void EmptyKeysAreIgnoredAndOnlyMenuItemsAreChecked() {
			CommandProvider commands = new CommandProvider();
			ToolStripMenuItem item = new ToolStripMenuItem();
			SizableToolButton button = new SizableToolButton();
			// An empty key is stored as no key, so the getter returns null.
			commands.SetTextKey(item, "");
			Assert.Null(commands.GetTextKey(item));
			commands.SetCommandName(item, "play");
			// A null name is ignored: the item keeps "play", as the next assertion checks.
			commands.SetCommandName(item, null);
			commands.SetCommandName(button, "play");
			Assert.Equal("play", commands.GetCommandName(item));

			// SetChecked affects menu items only, while SetEnabled affects every item bound to the
			// name.
			commands.SetChecked("play", true);
			Assert.True(item.Checked);
			Assert.False(button.Checked);
			commands.SetEnabled("play", false);
			Assert.False(item.Enabled);
			Assert.False(button.Enabled);
			}

		[Fact]
		public void MissingResourceKeepsTheCurrentText() {
			string dir = Sandbox.Folder("resources");
			// The resource file holds a string and an icon but has no entry for "Missing".
			using (ResourceWriter writer = new ResourceWriter(Path.Combine(dir, "Strings.resources"))) {
				writer.AddResource("Known", "From resources");
				writer.AddResource("Icon", SystemIcons.Application);
				}
			ResourceManager resman = ResourceManager.CreateFileBasedResourceManager("Strings", dir, null);
			CommandProvider commands = new CommandProvider();
			ToolStripMenuItem known = new ToolStripMenuItem("old");
			ToolStripMenuItem missing = new ToolStripMenuItem("old");
			SizableToolButton button = new SizableToolButton();
			commands.SetTextKey(known, "Known");
			commands.SetTextKey(missing, "Missing");
			commands.SetButtonIconKey(button, "Icon");
			commands.ApplyResources(resman);
			// Releases the file-based resource set once the resources are applied.
			resman.ReleaseAllResources();
			Assert.Equal("From resources", known.Text);
			// A key with no resource leaves the text it had.
			Assert.Equal("old", missing.Text);
			Assert.NotNull(button.Image);
			}

		[Fact]
		public void SerializerWritesAndReadsEveryKindOfPropertyInTheInvariantCulture() {
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German culture writes 1.5 as "1,5", so finding "1.5" in the XML shows the invariant
			// culture is used.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try {
				SerializedSample sample = new SerializedSample();
				sample.Ratio = 1.5;
				sample.Names = new string[] { "x", null, "" };
				sample.Child = new SerializedChild();
				sample.Child.Depth = 2;
				sample.Child.When = new DateTime(2020, 3, 4, 5, 6, 7);
				sample.Unmarked = "skipped";
				string file = Path.Combine(Sandbox.Folder("xml"), "sample.xml");
				using (XmlWriter writer = XmlWriter.Create(file))
					XmlCustomSerializer.Serialize(sample, writer);
				string xml = File.ReadAllText(file);
				Assert.Contains("<SerializedSample Ratio=\"1.5\">", xml);
				// A null entry is written with its index and a null flag, which keeps it apart
				// from the empty string.
				Assert.Contains("<item index=\"1\" null=\"True\" />", xml);
				Assert.DoesNotContain("skipped", xml);

				SerializedSample back = (SerializedSample) XmlCustomSerializer.Deserialize(file);
				Assert.Equal(1.5, back.Ratio);
				Assert.Equal(new string[] { "x", null, "" }, back.Names);
				Assert.Equal(2, back.Child.Depth);
				Assert.Equal(sample.Child.When, back.Child.When);
				Assert.Null(back.Unmarked);
				}
			finally {
				// Restores the thread's culture even when an assertion fails.
				Thread.CurrentThread.CurrentCulture = culture;
				}
			}
		}
}
