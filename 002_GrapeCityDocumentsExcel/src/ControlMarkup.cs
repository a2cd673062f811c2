using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An element of a sheet part's markup as the JSON sheet part keeps it ({"n_": name,
    /// attributes..., "c_": children or text}): its name, attributes and children (elements and
    /// texts). The classes below show one level of a sheet's x14 controls markup each
    /// (AlternateContent / Choice / controls / AlternateContent / Choice / control / controlPr /
    /// anchor / from, to / col, colOff, row, rowOff) under the names AlternateContentReader reads
    /// them by.
    /// </summary>
    internal class MarkupElement
    {
        public MarkupElement(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        public List<object> Children { get; } = new List<object>();

        public string Attribute(string name)
        {
            string value;
            return Attributes.TryGetValue(name, out value) ? value : null;
        }

        public List<T> Elements<T>(System.Func<MarkupElement, T> view)
        {
            List<T> list = new List<T>();
            foreach (object child in Children)
            {
                MarkupElement element = child as MarkupElement;
                if (element != null)
                {
                    list.Add(view(element));
                }
            }
            return list;
        }

        /// <summary>
        /// An element read from its JSON form; null for anything that is no object.
        /// </summary>
        public static MarkupElement From(JToken token)
        {
            JObject item = token as JObject;
            if (item == null)
            {
                return null;
            }
            MarkupElement element = new MarkupElement((string)item["n_"]);
            foreach (JProperty property in item.Properties())
            {
                if (property.Name == "n_")
                {
                    continue;
                }
                if (property.Name == "c_")
                {
                    AddChildren(element, property.Value);
                    continue;
                }
                element.Attributes[property.Name] = Text(property.Value);
            }
            return element;
        }

        public static void AddChildren(MarkupElement element, JToken content)
        {
            JArray items = content as JArray;
            if (items == null)
            {
                if (content != null && content.Type != JTokenType.Null)
                {
                    element.Children.Add(content.Type == JTokenType.Object ? (object)From(content) : Text(content));
                }
                return;
            }
            foreach (JToken item in items)
            {
                if (item.Type == JTokenType.Object)
                {
                    element.Children.Add(From(item));
                }
                else if (item.Type != JTokenType.Null)
                {
                    element.Children.Add(Text(item));
                }
            }
        }

        /// <summary>
        /// A value as the markup writes it: a flag as "1" or "0", a number in invariant form.
        /// </summary>
        private static string Text(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Null:
                    return null;
                case JTokenType.Boolean:
                    return (bool)value ? "1" : "0";
                case JTokenType.Object:
                case JTokenType.Array:
                    return value.ToString(Newtonsoft.Json.Formatting.None);
                default:
                    return ((JValue)value).ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>The AlternateContent element read (its name and its Choice elements).</summary>
    internal class AlternateContentElement
    {
        public string Name;

        public List<AlternateContentChoice> Choices = new List<AlternateContentChoice>();
    }

    /// <summary>
    /// A view of one markup element under the names one level of the markup is read by.
    /// </summary>
    internal abstract class MarkupView
    {
        protected readonly MarkupElement element;

        protected MarkupView(MarkupElement element)
        {
            this.element = element;
        }
    }

    /// <summary>A Choice of the outer AlternateContent (its name and the controls elements).</summary>
    internal class AlternateContentChoice : MarkupView
    {
        public AlternateContentChoice(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public List<ControlsElement> Controls => element.Elements(child => new ControlsElement(child));
    }

    /// <summary>The x14:controls element (its name and the AlternateContent of each control).</summary>
    internal class ControlsElement : MarkupView
    {
        public ControlsElement(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public List<ControlAlternateContent> AlternateContents => element.Elements(child => new ControlAlternateContent(child));
    }

    /// <summary>A control's AlternateContent (its name and its Choice elements).</summary>
    internal class ControlAlternateContent : MarkupView
    {
        public ControlAlternateContent(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public List<ControlChoice> Choices => element.Elements(child => new ControlChoice(child));
    }

    /// <summary>A control's Choice (its name and its control elements).</summary>
    internal class ControlChoice : MarkupView
    {
        public ControlChoice(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public List<ControlElement> Controls => element.Elements(child => new ControlElement(child));
    }

    /// <summary>
    /// An x14:control (its name): its shapeId, name, r:id and children (Properties, the
    /// controlPr).
    /// </summary>
    internal class ControlElement : MarkupView
    {
        public ControlElement(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public MarkupNumber ShapeId => new MarkupNumber(element.Attribute("shapeId"));

        public string ControlName => element.Attribute("name");

        public string RelationshipId => element.Attribute("r:id");

        public List<ControlPropertiesElement> Properties => element.Elements(child => new ControlPropertiesElement(child));
    }

    /// <summary>
    /// An element with flags and children: a controlPr (its name; locked, defaultSize,
    /// print, disabled, recalcAlways) or a marker's col, colOff, row, rowOff; and its children.
    /// </summary>
    internal class ControlPropertiesElement : MarkupView
    {
        public ControlPropertiesElement(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public string Locked => element.Attribute("locked");

        public string DefaultSize => element.Attribute("defaultSize");

        public string Print => element.Attribute("print");

        public string Disabled => element.Attribute("disabled");

        public string RecalcAlways => element.Attribute("recalcAlways");

        public List<MarkupChild> Children
        {
            get
            {
                List<MarkupChild> list = new List<MarkupChild>();
                foreach (object child in element.Children)
                {
                    list.Add(new MarkupChild(child));
                }
                return list;
            }
        }
    }

    /// <summary>
    /// A child of such an element: an element (Element, the anchor) or a text (Number(), as a number).
    /// </summary>
    internal class MarkupChild
    {
        private readonly object content;

        public MarkupChild(object content)
        {
            this.content = content;
        }

        public ControlAnchorElement Element => content is MarkupElement element ? new ControlAnchorElement(element) : null;

        public int? Number()
        {
            return new MarkupNumber(content as string).Value();
        }
    }

    /// <summary>
    /// An x14:anchor (its name; moveWithCells, sizeWithCells; its from and to markers).
    /// </summary>
    internal class ControlAnchorElement : MarkupView
    {
        public ControlAnchorElement(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public string MoveWithCells => element.Attribute("moveWithCells");

        public string SizeWithCells => element.Attribute("sizeWithCells");

        public List<AnchorMarkerElement> Markers => element.Elements(child => new AnchorMarkerElement(child));
    }

    /// <summary>A from or to marker (its name; its col, colOff, row and rowOff).</summary>
    internal class AnchorMarkerElement : MarkupView
    {
        public AnchorMarkerElement(MarkupElement element)
            : base(element)
        {
        }

        public string Name => element.Name;

        public List<ControlPropertiesElement> Children => element.Elements(child => new ControlPropertiesElement(child));
    }

    /// <summary>
    /// A number kept as text in the markup (Value(): the whole number, null when there is none).
    /// </summary>
    internal readonly struct MarkupNumber
    {
        private readonly string text;

        public MarkupNumber(string text)
        {
            this.text = text;
        }

        public int? Value()
        {
            int value;
            if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return null;
        }
    }
}
