/*
 * Builds the layout of one comment. The constructor first makes a label from the comment's
 * initials, its ID plus one and, for a reply, its ancestor's ID plus one, formatted through a
 * localized string. It then lays out each paragraph of the comment body as a ParagraphBox, passing
 * along the label and the previous box. AddBounds is called with bounding boxes one at a time and
 * keeps the outermost one at each end as LeftBounds and RightBounds.
 */
using GrapeCity.Documents.Word;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
  internal class CommentLayout
  {
    private readonly Comment comment;
    private readonly List<ParagraphBox> body;
    private ShapeBounds first;
    private ShapeBounds last;
    private RoundedFrameElement approximatedBalloon;
    private List<LayoutItemBase> convexes;

    public Comment Comment => comment;
    public List<ParagraphBox> Paragraphs => body;
    public ShapeBounds LeftBounds => first;
    public ShapeBounds RightBounds => last;
    public RoundedFrameElement Anchor
    {
      get => this.approximatedBalloon;
      set => this.approximatedBalloon = value;
    }

    public List<LayoutItemBase> Lines
    {
      get => this.convexes;
      set => this.convexes = value;
    }

    internal CommentLayout(Comment comment, DocumentLayoutContext state)
    {
      this.comment = comment;
      var author = comment.Initials;
      // The ID is shown plus one and formatted with the invariant culture, so initials "AB" with
      // ID 0 give "AB1" on any locale.
      author = author + (comment.ID + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
      if (comment.Ancestor != null)
      {
        // A reply gets its ancestor's number as well: with ancestor ID 2 the label grows from
        // "AB1" to "AB1R3".
        author += string.Format("R{0}", comment.Ancestor.ID + 1);
      }
      author = string.Format(GrapeCity.Documents.Word.Layout.Localization.Strings.ResolvedCommentFormat, author);

      this.body = new List<ParagraphBox>();
      // The shared context's IsCommentsHidden flag is true only while the body paragraphs are
      // built, and is set back to false afterwards.
      state.IsCommentsHidden = true;
      ParagraphBox lp = null;
      foreach (ContentObject childContentOject in comment.Body.Children)
      {
        if (childContentOject is Paragraph paragraph)
        {
          var layoutedParagraph = new ParagraphBox(paragraph, state, lp, author);
          // The next paragraph receives this box's Tag rather than the original label.
          author = layoutedParagraph.Tag;
          this.body.Add(layoutedParagraph);
          lp = layoutedParagraph;
        }
      }
      state.IsCommentsHidden = false;
    }

    internal void AddBounds(ShapeBounds box)
    {
      // On the first call the same box becomes both the first and the last bound.
      if (this.first == null)
      {
        this.first = box;
        this.last = box;
      }
      else
      {
        var f = this.first;
        // A box replaces the first bound only when it has the same Index and either ends above the
        // first's top, or starts further left while its top is above the first's bottom. Each test
        // allows a 0.1 tolerance: with the first at StartY 50, a box whose Bottom is 50.05 still
        // counts as above.
        if (box.Index == f.Index && (
          box.Bottom < (f.StartY + 0.1f) ||
            (box.StartX < f.StartX && box.StartY < f.Bottom - 0.1f)  //左端の位置が引用を含めて左にあるが、重ならない場合
          ))
        {
          this.first = box;
        }
        f = this.last;
        // A box replaces the last bound if it has a later Index, starts below the last's bottom,
        // or reaches further right while ending below its top. For example, with the last at
        // StartY 100 and height 20 (Bottom 120), a box at StartY 125 takes its place because 125 >
        // 119.9.
        if (box.Index > f.Index ||
          box.StartY > (f.Bottom - 0.1f) ||  //上端の位置が引用を含めて下にある場合
            (box.Right > f.Right && box.Bottom > f.StartY + 0.1f)  //右端の位置が引用を含めて右にあるが、重ならない場合
          )
        {
          this.last = box;
        }
      }
    }
  }
}
