/*
 * Produces a resized copy of an image file. Callers set the source path, target path and the
 * maximum width and height, then call ReSize and read the outcome from its return value,
 * IsGenerant and ErrMessage. ReSize scales an oversized image down to fit the box while keeping
 * its aspect ratio, and copies the file unchanged when it already fits. The saved format is chosen
 * from the source file's extension. Errors are caught and reported rather than thrown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace FENLANIX.Class {
	/// <summary>
	/// ImageLib 的摘要描述。
	/// Sample : 
	/// FENLANIX.Class.ImageLib ObjImg = new FENLANIX.Class.ImageLib();
	/// ObjImg.ImageSrc = ImageSrcName;
	/// ObjImg.SavePath = FullImagePath;
	/// ObjImg.SetWidth = SetWidth;
	/// ObjImg.SetHeight = SetHeight;
	/// ObjImg.ReSize(); 
	/// if (!ObjImg.IsGenerant) safeMessage("Image Export : " + ObjImg.ErrMessage); 
	/// </summary>
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class ImageLib 
	{
		#region 類別專用變數

		private string _ImageSrc;
		private string _ImageSavePath;
		/// <summary>
		/// Maximum target size in pixels; leaving either one at zero makes ReSize redraw the image
		/// at its original size.
		/// </summary>
		private decimal _SetWidth;
		private decimal _SetHeight; 

		private string _ErrMessage;
		/// <summary>
		/// Set on every ReSize call: true after the file is written or copied, false when any step
		/// threw.
		/// </summary>
		private bool _IsGenerant=false;
		#endregion

		public ImageLib()
		{
		}


		#region 屬性

		/// <summary>
		/// 取得是否轉檔是否成功
		/// </summary>
		public bool IsGenerant
		{
			get
			{
				return _IsGenerant;
			}
		}
 
		/// <summary>
		/// 來源檔案名稱
		/// </summary>
		public string ImageSrc
		{
			set
			{
				_ImageSrc=value;
			}
		}

		/// <summary>
		/// 設定實際路徑
		/// </summary>
		public string SavePath
		{
			set
			{
				_ImageSavePath = value;
			}
		}

		/// <summary>
		/// 設定轉換影像寬度
		/// </summary>
		public decimal SetWidth
		{
			set
			{
				_SetWidth = value;
			}
		}

		/// <summary>
		/// 設定轉換影像高度
		/// </summary>
		public decimal SetHeight
		{
			set
			{
				_SetHeight = value;
			}
		}

		/// <summary>
		/// ReSize 發生錯誤的訊息
		/// </summary>
		public string ErrMessage
		{
			get
			{  
				return _ErrMessage;
			}
		}
		#endregion

		#region 壓縮影像

		/// <summary>
		/// 壓縮縮圖(先忽略等比例的寬度)
		/// </summary>
		public bool ReSize(){
			try
			{
				Bitmap oldimg = new Bitmap(_ImageSrc);  
				//取得原始圖檔資訊； 
				decimal OldHeight =oldimg.Height;
				decimal OldWidth =oldimg.Width;
				PixelFormat pixfmt = oldimg.PixelFormat;

				decimal newHeight;
				decimal newWidth;
				Bitmap newimg;
				Graphics g;
				ImageFormat ImageInfoType ;

				System.IO.FileInfo FileInfo = new System.IO.FileInfo(_ImageSrc);
               
				// Only the source extension picks the saved format. JPG and JPEG give Jpeg, GIF
				// and PNG map to their own formats, and ICON gives Icon. Any other extension,
				// including ICO or BMP, falls back to Jpeg.
				switch ( FileInfo.Extension.TrimStart('.').ToUpper() ) 
				{
					case "JPG":
						ImageInfoType=System.Drawing.Imaging.ImageFormat.Jpeg ;
						break;
					case "JPEG":
						ImageInfoType=System.Drawing.Imaging.ImageFormat.Jpeg ;
						break;
					case "GIF":
						ImageInfoType=System.Drawing.Imaging.ImageFormat.Gif ;
						break;
					case "PNG":
						ImageInfoType=System.Drawing.Imaging.ImageFormat.Png ;
						break;
					case "ICON":
						ImageInfoType=System.Drawing.Imaging.ImageFormat.Icon ;
						break;
					default:
						ImageInfoType=System.Drawing.Imaging.ImageFormat.Jpeg ;
						break;
				} 
				FileInfo=null;

				//訂定縮圖高寬度；(假如縮圖原始影像小於設定Size則不放大)

				//以下開始縮圖；
				//newheight 和 newwidth 計算縮圖的縱横比；假如原檔大於此設定大小才執行縮圖
		
				decimal widthPre=_SetWidth / OldWidth ; 
				// For an 800 by 600 source with SetWidth 200 and SetHeight 200, widthPre is 0.25
				// and heightPre is about 0.333.
				decimal heightPre=_SetHeight / OldHeight; 
    
				// Scaling happens only when at least one side is too large. The smaller ratio is
				// then used for both sides so the image fits the box, which gives 200 by 150 in
				// the example. When both ratios are at least 1 the source is copied, so small
				// images are never enlarged.
				if (widthPre<1 || heightPre<1 )
				{
					// 假如原始大小設定為零

					if (widthPre==0 || heightPre==0) {widthPre=1;heightPre=1;}
					else if (widthPre > heightPre) widthPre = heightPre;
					else heightPre = widthPre;

					newHeight=OldHeight * heightPre;
					newWidth=OldWidth * widthPre;
    
					// 索引色(如 GIF)無法建立 Graphics, 改用 32 位元色
					if ((pixfmt & PixelFormat.Indexed) != 0) pixfmt = PixelFormat.Format32bppArgb;
					// decimal.ToInt32 drops the fraction, so 149.9 pixels becomes 149.
					newimg = new Bitmap(decimal.ToInt32(newWidth), decimal.ToInt32(newHeight), pixfmt);
					g = Graphics.FromImage(newimg);
					RectangleF newbitmapArea=new System.Drawing.RectangleF(0,0, decimal.ToInt32(newWidth) , decimal.ToInt32(newHeight));
					RectangleF oldbitmapArea=new System.Drawing.RectangleF(0,0,decimal.ToInt32(OldWidth),decimal.ToInt32(OldHeight));

					GraphicsUnit grUnit = GraphicsUnit.Pixel; 
					// Draws the whole source rectangle into the smaller target rectangle, with
					// both measured in pixels.
					g.DrawImage(oldimg, newbitmapArea, oldbitmapArea, grUnit); 
  
					//將縮圖後之Bitmap 另存成新檔
					if (File.Exists(_ImageSavePath)) File.Delete(_ImageSavePath); 
					// Any existing file at the save path was deleted just before, so the target is
					// always replaced.
					newimg.Save(_ImageSavePath, ImageInfoType);

					//釋放資源 
					g.Dispose(); 
					newimg.Dispose(); 
					oldimg.Dispose();
	 
				}
				else
				{ 
					oldimg.Dispose();
					// Copying with overwrite keeps the original bytes and format and ignores the
					// extension mapping above.
					System.IO.File.Copy(_ImageSrc,_ImageSavePath,true);
				}  

				//--------------------------------------------------------------------
				_IsGenerant = true ;

			}
			catch (System.Exception Ex ) 
			{     
				// The message is kept for ErrMessage, and the method returns false.
				_ErrMessage = Ex.Message;
				_IsGenerant = false ; 
			}
			return IsGenerant ;
		}

		#endregion

	}
}
