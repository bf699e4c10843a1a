using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace selrelin
{
	/// <summary>
	/// Collects cover images from picture files and from tagged .mp3 and .wma files found under the
	/// configured folders.
	/// </summary>
	class FileSystemImageSource : ImageSource
	{
		private ICollection paths;
		private ImageExtractor extractor;

		private StringCollection searchPatterns;
		private bool useMaxOneImagePerDir;


		public FileSystemImageSource(ICollection paths, StringCollection patterns, bool useMaxOneImagePerDir)
		{
			this.paths = paths;
			extractor  = new ImageExtractor();
			this.useMaxOneImagePerDir = useMaxOneImagePerDir;
			searchPatterns = patterns;
		}

		

		/// <summary>
		/// Paths that are not existing directories are skipped without an error, so an empty or
		/// stale path list gives an empty result.
		/// </summary>
		protected override ArrayList getPotentialResources()
		{
			ArrayList coverFiles = new ArrayList();
		
			foreach(string path in paths)
			{
				if( Directory.Exists(path) )
				{
					scanDirs(coverFiles, path);
				}			
			}

			return coverFiles;
		}

		protected override Stream getImageStreamFromSource(object source)
		{
			string source_file = (string)source;

			Stream imageStream = null;

			// First check if it is a mp3 with img - no need to do this for other types
			if( source_file.ToLower().EndsWith(".mp3") || source_file.ToLower().EndsWith(".wma"))
			{
				imageStream	= extractor.getImageStream(source_file);
			}
			
			// Else just lookup in file sytem
			if( imageStream == null )
			{
				imageStream = File.OpenRead(source_file);				
			}

			return (imageStream);

		}

		private void scanDirs(ArrayList coverFiles, string path)
		{
			int	imgCnt	= 0;
			
			// Scan files in dir
			foreach( string typePattern in searchPatterns )
			{
				foreach( string file in Directory.GetFiles(path, typePattern) )
				{
					coverFiles.Add(file);
					imgCnt++;
				
					// Since imgCnt was just incremented, this breaks after the first match
					// whenever one image per folder is wanted. The outer check then stops trying
					// the remaining patterns.
					if(useMaxOneImagePerDir && imgCnt > 0)
					{
						break;
					}
				}

				if(useMaxOneImagePerDir && imgCnt > 0)
				{
					break;
				}
			}
			
				
			// Recurse in to sub-dirs
			{
				string[] subdirs = Directory.GetDirectories(path);
			
				for(int i=0;i<subdirs.Length;i+=1)
				{
					// A folder the user may not read is passed over, and the scan goes on.
					try
					{
						scanDirs(coverFiles, subdirs[i]);
					}
					catch (UnauthorizedAccessException e)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
		}


	}
}
