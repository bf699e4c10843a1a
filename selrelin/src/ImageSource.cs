/*
 * Draws random resources without replacement from the list a subclass supplies.
 */
using System;
using System.Collections;
using System.IO;

namespace selrelin
{
	public abstract class ImageSource
	{
		ArrayList sources;
		Random random;

		public void init()
		{
			sources = getPotentialResources();
			random = new Random();
		}

		abstract protected ArrayList getPotentialResources();
		abstract protected Stream getImageStreamFromSource(object resource);

		public Stream getImageStream()
		{
			Stream stream = null;

			// A pick is removed whether it gives a stream, returns null or throws, so the loop
			// ends and returns null once the list is empty.
			while (stream==null && sources.Count>0)
			{
				int i = random.Next(sources.Count);
				try
				{
					stream = getImageStreamFromSource( sources[i] );
				}
				catch (Exception ee)
				{
					Console.WriteLine(ee.Message );
				}
				sources.RemoveAt( i );
			}

			return stream;
		}
	}
}
