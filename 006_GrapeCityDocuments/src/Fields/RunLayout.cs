/*
 * Turns one Run into a list of run parts: breaks, visible pictures and shapes, text parts, and
 * field results. Complex-field characters drive begin, separator and end calls on the shared
 * LayoutContext, and switch its hyperlink state. Pending carry text is attached to the first text
 * or date part and then cleared. What remains is exposed through Text, so the paragraph can pass
 * it to the next run.
 */
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Word;
using Font = GrapeCity.Documents.Word.Font;
namespace GrapeCity.Documents.Fields;

internal class RunLayout : ContentLayout
{
	private readonly Run run;

	private readonly ParagraphLayout paragraph;

	private readonly List<RunPart> children;

	private readonly FormatState formatState;

	private readonly Font font;

	/// <summary>
	/// Consumed by the first text or date part; it stays non-null only if no such part is produced.
	/// </summary>
	private string carryText;

	private readonly Shading shading;

	public Run Run => run;

	public LayoutContext Context => paragraph.Context;

	public ParagraphLayout Paragraph => paragraph;

	public List<RunPart> Children => children;

	public FormatState FormatState => formatState;

	public Font Font => font;

	public string Text => carryText;

	public Shading Shading => shading;

	internal RunLayout(Run source, ParagraphLayout owner, LayoutContext layoutContext, string pendingText)
	{
		run = source;
		paragraph = owner;
		formatState = layoutContext.a();
		carryText = pendingText;
		font = source.Font;
		shading = ColorConverter.i(font.Shading);
		bool flag = false;
		// bs is read and cleared here, so only the first run built after it was set sees the flag.
		if (layoutContext.bs)
		{
			layoutContext.bs = false;
			flag = true;
		}
		List<RunPart> list = new List<RunPart>();
		foreach (ContentObject item in source.Children)
		{
			Break @break = item as Break;
			if (@break != null)
			{
				list.Add(new BreakRun(@break, this));
				continue;
			}
			Picture picture = item as Picture;
			if (picture != null)
			{
				if (!picture.Hidden)
				{
					list.Add(new PictureLayout(picture, this, null));
				}
				continue;
			}
			CanvasShape canvasShape = item as CanvasShape;
			if (canvasShape != null)
			{
				if (!canvasShape.Hidden)
				{
					list.Add(new GroupShapeLayout(canvasShape, this));
				}
				continue;
			}
			GroupShape groupShape = item as GroupShape;
			if (groupShape != null)
			{
				if (!groupShape.Hidden)
				{
					list.Add(new GroupShapeLayout(groupShape, this));
				}
				continue;
			}
			// The type tests run in order and the first match wins, so canvas and group shapes get
			// GroupShapeLayout before the general Shape test.
			Shape shape = item as Shape;
			if (shape != null)
			{
				if (!shape.Hidden)
				{
					list.Add(new ShapeLayout(shape, this, null));
				}
				continue;
			}
			Text text = item as Text;
			if (text != null)
			{
				// Text is emitted only while layoutContext.bu is null; otherwise only the flagged
				// placeholder can be added. Hidden fonts still add a part, with empty text.
				if (layoutContext.bu == null)
				{
					string text2 = ((!font.Hidden) ? text.Value : string.Empty);
					// If the flag is set and the first text is empty with no carry text, a
					// one-character placeholder and a ParagraphMarkRun are added in place of the
					// empty text.
					if (flag && text2.Length == 0 && carryText == null)
					{
						list.Add(new FontMeasurer("\u200b", this));
						list.Add(new ParagraphMarkRun(this));
					}
					else
					{
						list.Add(new FontMeasurer(text2, this, carryText));
						carryText = null;
					}
					flag = false;
				}
				else if (flag)
				{
					list.Add(new FontMeasurer("\u200b", this));
					list.Add(new ParagraphMarkRun(this));
					flag = false;
				}
				continue;
			}
			FieldChar fieldChar = item as FieldChar;
			if (fieldChar != null)
			{
				HandleFieldChar(fieldChar, list, layoutContext);
			}
		}
		children = list;
	}

	/// <summary>
	/// Begin calls h then f on the context. Separator and End call g, then fetch the instruction
	/// with j, add the matching part and finish with i. At Separator, hyperlink and bookmark
	/// instructions skip i, and a null instruction skips everything after j.
	/// </summary>
	private void HandleFieldChar(FieldChar fieldChar, List<RunPart> parts, LayoutContext layoutContext)
	{
		ComplexField field = fieldChar.Field;
		switch (fieldChar.Type)
		{
		case FieldCharType.Begin:
			layoutContext.h(field);
			layoutContext.f(field);
			break;
		case FieldCharType.Separator:
		{
			layoutContext.g(field);
			FieldInstruction instruction = layoutContext.j(field);
			HyperlinkInstruction hyperlink = instruction as HyperlinkInstruction;
			if (hyperlink != null)
			{
				// The hyperlink state set here stays active for the runs that follow until the
				// field's End clears it.
				layoutContext.bt = hyperlink.a;
				break;
			}
			else
			{
				if (instruction == null)
				{
					break;
				}
				if (instruction is FragmentState text)
				{
					parts.Add(new FieldRunContext(text, this));
					layoutContext.f(field);
				}
				else if (instruction is FieldInfo name)
				{
					parts.Add(new TextFieldRunContext(name, this));
					layoutContext.f(field);
				}
				else if (instruction is BookmarkFieldInstruction pageRef)
				{
					parts.Add(new FieldLayoutContext(pageRef, this));
					if (pageRef.c)
					{
						layoutContext.bt = new HyperlinkState
						{
							g = pageRef.d
						};
					}
					break;
				}
				else if (instruction is DateFieldInstruction date)
				{
					// Formats layoutContext.au with the instruction's format pattern and av's date
					// formats, then consumes any carry text.
					parts.Add(new FontMeasurer(font.Hidden ? string.Empty : layoutContext.au.ToString(date.Format, layoutContext.av.DateTimeFormat), this, carryText));
					layoutContext.f(field);
					carryText = null;
				}
			}
			layoutContext.i(field);
			break;
		}
		case FieldCharType.End:
		{
			layoutContext.g(field);
			FieldInstruction instruction2 = layoutContext.j(field);
			if (instruction2 == null)
			{
				break;
			}
			if (instruction2 is FragmentState text2)
			{
				parts.Add(new FieldRunContext(text2, this));
			}
			else if (instruction2 is FieldInfo name2)
			{
				parts.Add(new TextFieldRunContext(name2, this));
			}
			else if (instruction2 is BookmarkFieldInstruction pageRef2)
			{
				if (pageRef2.c)
				{
					// End clears the hyperlink state to null rather than restoring an earlier
					// value.
					layoutContext.bt = null;
				}
			}
			else if (instruction2 is HyperlinkInstruction)
			{
				layoutContext.bt = null;
			}
			else if (instruction2 is DateFieldInstruction date2)
			{
				parts.Add(new FontMeasurer(font.Hidden ? string.Empty : layoutContext.au.ToString(date2.Format, layoutContext.av.DateTimeFormat), this, carryText));
				carryText = null;
			}
			layoutContext.i(field);
			break;
		}
		}
	}
}
