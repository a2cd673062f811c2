/*
 * Stores a drawing shape's formatting as keyed entries in a lazily created dictionary and resolves
 * each value through the IFormattingSource and ITableFormattingSource interfaces. A lookup tries
 * the shape's own entries first, then the fill, line and effects sub-formatting objects, then
 * enclosing group shapes whose fill is switched off. Public properties go through the
 * ShapeFormattingBag in `formatting`, which calls back into these interface members. Each write or
 * removal triggers UpdateFormatting, which strips a fixed set of keys unless IsCopying is set, so
 * copy paths raise IsCopying around CopyFrom. Shape IDs are reserved in and released from the
 * document's shared _idHashSet.
 */
namespace GrapeCity.Documents.Word
{
    using GrapeCity.Documents.Fields;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.Linq;

    /// <summary>
    /// Represents the base of all shape.
    /// </summary>
    public class ShapeBase : ContentObject, ITableFormattingSource, IFormattingSource, IShapeProperties
    {
        /// <summary>
        /// Zero means no ID has been reserved yet; the ID getter generates one on first read.
        /// </summary>
        private uint _id = 0;
        /// <summary>
        /// One array shared by every instance and handed out unchanged by ChildTypes.
        /// </summary>
        private static readonly Type[] _childObjectTypes = new[] { typeof(Run), typeof(GroupShape), typeof(CanvasShape) };
        /// <summary>
        /// Document stamp at which _listDictFor_DirectAndStyle was built; when it differs from the
        /// document's current stamp, the cache is stale.
        /// </summary>
        private ulong _documentModifyStamp;
        private WrapFormat _wrapFormat;
        private ShapePosition _position;
        private ShapeRotation _rotation;
        private ShapeSize _size;

        /// <summary>
        /// Cached lookup chain used only in list-formatting mode; GetValueDictionaryForProperty
        /// sets it back to null whenever that mode is off.
        /// </summary>
        private List<Dictionary<string, object>> _listDictFor_DirectAndStyle;

        /// <summary>
        /// Direct formatting entries; left null until Properties is first read, and
        /// HasDirectFormatting treats null and empty the same.
        /// </summary>
        private Dictionary<string, object> _formatDictionary;

        internal ShapeFormattingBag formatting;
        private HyperlinkOnAction _hyperlinkOnClick;
        private HyperlinkOnAction _hyperlinkOnHover;
        private FillFormatting _fillFormat;
        private LineFormatting _lineFormat;
        private EffectsFormatting _effectsFormat;
        /// <summary>
        /// Backing field for IsCopying.
        /// </summary>
        private bool _isFromStyle;

        /// <summary>
        /// Formatting bag whose base key is "Shape"; the shape creates it with an empty root key.
        /// </summary>
        internal class ShapeFormattingBag : FormattingBag
        {
            internal ShapeFormattingBag(IFormattingSource parentFormat, string rootKey) : base(parentFormat, rootKey) { }

            internal static string BaseKeyName => "Shape";

            protected internal override string BaseKey
            {
                get
                {
                    return ShapeFormattingBag.BaseKeyName;
                }
            }
        }

        internal ShapeBase(Body parentBody)
            :
            base(parentBody, true)
        {
            formatting = new ShapeFormattingBag(this, string.Empty);
        }
        internal ShapeBase(Body parentBody, bool initMembers, bool initFormatting)
            : base(parentBody, initMembers, initFormatting)
        {
            formatting = new ShapeFormattingBag(this, string.Empty);
            _id = 0;
        }

        /// <summary>
        /// Copy constructor: the source's bag copies into this shape, then the source's entries and
        /// sub-formatting copy in while IsCopying is true, so UpdateFormatting does not strip keys
        /// as they arrive. Clearing IsCopying afterwards updates the copying state of the
        /// sub-formatting objects.
        /// </summary>
        internal ShapeBase(Body parentBody, ShapeBase source)
            :
            base(parentBody, true)
        {
            formatting = new ShapeFormattingBag(this, string.Empty);
            source.formatting.Copy(this);
            IsCopying = true;
            ((IFormattingSource)source).CopyFrom(this);
            IsCopying = false;

        }
        #region properties
        public virtual string AlternativeText
        {
            get { return formatting.GetPropertyFormatting<string>(null); }
            set { formatting.SetPropertyFormatting(value); }
        }
        public virtual bool Hidden
        {
            get { return formatting.GetPropertyFormatting<bool>(false); }
            set { formatting.SetPropertyFormatting(value); }
        }

        /// <summary>
        /// Supported values 1 ~ 4294967295. In the most cases, ID can be used as a unique identifier of the shape in a document.
        /// </summary>
        public virtual uint ID
        {
            // In test mode, a shape with no wrap format or an inline wrap reports 0 without
            // reserving an ID. The field is checked before the WrapFormat getter so the check
            // itself does not create a wrap format.
            get
            {
                if (BrabeVelDocument.TestMode)
                { if (_wrapFormat == null || WrapFormat.Type == ShapeTextWrap.Inline) { return 0; } }
                // The first read reserves a fresh ID through the setter, which also records it in
                // the document's set.
                if (_id == 0) ID = GenerateId();
                return _id;
            }
            // Re-assigning the current nonzero ID does nothing. Otherwise the old ID is freed, and
            // a value already held by another shape is replaced with a generated one. For example,
            // setting 5 while another shape holds 5 gives this shape GenerateId's result instead.
            internal set
            {
                if (_id == value && value != 0) return;
                if (_id != 0)
                    ParentBody.Document._idHashSet.Remove(_id);
                _id = ParentBody.Document._idHashSet.Contains(value) ? GenerateId() : value;
                ParentBody.Document._idHashSet.Add(_id);
            }
        }
        public virtual string Name
        {
            get
            {
                // Same test-mode rule as ID: inline or unset-wrap shapes report no name.
                if (BrabeVelDocument.TestMode)
                { if (_wrapFormat == null || WrapFormat.Type == ShapeTextWrap.Inline) { return null; } }
                return formatting.GetPropertyFormatting<string>(null);
            }
            set { formatting.SetPropertyFormatting(value); }
        }

        public ShapePosition Position
        {
            get
            {
                // Created on first access and kept for the shape's lifetime; Rotation, Size and
                // WrapFormat follow the same pattern.
                if (_position == null) { _position = new ShapePosition(this, string.Empty); }
                return _position;
            }
        }
        public ShapeRotation Rotation
        {
            get
            {
                if (_rotation == null) { _rotation = new ShapeRotation(this, string.Empty); }
                return _rotation;
            }
        }
        public ShapeSize Size
        {
            get
            {
                if (_size == null) { _size = new ShapeSize(this, string.Empty); }
                return _size;
            }
        }

        public virtual string Title
        {
            get { return formatting.GetPropertyFormatting<string>(null); }
            set { formatting.SetPropertyFormatting(value); }
        }

        public WrapFormat WrapFormat
        {
            get
            {
                if (_wrapFormat == null) _wrapFormat = new WrapFormat(this, string.Empty);
                return _wrapFormat;
            }
        }

        [PublicApi]
        public BlackWhiteMode BlackWhiteMode
        {
            get { return formatting.GetPropertyFormatting<BlackWhiteMode>(BlackWhiteMode.Auto); }
            set { formatting.SetPropertyFormatting(value); }
        }

        /// <summary>
        /// Goes through the explicit interface member, which creates the HyperlinkOnAction on first
        /// use; HyperlinkOnHover works the same way.
        /// </summary>
        public virtual HyperlinkOnAction HyperlinkOnClick
        {
            get { return ((IShapeProperties)this).HyperlinkOnClick; }
        }

        public virtual HyperlinkOnAction HyperlinkOnHover
        {
            get { return ((IShapeProperties)this).HyperlinkOnHover; }
        }

        [PublicApi]
        public Run ParentRun => GetParent<Run>();

        private protected FillFormatting FillFormat
        {
            get
            {
                // Stays null for shapes that do not implement IShape, so callers must allow for
                // null; LineFormat and EffectsFormat follow the same rule.
                if (_fillFormat == null && this is IShape)
                {
                    _fillFormat = new FillFormatting(this as IShape);
                }
                return _fillFormat;
            }
        }

        private protected LineFormatting LineFormat
        {
            get
            {
                if (_lineFormat == null && this is IShape)
                {
                    _lineFormat = new LineFormatting(this as IShape);
                }
                return _lineFormat;
            }
        }

        private protected EffectsFormatting EffectsFormat
        {
            get
            {
                if (_effectsFormat == null && this is IShape)
                {
                    _effectsFormat = new EffectsFormatting(this as IShape);
                }
                return _effectsFormat;
            }
        }
        #endregion
        #region interface

        Dictionary<string, object> IFormattingSource.Properties
        {
            get
            {
                if (_formatDictionary == null) _formatDictionary = new Dictionary<string, object>();
                return _formatDictionary;
            }
        }

        bool IFormattingSource.HasDirectFormatting(string key)
        {
            // No dictionary or no entries means no direct formatting, whatever the key.
            if (_formatDictionary == null || _formatDictionary.Count == 0)
                return false;

            // A null or empty key asks whether any direct entry exists at all.
            if (string.IsNullOrEmpty(key))
                return true;

            // The key gets a separator appended and is then matched as a prefix, so only entries
            // under that key count. Entries ending in "FinalRGB" are ignored.
            key = FormattingBag.AddSeparator(key);
            foreach (var k in _formatDictionary.Keys)
            {
                if (k.StartsWith(key)
                    &&
                    !k.EndsWith("FinalRGB")
                    )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Despite the parameter name, dest is the target. This shape's entries are copied into
        /// dest, and then any sub-formatting objects that exist copy their own entries into the
        /// same target.
        /// </summary>
        void IFormattingSource.CopyFrom(IFormattingSource dest)
        {
            // if there is nothing to copy
            if (!((IFormattingSource)this).HasDirectFormatting(null))
                return;


            var src_dict = ((IFormattingSource)this).Properties;
            var dest_dict = dest.Properties;
            foreach (string key in src_dict.Keys)
            {
                FormattingBag.CopyFormattingToDict(src_dict, dest_dict, key);
            }
            if (_fillFormat != null)
                ((IFormattingSource)_fillFormat).CopyFrom(dest);
            if (_lineFormat != null)
                ((IFormattingSource)_lineFormat).CopyFrom(dest);
            if (_effectsFormat != null)
                ((IFormattingSource)_effectsFormat).CopyFrom(dest);
        }

        T IFormattingSource.GetValue<T>(string key, T defaultValue)
        {
            int l;
            return ((IFormattingSource)this).TryGetValue<T>(key, defaultValue, out l);
        }

        /// <summary>
        /// Outside list-formatting mode, resolution goes through GetCellData with level starting at
        /// 0. A miss returns the default with level int.MaxValue.
        /// </summary>
        T IFormattingSource.TryGetValue<T>(string key, T defaultValue, out int level)
        {
            T retVal;
            IFormattingSource resultFormat;
            if (!((IFormattingSource)this).Document.InListFormattingMode)
            {
                level = 0;
                if (((ITableFormattingSource)this).GetCellData<T>(key, defaultValue, out retVal,
                    out resultFormat, ref level, true, true, TableStyleOverride.WholeTable))
                    return retVal;
                level = int.MaxValue;
                return defaultValue;
            }
            // In list-formatting mode, the dictionaries are scanned from last to first, so the
            // lowest index holding the key wins. For example, if the key is in dictionaries 0 and
            // 2, the value from 0 is returned with level 0.
            level = int.MaxValue;
            var resVal = defaultValue;
            var _list = GetValueDictionaryForProperty();
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                var d = _list[i];
                if (!d.ContainsKey(key))
                    continue;
                resVal = (T)d[key];
                level = i;
            }
            return resVal;
        }

        /// <summary>
        /// Collects every entry whose key starts with subKey. The scan runs from last to first, so
        /// an earlier dictionary overwrites the same key taken from a later one.
        /// </summary>
        Dictionary<string, object> IFormattingSource.GetProperties(string subKey)
        {
            var res = new Dictionary<string, object>();
            var _list = GetValueDictionaryForProperty();
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                var d = _list[i];
                foreach (var k in d.Keys)
                {
                    if (!k.StartsWith(subKey))
                        continue;

                    res[k] = d[k];
                }
            }
            return res;
        }

        /// <summary>
        /// For an IShape, a key under its style's fill, line or effects root key increments that
        /// part's stamp before the value is stored.
        /// </summary>
        void IFormattingSource.SetProperty(string key, object value)
        {
            var parent = this as IShape;
            if (parent != null)
            {
                if (parent != null && key.StartsWith(parent.Style.RootKey))
                {
                    if (key.StartsWith(parent.Style.Fill.RootKey))
                    {
                        parent.Style.Fill._stamp++;
                    }

                    if (key.StartsWith(parent.Style.Line.RootKey))
                    {
                        parent.Style.Line._stamp++;
                    }

                    if (key.StartsWith(parent.Style.Effects.RootKey))
                    {
                        parent.Style.Effects._stamp++;
                    }
                }
            }

            ((IFormattingSource)this).Properties[key] = value;
            // Outside copying, this strips the fixed key set and walks up to parent shapes.
            UpdateFormatting(false);
        }

        void IFormattingSource.RemoveProperty(string key)
        {
            // An absent key returns early, so UpdateFormatting runs only when something was
            // actually removed.
            if (!((IFormattingSource)this).Properties.ContainsKey(key))
                return;
            ((IFormattingSource)this).Properties.Remove(key);
            UpdateFormatting(false);
        }

        /// <summary>
        /// Returns the depth at which GetCellData found the key, or int.MaxValue when no level
        /// supplies it.
        /// </summary>
        int IFormattingSource.GetIndex(string key)
        {
            int newLevel = 0;
            object ret;
            IFormattingSource retFormat;
            if (!((ITableFormattingSource)this).GetCellData<object>(key, null, out ret, out retFormat,
                            ref newLevel, true, true, TableStyleOverride.WholeTable))
                return int.MaxValue;
            return newLevel;
        }
        /// <summary>
        /// Builds the lookup chain, starting with the direct entries alone. For a Shape that has
        /// fill, line or effects formatting, the chain is replaced by theme-derived dictionaries
        /// built from the direct entries plus each part's style source. The line source is used
        /// only when the fill type is not On.
        /// </summary>
        List<Dictionary<string, object>> ITableFormattingSource.GetRows(bool includeEffectiveDictionary, bool includeFormatting, TableStyleOverride tableStyleOverride)
        {
            var l = new List<Dictionary<string, object>>();
            l.Add(((IFormattingSource)this).Properties);
            if (this is Shape)
            {
                IFormattingSource2 FormatForFillList = _fillFormat != null ? ((FormattingBag)(this as Shape).Fill).StyleSource : null;
                IFormattingSource2 FormatForLineList =
                    _lineFormat != null && (this as Shape).Fill._fillType != ToggleKind.On ?
                    ((FormattingBag)(this as Shape).Line).StyleSource : null;
                IFormattingSource2 FormatForEffectList = _effectsFormat != null ? ((FormattingBag)(this as Shape).Effects).StyleSource : null;

                if (FormatForLineList != null || FormatForFillList != null || FormatForEffectList != null)
                {
                    l.Clear();
                    l.AddRange(IFormattingSource2.CreateValueDictionariesFromTheme(((IFormattingSource)this).Properties,
                        new IFormattingSource2[] { FormatForFillList, FormatForLineList, FormatForEffectList }));
                }
            }

            var shapeFormatting = this as IShapeFormatting;
            // When the fill type is On, the rows of the nearest enclosing group whose fill is Off
            // are appended.
            if (shapeFormatting != null && shapeFormatting.Fill._fillType == ToggleKind.On)
            {

                AdjustDictionary(l);

            }

            return l;
        }

        /// <summary>
        /// Walks up through parent group shapes whose fill type is not Off. The first group with
        /// fill Off appends its own rows, and any parent that is not a group ends the walk with
        /// nothing added.
        /// </summary>
        private void AdjustDictionary(List<Dictionary<string, object>> l)
        {

            ContentObject papa = ParentContent;
            while (papa != null)
            {
                if (papa is GroupShape groupshape)
                {
                    if (groupshape.Fill._fillType != ToggleKind.Off)
                    {
                        papa = papa.ParentContent;
                    }
                    else
                    {
                        if (papa is ITableFormattingSource ap)
                        {
                            l.AddRange(ap.GetRows(false, false, TableStyleOverride.WholeTable));
                        }
                        break;
                    }
                }
                else
                    break;
            }


        }

        /// <summary>
        /// Returns the formatting source that supplied the key, or null when none did.
        /// </summary>
        IFormattingSource IFormattingSource.GetChild(string key)
        {
            int newLevel = 0;
            object ret;
            IFormattingSource resultFormat;
            if (!((ITableFormattingSource)this).GetCellData<object>(key, null, out ret, out resultFormat,
                ref newLevel, true, true, TableStyleOverride.WholeTable))
                return null;
            return resultFormat;
        }

        /// <summary>
        /// A direct entry wins at the caller's level. Otherwise the level goes up by one, and the
        /// search is handed to the sub-formatting object whose root key prefixes the key, provided
        /// that part is set or the shape is filled. Sub-objects may raise the level further.
        /// </summary>
        bool ITableFormattingSource.GetCellData<T>(string key, T defaultValue, out T resultValue, out IFormattingSource resultFormat,
           ref int level, bool includeCnf, bool includeStyles, TableStyleOverride tableStyleOverride)
        {
            if (((IFormattingSource)this).HasDirectFormatting(null) && ((IFormattingSource)this).Properties.ContainsKey(key))
            {
                resultValue = (T)((IFormattingSource)this).Properties[key];
                resultFormat = this;
                return true;
            }

            level++;
            var shape = this as IShape;
            if (shape != null)
            {
                if (shape.IsFillSet || shape.IsFilled)
                {
                    if (key.StartsWith(shape.Fill.RootKey) && _fillFormat != null
                        && ((ITableFormattingSource)_fillFormat).GetCellData<T>(key, defaultValue, out resultValue, out resultFormat, ref level, true, true, TableStyleOverride.WholeTable))
                        return true;
                }
                if (shape.IsLineVisible || shape.IsFilled)
                {
                    if (key.StartsWith(shape.Line.RootKey) && _lineFormat != null
                        && ((ITableFormattingSource)_lineFormat).GetCellData<T>(key, defaultValue, out resultValue, out resultFormat, ref level, true, true, TableStyleOverride.WholeTable))
                        return true;
                }
                if (shape.IsEffectsSet || shape.IsFilled)
                {
                    if (key.StartsWith(shape.Effects.RootKey) && _effectsFormat != null
                        && ((ITableFormattingSource)_effectsFormat).GetCellData<T>(key, defaultValue, out resultValue, out resultFormat, ref level, true, true, TableStyleOverride.WholeTable))
                        return true;
                }
            }
            else
            {
                // A non-IShape carrying shape formatting with fill On inherits fill keys from the
                // first ancestor group whose fill is Off. Groups with any other fill type are
                // skipped on the way up.
                var shapeFormatting = this as IShapeFormatting;
                if (shapeFormatting != null && shapeFormatting.IsFillSet && key.StartsWith(shapeFormatting.Fill.RootKey)
                    && shapeFormatting.Fill._fillType == ToggleKind.On)
                {
                    ContentObject papa = ParentContent;
                    var groupshape = papa as GroupShape;
                    while (groupshape != null && groupshape.Fill._fillType != ToggleKind.Off)
                    {
                        papa = papa.ParentContent;
                        groupshape = papa as GroupShape;
                    }
                    if (groupshape != null)
                    {
                        var ap = papa as ITableFormattingSource;
                        if (ap != null && ap.GetCellData<T>(key, defaultValue, out resultValue, out resultFormat, ref level, true, true, TableStyleOverride.WholeTable))
                            return true;
                    }
                }
            }

            // On failure, the level is int.MaxValue and both outputs are cleared, matching the
            // "not found" convention of GetIndex and TryGetValue.
            level = int.MaxValue;
            resultFormat = null;
            resultValue = default(T);
            return false;
        }



        /// <summary>
        /// Outside list-formatting mode the chain is rebuilt on every call. In list-formatting mode
        /// it is cached until the document's modify stamp changes.
        /// </summary>
        List<Dictionary<string, object>> GetValueDictionaryForProperty()
        {
            var doc = ((IFormattingSource)this).Document;
            if (!doc.InListFormattingMode)
            {
                _listDictFor_DirectAndStyle = null;
                return ((ITableFormattingSource)this).GetRows(true, true, TableStyleOverride.WholeTable);
            }
            else
            {
                if (_listDictFor_DirectAndStyle == null || _documentModifyStamp != doc.DocumentModifyStamp)
                {
                    _documentModifyStamp = ((IFormattingSource)this).Document.DocumentModifyStamp;
                    _listDictFor_DirectAndStyle = ((ITableFormattingSource)this).GetRows(true, true, TableStyleOverride.WholeTable);
                }
                return _listDictFor_DirectAndStyle;
            }
        }

        HyperlinkOnAction IShapeProperties.HyperlinkOnClick
        {
            get
            {
                if (_hyperlinkOnClick == null) _hyperlinkOnClick = new HyperlinkOnAction(this, string.Empty, "HyperlinkOnClick");
                return _hyperlinkOnClick;
            }
        }

        HyperlinkOnAction IShapeProperties.HyperlinkOnHover
        {
            get
            {
                if (_hyperlinkOnHover == null) _hyperlinkOnHover = new HyperlinkOnAction(this, string.Empty, "HyperlinkOnHover");
                return _hyperlinkOnHover;
            }
        }

        uint IShapeProperties.ID { get => ID; set => ID = value; }

        /// <summary>
        /// True only when direct formatting exists under the "HyperlinkOnHover" key; HasClickAction
        /// checks "HyperlinkOnClick" the same way.
        /// </summary>
        bool IShapeProperties.HasHoverAction { get => HasDirectFormat("HyperlinkOnHover"); }

        bool IShapeProperties.HasClickAction { get => HasDirectFormat("HyperlinkOnClick"); }

        ClonedElement IShapeProperties.Placement
        {
            // Stored under the explicit key "NonVisualDrawingPropertiesExtensionList".
            get { return formatting.GetPropertyFormatting<ClonedElement>(null, "NonVisualDrawingPropertiesExtensionList"); }
            set { formatting.SetPropertyFormatting(value, "NonVisualDrawingPropertiesExtensionList"); }
        }

        #endregion
        #region internal

        #region pivate and ptorected
        /// <summary>
        /// A new ID is got. Id is an unique number in the document, different from the ID of any existing shape.
        /// </summary>
        /// <returns>A new ID</returns>
        internal uint GenerateId()
        {
            // The search starts at the number of IDs in use and steps upward to the first free
            // value, so the result is always at least 1. For example, with {1, 2, 5} the count is
            // 3, and 4 is free and returned; with {1, 2, 3}, 4 is returned as well.
            var hashSet = ParentBody.Document._idHashSet;
            uint newID = (uint)hashSet.Count;
            while (hashSet.Contains(++newID)) { }
            return newID;
        }
        #endregion

        internal override ContentKind Category
        {
            get { return ContentKind.Shape; }
        }

        /// <summary>
        /// Creates a plain ShapeBase and copies the direct and sub-formatting entries with
        /// IsCopying raised. Unlike the copy constructor, it does not copy the source's bag.
        /// </summary>
        internal override ContentObject CreateCopy(Body parentBody)
        {
            var comp = new ShapeBase(parentBody);
            comp.IsCopying = true;
            ((IFormattingSource)this).CopyFrom(comp);
            comp.IsCopying = false;
            return comp;
        }
        internal override void AppendText(StringBuilder sb, ContentCheck context)
        {
            // Only an inline shape adds text, the context's TempPara marker; floating shapes add
            // nothing.
            if (this.WrapFormat.Type == ShapeTextWrap.Inline)
                sb.Append(context.TempPara);
        }

        internal int AnchorId
        {
            get
            {
                // Stored in the formatting bag and read as 0 when unset; EditId works the same
                // way.
                return formatting.GetPropertyFormatting<int>(0);
            }
            set
            {
                formatting.SetPropertyFormatting(value);
            }
        }

        internal int EditId
        {
            get
            {
                return formatting.GetPropertyFormatting<int>(0);
            }
            set
            {
                formatting.SetPropertyFormatting(value);
            }
        }

        internal bool IsCopying
        {
            get { return _isFromStyle; }
            // Raising the flag only records it. Lowering it also tells each existing
            // sub-formatting object to update its own copying state.
            set
            {
                _isFromStyle = value;
                if (value)
                    return;
                if (_fillFormat != null)
                    _fillFormat.UpdateCopying(_fillFormat.IsCopying);
                if (_lineFormat != null)
                    _lineFormat.UpdateCopying(_lineFormat.IsCopying);
                if (_effectsFormat != null)
                    _effectsFormat.UpdateCopying(_effectsFormat.IsCopying);
            }
        }

        /// <summary>
        /// Clears direct formatting on the fill, line and effects parts that exist and leaves the
        /// shape's own entries untouched.
        /// </summary>
        internal void ResetSubFormatting()
        {
            if (_fillFormat != null)
            {
                _fillFormat.RemoveDirectFormatting();
            }

            if (_lineFormat != null)
            {
                _lineFormat.RemoveDirectFormatting();
            }

            if (_effectsFormat != null)
            {
                _effectsFormat.RemoveDirectFormatting();
            }
        }

        internal override Type[] ChildTypes
        {
            get { return _childObjectTypes; }
        }

        internal override bool AllowsChildren
        {
            get { return false; }
        }

        /// <summary>
        /// True when any direct entry lies under the "ShapeRotation" key.
        /// </summary>
        internal bool HasRotation => ((IFormattingSource)this).HasDirectFormatting("ShapeRotation");

        /// <summary>
        /// Both helpers query the bag with an empty root key, so the key is matched from the top of
        /// the shape's entries.
        /// </summary>
        internal bool HasDirectFormat(string key) => formatting.HasDirectFormatting("", key);
        internal bool HasDirectFormatExcept(string key, string ignore) => formatting.HasDirectFormattingWithIgnore("", key, ignore);

        internal bool HasClickLink => ((IShapeProperties)this).HasClickAction;

        internal bool HasHoverLink => ((IShapeProperties)this).HasHoverAction;

        /// <summary>
        /// Skipped while copying unless forceRemove is set. Otherwise ignorable effects properties
        /// are dropped, the listed keys are removed, and the same update is repeated on the parent
        /// shape, if any, without forcing.
        /// </summary>
        internal virtual void UpdateFormatting(bool forceRemove = false)
        {
            if (IsCopying && !forceRemove) // Also called when copying. We do not want formatting to get lost during copying.
                return;
            var nvsp = this as IShapeFormatting;
            if (nvsp != null && nvsp.IsEffectsSet)
                nvsp.Effects.RemoveIgnorableProperties();

            formatting.RemoveDirectFormatting("Requires");
            formatting.RemoveDirectFormatting("Fallback");
            formatting.RemoveDirectFormatting("ShapePropertiesExtensionList");
            formatting.RemoveDirectFormatting("CustomGeometry");
            formatting.RemoveDirectFormatting("PresetGeometryAdjustValueList");
            formatting.RemoveDirectFormatting("HyperlinkOnHover");
            formatting.RemoveDirectFormatting("NonVisualDrawingPropertiesExtensionList");

            (ParentContent as ShapeBase)?.UpdateFormatting(false);
        }

        internal string Requires
        {
            get { return formatting.GetPropertyFormatting<string>(null); }
            set { formatting.SetPropertyFormatting(value); }
        }

        internal ClonedElement NonVisualGraphicFrameDrawingProperties
        {
            get { return formatting.GetPropertyFormatting<ClonedElement>(null); }
            set { formatting.SetPropertyFormatting(value); }
        }

        internal ClonedElement Graphic
        {
            get { return formatting.GetPropertyFormatting<ClonedElement>(null); }
            set { formatting.SetPropertyFormatting(value); }
        }

        internal ClonedElement Fallback
        {
            get { return formatting.GetPropertyFormatting<ClonedElement>(null); }
            set { formatting.SetPropertyFormatting(value); }
        }

        internal ClonedElement GraphicFrame
        {
            get { return formatting.GetPropertyFormatting<ClonedElement>(null); }
            set { formatting.SetPropertyFormatting(value); }
        }

        /// <summary>
        /// The ID goes back to the document's set before the base release, so GenerateId and the ID
        /// setter can hand it out again.
        /// </summary>
        internal override void Release(bool deep)
        {
            ParentBody.Document._idHashSet.Remove(_id);
            base.Release(deep);
        }

        #endregion

    }
}
