/*
 * Holds one hyperlink, anchored to a cell range or to a shape, as get/set properties over private
 * fields, and converts mail links between one URL string and separate parts. BuildUrl appends
 * ScreenTip to a mailto SubAddress as a subject query. ParseAddress splits such a string back into
 * SubAddress and ScreenTip, so the two round-trip for the form mailto:x?subject=Hi. Clone gives
 * SheetHyperlinks a separate copy to work with before it removes or moves the entries it came
 * from.
 */
using System;


namespace GrapeCity.Documents.Excel
{
    internal partial class Hyperlink2 : IHyperlinkInfo
    {
        /// <summary>
        /// Copies each property listed below. The public Position field is not assigned, so a clone
        /// starts with Position 0.
        /// </summary>
        public Hyperlink2 Clone()
        {
            return new Hyperlink2
            {
                SubAddress = this.SubAddress,
                ScreenTip = this.ScreenTip,
                Address = this.Address,
                Range = this.Range,
                TextToDisplay = this.TextToDisplay,
                Target = this.Target,
                Description = this.Description,
                Shape = this.Shape,
                IsExternal=this.IsExternal,
                IsVisible=this.IsVisible,
                Id= this.Id,
                Moniker=this.Moniker,
                Style=this.Style
            };
        }

		/// <summary>
		/// Gets the address of a <see cref="T:GrapeCity.Documents.Excel.Hyperlink" />. 
		/// </summary>
		public string SubAddress
		{
			get
			{
				return this.subAddress;
			}
			set
			{
				this.subAddress = value;
			}
		}

		public string ScreenTip
        {
			get
			{
				return this.screenTip;
			}
			set
			{
				this.screenTip = value;
			}
		}

        public string Address
        {
			get
			{
				return this.address;
			}
			set
			{
				this.address = value;
			}
		}

		public CellRange5 Range
        {
			get
			{
				return this.range;
			}
            set
            {
				this.range = value;
            }
        }

		public GrapeCity.Documents.Excel.Drawing.Shape2 Shape
        {
			get
			{
				return this.shape;
			}
            set
            {
				this.shape = value;
            }
        }

		/// <summary>
		/// Gets or sets a string that is used as the ToolTip for the <see cref="T:GrapeCity.Documents.Excel.Hyperlink" />. 
		/// </summary>
		public string TextToDisplay
        {
			get
			{
				return this.textToDisplay;
			}
			set
			{
				this.textToDisplay = value;
			}
		}

		public string Target
		{
			get
			{
				return this.target;
			}
			set
			{
				this.target = value;
			}
		}

		/// <summary>
		/// Gets the text of the <see cref="T:GrapeCity.Documents.Excel.Hyperlink" />. 
		/// </summary>
		public string Description
        {
			get
			{
				return this.description;
			}
            set
            {
				this.description = value;
            }
        }

		public bool IsExternal
        {
			get
			{
				return this.isExternal;
			}
            set
            {
				this.isExternal = value;
            }
        }

		public string Moniker
        {
			get
			{
				return this.moniker;
			}
            set
            {
				this.moniker = value;
            }
        }

		public bool IsVisible
        {
			get
			{
				return this.isVisible;
			}
            set
            {
				this.isVisible = value;
            }
        }

		public string Id
        {
			get
			{
				return this.id;
			}
            set
            {
				this.id = value;
            }
        }

		public CellFormat4 Style
		{
			get
			{
				return this.style;
			}
			set
			{
				this.style = value;
			}
		}

		/// <summary>
		/// With the field initialisers, ScreenTip, TextToDisplay and Id start as empty strings and
		/// Moniker as an rgb colour string. SubAddress, Address, Target and Description start null.
		/// </summary>
		public Hyperlink2()
		{
			this.screenTip = "";
		}

		public static string BuildUrl(Hyperlink2 hyperLink)
        {
            // The subject is added only when ScreenTip is non-empty and SubAddress starts with
            // mailto: in any letter case. For example, mailto:x with ScreenTip Hi gives
            // mailto:x?subject=Hi, with ScreenTip appended unescaped. A null SubAddress gives an
            // empty string.
            if (hyperLink.ScreenTip != null && hyperLink.ScreenTip != "" && hyperLink.SubAddress != null && hyperLink.SubAddress.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                return hyperLink.SubAddress + "?subject=" + hyperLink.ScreenTip;
            }
            else
                if (hyperLink.SubAddress != null)
            {
                return hyperLink.SubAddress;
            }
            else
                return string.Empty;
        }
        public static void ParseAddress(Hyperlink2 hyperLink, string value)
        {
            // Only a value beginning with mailto: (any case) is split. A value that contains it
            // later, or not at all, is stored whole in SubAddress. A null value throws.
            int index = value.IndexOf("mailto:", StringComparison.OrdinalIgnoreCase);
            if (index == 0)
            {
                index += "mailto:".Length;

                int q = value.IndexOf('?');
                // q is -1 when there is no '?', so a mail link without a query is stored unchanged
                // and ScreenTip keeps its previous value.
                if (q <= index)
                {
                    hyperLink.SubAddress = value;
                    return;
                }

                hyperLink.SubAddress= value.Substring(0, q);

                // For mailto:x?subject=Hi, q is 8 and SubAddress becomes mailto:x. Then qus is
                // 8+9=17, and ScreenTip takes the remaining 2 characters, Hi. Any text between the
                // first '?' and ?subject= is not kept.
                int qus = value.IndexOf("?subject=", System.StringComparison.OrdinalIgnoreCase);
                if (qus < 0)
                {
                    return;
                }
                qus += "?subject=".Length;
                hyperLink.ScreenTip = value.Substring(qus, value.Length - qus);
            }
            else
            {
                hyperLink.SubAddress = value;
            }
        }

        public int Position;

        private string subAddress;

        private string screenTip;

        private string address;

        private CellRange5 range;

        private GrapeCity.Documents.Excel.Drawing.Shape2 shape;

        private string textToDisplay = "";

        private string target;

        private string description;

        private bool isExternal;

        private string moniker = "rgb(51, 153, 255)";

        private bool isVisible;

        private string id = "";

        private CellFormat4 style;

    }
}
