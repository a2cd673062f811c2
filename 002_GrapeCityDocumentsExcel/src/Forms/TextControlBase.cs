using System;
using System.Linq;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Forms
{
    internal abstract class TextControlBase<TSelf, TInterface> : FormControl2<TSelf, TInterface>, IContentControl where TSelf : FormControl2<TSelf, TInterface>, TInterface, new() where TInterface : IControl<TInterface>
    {
        public bool LockedText
        {
            get
            {
                // A missing or zero Row reads as unlocked; setting true stores 1, and false clears
                // it to null.
                return ControlModel.Parent.Row.GetValueOrDefault() != 0;
            }

            set
            {
                var withBlock = ControlModel.Parent;
                withBlock.Row = value ? 1 : (int?)default;
                ControlModel.Drawing.at.bd = value;
            }
        }

        public string Text
        {
            get
            {
                // A missing run and an empty string both read as an empty string.
                var text = GetFirstListItem()?.a;
                if (string.IsNullOrEmpty(text))
                {
                    return string.Empty;
                }

                return text;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                var withBlock = ControlModel.Drawing.@as;
                var richText = withBlock.p;
                // The run-properties object is created on first use so the caption can be stored
                // even on a drawing that had none.
                if (richText == null)
                {
                    richText = new TextRunProperties();
                    withBlock.p = richText;
                }

                var ot = GetFirstListItem();
                if (ot != null)
                {
                    // When the shape has no run, only richText.h changes, and the getter keeps
                    // returning an empty string.
                    ot.a = value;
                }

                richText.h = value;
            }
        }

        private TextRunElement GetFirstListItem()
        {
            return FindFirstListItem(ControlModel.ShapeModel);
        }

        private static TextRunElement FindFirstListItem(Drawing.OOModels.ShapeBody shape)
        {
            // Each link in the chain may be missing, and any missing link yields null.
            return (TextRunElement)shape?.n?.f?.FirstOrDefault()?.e?.FirstOrDefault();
        }
    }
}
