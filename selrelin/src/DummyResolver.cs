using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Text;

namespace selrelin
{
	/// <summary>
	/// Resolves local files as usual; any other external resource
	/// resolves to an empty stream instead of being fetched from the web.
	/// </summary>
	internal class DummyResolver : XmlUrlResolver
	{
		public override ICredentials Credentials 
		{
			set 
			{
				throw new Exception("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// Only file URIs are loaded the usual way; every other URI gets an empty stream.
		/// </summary>
		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
		{
			if (absoluteUri.IsFile)
			{
				return base.GetEntity(absoluteUri, role, ofObjectToReturn);
			}
			else
			{
				return new MemoryStream(Encoding.Default.GetBytes(""));
			}
		}
	}
}
