// Stand-in for the Orthogonal.NTag tag library, which no registry serves: only the members that
// selrelin's ImageExtractor calls. TagLibSharp reads the tags; each embedded picture becomes a
// PictureFrame.
using System.Collections.Generic;

namespace Orthogonal.NTag
{
	public interface IMetaFrame
	{
	}

	public class PictureFrame : IMetaFrame
	{
		public byte[] ImageBytes;
	}

	public class FrameList
	{
		List<IMetaFrame> frames = new List<IMetaFrame>();

		public void Add(IMetaFrame frame)
		{
			frames.Add(frame);
		}

		public IMetaFrame[] GetFrames()
		{
			return frames.ToArray();
		}
	}

	public class MetaTag
	{
		public FrameList Frames = new FrameList();
	}

	public class ParseResults
	{
		public MetaTag Tag = new MetaTag();
	}

	public interface ITagProcessor
	{
		ParseResults OpenParse(string fileName, bool writable);
	}

	class TagLibProcessor : ITagProcessor
	{
		public ParseResults OpenParse(string fileName, bool writable)
		{
			ParseResults results = new ParseResults();
			using (TagLib.File file = TagLib.File.Create(fileName, TagLib.ReadStyle.None))
			{
				foreach (TagLib.IPicture picture in file.Tag.Pictures)
					results.Tag.Frames.Add(new PictureFrame { ImageBytes = picture.Data.Data });
			}
			return results;
		}
	}

	public class ProcessorManager
	{
		ITagProcessor processor;

		public void Startup()
		{
			processor = new TagLibProcessor();
		}

		public ITagProcessor GetProcessorForFile(string fileName)
		{
			return processor;
		}
	}
}
