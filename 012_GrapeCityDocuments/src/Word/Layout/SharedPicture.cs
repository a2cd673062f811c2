/*
 * Holds the layout state of a picture on top of the shared shape data. The image source is fixed
 * at construction: bytes, a file path or neither. Decoded forms can be attached later as a bitmap
 * or an SVG document, along with theme fill and line styles. SetCrop records the four crop values
 * and marks the picture as cropped. Opacity is clamped to the range 0 to 1.
 */
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Rendering;
using GrapeCity.Documents.Svg;

namespace GrapeCity.Documents.Word.Layout
{
	public class SharedPicture : SharedObject
	{
		private readonly byte[] _ImageData;

		private readonly string _ImageFilePath;

		private readonly string _ContentType;

		private Fill _ThemeFillInfo;

		private LineStyle2 _ThemeLineInfo;

		/// <summary>
		/// Null until assigned; the constructors never decode ImageData or read ImageFilePath.
		/// </summary>
		private GcBitmap _Bitmap;

		private GcSvgDocument _SvgDocument;

		private float _LeftCrop;

		private float _RightCrop;

		private float _TopCrop;

		private float _BottomCrop;

		private bool _HasCrop;

		/// <summary>
		/// Starts fully opaque, so a picture whose Opacity is never set draws at full strength.
		/// </summary>
		private float _Opacity = 1f;

		public byte[] ImageData => this._ImageData;

		public string ContentType => this._ContentType;

		public string ImageFilePath => this._ImageFilePath;

		internal GcBitmap Bitmap
		{
			get
			{
				return this._Bitmap;
			}
			set
			{
				this._Bitmap = value;
			}
		}

		internal GcSvgDocument Placement
		{
			get
			{
				return this._SvgDocument;
			}
			set
			{
				this._SvgDocument = value;
			}
		}

		internal Fill ShapeLeft
		{
			get
			{
				return this._ThemeFillInfo;
			}
			set
			{
				this._ThemeFillInfo = value;
			}
		}

		internal LineStyle2 Outline3
		{
			get
			{
				return this._ThemeLineInfo;
			}
			set
			{
				this._ThemeLineInfo = value;
			}
		}

		public bool HasCrop
		{
			get
			{
				return this._HasCrop;
			}
			// Only false is applied; assigning true is ignored, so the flag can be raised only
			// through SetCrop.
			internal set
			{
				if (!value)
				{
					this._HasCrop = false;
				}
			}
		}

		public float LeftCrop => this._LeftCrop;

		public float RightCrop => this._RightCrop;

		public float TopCrop => this._TopCrop;

		public float BottomCrop => this._BottomCrop;

		/// <summary>
		/// Creates a picture with no image source; ImageData, ImageFilePath and ContentType stay
		/// null.
		/// </summary>
		internal SharedPicture(Picture picture)
			: base(picture, ShapeKind.Picture2)
		{
		}

		internal SharedPicture(Picture picture, byte[] imageData, string contentType)
			: base(picture, ShapeKind.Picture2)
		{
			this._ImageData = imageData;
			this._ContentType = contentType;
		}

		internal SharedPicture(Picture picture, string imageFilePath, string contentType)
			: base(picture, ShapeKind.Picture2)
		{
			this._ImageFilePath = imageFilePath;
			this._ContentType = contentType;
		}

		/// <summary>
		/// Stores the crop values as given, without range checks, and sets HasCrop.
		/// </summary>
		internal void SetCrop(float left, float top, float right, float bottom)
		{
			this._LeftCrop = left;
			this._TopCrop = top;
			this._RightCrop = right;
			this._BottomCrop = bottom;
			this._HasCrop = true;
		}

		public float Opacity
		{
			get
			{
				return this._Opacity;
			}
			// Clamps the value, so -0.2 is stored as 0 and 1.5 as 1. A NaN fails both comparisons
			// and is stored unchanged.
			internal set
			{
				if (value < 0f)
				{
					this._Opacity = 0f;
				}
				else if (value > 1f)
				{
					this._Opacity = 1f;
				}
				else
				{
					this._Opacity = value;
				}
			}
		}
	}
}
