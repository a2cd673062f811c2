using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Where a list number stands in the space before the text (w:lvlJc).
    /// </summary>
    public enum ListNumberAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    /// <summary>
    /// What follows a list number before the paragraph's text (w:suff).
    /// </summary>
    public enum ListTrailingCharacter
    {
        Tab = 0,
        Space = 1,
        Nothing = 2,
    }

    /// <summary>
    /// A list as paragraphs refer to it (a numbering instance, w:num), with the levels of its
    /// definition (w:abstractNum) and the instance's overrides applied.
    /// </summary>
    public class ListTemplate
    {
        private readonly DocumentBase _document;
        private readonly W.NumberingInstance _instance;
        private ListLevelCollection _levels;

        internal ListTemplate(DocumentBase document, W.NumberingInstance instance)
        {
            _document = document;
            _instance = instance;
        }

        /// <summary>
        /// Gets the number paragraphs refer to the list by.
        /// </summary>
        public int Id => _instance.NumberID?.Value ?? 0;

        /// <summary>
        /// Gets the name of the list's definition, or null.
        /// </summary>
        public string Name => Definition()?.GetFirstChild<W.AbstractNumDefinitionName>()?.Val?.Value;

        /// <summary>
        /// Gets the id of the numbering style the list's definition is linked to (w:styleLink or
        /// w:numStyleLink), or null.
        /// </summary>
        public string StyleLink =>
            Definition()?.GetFirstChild<W.StyleLink>()?.Val?.Value ?? Definition()?.GetFirstChild<W.NumberingStyleLink>()?.Val?.Value;

        /// <summary>
        /// Gets the levels of the list (nine in a well-formed list).
        /// </summary>
        public ListLevelCollection Levels
        {
            get
            {
                if (_levels == null)
                {
                    var levels = new ListLevelCollection();
                    var definition = Definition();
                    if (definition != null)
                    {
                        foreach (var lvl in definition.Elements<W.Level>().OrderBy(l => l.LevelIndex?.Value ?? 0))
                        {
                            int index = lvl.LevelIndex?.Value ?? 0;
                            var over = _instance.Elements<W.LevelOverride>().FirstOrDefault(o => (o.LevelIndex?.Value ?? -1) == index);
                            var element = over?.Level ?? lvl;
                            levels.AddLevel(new ListLevel(this, element, over?.StartOverrideNumberingValue?.Val?.Value));
                        }
                    }
                    _levels = levels;
                }
                return _levels;
            }
        }

        internal DocumentBase Document => _document;

        internal W.AbstractNum Definition()
        {
            var id = _instance.AbstractNumId?.Val?.Value;
            var numbering = _instance.Parent as W.Numbering;
            return numbering?.Elements<W.AbstractNum>().FirstOrDefault(a => a.AbstractNumberId?.Value == id);
        }
    }

    /// <summary>
    /// The lists of a document.
    /// </summary>
    public class ListTemplateCollection : IEnumerable<ListTemplate>
    {
        private readonly DocumentBase _document;

        internal ListTemplateCollection(DocumentBase document)
        {
            _document = document;
        }

        private IEnumerable<W.NumberingInstance> Instances() =>
            _document.Package.MainPart.NumberingDefinitionsPart?.Numbering?.Elements<W.NumberingInstance>() ?? Enumerable.Empty<W.NumberingInstance>();

        /// <summary>Gets the number of lists.</summary>
        public int Count => Instances().Count();

        /// <summary>Gets the list at the index.</summary>
        public ListTemplate this[int index] => new ListTemplate(_document, Instances().ElementAt(index));

        /// <summary>
        /// Returns the list paragraphs refer to by the number, or null.
        /// </summary>
        internal ListTemplate FindById(int id)
        {
            var instance = Instances().FirstOrDefault(n => n.NumberID?.Value == id);
            return instance == null ? null : new ListTemplate(_document, instance);
        }

        public IEnumerator<ListTemplate> GetEnumerator() => Instances().Select(n => new ListTemplate(_document, n)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One level of a list: how its numbers look and where they stand.
    /// </summary>
    public class ListLevel
    {
        private readonly ListTemplate _template;
        private readonly W.Level _element;
        private readonly int? _startOverride;

        internal ListLevel(ListTemplate template, W.Level element, int? startOverride)
        {
            _template = template;
            _element = element;
            _startOverride = startOverride;
        }

        /// <summary>
        /// A copy of the level for another list.
        /// </summary>
        internal ListLevel(ListTemplate template, ListLevel source)
            : this(template, (W.Level)source._element.CloneNode(true), source._startOverride)
        {
        }

        /// <summary>Gets the list the level belongs to.</summary>
        public ListTemplate ListTemplate => _template;

        /// <summary>Gets the first number of the level.</summary>
        public int StartAt => _startOverride ?? _element.StartNumberingValue?.Val?.Value ?? 0;

        /// <summary>Gets the style of the numbers.</summary>
        public NumberStyle NumberStyle =>
            NumberStyleFormats.FromFormat(_element.NumberingFormat?.Val?.Value ?? W.NumberFormatValues.Decimal);

        /// <summary>Gets whether numbers of all levels show as Arabic digits (legal numbering).</summary>
        public bool IsLegal
        {
            get
            {
                var legal = _element.IsLegalNumberingStyle;
                return legal != null && (legal.Val == null || legal.Val.Value);
            }
        }

        /// <summary>
        /// Gets the text of the number: %1 to %9 stand for the numbers of levels one to nine.
        /// </summary>
        public string NumberFormat => _element.LevelText?.Val?.Value ?? string.Empty;

        /// <summary>Gets where the number stands.</summary>
        public ListNumberAlignment NumberAlignment
        {
            get
            {
                var jc = _element.LevelJustification?.Val;
                if (jc == null)
                    return ListNumberAlignment.Left;
                if (jc.Value == W.LevelJustificationValues.Center)
                    return ListNumberAlignment.Center;
                if (jc.Value == W.LevelJustificationValues.Right)
                    return ListNumberAlignment.Right;
                return ListNumberAlignment.Left;
            }
        }

        /// <summary>Gets what follows the number (a tab where the level says nothing).</summary>
        public ListTrailingCharacter TrailingCharacter
        {
            get
            {
                var suffix = _element.LevelSuffix?.Val;
                if (suffix == null)
                    return ListTrailingCharacter.Tab;
                if (suffix.Value == W.LevelSuffixValues.Space)
                    return ListTrailingCharacter.Space;
                if (suffix.Value == W.LevelSuffixValues.Nothing)
                    return ListTrailingCharacter.Nothing;
                return ListTrailingCharacter.Tab;
            }
        }

        /// <summary>
        /// Gets the level (zero-based) after which this one starts again; -1 when the level says
        /// nothing, so it starts again after any higher level.
        /// </summary>
        public int RestartAfterLevel
        {
            get
            {
                var restart = _element.LevelRestart?.Val;
                return restart == null ? -1 : restart.Value - 1;
            }
        }

        /// <summary>
        /// Gets the character formatting of the number, or null when the level sets none.
        /// </summary>
        public Font Font
        {
            get
            {
                var rPr = _element.NumberingSymbolRunProperties;
                return rPr == null ? null : new Font(_template.Document, () => _element.NumberingSymbolRunProperties, () => _element.NumberingSymbolRunProperties);
            }
        }

        /// <summary>
        /// Gets the paragraph formatting (indents) of the level's paragraphs.
        /// </summary>
        public ParagraphFormat ParagraphFormat =>
            new ParagraphFormat(_template.Document, () => _element.PreviousParagraphProperties, () => _element.PreviousParagraphProperties);
    }

    /// <summary>
    /// The list a paragraph belongs to, and its level there.
    /// </summary>
    public class ListFormat
    {
        private readonly ListTemplate _template;
        private readonly int _level;

        internal ListFormat(ListTemplate template, int level, bool ownList)
        {
            _template = template;
            _level = level;
            HasOwnList = ownList;
        }

        /// <summary>Gets whether the list is set on the owner itself (not through its style).</summary>
        public bool HasOwnList { get; }

        /// <summary>Gets the list, or null when the paragraph is in none.</summary>
        public ListTemplate Template => _template;

        /// <summary>Gets the zero-based level.</summary>
        public int LevelNumber => _level;

        /// <summary>Gets the level, or null when the paragraph is in no list.</summary>
        public ListLevel Level => _template == null || _level < 0 || _level >= _template.Levels.Count ? null : _template.Levels[_level];
    }
}

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// A marker the first commit sets on the list level collection; nothing reads it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class CollectionMarkerAttribute : System.Attribute
    {
    }
}
