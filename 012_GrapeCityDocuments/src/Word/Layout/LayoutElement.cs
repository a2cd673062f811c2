namespace GrapeCity.Documents.Word.Layout
{
    using System;
    using System.Drawing;
    using GrapeCity.Documents.Drawing;
    using GrapeCity.Documents.Layout;

    /// <summary>
    /// Represents a fragment of a layout element. 
    /// </summary>
    public abstract class LayoutElement
    {
        #region fields

		private LayoutRect _rect;
		private Page _page;

        #endregion

        #region object model

        internal LayoutElement()
        {
        }

		/// <summary>
		/// Gets the layout element rectangle.
		/// </summary>
		public LayoutRect Rect
		{
			get { return _rect; }
		}

		/// <summary>
		/// At least 0.01 square units of area; null or negative dimensions count as not visible.
		/// </summary>
		internal bool IsVisible
		{
			get { return _rect != null && (_rect.Width * _rect.Height) >= 0.010000001f; }
		}

		/// <summary>
		/// Width plus height of at least 0.1.
		/// </summary>
		internal bool HasMinimumSize
		{
			get { return _rect != null && (_rect.Width + _rect.Height) >= 0.1f; }
		}

		/// <summary>
		/// Gets the page on which this rectangle is located.
		/// </summary>
		public Page Page
		{
			get { return _page; }
		}

		/// <summary>
		/// Shows rectangle for debugging.
		/// </summary>
		/// <param name="color">Debug rectangle color/</param>
		/// <param name="drawBorders">Whether to draw rectangle borders.</param>
		public void ShowDebugRect(Color color, bool drawBorders = false)
		{
			var a = _rect;
			if (a != null)
			{
				var dr = _page.CreateDebugRect(color, drawBorders);
				dr.SetLeft(a, AnchorParam.Left, 0);
				dr.SetRight(a, AnchorParam.Right, 0);
				dr.SetTop(a, AnchorParam.Top, 0);
				dr.SetBottom(a, AnchorParam.Bottom, 0);
				dr.SetAngle(a, 0);
			}
		}

		#endregion

		#region Draw
		internal virtual void Paint(GcGraphics g)
		{
		}

		internal virtual void Draw(GcGraphics g)
		{
		}

        #endregion Draw

        #region internals

        /// <summary>
        /// Idempotent for the same page. Moving to another page first releases the old rect.
        /// </summary>
        internal virtual LayoutRect AttachToPage(Page page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			if (_page != null)
			{
				if (_page == page)
					return _rect;
				else
					Release();
			}

			_rect = page.CreateRect(GetType());
			_page = page;
			return _rect;
		}

		/// <summary>
		/// Detaches the rect from its page; calling again does nothing.
		/// </summary>
		internal virtual void Release()
		{
			if (_page != null)
			{
				_page.DetachRect(_rect);
				_rect = null;
				_page = null;
			}
        }

    #endregion
  }
}
