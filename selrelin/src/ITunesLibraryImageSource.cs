/*
 * Reads the iTunes library XML and builds a key/value table for each track. It keeps one track per
 * artist–album pair that has artwork, an .mp3 location and an existing local file.
 * ImageSource.init stores that list, and getImageStreamFromSource turns a picked table back into a
 * local path for ImageExtractor.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;

namespace selrelin
{
	internal class ITunesLibraryImageSource : ImageSource
	{
		ImageExtractor extractor;

		public ITunesLibraryImageSource()
		{
			extractor = new ImageExtractor();
		}

		override protected ArrayList getPotentialResources()
		{
			// Open up our library file.
			ArrayList ret = new ArrayList();
			String filename = iTunesHelper.getItunesMusicFolder() + "/iTunes Music Library.xml";
			XmlDocument doc = new XmlDocument();
			// Non-file URIs, such as the plist DTD reference, resolve to an empty stream rather
			// than being fetched.
			doc.XmlResolver = new DummyResolver();
			doc.Load(filename);

			// Suck in properties for media records.
			XmlNodeList nl = doc.SelectNodes("/plist/dict/dict/dict");

			ArrayList uniqueList = new ArrayList();

			foreach (XmlNode dictNode in nl)
			{
				XmlNodeList children = dictNode.ChildNodes;
				string currKey= null;
				
				Hashtable currHash = new Hashtable();
				for (int i=0; i<children.Count; i++)
				{
					string name = children.Item(i).Name;
					string val = children.Item(i).InnerText;

					if (name=="key")
					{
						currKey=val;
					}
					else
					{
						// Each non-key element stores its inner text under the preceding key, so
						// an empty true element still makes ContainsKey succeed.
						currHash[currKey] = val;
					}					
				}
				// Compilations are grouped under VA, so tracks of one compilation by different
				// artists count as one album.
				string artist = currHash.ContainsKey("Compilation")?"VA":(string)currHash["Artist"];
				string album = artist + " - " + currHash["Album"];

				string loc = (string)currHash["Location"];
				if (!uniqueList.Contains(album) && currHash.ContainsKey("Artwork Count")
					&& loc.EndsWith(".mp3") && File.Exists(iTunesHelper.getLocalFilename(loc)))
				{
					ret.Add(currHash );
					uniqueList.Add( album );
				}
			}
			return ret;
		}

		override protected Stream getImageStreamFromSource(object source)
		{
			Hashtable h = (Hashtable)source;
			string location = (string)h["Location"];

			string localFn = iTunesHelper.getLocalFilename( location );
			return extractor.getImageStream( localFn );
		}
	}
}
