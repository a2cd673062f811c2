using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Word
{
  /// <summary>
  /// Represents a range within a document.
  /// </summary>
  public class RangeBase : ContentObjectCollection<ContentObject>
  {
    private SectionCollection _sections;
    private TableCollection _tables;
    private RowCollection _rows;
    private CellCollection _cells;
    private ParagraphCollection _paragraphs;
    private SimpleFieldCollection _simpleFields;
    private ComplexFieldCollection _complexFields;
    private HyperlinkCollection _hyperlinks;
    private RunCollection _runs;
    private TextCollection _texts;
    private PictureCollection _pictures;
    private BookmarkCollection _bookmarks;
    private CommentCollection _comments;
    private FootnoteCollection _footnotes;
    private EndnoteCollection _endnotes;
    private ContentControlCollection _contentControls;
    private BidirectionalOverrideCollection _bidirectionalOverrides;
    private OMathParagraphCollection _oMathParagraphs;
    private OMathCollection _oMaths;
    private OMathStructCollection _oMathStructs;
    private OMathElementCollection _oMathElements;
    private OMathMatrixRowCollection _oMathMatrixRows;
    private UnknownContentCollection _unknownContents;
    private EditableRangeCollection _editableRanges;
    private ShapeCollection _shapes;
    private GroupShapeCollection _groupShapes;
    private CanvasShapeCollection _canvasShapes;
    private InkShapeCollection _inkShapes;
    private TextFrameCollection _textFrames;
    private LinkedTextFrameCollection _linkedTextFrames;
    private Marker _start;
    private Marker _end;
    private DocumentBase _document;
    private string _guid;
    private Body _owner;
    private MarkerOrderTracker _changes;

    internal RangeBase(DocumentBase document)
      : base((RangeBase)null)
    {
      Document = document;
      CreateCore(this as Body, new Marker(this as Body, MarkerType.Start), new Marker(this as Body, MarkerType.End));
      OrderTracker = new MarkerOrderTracker();
      OrderTracker.AddFirst(Start);
      OrderTracker.AddLast(End);
    }

    internal RangeBase(Body owner, Marker start, Marker end)
      : base((RangeBase)null)
    {
      Document = owner.Document;
      CreateCore(owner, start, end);
    }

    private void CreateCore(Body owner, Marker start, Marker end)
    {
      Range = this;
      Body = owner;
      OrderTracker = owner.OrderTracker;
      Start = start;
      End = end;
      Guid = BrabeVelDocument.GetGuid();
    }

    /// <summary>
    /// Removes direct formatting from the <see cref="Text"/> objects contained in the <see cref="RangeBase"/> instance.
    /// </summary>
    public void ClearFormatting()
    {
      foreach (ContentObject innerContent in this)
      {
        if (innerContent is FormattedContentObject)
        {
          (innerContent as ITableFormattingSource).Properties.Clear();
        }
        switch (innerContent)
        {
          case Table table:
            table.Style = null;
            if (table.HasFormatting)
            {
              table.Format.ClearFormatting();
            }
            break;
          case Row row:
            if (row.HasFormatting)
            {
              row.Format.ClearFormatting();
            }
            break;
          case Paragraph paragraph:
            paragraph.Style = null;
            if (paragraph.HasFormatting)
            {
              paragraph.Format.ClearFormatting();
            }
            if (paragraph.HasMarkFormatting)
            {
              ((FormattedMark)paragraph.Mark).FontForReadOnly = null;
              paragraph.Mark.ClearFormatting();
            }
            break;
          case Run run:
            run.Style = null;
            if (run.HasFormatting)
            {
              run.Font.ClearFormatting();
            }
            break;
          case ContentControl contentControl:
            contentControl.Style = null;
            if (contentControl.HasFontFormatting)
            {
              contentControl.Font.ClearFormatting();
            }
            if (contentControl.HasColorFormatting)
            {
              contentControl.Color.ClearFormatting();
            }
            if (contentControl.HasMarkFormatting)
            {
              contentControl.EndMark.ClearFormatting();
            }
            break;
          case Picture _:
          case ContentMark _:
          case ControlContent _:
          case Text _:
            break;
          case Cell cell:
            if (cell.HasFormatting)
            {
              cell.Format.ClearFormatting();
            }
            break;
        }
      }
    }

    /// <summary>
    /// Start marker of the range.
    /// </summary>
    public Marker Start { get { return _start; } internal set { _start = value; } }

    /// <summary>
    /// End marker of the range.
    /// </summary>
    public Marker End { get { return _end; } internal set { _end = value; } }

    /// <summary>
    /// Returns the <see cref="DocumentBase"/> declaring this object.
    /// </summary>
    public DocumentBase Document { get { return _document; } private set { _document = value; } }

    /// <summary>
    /// Returns a collection of the sections in this object.
    /// </summary>
    public SectionCollection Sections
    {
      get
      {
        if (Body.CanContainTopLevelContent == false) return null;
        if (_sections == null) _sections = new SectionCollection(this);
        return _sections;
      }
    }

    /// <summary>
    /// Returns a collection of the tables in this object.
    /// </summary>
    public TableCollection Tables
    {
      get
      {
        if (_tables == null) _tables = new TableCollection(this);
        return _tables;
      }
    }

    /// <summary>
    /// Returns a collection of the rows in this object.
    /// </summary>
    public RowCollection Rows
    {
      get
      {
        if (_rows == null) _rows = new RowCollection(this);
        return _rows;
      }
    }

    /// <summary>
    /// Returns a collection of the cells in this object.
    /// </summary>
    public CellCollection Cells
    {
      get
      {
        if (_cells == null) _cells = new CellCollection(this);
        return _cells;
      }
    }

    /// <summary>
    /// Returns a collection of the paragraphs in this object.
    /// </summary>
    public ParagraphCollection Paragraphs
    {
      get
      {
        if (_paragraphs == null) _paragraphs = new ParagraphCollection(this);
        return _paragraphs;
      }
    }

    /// <summary>
    /// Returns a collection of the simple fields in this object.
    /// </summary>
    public SimpleFieldCollection SimpleFields
    {
      get
      {
        if (_simpleFields == null) _simpleFields = new SimpleFieldCollection(this);
        return _simpleFields;
      }
    }

    /// <summary>
    /// Returns a collection of the complex fields in this object.
    /// </summary>
    public ComplexFieldCollection ComplexFields
    {
      get
      {
        if (_complexFields == null) _complexFields = new ComplexFieldCollection(this);
        return _complexFields;
      }
    }

    /// <summary>
    /// Returns a collection of the hyperlinks in this object.
    /// </summary>
    public HyperlinkCollection Hyperlinks
    {
      get
      {
        if (_hyperlinks == null) _hyperlinks = new HyperlinkCollection(this);
        return _hyperlinks;
      }
    }

    /// <summary>
    /// Returns a collection of the runs in this object.
    /// </summary>
    public RunCollection Runs
    {
      get
      {
        if (_runs == null) _runs = new RunCollection(this);
        return _runs;
      }
    }

    /// <summary>
    /// Returns a collection of the texts in this object.
    /// </summary>
    public TextCollection Texts
    {
      get
      {
        if (_texts == null) _texts = new TextCollection(this);
        return _texts;
      }
    }

    /// <summary>
    /// Returns a collection of the pictures in this object.
    /// </summary>
    public PictureCollection Pictures
    {
      get
      {
        if (_pictures == null) _pictures = new PictureCollection(this);
        return _pictures;
      }
    }

    /// <summary>
    /// Returns a collection of the bookmarks in this object.
    /// </summary>
    public BookmarkCollection Bookmarks
    {
      get
      {
        if (_bookmarks == null) _bookmarks = new BookmarkCollection(this);
        return _bookmarks;
      }
    }

    /// <summary>
    /// Returns a collection of the comments in this object.
    /// </summary>
    /// <returns>If the owner cannot contain top level content,
    /// <c>null</c> is returned.</returns>
    public CommentCollection Comments
    {
      get
      {
        if (Body.CanContainTopLevelContent == false) return null;
        if (_comments == null) _comments = new CommentCollection(this);
        return _comments;
      }
    }

    /// <summary>
    /// Returns a collection of the footnotes in this object.
    /// </summary>
    /// <returns>If the owner cannot contain top level content,
    /// <c>null</c> is returned.</returns>
    public FootnoteCollection Footnotes
    {
      get
      {
        if (Body.CanContainTopLevelContent == false) return null;
        if (_footnotes == null) _footnotes = new FootnoteCollection(this);
        return _footnotes;
      }
    }

    /// <summary>
    /// Returns a collection of the endnotes in this object.
    /// </summary>
    /// <returns>If the owner cannot contain top level content,
    /// <c>null</c> is returned.</returns>
    public EndnoteCollection Endnotes
    {
      get
      {
        if (Body.CanContainTopLevelContent == false) return null;
        if (_endnotes == null) _endnotes = new EndnoteCollection(this);
        return _endnotes;
      }
    }

    /// <summary>
    /// Returns a collection of the content controls in this object.
    /// </summary>
    public ContentControlCollection ContentControls
    {
      get
      {
        if (_contentControls == null) _contentControls = new ContentControlCollection(this);
        return _contentControls;
      }
    }

    /// <summary>
    /// Returns a collection of the bidirectional overrides in this object.
    /// </summary>
    public BidirectionalOverrideCollection BidirectionalOverrides
    {
      get
      {
        if (_bidirectionalOverrides == null) _bidirectionalOverrides = new BidirectionalOverrideCollection(this);
        return _bidirectionalOverrides;
      }
    }

    /// <summary>
    /// Returns a collection of the oMath paragraphs in this object.
    /// </summary>
    public OMathParagraphCollection OMathParagraphs
    {
      get
      {
        if (_oMathParagraphs == null) _oMathParagraphs = new OMathParagraphCollection(this);
        return _oMathParagraphs;
      }
    }

    /// <summary>
    /// Returns a collection of the oMaths in this object.
    /// </summary>
    public OMathCollection OMaths
    {
      get
      {
        if (_oMaths == null) _oMaths = new OMathCollection(this);
        return _oMaths;
      }
    }

    /// <summary>
    /// Returns a collection of the oMath structs in this object.
    /// </summary>
    public OMathStructCollection OMathStructs
    {
      get
      {
        if (_oMathStructs == null) _oMathStructs = new OMathStructCollection(this);
        return _oMathStructs;
      }
    }

    /// <summary>
    /// Returns a collection of the oMath elements in this object.
    /// </summary>
    public OMathElementCollection OMathElements
    {
      get
      {
        if (_oMathElements == null) _oMathElements = new OMathElementCollection(this);
        return _oMathElements;
      }
    }

    /// <summary>
    /// Returns a collection of the oMath matrix rows in this object.
    /// </summary>
    public OMathMatrixRowCollection OMathMatrixRows
    {
      get
      {
        if (_oMathMatrixRows == null) _oMathMatrixRows = new OMathMatrixRowCollection(this);
        return _oMathMatrixRows;
      }
    }

    /// <summary>
    /// Returns a collection of the unknown contents in this object.
    /// </summary>
    public UnknownContentCollection Unknowns
    {
      get
      {
        if (_unknownContents == null) _unknownContents = new UnknownContentCollection(this);
        return _unknownContents;
      }
    }

    /// <summary>
    /// Returns a collection of the editable ranges in this object.
    /// </summary>
    public EditableRangeCollection EditableRanges
    {
      get
      {
        if (_editableRanges == null) _editableRanges = new EditableRangeCollection(this);
        return _editableRanges;
      }
    }

    /// <summary>
    /// Returns a collection of the drawing objects in this object.
    /// </summary>
    /// <remarks>If the owner cannot contain drawings,
    /// the collection will be <c>null</c>.</remarks>
    public ShapeCollection Shapes
    {
      get
      {
        if (_shapes == null && Body.CanContainDrawings)
        {
          _shapes = new ShapeCollection(this);
        }
        return _shapes;
      }
    }

    /// <summary>
    /// Returns a collection of <see cref="GroupShape" />.
    /// </summary>
    public GroupShapeCollection GroupShapes
    {
      get
      {
        if (_groupShapes == null && Body.CanContainDrawings)
        {
          _groupShapes = new GroupShapeCollection(this);
        }
        return _groupShapes;
      }
    }

    /// <summary>
    /// Returns a collection of <see cref="CanvasShape" />.
    /// </summary>
    public CanvasShapeCollection CanvasShapes
    {
      get
      {
        if (_canvasShapes == null && Body.CanContainDrawings) _canvasShapes = new CanvasShapeCollection(this);
        return _canvasShapes;
      }
    }

    /// <summary>
    /// Returns a collection of <see cref="InkShape" />.
    /// </summary>
    public InkShapeCollection InkShapes
    {
      get
      {
        if (_inkShapes == null && Body.CanContainDrawings)
        {
          _inkShapes = new InkShapeCollection(this);
        }
        return _inkShapes;
      }
    }

    /// <summary>
    /// Returns a collection of <see cref="TextFrame" />.
    /// </summary>
    public TextFrameCollection TextFrames
    {
      get
      {
        if (_textFrames == null && Body.CanContainDrawings)
        {
          _textFrames = new TextFrameCollection(this);
        }
        return _textFrames;
      }
    }

    /// <summary>
    /// Returns a collection of <see cref="ShapeBase"/>.
    /// </summary>
    /// <returns>The returned collection contains the following types:
    /// <see cref="Shape"/>, <see cref="GroupShape"/>, <see cref="CanvasShape"/>,
    /// <see cref="InkShape"/>, and <see cref="TextFrame"/>.
    /// </returns>
    public ContentObjectCollection<ShapeBase> GetDrawings()
    {
      return new ContentObjectCollection<ShapeBase>(this);
    }

    /// <summary>
    /// Returns the text of all contents in the range.
    /// </summary>
    public string Text { get { return GetText(ContentCheck.Default); } }

    /// <summary>
    /// Gets a value indicating whether the range is empty.
    /// </summary>
    public bool IsEmpty { get { return Start.Node.Next == End.Node; } }

    /// <summary>
    /// Removes all the elements from this object.
    /// </summary>
    public virtual void Clear()
    {
      ClearContents(false);
    }

    /// <summary>
    /// Gets a new <see cref="PersistentRange" /> object which is defined by
    /// the specified two <see cref="ContentObject"/>s.
    /// </summary>
    /// <param name="first">The first content object.</param>
    /// <param name="last">The last content object.</param>
    /// <returns>The created <see cref="PersistentRange"/>.</returns>
    public PersistentRange GetPersistentRange(ContentObject first, ContentObject last)
    {
      return new PersistentRange(Body, first.Start, last.End);
    }

    /// <summary>
    /// Gets a new <see cref="PersistentRange" /> object which is defined by
    /// the specified two <see cref="Marker"/>s.
    /// </summary>
    /// <param name="start">The start marker.</param>
    /// <param name="end">The end marker.</param>
    /// <returns>The created <see cref="PersistentRange"/>.</returns>
    public PersistentRange GetPersistentRange(Marker start, Marker end)
    {
      return new PersistentRange(Body, start, end);
    }

    /// <summary>
    /// Gets a value indicating whether the range is alive.
    /// </summary>
    public bool IsAlive
    {
      get { return Start.Node.List != null && End.Node.List != null; }
    }

    /// <summary>
    /// Determines the relationship between the start and end locations of two <see cref="RangeBase"/>.
    /// </summary>
    /// <remarks>For two <see cref="RangeBase"/>s belonging to different documents,
    /// this method always returns <see cref="LocationRelation.Unrelated"/>.</remarks>
    public LocationRelation CompareLocationWith(RangeBase range)
    {
      if (Body != range.Body)
      {
        return LocationRelation.Unrelated;
      }

      Body.OrderTracker.Commit();
      double startLocation = Start._location;
      double endLocation = End._location;
      double rangeStartLocation = range.Start._location;
      double rangeEndLocation = range.End._location;
      return CompareRanges(startLocation, endLocation, rangeStartLocation, rangeEndLocation);
    }

    /// <summary>
    /// Copy all the elements of this object to the specified <see cref="RangeBase" />,
    /// starting at the specified location.
    /// </summary>
    /// <param name="to">The target range to copy elements to.</param>
    /// <param name="insertLocation">The location to insert the elements.</param>
    /// <param name="copyStrategy">The style and direct formatting copy strategy.</param>
    public Range CopyTo(
      RangeBase to, InsertLocation insertLocation,
      FormattingCopyStrategy copyStrategy = FormattingCopyStrategy.Copy)
    {
      return CopyInternal(to, insertLocation, copyStrategy, null, CopyContext.None);
    }

    /// <summary>
    /// Moves all the elements of this object to the specified <see cref="RangeBase" />,
    /// starting at the specified location.
    /// Returns the range of target range new content.
    /// </summary>
    /// <param name="to">The target range to move elements to.</param>
    /// <param name="insertLocation">The location to insert elements.</param>
    /// <param name="copyStrategy">The style and direct formatting copy strategy.</param>
    public Range MoveTo(
      RangeBase to, InsertLocation insertLocation,
      FormattingCopyStrategy copyStrategy = FormattingCopyStrategy.Copy)
    {
      return MoveInternal(to, insertLocation, copyStrategy, null);
    }

    /// <summary>
    /// Returns a <see cref="ContentObjectCollection" /> of inner <see cref="ContentObject" />s of the specific type.
    /// Inner <see cref="ContentObject" />s are members in <see cref="ContentObject.Children" />.
    /// </summary>
    /// <typeparam name="T">Type of inner <see cref="ContentObject" />s in the <see cref="ContentObjectCollection" />
    /// returned.
    /// </typeparam>
    public ContentObjectCollection<T> GetInnerCollection<T>() where T : ContentObject
    {
      Type type = typeof(T);
      if (type == typeof(UnknownContent))
      {
        return new UnknownContentCollection(Range, () => new RangeContentFactory<UnknownContent>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(BidirectionalOverride))
      {
        return new BidirectionalOverrideCollection(Range, () => new RangeContentFactory<BidirectionalOverride>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(ContentControl))
      {
        return new ContentControlCollection(Range, () => new RangeContentFactory<ContentControl>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(FieldCode))
      {
        return new FieldCodeCollection(Range, () => new RangeContentFactory<FieldCode>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(SimpleField))
      {
        return new SimpleFieldCollection(Range, () => new RangeContentFactory<SimpleField>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Hyperlink))
      {
        return new HyperlinkCollection(Range, () => new RangeContentFactory<Hyperlink>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Paragraph))
      {
        return new ParagraphCollection(Range, () => new RangeContentFactory<Paragraph>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Run))
      {
        return new RunCollection(Range, () => new RangeContentFactory<Run>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Picture))
      {
        return new PictureCollection(Range, () => new RangeContentFactory<Picture>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Cell))
      {
        return new CellCollection(Range, () => new RangeContentFactory<Cell>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Row))
      {
        return new RowCollection(Range, () => new RangeContentFactory<Row>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Table))
      {
        return new TableCollection(Range, () => new RangeContentFactory<Table>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Text))
      {
        return new TextCollection(Range, () => new RangeContentFactory<Text>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(OMathParagraph))
      {
        return new OMathParagraphCollection(Range, () => new RangeContentFactory<OMathParagraph>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(OMath))
      {
        return new OMathCollection(Range, () => new RangeContentFactory<OMath>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(OMathStruct))
      {
        return new OMathStructCollection(Range, () => new RangeContentFactory<OMathStruct>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(OMathElement))
      {
        return new OMathElementCollection(Range, () => new RangeContentFactory<OMathElement>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(OMathMatrixRow))
      {
        return new OMathMatrixRowCollection(Range, () => new RangeContentFactory<OMathMatrixRow>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Footnote))
      {
        if (Body.CanContainTopLevelContent == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new FootnoteCollection(Range, () => new RangeContentFactory<Footnote>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Endnote))
      {
        if (Body.CanContainTopLevelContent == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new EndnoteCollection(Range, () => new RangeContentFactory<Endnote>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(CanvasShape))
      {
        if (Body.CanContainDrawings == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new CanvasShapeCollection(Range, () => new RangeContentFactory<CanvasShape>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(GroupShape))
      {
        if (Body.CanContainDrawings == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new GroupShapeCollection(Range, () => new RangeContentFactory<GroupShape>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(InkShape))
      {
        if (Body.CanContainDrawings == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new InkShapeCollection(Range, () => new RangeContentFactory<InkShape>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(Shape))
      {
        if (Body.CanContainDrawings == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new ShapeCollection(Range, () => new RangeContentFactory<Shape>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(TextFrame))
      {
        if (Body.CanContainDrawings == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new TextFrameCollection(Range, () => new RangeContentFactory<TextFrame>(Range)) as ContentObjectCollection<T>;
      }
      else if (type == typeof(LinkedTextFrame))
      {
        if (Body.CanContainDrawings == false)
        {
          throw new ArgumentException(string.Format(FieldMessages.ContentObjectOnlyExistsInWordDocument, type.Name));
        }
        return new LinkedTextFrameCollection(Range, () => new RangeContentFactory<LinkedTextFrame>(Range)) as ContentObjectCollection<T>;
      }
      return new ContentObjectCollection<T>(Range, () => new RangeContentFactory<T>(Range));
    }

    /// <summary>
    /// Inserts the oMath equation in this object.
    /// </summary>
    public ContentObject[] InsertOMathEquation(OMathBuiltInEquation equation, InsertLocation location)
    {
      var equationInserter = new OpenXmlDocumentSerializer();
      return equationInserter.Insert(equation, this, location);
    }

    /// <summary>
    /// Updates all fields in the content range by the layout calculation.
    /// </summary>
    /// <param name="layoutSettings">The settings for updating fields.</param>
    public void UpdateFields(WordLayoutSettings layoutSettings = null)
    {
      FieldUpdater.UpdateRange(this, layoutSettings);
    }

    internal string Guid
    {
      get { return _guid; }
      private set { _guid = value; }
    }

    internal Body Body
    {
      get { return _owner; }
      private set { _owner = value; }
    }

    internal MarkerOrderTracker OrderTracker
    {
      get { return _changes; }
      set { _changes = value; }
    }

    internal LinkedTextFrameCollection LinkedTextFrames
    {
      get
      {
        if (_linkedTextFrames == null && Body.CanContainDrawings)
        {
          _linkedTextFrames = new LinkedTextFrameCollection(this);
        }
        return _linkedTextFrames;
      }
    }

    internal Range CopyInternal(RangeBase to, InsertLocation insertLocation,
      FormattingCopyStrategy copyStrategy, Func<CopyService, bool> setOptions, CopyContext context = CopyContext.None)
    {
      RangeBase source = this;
      if (StyleCopyCheck.WillChangeStyle(source, to, insertLocation))
      {
        source = to.Document._impl.Copy(source, copyStrategy, false);
      }

      var helper = new CopyService(copyStrategy);
      if (setOptions != null && !setOptions(helper)) return null;

      return helper.Execute(source, to, insertLocation, context, false);
    }

    internal Range MoveInternal(
        RangeBase to, InsertLocation insertLocation,
        FormattingCopyStrategy copyStrategy, Func<CopyService, bool> setOptions)
    {
      RangeBase source = this;
      var relation = CompareLocationWith(to);
      switch (relation)
      {
        case LocationRelation.Before:
        case LocationRelation.After:
        case LocationRelation.Inside:
        case LocationRelation.Unrelated:
        case LocationRelation.AdjacentBefore:
        case LocationRelation.AdjacentAfter:
        case LocationRelation.Equal: break;
        default:
          throw new ArgumentException(FieldMessages.InvalidOperation);
      }
      switch (insertLocation)
      {
        case InsertLocation.Before:
          if (relation == LocationRelation.AdjacentBefore)
            throw new ArgumentException(FieldMessages.InvalidOperation);
          break;
        case InsertLocation.Start:
        case InsertLocation.End:
          if (relation == LocationRelation.Equal)
            throw new ArgumentException(FieldMessages.InvalidOperation);
          break;
        case InsertLocation.After:
          if (relation == LocationRelation.AdjacentAfter)
            throw new ArgumentException(FieldMessages.InvalidOperation);
          break;
      }

      if (relation != LocationRelation.Unrelated)
      {
        source = to.Document._impl.Copy(source, copyStrategy, false);
      }

      var rg = source.CopyInternal(to, insertLocation, copyStrategy, setOptions, CopyContext.None);

      ClearContents(true);

      return rg;
    }

    internal void ClearContents(bool removeMarkers)
    {
      var stack = new HashSet<ContentObject>(ListTemplateComparer.Default);
      var stack2 = new HashSet<ContentRange>(ListTemplateComparer.Default);
      var end = removeMarkers ? End.Next : End;
      var node = (removeMarkers || Start == End) ? Start.Node : Start.Node.Next;
      while (node != null && node.Value != end)
      {
        var currentNode = node;
        node = currentNode.Next;

        var c = currentNode.Value.Content;
        if (currentNode.Value.Type == MarkerType.Start)
        {
          if (c != null) c.BeginUpdateCollection();
          if (c != null) stack.Add(c);
          continue;
        }

        var clear = false;
        if (currentNode.Value.Type == MarkerType.Whole)
        {
          clear = true;
        }
        else if (stack.Contains(c))
        {
          clear = true;
          stack.Remove(c);
        }

        if (clear && c != null)
        {
          c.Detach(false);
          var mark = c as ContentMark;

          if (mark != null && mark.IsInTable)
          {
            if (!stack2.Contains(mark.Owner))
            {
              stack2.Add(mark.Owner);
            }
            else
            {
              stack2.Remove(mark.Owner);
              mark.Owner.Detach(false);
            }
          }
        }
      }
    }

    internal override ContentFactory<ContentObject> CreateEnumerator()
    {
      return new ContentSequence<ContentObject>(this, false);
    }

    internal In FindEnclosing<In>(ContentObject content, ContentObject ignore = null, bool traceFeature = false) where In : ContentObject
    {
      return FindCommon<In>(content.Start.Node.Previous, content.End.Node.Next, ignore, traceFeature);
    }

    internal In FindBetween<In>(Marker first, Marker last, ContentObject ignore = null, bool traceFeature = false) where In : ContentObject
    {
      if (first == null || last == null) return default(In);
      return FindCommon<In>(first.Node, last.Node, ignore, traceFeature);
    }

    internal In FindCommon<In>(LinkedListNode<Marker> firstNode, LinkedListNode<Marker> lastNode,
      ContentObject ignore = null, bool traceFeature = false) where In : ContentObject
    {
      while (firstNode != null && lastNode != null)
      {
        if ((firstNode.Value.Content as In) == null)
        {
          if (Ignore(firstNode.Value.Content, ignore, traceFeature))
          {
            return default(In);
          }
          firstNode = firstNode.Previous;
        }
        else
        {
          if ((lastNode.Value.Content as In) != null)
          {
            break;
          }
          if (Ignore(lastNode.Value.Content, ignore, traceFeature))
          {
            return default(In);
          }
          lastNode = lastNode.Next;
        }
      }

      if (firstNode == null || lastNode == null) return default(In);

      var bingo = false;
      var bang = false;
      var ancestors = new HashSet<ContentObject>(ListTemplateComparer.Default);
      var first = firstNode.Value.Content;
      var last = lastNode.Value.Content;

      while (first != null || last != null)
      {
        if (first == last && (first as In) != null) return first as In;
        if (ancestors.Contains(first)) return first as In;
        if (ancestors.Contains(last)) return last as In;

        if (bingo && bang) break;

        if (!bingo)
        {
          if (first != null)
          {
            if (Ignore(first, ignore, traceFeature))
            {
              bingo = true;
            }
            else if ((first as In) != null)
            {
              ancestors.Add(first);
            }
            first = first.ParentContent;
          }
        }
        if (!bang)
        {
          if (last != null)
          {
            if (Ignore(last, ignore, traceFeature))
            {
              bang = true;
            }
            else if ((last as In) != null)
            {
              ancestors.Add(last);
            }
            last = last.ParentContent;
          }
        }
      }

      return default(In);
    }

    private bool Ignore(ContentObject content, ContentObject ignore, bool traceFeature)
    {
      return (ignore != null && content == ignore) || (traceFeature && content != null && !content.IsBlockContainer && content.IsSplittable);
    }

    internal T SplitAt<T>(T content, ContentObject outerContent, InsertLocation location) where T : ContentObject
    {
      Marker first, last;
      if (outerContent == null)
      {
        switch (location)
        {
          case InsertLocation.Start:
            first = content.Start;
            last = content.Start.Node.Next.Value;
            break;
          case InsertLocation.End:
            first = content.End.Node.Previous.Value;
            last = content.End;
            break;
          default:
            throw new InvalidSplitPositionException(FieldMessages.InvalidSplitPosition);
        }
      }
      else
      {
        ContentObject o = outerContent.ParentContent;
        while (o != null && o != content)
        {
          o = o.ParentContent;
        }
        if (o == null) throw new InvalidSplitPositionException(FieldMessages.ContentNotAncestorOfOuterContent);

        switch (location)
        {
          case InsertLocation.Before:
            first = outerContent.Start.Node.Previous.Value;
            last = outerContent.Start;
            break;
          case InsertLocation.Start:
            first = outerContent.Start;
            last = outerContent.Start.Node.Next.Value;
            break;
          case InsertLocation.End:
            first = outerContent.End.Node.Previous.Value;
            last = outerContent.End;
            break;
          case InsertLocation.After:
            first = outerContent.End;
            last = outerContent.End.Node.Next.Value;
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(location));
        }
      }

      return (T)SplitContent(content, first, last);
    }

    internal ContentObject SplitContent(ContentObject content, Marker first, Marker last)
    {
      if (!content.IsSplittable)
      {
        throw new ContentNotSplittableException(content);
      }
      List<ContentObject> stack = new List<ContentObject>();
      var testContent = FindBetween<ContentObject>(first, last, null, false);
      for (; testContent != null && testContent != content; testContent = testContent.ParentContent)
      {
        if (!testContent.IsSplittable)
        {
          throw new ContentNotSplittableException(content, testContent);
        }
        stack.Add(testContent);
      }
      if (testContent != content)
      {
        throw new InvalidSplitPositionException();
      }

      foreach (var s in stack)
      {
        var a = SplitContent(s, first, last);
        if (a != s)
        {
          first = s.End;
          last = a.Start;
        }
      }

      var result = content.SplitTail();
      if (result == content) return result;
      result.ParentContent = content.ParentContent;
      InsertContent(result, first, last, InsertLocation.Start);

      var endMark = content.End;
      var n1 = endMark.Insert(result.Start.Node);
      var n2 = result.End.Insert(n1);
      result.Start.Insert(n2);
      endMark.SwapWith(result.End);

      foreach (var c in result.Children)
      {
        c.ParentContent = result;
      }
      return result;
    }

    internal bool TrySplitContent(
        ContentObject content, Marker first, Marker last,
        out ContentCategory splitLocation, out Exception exception)
    {
      exception = null;
      splitLocation = ContentCategory.None;
      if (!content.IsSplittable)
      {
        exception = new ContentNotSplittableException(content);
        return false;
      }
      List<ContentObject> stack = new List<ContentObject>();
      var testContent = FindBetween<ContentObject>(first, last, null, false);
      for (; testContent != null && testContent != content; testContent = testContent.ParentContent)
      {
        if (!testContent.IsSplittable)
        {
          exception = new ContentNotSplittableException(content, testContent);
          return false;
        }
        stack.Add(testContent);
      }
      if (testContent != content)
      {
        exception = new InvalidSplitPositionException();
        return false;
      }

      foreach (var s in stack)
      {
        if (!TrySplitContent(s, first, last, out splitLocation, out exception))
        {
          return false;
        }
        if (splitLocation != ContentCategory.Inline)
        {
          first = s.End;
        }
      }

      switch (content.Category)
      {
        case ContentCategory.None:
          exception = new ContentNotSplittableException();
          return false;
        case ContentCategory.Block:
          if (first == OrderTracker.End)
          {
            return OrderTracker.TrySend(first, out exception);
          }
          else
          {
            return OrderTracker.TryReceive(first, out exception);
          }
        case ContentCategory.Inline:
        default:
          return true;
      }
    }

    internal void InsertContent(ContentObject content, Marker into, Marker after, InsertLocation location)
    {
      InsertMarkers(content.Start, content.End, into, after, location);
    }

    internal void InsertMarkers(Marker start, Marker end, Marker into, Marker after, InsertLocation location)
    {
      switch (location)
      {
        case InsertLocation.Before:
          if (into == OrderTracker.AfterEnd)
          {
            OrderTracker.Receive(into, start, true);
          }
          else
          {
            OrderTracker.Send(into, start, true);
          }
          break;
        case InsertLocation.Start:
          if (into == OrderTracker.End)
          {
            OrderTracker.Send(into, start, true);
          }
          else
          {
            OrderTracker.Receive(into, start, true);
          }
          break;
        case InsertLocation.End:
          if (after == OrderTracker.AfterEnd)
          {
            OrderTracker.Receive(after, start, true);
          }
          else
          {
            OrderTracker.Send(after, start, true);
          }
          break;
        case InsertLocation.After:
          if (after == OrderTracker.End)
          {
            OrderTracker.Send(after, start, true);
          }
          else
          {
            OrderTracker.Receive(after, start, true);
          }
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(location));
      }

      if (start != end)
      {
        OrderTracker.Receive(start, end, false);
      }
    }

    internal bool TryInsertMarkers(Marker into, Marker after, InsertLocation location, out Exception exception)
    {
      switch (location)
      {
        case InsertLocation.Before:
          if (into == OrderTracker.AfterEnd)
          {
            return OrderTracker.TryReceive(into, out exception);
          }
          return OrderTracker.TrySend(into, out exception);
        case InsertLocation.Start:
          if (into == OrderTracker.End)
          {
            return OrderTracker.TrySend(into, out exception);
          }
          return OrderTracker.TryReceive(into, out exception);
        case InsertLocation.End:
          if (after == OrderTracker.AfterEnd)
          {
            return OrderTracker.TryReceive(after, out exception);
          }
          return OrderTracker.TrySend(after, out exception);
        case InsertLocation.After:
          if (after == OrderTracker.End)
          {
            return OrderTracker.TrySend(after, out exception);
          }
          return OrderTracker.TryReceive(after, out exception);
        default:
          exception = new ArgumentOutOfRangeException(nameof(location));
          return false;
      }
    }

    internal bool CanInsertType(Type contentObjectType, InsertLocation insertLocation, out Exception exception)
    {
      if (contentObjectType == null)
      {
        exception = new ArgumentNullException(nameof(contentObjectType));
        return false;
      }

#pragma warning disable IDE0010 // Add missing cases
      switch (contentObjectType)
      {
        case Type _ when contentObjectType == typeof(UnknownContent):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(Table):
          return Tables.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Row):
          return Rows.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Cell):
          return Cells.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Paragraph):
          return Paragraphs.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(SimpleField):
          return SimpleFields.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Hyperlink):
          return Hyperlinks.TryInsert(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Run):
          return Runs.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Text):
          return Texts.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Tab):
          return Texts.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Break):
          return Texts.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(Symbol):
          return Texts.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(LastRenderedPageBreak):
          return Texts.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(FieldChar):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(FieldCode):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(Picture):
          return Pictures.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(BookmarkStart):
          return Bookmarks.TryAdd((RangeLocation)insertLocation, out exception);
        case Type _ when contentObjectType == typeof(BookmarkEnd):
          return Bookmarks.TryAdd((RangeLocation)insertLocation, out exception);
        case Type _ when contentObjectType == typeof(CommentStart):
          if (Comments == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return Comments.TryAdd((RangeLocation)insertLocation, out exception);
        case Type _ when contentObjectType == typeof(CommentEnd):
          if (Comments == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return Comments.TryAdd((RangeLocation)insertLocation, out exception);
        case Type _ when contentObjectType == typeof(CommentReference):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(CommentInfo):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(Footnote):
          if (Footnotes == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return Footnotes.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(FootnoteReferenceMark):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(SeparatorMark):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(ContinuationSeparatorMark):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(Endnote):
          if (Endnotes == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return Endnotes.TryInsertRuns(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(EndnoteReferenceMark):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(ContentControl):
          exception = new ArgumentException(FieldMessages.InvalidOperationLocationNotSupported);
          return false;
        case Type _ when contentObjectType == typeof(ControlContent):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(EditableRangeStart):
          return EditableRanges.TryAdd((RangeLocation)insertLocation, out exception);
        case Type _ when contentObjectType == typeof(EditableRangeEnd):
          return EditableRanges.TryAdd((RangeLocation)insertLocation, out exception);
        case Type _ when contentObjectType == typeof(SectionBreak):
          exception = new InvalidParentContentException();
          return false;
        case Type _ when contentObjectType == typeof(BidirectionalOverride):
          return BidirectionalOverrides.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(ShapeBase):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(Shape):
          if (Shapes == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return Shapes.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(GroupShape):
          if (GroupShapes == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return GroupShapes.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(CanvasShape):
          if (CanvasShapes == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return CanvasShapes.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(InkShape):
          if (InkShapes == null)
          {
            exception = new ArgumentException(FieldMessages.ContentNotSupportedInDocument);
            return false;
          }
          return InkShapes.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(TextFrame):
          exception = new InvalidParentContentException();
          return false;
        case Type _ when contentObjectType == typeof(LinkedTextFrame):
          exception = new InvalidParentContentException();
          return false;
        case Type _ when contentObjectType == typeof(OMathParagraph):
          return OMathParagraphs.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(OMath):
          return OMaths.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType.BaseType == typeof(OMathStruct):
          return OMathStructs.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(OMathElement):
          return OMathElements.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(OMathMatrixRow):
          return OMathMatrixRows.TryAdd(insertLocation, out exception);
        case Type _ when contentObjectType == typeof(ContentMark):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
        case Type _ when contentObjectType == typeof(FormattedContentObject):
          exception = new ArgumentException(FieldMessages.CannotInsertContentType);
          return false;
      }
#pragma warning restore IDE0010

      exception = new ArgumentException(FieldMessages.InvalidInnerContentType);
      return false;
    }

    internal bool CanInsertContentControl(ContentControlType targetType, InsertLocation insertLocation, out Exception exception)
    {
      return ContentControls.TryAdd(targetType, insertLocation, out exception);
    }

    internal T FindPreviousContent<T>(Marker first, Marker last, MarkerType? type) where T : ContentObject
    {
      var n = last?.Node;
      var node = PreviousOf<T>(first.Node, n);
      while (node != null)
      {
        if (type != null && node.Value.Type != type)
        {
          node = PreviousOf<T>(node, n);
        }
        else
        {
          return node.Value.Content as T;
        }
      }
      return default(T);
    }

    internal T FindNextContent<T>(Marker first, Marker last, MarkerType? type) where T : ContentObject
    {
      var n = last?.Node;
      var node = NextOf<T>(first.Node, n);
      while (node != null)
      {
        if (type != null && node.Value.Type != type)
        {
          node = NextOf<T>(node, n);
        }
        else
        {
          return node.Value.Content as T;
        }
      }
      return default(T);
    }

    internal bool GetInsertionPoint(InsertLocation insertLocation, out ContentObject outerContent, out InsertLocation adjustedInsertLocation)
    {
      outerContent = null;
      adjustedInsertLocation = insertLocation;
      if (Start == End)
      {
        outerContent = Start.Content;
      }
      else
      {
        switch (insertLocation)
        {
          case InsertLocation.Before:
            outerContent = Start.Content;
            if (Start.Type == MarkerType.End)
            {
              adjustedInsertLocation = InsertLocation.End;
            }
            break;
          case InsertLocation.Start:
            outerContent = Start.Content;
            if (Start.Type == MarkerType.End)
            {
              adjustedInsertLocation = InsertLocation.After;
            }
            break;
          case InsertLocation.End:
            outerContent = End.Content;
            if (End.Type == MarkerType.Start)
            {
              adjustedInsertLocation = InsertLocation.Before;
            }
            break;
          case InsertLocation.After:
            outerContent = End.Content;
            if (End.Type == MarkerType.Start)
            {
              adjustedInsertLocation = InsertLocation.Start;
            }
            break;
          default:
            return false;
        }
      }
      return outerContent != null;
    }

    internal static LocationRelation CompareRanges(double startLocation, double endLocation, double rangeStartLocation, double rangeEndLocation)
    {
      if (startLocation == rangeStartLocation && endLocation == rangeEndLocation)
      {
        return LocationRelation.Equal;
      }
      else if (startLocation == rangeStartLocation && rangeEndLocation > startLocation && endLocation > rangeEndLocation)
      {
        return LocationRelation.ContainsStart;
      }
      else if (startLocation < rangeStartLocation && rangeStartLocation < endLocation && endLocation == rangeEndLocation)
      {
        return LocationRelation.ContainsEnd;
      }
      else if (startLocation < rangeStartLocation && endLocation > rangeEndLocation)
      {
        return LocationRelation.Contains;
      }
      else if (startLocation == rangeStartLocation && endLocation > rangeStartLocation && endLocation < rangeEndLocation)
      {
        return LocationRelation.InsideStart;
      }
      else if (startLocation > rangeStartLocation && startLocation < rangeEndLocation && endLocation == rangeEndLocation)
      {
        return LocationRelation.InsideEnd;
      }
      else if (startLocation > rangeStartLocation && endLocation < rangeEndLocation)
      {
        return LocationRelation.Inside;
      }
      else if (startLocation <= rangeStartLocation && endLocation == rangeStartLocation)
      {
        return LocationRelation.AdjacentBefore;
      }
      else if (startLocation < rangeStartLocation && endLocation > rangeStartLocation && endLocation < rangeEndLocation)
      {
        return LocationRelation.OverlapsBefore;
      }
      else if (endLocation < rangeStartLocation)
      {
        return LocationRelation.Before;
      }
      else if (startLocation == rangeEndLocation && endLocation >= rangeEndLocation)
      {
        return LocationRelation.AdjacentAfter;
      }
      else if (startLocation > rangeStartLocation && startLocation < rangeEndLocation && endLocation > rangeEndLocation)
      {
        return LocationRelation.OverlapsAfter;
      }
      else if (startLocation > rangeEndLocation)
      {
        return LocationRelation.After;
      }
      else
      {
        return LocationRelation.Unrelated;
      }
    }

    internal InsertLocation ToInsertLocation(RangeLocation location, bool isOpen)
    {
      switch (location)
      {
        case RangeLocation.After:
          return InsertLocation.After;
        case RangeLocation.Before:
          return InsertLocation.Before;
        case RangeLocation.End:
          return InsertLocation.End;
        case RangeLocation.Start:
          return InsertLocation.Start;
        case RangeLocation.Content:
          return isOpen ? InsertLocation.End : InsertLocation.Start;
        case RangeLocation.Whole:
          return isOpen ? InsertLocation.After : InsertLocation.Before;
        default:
          throw new ArgumentOutOfRangeException(nameof(location));
      }
    }

    internal IEnumerable<IDocumentPart> EnumerateContents(bool includeHidden, bool includeMarkers, Predicate<IDocumentPart> filter, bool includeAll = false)
    {
      var it = new ContentWalker(this, includeHidden, includeMarkers, includeAll);
      while (it.MoveNext())
      {
        if (filter != null && !filter(it.Current))
        {
          continue;
        }
        yield return it.Current;
      }
    }

    internal string GetText(ContentCheck options)
    {
      CreateTextCore(options, null, out StringBuilder sb);
      return sb.ToString();
    }

    internal bool IsTextEmpty(ContentCheck options)
    {
      return CreateTextCore(options, sb => sb.Length == 0, out _);
    }

    internal bool IsTextBlank(ContentCheck options)
    {
      return CreateTextCore(options, sb => string.IsNullOrWhiteSpace(sb.ToString()), out _);
    }

    private LinkedListNode<Marker> PreviousOf<T>(LinkedListNode<Marker> from, LinkedListNode<Marker> stop) where T : ContentObject
    {
      for (var node = from.Previous; node != null && node != stop; node = node.Previous)
      {
        if ((node.Value.Content as T) != null)
        {
          return node;
        }
      }
      return null;
    }

    private LinkedListNode<Marker> NextOf<T>(LinkedListNode<Marker> from, LinkedListNode<Marker> stop) where T : ContentObject
    {
      for (var node = from.Next; node != null && node != stop; node = node.Next)
      {
        if ((node.Value.Content as T) != null)
        {
          return node;
        }
      }
      return null;
    }

    private bool CreateTextCore(ContentCheck options, Predicate<StringBuilder> func, out StringBuilder result)
    {
      var startNode = Start.Node;
      Marker ignoreEnd = null;
      result = new StringBuilder();
      while (startNode != End.Node.Next)
      {
        if (CheckText(startNode.Value, options, ref ignoreEnd))
        {
          startNode.Value.Content.AppendText(result, options);
        }
        if (func != null && func(result) == false)
        {
          return false;
        }
        if (startNode == End.Node) break;
        startNode = startNode.Next;
      }
      return true;
    }

    private bool CheckText(Marker marker, ContentCheck options, ref Marker ignoreEnd)
    {
      if (marker == ignoreEnd)
      {
        ignoreEnd = null;
        return false;
      }
      if (ignoreEnd != null) return false;
      if (marker.Content == null) return false;

      if (options.NotHide == false)
      {
        var formatContent = marker.Content as IFormattedContentObject;
        if (formatContent != null && formatContent.Font.Hidden)
        {
          ignoreEnd = (marker.Type == MarkerType.Start) ? marker.Content.End : null;
          return false;
        }
      }

      if (options.FormFieldValue == false)
      {
        var fieldChar = marker.Content as FieldChar;
        if (fieldChar != null && fieldChar.Type == MarkerType.Start)
        {
          ignoreEnd = fieldChar.Field?.SeparatorChar?.End ?? fieldChar.Field?.EndChar?.End;
          return false;
        }
      }

      return marker.Type == MarkerType.End || marker.Type == MarkerType.Whole;
    }

    /// <summary>
    /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
    /// </returns>
    public override string ToString()
    {
      if (BrabeVelDocument.HideGuidsInPrint)
      {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: ", GetType().Name);
      }
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", GetType().Name, Guid);
    }

    /// <summary>
    /// For internal use only.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public override string Print() { return Print(false); }
    /// <summary>
    /// For internal use only.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string Print(bool includeOrder)
    {
      var sb = new StringBuilder();
      sb.AppendLine(ToString());
      sb.AppendLine(base.Print());

      if (Sections != null) sb.Append(Sections.Print());
      sb.Append(Tables.Print());
      sb.Append(Rows.Print());
      sb.Append(Cells.Print());
      sb.Append(Paragraphs.Print());
      sb.Append(Runs.Print());
      sb.Append(Texts.Print());
      sb.Append(Pictures.Print());
      sb.Append(SimpleFields.Print());
      sb.Append(ComplexFields.Print());
      sb.Append(Hyperlinks.Print());
      sb.Append(Bookmarks.Print());
      sb.Append(ContentControls.Print());
      if (Comments != null) sb.Append(Comments.Print());
      if (Footnotes != null) sb.Append(Footnotes.Print());
      if (Endnotes != null) sb.Append(Endnotes.Print());
      if (EditableRanges != null) sb.Append(EditableRanges.Print());
      if (Shapes != null) sb.Append(Shapes.Print());
      if (GroupShapes != null) sb.Append(GroupShapes.Print());
      if (CanvasShapes != null) sb.Append(CanvasShapes.Print());
      if (InkShapes != null) sb.Append(InkShapes.Print());
      if (TextFrames != null) sb.Append(TextFrames.Print());
      if (LinkedTextFrames != null) sb.Append(LinkedTextFrames.Print());
      sb.Append(Unknowns.Print());

      if (includeOrder)
      {
        sb.AppendLine("==== ORDER ====");
        sb.Append(PrintOrder(true, true));
      }

      return sb.ToString();
    }

    /// <summary>
    /// For internal use only.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string PrintOrder(bool printPosition = true, bool printWeakRanges = true)
    {
      return OrderTracker.PrintCollectionOrder(Start, End, printPosition, printWeakRanges);
    }

    /// <summary>
    /// For internal use only.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public string PrintOrder(ContentObject first, ContentObject last, RangeLocation location)
    {
      return OrderTracker.PrintOrder(first, last, location);
    }

    /// <summary>
    /// For internal use only.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public override void DebugPrint() { DebugPrint(false); }
    /// <summary>
    /// For internal use only.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public void DebugPrint(bool includeOrder)
    {
#if DEBUG
      Console.Write(Print(includeOrder));
#endif
    }

    /// <summary>
    /// For internal use only.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public void DebugPrintOrder()
    {
#if DEBUG
      Console.WriteLine(PrintOrder(true));
#endif
    }
  }
}
