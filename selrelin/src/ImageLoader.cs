using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace selrelin
{
	/// <summary>
	/// Exception that is thrown when no images are found by the ImageLoader.
	/// </summary>
	public class NoImagesFoundException : Exception
	{
		public NoImagesFoundException() : base("No images found") {}
	}

	/// <summary>
	/// Loads images. This class will initialize and uses a collection of ImageSources in a round-robin fashion to find new
	/// images to use. The reason for using more than one source of images is to be able to use differet ways of finding images.
	/// For instance, one could search the entire hard disk, and also fetch images from iTunes Music Store.
	/// </summary>
	public class ImageLoader
	{
		ArrayList sources;
		ArrayList usedImages;
		Hashtable loadedImages;
		Random random;
		int xSize;
		int ySize;

		Thread initializer;

		/// <summary>
		/// Creates a new ImageLoader that gets images all from the same source.
		/// </summary>
		/// <param name="xSize">Target width of images</param>
		/// <param name="ySize">Target height of images</param>
		/// <param name="source">Source of the images</param>
		public ImageLoader(int xSize,int ySize,ImageSource source) {
			this.xSize = xSize;
			this.ySize = ySize;
			this.random = new Random();
			this.sources = new ArrayList();
			this.loadedImages = new Hashtable();
			this.usedImages = new ArrayList();

			sources.Add(source);
			initializer = new Thread(new ThreadStart(initSources));
			initializer.Start();
		}

		/// <summary>
		/// Runs on the loader thread. A source that throws during init is dropped, and removal
		/// waits until the loop ends because the list cannot change during foreach.
		/// </summary>
		private void initSources() {
			ArrayList removed = new ArrayList();
			foreach (ImageSource src in sources) {
				try {
					src.init();
				} catch (Exception e) {
					removed.Add(src);
					Console.WriteLine(e.Message);
					Console.WriteLine(e.StackTrace);
				}
			}
			foreach (ImageSource src in removed) {
				sources.Remove(src);
			}
		}

		/// <summary>
		/// <para>Gets an image to use. The images can be returned to the reserve with <code>returnImage</code>. 
		/// Borrow and return must be used in stack-like fashion. If borrow is used to pull images a, b,, and c out
		/// of the reserve, then these images must be returned in their reverse order (c, b, and then a). This is because
		/// the ImageLoader must, to use its memory effectively, know when an image is no longer used. Since the ImageLoader
		/// never allocates new memory for images, it uses the old image returned by return.</para>
		/// <para>Borrow will retreive an image from an ImageSource, unless one of the images turns out be the same as one already loaded.
		/// This, combined with the fact that return can return the same image, means that borrow can, and often will, turn out to return an image
		/// that has already been used.</para></summary>
		/// <returns>An image, at a random location according to the ImageSource&rsquo;es GetImage Method.</returns>
		public Image borrowImage() {
			Image img = null; 
			// A source that returns a null stream counts as used up and is removed. The loop ends
			// once an image is found or no source is left.
			while (img == null && sources.Count > 0) {
				int i = random.Next(sources.Count);
				ImageSource source = ((ImageSource)sources[i]);
				Stream input = source.getImageStream();
				if (input == null) {
					sources.RemoveAt(i);
					continue;
				}

				try {
					img = new Bitmap(input);

					string hash = computeHash(img);
					// The hash is taken from the full-size image before scaling, so the same cover
					// from two files is stored only once. The scaled copy is what gets cached and
					// reused.
					// The full-size image is released once the hash and the scaled copy are made.
					if (loadedImages.ContainsKey(hash)) {
						img.Dispose();
						img = null;
					} else {
						Image full = img;
						img = new Bitmap(full, new Size(xSize, ySize));
						full.Dispose();
						loadedImages[hash] = img;
					}
				} catch (Exception e) {
					Console.WriteLine(e.Message);
				}
			}

			// When the sources give nothing new, cached images not in use are preferred. Only when
			// every cached image is in use can one be repeated.
			if (img == null && loadedImages.Count > 0) {
					// No images in new sources found, pick one from stack
				ArrayList unused = new ArrayList(loadedImages.Values);
				foreach (Image usedImg in usedImages) {
					unused.Remove(usedImg);
				}
				if (unused.Count > 0) {
					img = (Image) unused[random.Next(unused.Count)];
				}
				else
					img = (Image) getRandomItem(loadedImages);
			}
			if (img == null)
			{
				throw new NoImagesFoundException();
			}
			// The same image can sit in the used list more than once, and each returnImage call
			// removes only one entry.
			usedImages.Add(img);
			return img;
		}

		/// <summary>
		/// Returning the image to the ImageLoader reserve. The ImageLoader will now reuse this image, as that will no longer use more
		/// memory. Calling return more times than borrow will make the ImageLoader flood its memory.
		/// </summary>
		/// <param name="img">Image to be returned</param>
		public void returnImage(Image img) {
			usedImages.Remove(img);
		}

		private string computeHash(Image img) {
			MemoryStream str = new MemoryStream();
			// The image is saved as GIF first, so the hash depends on pixels, not on the file's
			// format or metadata.
			img.Save(str,System.Drawing.Imaging.ImageFormat.Gif);
			MD5 hash = new MD5CryptoServiceProvider();
			// GetBuffer may include unused capacity past the written data. That is still the same
			// for equal input images.
			Byte[] readableHash = hash.ComputeHash(str.GetBuffer());

			StringBuilder hashBuilder = new StringBuilder();
			for (int i = 0; i < readableHash.Length; i++) {
				hashBuilder.Append(readableHash[i].ToString("X2"));
			}
			return hashBuilder.ToString();
		}

		private Object getRandomItem(Hashtable h) {
			int i = random.Next(h.Count);
			ArrayList list = new ArrayList(h.Values);

			return list[i];
		}

		public bool isInitialized() {
			// This stays false until the thread has started and then finished. Failing sources
			// still count as finished.
			return initializer != null && !initializer.IsAlive;
		}

		public void abortInit() {
			if (initializer != null) {
				initializer.Abort();
			}
		}
	}
}
