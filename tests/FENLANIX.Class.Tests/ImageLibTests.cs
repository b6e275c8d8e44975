/*
 * Creates blank bitmaps in a per-instance temporary folder, runs ImageLib.ReSize on each with a
 * 100-by-100 box, and checks the saved copy's size or bytes together with IsGenerant and
 * ErrMessage; Dispose deletes the folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace FENLANIX.Class.Tests
{
	public class ImageLibTests : IDisposable
	{
		private readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fenlanix-image-" + Guid.NewGuid().ToString("N"))).FullName;
		public void Dispose() { Directory.Delete(Folder, true); }

		/// <summary>
		/// A null format skips writing the source so ReSize meets a missing file; the output always
		/// goes to small- plus the source name in the same folder.
		/// </summary>
		private ImageLib ReSize(string source, int width, int height, ImageFormat format, int setWidth = 100)
		{
			string src = Path.Combine(Folder, source);
			if (format != null) using (Bitmap image = new Bitmap(width, height)) image.Save(src, format);
			ImageLib ObjImg = new ImageLib();
			ObjImg.ImageSrc = src;
			ObjImg.SavePath = Path.Combine(Folder, "small-" + source);
			ObjImg.SetWidth = setWidth;
			ObjImg.SetHeight = 100;
			ObjImg.ReSize();
			return ObjImg;
		}

		[Fact]
		public void ReSize_ShrinksALargerImageInsideTheBoxKeepingItsAspect()
		{
			Assert.True(ReSize("large.png", 400, 200, ImageFormat.Png).IsGenerant);
			// 400x200 into a 100x100 box: the width limits, scale 1/4, giving 100x50.
			using (Bitmap small = new Bitmap(Path.Combine(Folder, "small-large.png"))) Assert.Equal(new Size(100, 50), small.Size);
			Assert.True(ReSize("tall.jpg", 150, 600, ImageFormat.Jpeg).IsGenerant);
			// 150x600: the height limits, scale 1/6, giving 25x100.
			using (Bitmap small = new Bitmap(Path.Combine(Folder, "small-tall.jpg"))) Assert.Equal(new Size(25, 100), small.Size);
			Assert.True(ReSize("wide.gif", 400, 200, ImageFormat.Gif).IsGenerant);
			using (Bitmap small = new Bitmap(Path.Combine(Folder, "small-wide.gif"))) Assert.Equal(new Size(100, 50), small.Size);
		}

		[Fact]
		public void ReSize_CopiesASmallerImage_KeepsTheSizeForAZeroWidth_AndReportsAMissingSource()
		{
			// A SetWidth of 0 is expected to leave the 400x200 source at its own size.
			Assert.True(ReSize("nowidth.png", 400, 200, ImageFormat.Png, 0).IsGenerant);
			using (Bitmap same = new Bitmap(Path.Combine(Folder, "small-nowidth.png"))) Assert.Equal(new Size(400, 200), same.Size);
			Assert.True(ReSize("icon.png", 60, 40, ImageFormat.Png).IsGenerant);
			// A 60x40 image already fits the box, so the output is expected to be a byte-for-byte
			// copy of the source.
			Assert.Equal(File.ReadAllBytes(Path.Combine(Folder, "icon.png")), File.ReadAllBytes(Path.Combine(Folder, "small-icon.png")));
			ImageLib missing = ReSize("missing.png", 0, 0, null);
			Assert.False(missing.IsGenerant);
			Assert.False(string.IsNullOrEmpty(missing.ErrMessage));
		}
	}
}
