using System.Drawing;

using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Word.Layout
{
	/// <summary>
	/// 表示在处理位图图像后输出图像所使用的设置。
	/// </summary>
	public class ImageOutputSettings
	{
		/// <summary>
		/// 缩放比例。默认值为 1.0。
		/// </summary>
		public float Zoom
		{
			get { return this.zoom; }
			set { this.zoom = value; }
		}

		/// <summary>
		/// 用于绘制的背景颜色。默认值为 <see cref="Color.White" />。
		/// </summary>
		public Color BackColor
		{
			get { return this.backColor; }
			set { this.backColor = value; }
		}

		/// <summary>
		/// 生成图像像素密度。 默认值为 96.0。
		/// </summary>
		public float Resolution
		{
			get { return this.resolution; }
			set { this.resolution = value; }
		}

		private float zoom = 1;
		private Color backColor = Color.White;
		private float resolution = 96;
		/// <summary>
		/// 初始化 <see cref="ImageOutputSettings" /> 新实例。
		/// </summary>
		public ImageOutputSettings()
		{
		}

		/// <summary>
		/// This shared instance is mutable, so changing it alters the defaults for every caller.
		/// </summary>
		internal static ImageOutputSettings Default = new ImageOutputSettings();
	}
}
