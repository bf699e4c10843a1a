/*
 * Starts an NTag ProcessorManager once in the constructor. It then reads a file's tag and returns
 * the first picture frame as a memory stream, or null when there is none.
 */
using System;
using System.IO;
using Orthogonal.NTag;

namespace selrelin
{
	internal class ImageExtractor
	{
		ProcessorManager tagman;

		public ImageExtractor()
		{
			tagman = new ProcessorManager();
			tagman.Startup();
		}

		public Stream getImageStream( String fileName )
		{
			Stream ret = null;


			ITagProcessor proc = tagman.GetProcessorForFile(fileName);

			ParseResults results;
	
			results = proc.OpenParse(fileName, false);	
			
				foreach ( IMetaFrame frame in results.Tag.Frames.GetFrames() )
				{
							if (frame is PictureFrame)
							{
								PictureFrame pic = (PictureFrame) frame;
					
								ret = new MemoryStream( pic.ImageBytes );
								break;
							}
				}


			return ret;
		}
	}
}
