using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Xml;

namespace selrelin
{
	internal class iTunesHelper
	{
		static string getItcPathInternal( string libId, string songId)
		{
			// The song id needs at least three characters, and each of the last three must be a
			// hex digit or int.Parse throws.
			char[] a = songId.ToCharArray();

			// Sort out directory info.
			string d3 = a[a.Length-3].ToString();
			string d4 = a[a.Length-2].ToString();
			string d5 = a[a.Length-1].ToString();

			string v1, v2, v3;
			// The last three hex digits, taken in reverse order, become two-digit decimal folder
			// names; an id ending "1AF" gives "15/10/01".
			int i1 = int.Parse(d5, System.Globalization.NumberStyles.HexNumber);
			v1 = i1.ToString("d2");
			int i2 = int.Parse(d4, System.Globalization.NumberStyles.HexNumber);
			v2 = i2.ToString("d2");
			int i3 = int.Parse(d3, System.Globalization.NumberStyles.HexNumber);
			v3 = i3.ToString("d2");

			return libId + "/" + v1 + "/" + v2 + "/" + v3 + "/" + libId + "-" + songId + ".itc";
		}
		public static string getItcPath( string libId, string songId)
		{
			string itcpath = getItcPathInternal(libId,songId);

			string itunesArtworkFolderRoot = getItunesMusicFolder() + "/Album Artwork";
			string itunesLocalFolder = itunesArtworkFolderRoot + "/Local";

			string testPath = itunesLocalFolder + "/" + itcpath;

			// Null means the library holds no local artwork file for this song.
			if (File.Exists(testPath)) return testPath; else return null;
		}

		/// <summary>
		/// Return the location of the iTunes music folder.
		/// </summary>
		/// <returns></returns>
		public static string getItunesMusicFolder()
		{
			// The path is joined with "/", which Windows file APIs accept alongside "\".
			return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "/itunes";
		}
		
		static void scanDownloadDir(IList list, string path)
		{
			string[] files = Directory.GetFiles( path , "*.itc");
			for (int i=0; i<files.Length;i++)
			{
				list.Add( files[i] );
			}

			string[] dirs = Directory.GetDirectories( path );
			for (int i=0; i<dirs.Length;i++)
			{
				scanDownloadDir( list, dirs[i] );
			}

		}

		/// <summary>
		/// Gets the current library id as used by the name of the .itc tile.
		/// </summary>
		/// <param name="doc"></param>
		/// <returns></returns>
		public static string getLibId(XmlDocument doc)
		{
			XmlNodeList nl = doc.SelectNodes("/plist/dict");
			Hashtable h = getProps(nl);

			return (string)h["Library Persistent ID"];
		}

		private static Hashtable getProps( XmlNodeList nodes )
		{
			Hashtable ret = new Hashtable();
			foreach (XmlNode dictNode in nodes)
			{
				XmlNodeList children = dictNode.ChildNodes;
				string currKey= null;
				
				for (int i=0; i<children.Count; i++)
				{
					string name = children.Item(i).Name;
					string val = children.Item(i).InnerText;

					// Only string values are kept; values of any other element type are ignored.
					if (name=="key")
					{
						currKey=val;
					} 
					else if (name=="string")
					{
						ret[currKey] = val;
					}					
				}
			}
			return ret;
		}

		public static string getLocalFilename( string fullPath )
		{
			// The fixed first 17 characters of the Location URL are dropped, and the %-escapes of
			// the remainder are decoded to give a local path; a "+" stays a plus sign.
			return Uri.UnescapeDataString( fullPath.Substring(17) );
		}

	}


}
