namespace selrelin
{
	/// <summary>
	/// Enumeration of all the different types of animators
	/// </summary>
	public enum AnimatorType
	{
		FlipAnimatorType,
		ZoomAnimatorType
	}

	/// <summary>
	/// Enumeratio of all the different types of image sources.
	/// </summary>
	public enum ImageSourceType
	{
		iTunes6 = 1,
		iTunes7,
		FileSystemScan
	}
}
