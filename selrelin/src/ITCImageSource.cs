using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace selrelin
{
	/// <summary>
	/// Reads the music player's .itc artwork cache files, where the image follows a header whose
	/// length the file gives.
	/// </summary>
	class ITCImageSource : ImageSource
	{
		private void scanArtworkDir(ArrayList list, string path)
		{
			// Files part
			foreach( string file in Directory.GetFiles(path, "*.itc")) 
			{
				list.Add(file);
			}

			// Recurse directories
			string[] subdirs = Directory.GetDirectories(path);
			for(int i=0; i < subdirs.Length; i++)
			{
				// A folder the user may not read is passed over, and the scan goes on.
				try
				{
					scanArtworkDir(list, subdirs[i]);
				}
				catch (UnauthorizedAccessException e)
				{
					Console.WriteLine(e.Message);
				}
			}
			
		}

		public Stream getImageDataStreamFromItcFile(string fileName)
		{
			byte[] buffer;

			using( FileStream itcIn = File.OpenRead(fileName) )
			{
				buffer = new Byte[itcIn.Length];
        
				int bytesToRead = buffer.Length;
				int bufPos = 0;
        
				// Read may return fewer bytes than asked for, so the loop continues until the
				// whole file is in memory.
				while( bytesToRead > 0)
				{       
					int n = itcIn.Read(buffer, bufPos, bytesToRead);
        
					if (n <= 0)
					{
						throw new EndOfStreamException(
							String.Format("End of stream reached with {0} bytes left to read", bytesToRead));        
					}            

					bytesToRead	-=	n;
					bufPos		+=	n;	
				}
			}

			// The header is the "itch" block, whose length is the file's first big-endian int, and
			// the "item" block's own header, whose length stands 8 bytes into that block. A file
			// too short for them throws.
			int itemStart				= IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
			int sizeOfITLPHeaderSegment	= itemStart + IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, itemStart + 8));
        
			// Copy out only image data
			byte[] imageDataBuffer = new Byte[buffer.Length - sizeOfITLPHeaderSegment];
			Array.Copy(buffer, sizeOfITLPHeaderSegment, imageDataBuffer, 0, imageDataBuffer.Length);
        
			MemoryStream imageStream = new MemoryStream(imageDataBuffer);
			return imageStream;
		}	
		
		protected override ArrayList getPotentialResources()
		{
			// Define path to artwork
			string itunesArtworkDirPath = iTunesHelper.getItunesMusicFolder() + @"/Album Artwork/";
			
			// Collect files for iTunes artwork .itc
			ArrayList itcFiles = new ArrayList();	// For *.itc image files
			scanArtworkDir(itcFiles, itunesArtworkDirPath);

			return itcFiles;
		}

		protected override Stream getImageStreamFromSource(object source)
		{
			string source_file = (string)source;
			return (getImageDataStreamFromItcFile(source_file));
		}

	}
}
