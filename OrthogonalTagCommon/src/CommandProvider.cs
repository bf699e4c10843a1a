/*
 * Lets tool strip items carry a command name and resource keys as extra designer properties, kept
 * per item in a dictionary. Setting any non-empty value on an item registers it and hooks its
 * Click, so a click on any registered item raises the one Command event with that item's command
 * name. ApplyResources later fills text, tooltips and icons from a ResourceManager, while
 * SetEnabled, SetChecked and SetButtonSize walk every registered item. SizableToolButton rebuilds
 * its bitmap from its icon whenever the icon or the size changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Orthogonal.TagCommon {
	/// <summary>
	/// The value is the edge of a tool button's icon in pixels.
	/// </summary>
	public enum ToolButtonSize {
		Small = 16,
		Large = 32
		}
	
	public delegate void CommandEventHandler(object sender, CommandEventArgs e);
	
	public class CommandEventArgs : EventArgs {
		string commandName;
		public CommandEventArgs(string commandName) {
			this.commandName = commandName;
			}
		public string CommandName { get { return commandName; } }
		}
	
	public class SizableToolButton : ToolStripButton {
		private Icon icon;
		[Browsable(false)]
		public Icon Icon {
			get { return icon; }
			set { icon = value; ApplyImage(); }
			}
		private ToolButtonSize buttonSize = ToolButtonSize.Small;
		[Browsable(false)]
		public ToolButtonSize ButtonSize {
			get { return buttonSize; }
			set { buttonSize = value; ApplyImage(); }
			}
		/// <summary>
		/// Both setters call this, so Icon and ButtonSize may be set in either order and the image
		/// always matches the latest pair; a null icon clears the image.
		/// </summary>
		void ApplyImage() {
			if (icon == null) {
				this.Image = null;
				return;
				}
			// The enum value is the pixel edge, e.g. Large casts to 32 and the icon is scaled to
			// 32x32.
			int sz = (int) buttonSize;
			// ToBitmap makes a new Bitmap, so the scaled icon can be disposed once it has been
			// converted.
			using (Icon sized = new Icon(icon, sz, sz))
				this.Image = sized.ToBitmap();
			}
	} // SizableToolButton
	
	#region CommandProvider
	
	[ProvideProperty("CommandName", typeof(ToolStripItem))]
	[ProvideProperty("TextKey", typeof(ToolStripItem))]
	
	// flyout menu entry
	[ProvideProperty("MenuIconKey", typeof(ToolStripMenuItem))]
	
	// toolbar button
	[ProvideProperty("ButtonIconKey", typeof(ToolStripButton))]
	[ProvideProperty("ButtonTipKey", typeof(ToolStripButton))]
	
	[ToolboxItemFilter ("System.Windows.Forms")]
	public sealed class CommandProvider : Component, IExtenderProvider {
		public event CommandEventHandler Command;
		
		/// <summary>
		/// Per-item settings; the keys are names looked up in the ResourceManager given to
		/// ApplyResources.
		/// </summary>
		class CtlInfo {
			public bool eventsWired = false;
			public string commandName;
			public string textKey;
			public string menuIconKey;
			public string buttonIconKey;
			public string buttonTipKey;
			}
		
		/// <summary>
		/// Keyed by the item instance itself; only items that received a non-empty setter value
		/// appear here.
		/// </summary>
		Dictionary<object, CtlInfo> map;
		
		public CommandProvider() {
			map = new Dictionary<object,CtlInfo>();
			}

		/// <summary>
		/// Every ToolStripItem qualifies, but the ProvideProperty attributes limit the icon and tip
		/// keys to menu items and buttons.
		/// </summary>
		public bool CanExtend(object extendee) {
			return extendee is ToolStripItem;
			}
		
		/// <summary>
		/// Items never registered report null, the same as a registered item without this value.
		/// </summary>
		public string GetCommandName(object ctl) {
			if (!map.ContainsKey(ctl))
				return null;
			return map[ctl].commandName;
			}
		
		public void SetCommandName(object ctl, string commandName) {
			// Null or empty values are ignored, so they neither register the item nor clear an
			// earlier value.
			if (String.IsNullOrEmpty(commandName))
				return;
			
			CtlInfo info = FindOrMakeInfo(ctl);
			
			info.commandName = commandName;
			}

		public string GetTextKey(object ctl) {
			if (!map.ContainsKey(ctl))
				return null;
			return map[ctl].textKey;
			}
		
		public void SetTextKey(object ctl, string textKey) {
			if (String.IsNullOrEmpty(textKey))
				return;
			
			CtlInfo info = FindOrMakeInfo(ctl);
			
			info.textKey = textKey;
			}

		public string GetMenuIconKey(object ctl) {
			if (!map.ContainsKey(ctl))
				return null;
			return map[ctl].menuIconKey;
			}
		
		public void SetMenuIconKey(object ctl, string menuIconKey) {
			if (String.IsNullOrEmpty(menuIconKey))
				return;
			
			CtlInfo info = FindOrMakeInfo(ctl);
			
			info.menuIconKey = menuIconKey;
			}

		public string GetButtonIconKey(object ctl) {
			if (!map.ContainsKey(ctl))
				return null;
			return map[ctl].buttonIconKey;
			}
		
		public void SetButtonIconKey(object ctl, string buttonIconKey) {
			if (String.IsNullOrEmpty(buttonIconKey))
				return;
			
			CtlInfo info = FindOrMakeInfo(ctl);
			
			info.buttonIconKey = buttonIconKey;
			}

		public string GetButtonTipKey(object ctl) {
			if (!map.ContainsKey(ctl))
				return null;
			return map[ctl].buttonTipKey;
			}
		
		public void SetButtonTipKey(object ctl, string buttonTipKey) {
			if (String.IsNullOrEmpty(buttonTipKey))
				return;
			
			CtlInfo info = FindOrMakeInfo(ctl);
			
			info.buttonTipKey = buttonTipKey;
			}

		void CommandProvider_Click(object sender, EventArgs e) {
			// The sender is always in the map, because this handler is attached only after the
			// item is added; the command name may still be null if only resource keys were set.
			CtlInfo info = map[sender];
			if (Command != null) {
				Command(sender, new CommandEventArgs(info.commandName));
				}
			}
	
		/// <summary>
		/// The Click handler is attached once, when the item is first added, so repeated setters
		/// never raise Command twice per click. The cast throws for anything that is not a
		/// ToolStripItem.
		/// </summary>
		CtlInfo FindOrMakeInfo(object ctl) {
			CtlInfo info = null;
			if (map.ContainsKey(ctl)) {
				info = map[ctl];
				}
			else {
				info = new CtlInfo();
				map.Add(ctl, info);
				((ToolStripItem) ctl).Click += CommandProvider_Click;
				info.eventsWired = true;
				}
			return info;
			}

		/// <summary>
		/// Only menu items and SizableToolButtons change; a plain ToolStripButton with the same
		/// command name is left as it is.
		/// </summary>
		public void SetEnabled(string commandName, bool enabled) {
			foreach (KeyValuePair<object,CtlInfo> kvp in map) {
				if (kvp.Value.commandName == commandName) {
					if (kvp.Key is ToolStripMenuItem)
						((ToolStripMenuItem) kvp.Key).Enabled = enabled;
					if (kvp.Key is SizableToolButton)	
						((SizableToolButton) kvp.Key).Enabled = enabled;
					}
				}
			}
			
		/// <summary>
		/// Only menu items take the check mark; buttons with the same command name are unaffected.
		/// </summary>
		public void SetChecked(string commandName, bool checkOn) {
			foreach (KeyValuePair<object,CtlInfo> kvp in map) {
				if (kvp.Value.commandName == commandName && kvp.Key is ToolStripMenuItem) {
					((ToolStripMenuItem) kvp.Key).Checked = checkOn;
					}
				}
			}

		/// <summary>
		/// A missing string or icon leaves the item's current text or image. A resource that is not
		/// an Icon makes the cast throw.
		/// </summary>
		public void ApplyResources(ResourceManager resman) {
			foreach (KeyValuePair<object,CtlInfo> kvp in map) {
				if (kvp.Key is ToolStripMenuItem) {
					if (!String.IsNullOrEmpty(kvp.Value.textKey)) {
						string s = resman.GetString(kvp.Value.textKey);
						if (s != null)
							((ToolStripMenuItem) kvp.Key).Text = s;
						}
					if (!String.IsNullOrEmpty(kvp.Value.menuIconKey)) {
						Icon icon = (Icon) resman.GetObject(kvp.Value.menuIconKey);
						if (icon != null)
							using (Icon sized = new Icon(icon, 16, 16))
								((ToolStripMenuItem) kvp.Key).Image = sized.ToBitmap();
						}						
					}
				if (kvp.Key is SizableToolButton) {
					if (!String.IsNullOrEmpty(kvp.Value.buttonTipKey)) {
						string s = resman.GetString(kvp.Value.buttonTipKey);
						if (s != null)
							((SizableToolButton) kvp.Key).ToolTipText = s;
						}
					if (!String.IsNullOrEmpty(kvp.Value.buttonIconKey)) {
						Icon icon = (Icon) resman.GetObject(kvp.Value.buttonIconKey);
						if (icon != null)
							((SizableToolButton) kvp.Key).Icon = icon;
						}
					}
				}
			}
			
		/// <summary>
		/// Resizes every registered SizableToolButton by re-running its image scaling.
		/// </summary>
		public void SetButtonSize(ToolButtonSize buttonSize) {
			foreach (KeyValuePair<object,CtlInfo> kvp in map) {
				if (kvp.Key is SizableToolButton) {
					((SizableToolButton) kvp.Key).ButtonSize = buttonSize;
					}
				}
			}
	} // CommandProvider
	#endregion

	
} // ns
