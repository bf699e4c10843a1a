namespace Screensavers
{
	/// <summary>
	/// How the screensaver uses the available screens.
	/// </summary>
	public enum FullscreenMode
	{
		SingleWindow,
		MultipleWindows
	}

	/// <summary>
	/// The mode the screensaver was started in.
	/// </summary>
	public enum ScreensaverMode
	{
		Settings,
		Preview,
		Normal,
		Windowed
	}
}
