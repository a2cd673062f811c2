/*
 * Builds the layout model for one paragraph. It records the paragraph's format, style and
 * mark-font size overrides, and sets flags that compare it with the next paragraph. It then turns
 * the paragraph's children into a flat list of layout items by recursing through hyperlinks,
 * fields, content controls and bookmarks. Last, it builds the list label text from per-list caches
 * kept on the shared LayoutContext, so numbering runs on across paragraphs. Hyperlink state on the
 * context is swapped in around nested content and restored afterwards. carryText passes pending
 * text from each run to the next one.
 */
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using Font = GrapeCity.Documents.Word.Font;
namespace GrapeCity.Documents.Fields;

internal class ParagraphLayout : LayoutItem, ContentItem
{
	private readonly Paragraph paragraph;

	private readonly LayoutContext context;

	private readonly CellLayout cell;

	private readonly ParagraphLayout parent;

	private readonly List<ContentLayout> items;

	private readonly ParagraphFormat format;

	private readonly Style style;

	private readonly BorderSet borders;

	private readonly Shading shading;

	private readonly Font font;

	private readonly float? fontSize;

	private readonly float? fontSizeBi;

	private Color textColor;

	private Color backColor;

	private ListLabel listLabel;

	/// <summary>
	/// Stays null when no list template applies; otherwise it is an optional tab, then the number
	/// text, then a fixed trailing character.
	/// </summary>
	private string listLabelText;

	/// <summary>
	/// Pending text handed to each new RunLayout. It is replaced by that run's Text, so leftover
	/// text flows into the following run.
	/// </summary>
	private string carryText;

	private readonly bool noLineNumber;

	private bool sameSectionAsNext;

	/// <summary>
	/// Only ever set when sameFormatAsNext is also set, because the shading check runs only after
	/// the formats match.
	/// </summary>
	private bool sameShadingAsNext;

	private bool sameFormatAsNext;

	private bool matchesNextBorders;

	public Paragraph Paragraph => paragraph;

	public LayoutContext Context => context;

	public CellLayout Section => cell;

	public ParagraphLayout ParentLayout => parent;

	public List<ContentLayout> Items => items;

	public ParagraphFormat Format => format;

	public Font Font => font;

	public float? FontSizeOverride => fontSize;

	public float? FontSizeBiOverride => fontSizeBi;

	public Style Style => style;

	public BorderSet Borders => borders;

	public Shading Shading => shading;

	public ListLabel ListLabel => listLabel;

	public string ListLabelText => listLabelText;

	public string CarryText => carryText;

	public bool NoLineNumber => noLineNumber;

	internal bool SameSectionAsNext
	{
		get
		{
			return sameSectionAsNext;
		}
		set
		{
			sameSectionAsNext = value;
		}
	}

	internal bool SameShadingAsNext
	{
		get
		{
			return sameShadingAsNext;
		}
		set
		{
			sameShadingAsNext = value;
		}
	}

	internal bool SameFormatAsNext
	{
		get
		{
			return sameFormatAsNext;
		}
		set
		{
			sameFormatAsNext = value;
		}
	}

	internal bool MatchesNextBorders
	{
		get
		{
			return matchesNextBorders;
		}
		set
		{
			matchesNextBorders = value;
		}
	}

	internal Color TextColor
	{
		get
		{
			return textColor;
		}
		set
		{
			textColor = value;
		}
	}

	internal Color BackColor
	{
		get
		{
			return backColor;
		}
		set
		{
			backColor = value;
		}
	}

	/// <summary>
	/// Delegates to the context constructor, then records the cell; paragraphs built through the
	/// other constructor keep Section null.
	/// </summary>
	internal ParagraphLayout(Paragraph para, CellLayout cellLayout, ParagraphLayout parentLayout)
		: this(para, cellLayout.Context, parentLayout)
	{
		cell = cellLayout;
	}

	/// <summary>
	/// The optional text seeds carryText before any run is created, so the first run receives it.
	/// </summary>
	internal ParagraphLayout(Paragraph para, LayoutContext layoutContext, ParagraphLayout parentLayout, string text = null)
	{
		paragraph = para;
		context = layoutContext;
		parent = parentLayout;
		format = para.Format;
		style = para.t();
		// Font and size overrides come from the paragraph mark only when para.h is set; otherwise
		// font and both sizes stay null.
		if (para.h)
		{
			Font mark = para.Mark.Font;
			font = mark;
			if (mark.af)
			{
				fontSize = mark.Size;
			}
			if (mark.ag)
			{
				fontSizeBi = mark.SizeBi;
			}
		}
		carryText = text;
		// All "same as next" flags stay false when there is no next paragraph or when it has
		// PageBreakBefore set.
		Paragraph next = para.Next;
		if (next != null)
		{
			ParagraphFormat nextFormat = next.Format;
			if (!nextFormat.PageBreakBefore)
			{
				if (next.w_ == para.w_)
				{
					sameSectionAsNext = true;
				}
				if (ColorConverter.m(format, nextFormat))
				{
					sameFormatAsNext = true;
					if (ColorConverter.j(format.Shading, nextFormat.Shading))
					{
						sameShadingAsNext = true;
					}
				}
			}
		}
		borders = ColorConverter.l(format.Borders);
		shading = ColorConverter.i(format.Shading);
		// AddContent runs before items is assigned and uses this instance's carryText, so the list
		// is filled in a local and published afterwards.
		List<ContentLayout> list = new List<ContentLayout>();
		AddContent(para.Children, list, layoutContext, this);
		// When the final run's last text part ends with the character code 8232 (read at index i -
		// 1 of h), a "\r\n" part is appended to that run.
		int num = list.Count - 1;
		if (num >= 0 && list[num] is RunLayout lastRun)
		{
			List<RunPart> parts = lastRun.Children;
			int num2 = parts.Count - 1;
			if (num2 >= 0 && parts[num2] is FontMeasurer lastText)
			{
				int num3 = lastText.i - 1;
				if (num3 >= 0 && lastText.h[num3] == 8232)
				{
					parts.Add(new FontMeasurer("\r\n", lastRun));
				}
			}
		}
		items = list;
		noLineNumber = format.NoLineNumber;
		// Called last. If no list template is found it returns early and leaves listLabel and
		// listLabelText null.
		BuildListLabel(layoutContext);
	}

	private void BuildListLabel(LayoutContext layoutContext)
	{
		// The style's list format replaces the paragraph's own when the paragraph has no template,
		// or when both share the same list id and ee_ is false. listId always comes from the
		// paragraph's format.
		ListFormat listFormat = format.en_;
		ListFormat styleListFormat = style.ListFormat;
		int listId = listFormat.ed_;
		ListTemplate listTemplate = listFormat.Template;
		if (listTemplate == null || (styleListFormat.ed_ == listId && !listFormat.ee_))
		{
			listTemplate = styleListFormat.Template;
			listFormat = styleListFormat;
		}
		if (listTemplate == null)
		{
			return;
		}
		// Level caches are shared per layout context. A template with l >= 0 is keyed by l in bo
		// when m is 0, or by m in bp; a negative l keys by the template object in bn. Each array
		// holds one slot per list level.
		ListLevelCache[] array;
		int num = listTemplate.l;
		if (num >= 0)
		{
			Dictionary<int, ListLevelCache[]> dictionary;
			if (listTemplate.m == 0)
			{
				dictionary = layoutContext.bo;
			}
			else
			{
				dictionary = layoutContext.bp;
				num = listTemplate.m;
			}
			if (!dictionary.TryGetValue(num, out array))
			{
				array = new ListLevelCache[listTemplate.ListLevels.Count];
				dictionary.Add(num, array);
			}
		}
		else
		{
			Dictionary<ListTemplate, ListLevelCache[]> templates = layoutContext.bn;
			if (!templates.TryGetValue(listTemplate, out array))
			{
				array = new ListLevelCache[listTemplate.ListLevels.Count];
				templates.Add(listTemplate, array);
			}
		}
		int levelNumber = listFormat.LevelNumber;
		ListLevel level = listFormat.Level;
		// levelNumber indexes the array directly, so it must be below the template's level count.
		ListLevelCache cache = array[levelNumber];
		// A new cache gets a fresh label. An existing cache is updated with the level, and its
		// label is rebuilt only when its list id differs from listId.
		if (cache == null)
		{
			cache = new ListLevelCache(level, levelNumber)
			{
				j = new ListLabel(level, style, listId, layoutContext, this)
			};
			array[levelNumber] = cache;
		}
		else
		{
			cache.a(level);
			if (cache.j.z != listId)
			{
				cache.j = new ListLabel(level, style, listId, layoutContext, this);
			}
		}
		// cache.b gets the whole level array, so every level of the list is passed in each time.
		cache.b(array);
		listLabelText = string.Empty;
		ListLabel label = cache.j;
		// A tab prefix is added for any alignment except Leading. For example, Leading alignment
		// with label.a returning "1." gives "1." plus the trailing character.
		if (label.v != GrapeCity.Documents.Text.TabStopAlignment.Leading)
		{
			listLabelText = "\t";
		}
		listLabelText = listLabelText + label.a(array, levelNumber) + "\u200f";
		listLabel = label;
	}

	/// <summary>
	/// Sends each child to a handler by its type; null content adds nothing. Runs always get this
	/// paragraph as their owner, while owner is only passed on to nested calls. Comment markers
	/// count only when layoutContext.bb is nonzero. Inline content controls and items of kind
	/// ContentKind.ad are flattened in place. Block-level controls and any other item types are
	/// skipped.
	/// </summary>
	internal void AddContent(IEnumerable<ContentObject> content, List<ContentLayout> target, LayoutContext layoutContext, ParagraphLayout owner)
	{
		if (content == null)
		{
			return;
		}
		foreach (ContentObject item in content)
		{
			Run run = item as Run;
			if (run != null)
			{
				RunLayout runLayout = new RunLayout(run, this, layoutContext, carryText);
				carryText = runLayout.Text;
				target.Add(runLayout);
				continue;
			}
			Hyperlink hyperlink = item as Hyperlink;
			if (hyperlink != null)
			{
				AddHyperlink(hyperlink, target, layoutContext, owner);
				continue;
			}
			SimpleField simpleField = item as SimpleField;
			if (simpleField != null)
			{
				AddField(simpleField, target, layoutContext, owner);
				continue;
			}
			BookmarkStart bookmarkStart = item as BookmarkStart;
			if (bookmarkStart != null)
			{
				if (bookmarkStart.Owner is Bookmark bookmark)
				{
					layoutContext.d(bookmark.Name);
				}
				continue;
			}
			BookmarkEnd bookmarkEnd = item as BookmarkEnd;
			if (bookmarkEnd != null)
			{
				if (bookmarkEnd.Owner is Bookmark bookmark2)
				{
					layoutContext.e(bookmark2.Name, target, this);
				}
				continue;
			}
			CommentStart commentStart = item as CommentStart;
			if (commentStart != null)
			{
				if (layoutContext.bb != 0 && commentStart.Owner is Comment startComment)
				{
					layoutContext.b(startComment);
				}
				continue;
			}
			CommentEnd commentEnd = item as CommentEnd;
			if (commentEnd != null)
			{
				if (layoutContext.bb != 0 && commentEnd.Owner is Comment endComment)
				{
					layoutContext.c(endComment);
				}
				continue;
			}
			ContentControl contentControl = item as ContentControl;
			if (contentControl != null)
			{
				if (contentControl.Level == ContentControlLevel.Inline)
				{
					AddContent(contentControl.Children, target, layoutContext, owner);
				}
				continue;
			}
			if (item != null && item.bu == ContentKind.ad)
			{
				AddContent(item.Children, target, layoutContext, owner);
			}
		}
	}

	/// <summary>
	/// Installs this hyperlink's address, anchor and screen tip as the context's current state
	/// while its children are built. Afterwards it restores the previous state, so nested
	/// hyperlinks unwind correctly.
	/// </summary>
	internal void AddHyperlink(Hyperlink hyperlink, List<ContentLayout> target, LayoutContext layoutContext, ParagraphLayout owner)
	{
		HyperlinkState state = new HyperlinkState
		{
			e = hyperlink.Address,
			g = hyperlink.Anchor,
			h = hyperlink.ScreenTip
		};
		HyperlinkState saved = layoutContext.bt;
		layoutContext.bt = state;
		AddContent(hyperlink.Children, target, layoutContext, owner);
		layoutContext.bt = saved;
	}

	/// <summary>
	/// Parses the field's instruction. Hyperlink instructions wrap the children like AddHyperlink.
	/// Fragment and FieldInfo instructions add a single field item and skip the field's children.
	/// Bookmark instructions add a field item and still lay out the children. Any other instruction
	/// lays out the children as plain content.
	/// </summary>
	internal void AddField(SimpleField field, List<ContentLayout> target, LayoutContext layoutContext, ParagraphLayout owner)
	{
		FieldInstruction instruction = FieldInstruction.a(field, false);
		if (instruction is HyperlinkInstruction hyperlink)
		{
			HyperlinkState saved = layoutContext.bt;
			layoutContext.bt = hyperlink.a;
			AddContent(field.Children, target, layoutContext, owner);
			layoutContext.bt = saved;
			return;
		}
		if (instruction is FragmentState text)
		{
			// The field item attaches to the run that owns the last target item: either that item
			// itself or the ao of a RunPart. With an empty list or no run, it attaches to the
			// owner paragraph.
			RunLayout previous = null;
			if (target.Count > 0)
			{
				ContentLayout item = target[target.Count - 1];
				previous = item as RunLayout;
				if (previous == null && item is RunPart part)
				{
					previous = part.ao;
				}
			}
			if (previous != null)
			{
				target.Add(new FieldRunContext(text, previous));
			}
			else
			{
				target.Add(new FieldRunContext(text, owner));
			}
			return;
		}
		if (instruction is FieldInfo name)
		{
			RunLayout previous2 = null;
			if (target.Count > 0)
			{
				ContentLayout item2 = target[target.Count - 1];
				previous2 = item2 as RunLayout;
				if (previous2 == null && item2 is RunPart part2)
				{
					previous2 = part2.ao;
				}
			}
			if (previous2 != null)
			{
				target.Add(new TextFieldRunContext(name, previous2));
			}
			else
			{
				target.Add(new TextFieldRunContext(name, owner));
			}
			return;
		}
		BookmarkFieldInstruction pageRef = instruction as BookmarkFieldInstruction;
		if (pageRef == null)
		{
			AddContent(field.Children, target, layoutContext, owner);
			return;
		}
		RunLayout previous3 = null;
		if (target.Count > 0)
		{
			ContentLayout item3 = target[target.Count - 1];
			previous3 = item3 as RunLayout;
			if (previous3 == null && item3 is RunPart part3)
			{
				previous3 = part3.ao;
			}
		}
		if (previous3 != null)
		{
			target.Add(new FieldLayoutContext(pageRef, previous3));
		}
		else
		{
			target.Add(new FieldLayoutContext(pageRef, owner));
		}
		// When pageRef.c is set, the children are built under a temporary hyperlink state pointing
		// at anchor pageRef.d, and the previous state is restored afterwards.
		if (!pageRef.c)
		{
			AddContent(field.Children, target, layoutContext, owner);
			return;
		}
		HyperlinkState saved2 = layoutContext.bt;
		layoutContext.bt = new HyperlinkState
		{
			g = pageRef.d
		};
		AddContent(field.Children, target, layoutContext, owner);
		layoutContext.bt = saved2;
	}
}
