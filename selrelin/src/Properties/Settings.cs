using System.Collections.Specialized;
using System.Configuration;

namespace selrelin.Properties
{
	/// <summary>
	/// The saver's user settings, read by the saver at start and written by the settings dialog.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		[UserScopedSetting]
		[DefaultSettingValue("3")]
		public int Rows
		{
			get { return (int) this["Rows"]; }
			set { this["Rows"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool Stretch
		{
			get { return (bool) this["Stretch"]; }
			set { this["Stretch"] = value; }
		}

		/// <summary>
		/// Seconds between two swapped tiles.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("5")]
		public int RefreshInterval
		{
			get { return (int) this["RefreshInterval"]; }
			set { this["RefreshInterval"] = value; }
		}

		/// <summary>
		/// Numbered as ImageSourceType: 1 the music library, 2 the artwork cache, anything else folders.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("3")]
		public int ImageSource
		{
			get { return (int) this["ImageSource"]; }
			set { this["ImageSource"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("<ArrayOfString />")]
		public StringCollection Directories
		{
			get { return (StringCollection) this["Directories"]; }
			set { this["Directories"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("<ArrayOfString><string>*.jpg</string><string>*.jpeg</string><string>*.png</string>"
			+ "<string>*.gif</string><string>*.bmp</string><string>*.mp3</string><string>*.wma</string></ArrayOfString>")]
		public StringCollection SearchPatterns
		{
			get { return (StringCollection) this["SearchPatterns"]; }
			set { this["SearchPatterns"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool MaxOneImagePerDirectory
		{
			get { return (bool) this["MaxOneImagePerDirectory"]; }
			set { this["MaxOneImagePerDirectory"] = value; }
		}

		/// <summary>
		/// Numbered as AnimatorType: 0 flip, 1 zoom.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int Animator
		{
			get { return (int) this["Animator"]; }
			set { this["Animator"] = value; }
		}
	}
}
