/*
 * Models a named property bag with a description, an optional numeric id and an ordered list of
 * typed items, where each item has a name and reports its concrete kind through Kind. Lookups scan
 * that list for the first item of the wanted type and name. Clone copies the bag and, through each
 * item's own Clone, every nested item. TextStyle is a separate record of font and visibility
 * settings with its own defaults.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class SupportingPropertyBag
	{
		private string name;

		private string description;

		private uint? id;

		private readonly List<BagItem> items = new List<BagItem>();

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}

		public uint? Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public List<BagItem> Items => items;

		/// <summary>
		/// Returns the value of the first BagIdItem whose name matches, passing over items of other
		/// kinds that have that name. Returns -1 when nothing matches.
		/// </summary>
		public int FindIdByName(string itemName)
		{
			foreach (BagItem item in Items)
			{
				if (item is BagIdItem idItem && item.Name == itemName)
				{
					return idItem.Value;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gathers id values from the first BagArrayItem with the given name only. Non-id children
		/// are skipped and nested arrays are not entered. An absent name gives an empty list, never
		/// null.
		/// </summary>
		public List<int> GetArrayIds(string itemName)
		{
			List<int> list = new List<int>();
			foreach (BagItem item in Items)
			{
				if (item is BagArrayItem arrayItem && item.Name == itemName)
				{
					foreach (BagItem child in arrayItem.Items)
					{
						if (child is BagIdItem idItem)
						{
							list.Add(idItem.Value);
						}
					}
					break;
				}
			}
			return list;
		}

		/// <summary>
		/// Deep copy: the new bag gets its own Items list filled with clones, so adding to or
		/// changing items in one bag leaves the other untouched.
		/// </summary>
		public SupportingPropertyBag Clone()
		{
			SupportingPropertyBag bag = new SupportingPropertyBag
			{
				Name = Name,
				Description = Description,
				Id = Id
			};
			foreach (BagItem item in Items)
			{
				bag.Items.Add(item.Clone());
			}
			return bag;
		}
	}
	/// <summary>
	/// Base for bag entries. Kind lets code switch on the concrete type, and every subclass returns
	/// a new, separate object from Clone.
	/// </summary>
	internal abstract class BagItem
	{
		private string name;

		public abstract BagValueKind Kind
		{
			get;
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public abstract BagItem Clone();
	}
	internal class BagIdItem : BagItem
	{
		private int value;

		public int Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public override BagValueKind Kind => BagValueKind.BagId;

		public override BagItem Clone()
		{
			return new BagIdItem
			{
				Name = Name,
				Value = Value
			};
		}
	}
	internal class BagArrayItem : BagItem
	{
		private readonly List<BagItem> items = new List<BagItem>();

		public List<BagItem> Items => items;

		public override BagValueKind Kind => BagValueKind.Array;

		/// <summary>
		/// Clones each child recursively, so arrays nested inside arrays are copied to any depth.
		/// </summary>
		public override BagItem Clone()
		{
			BagArrayItem copy = new BagArrayItem
			{
				Name = Name
			};
			foreach (BagItem item in Items)
			{
				copy.Items.Add(item.Clone());
			}
			return copy;
		}
	}
	internal class BagIntItem : BagItem
	{
		private int value;

		public int Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public override BagValueKind Kind => BagValueKind.Int;

		public override BagItem Clone()
		{
			return new BagIntItem
			{
				Name = Name,
				Value = Value
			};
		}
	}
	internal class BagStringItem : BagItem
	{
		private string value;

		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public override BagValueKind Kind => BagValueKind.String;

		public override BagItem Clone()
		{
			return new BagStringItem
			{
				Name = Name,
				Value = Value
			};
		}
	}
	internal class BagBoolItem : BagItem
	{
		private bool value;

		public bool Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public override BagValueKind Kind => BagValueKind.Bool;

		public override BagItem Clone()
		{
			return new BagBoolItem
			{
				Name = Name,
				Value = Value
			};
		}
	}
	internal class BagDecimalItem : BagItem
	{
		private decimal value;

		public decimal Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public override BagValueKind Kind => BagValueKind.Decimal;

		public override BagItem Clone()
		{
			return new BagDecimalItem
			{
				Name = Name,
				Value = Value
			};
		}
	}
	/// <summary>
	/// Starts visible, with font size 9.0, black colour, no font name, and neither bold nor italic
	/// until set.
	/// </summary>
	internal class TextStyle
	{
		private bool visible = true;

		private double fontSize = 9.0;

		private System.Drawing.Color color = System.Drawing.Color.Black;

		private string fontName;

		private bool bold;

		private bool italic;

		public double FontSize
		{
			get
			{
				return fontSize;
			}
			set
			{
				fontSize = value;
			}
		}

		public System.Drawing.Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		public string FontName
		{
			get
			{
				return fontName;
			}
			set
			{
				fontName = value;
			}
		}

		public bool Bold
		{
			get
			{
				return bold;
			}
			set
			{
				bold = value;
			}
		}

		public bool Italic
		{
			get
			{
				return italic;
			}
			set
			{
				italic = value;
			}
		}

		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				visible = value;
			}
		}
    }
}
