/*
 * Wraps a PDF resource dictionary and gives typed, lazily loaded access to its categories. Each
 * category property builds its map from the matching entry on first use, caches it in a field and
 * marks a bit in m_PdfFlags, so later calls reuse the same map and its reverse name index. Content
 * writers obtain names through the GetXxxName methods, which reuse an existing name or add the
 * resource under a new one. Readers resolve names back to wrappers through the GetXxx methods. The
 * Visit, Collect and ContainsFont methods walk the resources of form XObjects recursively, using a
 * set of visited items to stop cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
    internal partial class PageResources : PdfDictWrapper
    {
        /// <summary>
        /// Each category has one bit in the inherited m_PdfFlags, recording whether its property
        /// has already built and cached the map.
        /// </summary>
        private protected const int FontLoadedFlag = 2;
        private protected const int ExtGStateLoadedFlag = 4;
        private protected const int XObjectLoadedFlag = 8;
        private protected const int ShadingLoadedFlag = 16;
        private protected const int PatternLoadedFlag = 32;
        private protected const int ColorSpaceLoadedFlag = 64;
        private protected const int PropertiesLoadedFlag = 128;
        private protected const int PropertiesLoadedFlagAlias = 128;

        /// <summary>
        /// Cached category maps. Each is meaningful only once its bit is set, and stays null until
        /// its property is first read.
        /// </summary>
        FontMap m_Fonts;
        ExtGStateMap m_ExtGStates;
        XObjectMap m_XObjects;
        ShadingMap m_Shadings;
        PatternMap m_Patterns;
        ColorSpaceMap m_ColorSpaces;
        PropertiesMap m_Properties;

        /// <summary>
        /// 指定した IPdfDict を使用して、<see cref="PageResources"/> クラスのインスタンスを初期化します。
        /// </summary>
        internal PageResources(IPdfDict pdfObject) : base(pdfObject) { }

        /// <summary>
        /// A newly created dictionary starts with a ProcSet array naming the PDF, Text and all
        /// three Image procedure sets.
        /// </summary>
        internal PageResources() : this(new PdfDictObject())
        {
            m_PdfObject.Set(PdfName.Std.ProcSet, new PdfArray(new IPdfObject[] {
                PdfName.Std.PDF,
                PdfName.Std.Text,
                PdfName.Std.ImageB,
                PdfName.Std.ImageC,
                PdfName.Std.ImageI
            }));
        }

        #region static members

        internal static PageResources Wrap(EldeRaDocument doc, IPdfDict pdfDict)
        {
            return new PageResources(pdfDict);
        }

        /// <summary>
        /// Chooses the wrapper for a Properties entry from its /Type. OCG gives an optional content
        /// group, OCMD gives an optional content membership (which also needs the document), and
        /// any other type gives a generic wrapper.
        /// </summary>
        static PdfDictWrapper CreateFontOrExGState(EldeRaDocument doc, IPdfDict pdfDict)
        {
            var type = pdfDict.Get<PdfName>(PdfName.Std.Type, true);
            if (type == PdfName.Std.OCG)
				return new OptionalContentGroup(pdfDict);
			else if (type == PdfName.Std.OCMD)
				return new OptionalContentMembership(doc, pdfDict);
			else
				return new PdfGenericDictWrapper(pdfDict);
		}

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            return new PageResources((IPdfDict)null);
        }

        /// <summary>Gets the resource dictionary the wrapper reads.</summary>
        internal IPdfDict PdfDict => m_PdfObject;

        #endregion

        /// <summary>
        /// Once loaded, the base class decides. Otherwise the raw dictionary counts as empty when
        /// each entry is a Font, ExtGState, XObject, Shading, Pattern or ColorSpace dictionary with
        /// no entries, or a ProcSet array with no items. Any other key, such as Properties, or a
        /// value that resolves to the wrong kind of object makes it non-empty. Example: { /Font {}
        /// /ProcSet [] } is empty, while { /Font {} /ProcSet [/PDF] } is not.
        /// </summary>
        internal override bool Empty 
        { 
            get
            {
                if (IsLoaded)
					return base.Empty;

				// 中身がからのResourceDictは空とみなす
				foreach(var item in PdfDict.Dict)
                {
                    var key = item.Key;
                    if(key == PdfName.Std.Font ||
                       key == PdfName.Std.ExtGState ||
                       key == PdfName.Std.XObject ||
                       key == PdfName.Std.Shading ||
                       key == PdfName.Std.Pattern ||
                       key == PdfName.Std.ColorSpace )
                    {
                        var dict = item.Value.Resolve() as IPdfDict;
                        if (dict != null)
                        {
                            if (dict.Count() <= 0)
								continue;
                            else
								return false;
                        }
                        else return false;
                    }
                    else if( key == PdfName.Std.ProcSet)
                    {
                        var array = item.Value.Resolve() as IPdfArray;
                        if (array != null)
                        {
                            if (array.Count() <= 0)
								continue;
                            else
								return false;
                        }
                        else return false;
                    }
                    else return false;
				}
				return true;
			}
        }

        internal static PageResources CreateDefault()
        {
            return new PageResources();
        }

        /// <summary>
        /// すべてのリソースを削除。
        /// </summary>
        public void ClearAllMaps()
        {
            // Each property access builds its map first if needed, so every category is loaded and
            // then cleared.
            Fonts.ClearEntries();
            ExtGStates.ClearEntries();
            XObjects.ClearEntries();
            Shadings.ClearEntries();
            Patterns.ClearEntries();
            ColorSpaces.ClearEntries();
            Properties.ClearEntries();
        }

        /// <summary>
        /// Calls predicate for the associated files (AF) of the forms and images of these
        /// resources and of the forms nested in them, each collection once (seen holds those
        /// already reported); false as soon as predicate returns false.
        /// </summary>
        public bool VisitAssociatedFiles(HashSet<AssociatedFiles> seen, Func<AssociatedFiles, bool> predicate)
        {
            // Reports the associated files of one resource set's forms (only those that have any)
            // and images. seen.Add returns false for a collection already reported, which skips
            // the predicate for it.
            bool Visit(PageResources res)
            {
                if (!res.HasXObjects())
                    return true;
                foreach (var xObject in res.XObjects.Keys)
                {
                    AssociatedFiles files = null;
                    if (xObject is FormXObject form && form.HasAssociatedFiles)
                        files = form.AssociatedFiles;
                    else if (xObject is GrapeCity.Documents.Pdf.Graphics.Images.PdfImageObjectBase image)
                        files = image.AssociatedFiles;
                    if (files != null && seen.Add(files) && !predicate(files))
                        return false;
                }
                return true;
            }
            if (!Visit(this))
                return false;
            // Seeding the visited set with this stops the nested walk from visiting these
            // resources a second time when a form refers back to them.
            return VisitFormXObjects(Visit, new HashSet<PageResources> { this });
        }

        /// <summary>
        /// Form XObject のリソースを再帰的にたどり、未訪問のリソースごとに where を呼び出す。
        /// </summary>
        /// <param name="where"></param>
        /// <param name="objList"></param>
        /// <returns>where が false を返したときは false</returns>
        public bool VisitFormXObjects(Func<PageResources, bool> where, HashSet<PageResources> objList)
        {
            // Depth-first walk: where runs on a form's resources before the walk descends into
            // that form's own forms. objList.Add fails for resources already visited, which ends
            // cycles and avoids revisiting resources shared by several forms. The first false from
            // where ends the whole walk with false.
            if (HasXObjects() == false)
				return true;

			foreach (var item in XObjects.Keys)
			{
				var formXObject = item as FormXObject;
				if (formXObject != null)
				{
                    var xobjRes = formXObject.Resources;
                    if (xobjRes != null)
                    {
                        if (objList.Add(xobjRes))
						{
							if (!where(xobjRes))
								return false;
							if (!xobjRes.VisitFormXObjects(where, objList))
								return false;
						}
                    }
				}
			}
            return true;
        }

        /// <summary>
        /// このリソースが使っているフォントをセットに追加する
        /// </summary>
        public void CollectFonts(HashSet<Font> fontSet, HashSet<PageResources> resSet)
        {
            // resSet marks resource dictionaries already searched, so shared or self-referencing
            // forms are processed once.
            if (resSet.Add(this) == false)
				return;

			if (HasFonts())
            {
                foreach (var f in Fonts.Keys)
                {
                    fontSet.Add(f);
                }
            }
            if (HasXObjects())
            {
                foreach (var item in XObjects.Keys)
                {
                    var formXObject = item as FormXObject;
                    if (formXObject != null)
                    {
                        var res = formXObject.Resources;
                        if (res != null)
                        {
                            res.CollectFonts(fontSet, resSet);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks this level's fonts first, then recurses into each form not yet in set. The set
        /// holds forms rather than resource dictionaries, so a form reached twice is searched once
        /// and self-referencing forms end the recursion.
        /// </summary>
        bool ContainsFont(Font font, HashSet<FormXObject> set)
        {
            if(HasFonts() && Fonts.Contains(font))
				return true;

			if (HasXObjects())
            {
				foreach (var item in XObjects.Keys)
				{
					var formXObject = item as FormXObject;
					if (formXObject != null)
					{
						if (set.Add(formXObject))
						{
							var xobjRes = formXObject.Resources;
							if (xobjRes != null && xobjRes.ContainsFont(font, set))
								return true;
						}
					}
				}
            }
            return false;
        }

        /// <summary>
        /// 指定フォントがこのリソース辞書、またはその Form XObject のリソースに含まれているときtrueを返す。
        /// </summary>
        /// <param name="font">検索対象フォント</param>
        /// <returns>フォントが含まれるかどうか</returns>
        public bool ContainsFont(Font font)
        {
            return ContainsFont(font, new HashSet<FormXObject>());
        }

        /// <summary>
        /// Returns the font's existing name, or adds the font under the next free
        /// prefix-plus-number name, for example "F0" for the first font added to an empty map. The
        /// GetXxxName methods below do the same with the fixed prefixes GS, I, SH, P, CS and RP.
        /// </summary>
        public PdfName GetFontName(Font font, string defaultPrefix = "F")
        {
            return Fonts.GetOrAddName(font, defaultPrefix);
        }

        public PdfName GetExtGStateName(ColorValue extGState)
        {
            return ExtGStates.GetOrAddName(extGState, "GS");
        }

        public PdfName GetXObjectName(PdfWrapperBase getXObj)
        {
            return XObjects.GetOrAddName(getXObj, "I");
        }

        public PdfName GetShadingName(PdfShading shading)
        {
            return Shadings.GetOrAddName(shading, "SH");
        }

        public PdfName GetPatternName(ExtGStateResource pattern)
        {
            return Patterns.GetOrAddName(pattern, "P");
        }

        public PdfName GetColorSpaceName(ColorSpace2 colorSpace)
        {
            return ColorSpaces.GetOrAddName(colorSpace, "CS");
        }

        public PdfName GetPropertiesName(PdfDictWrapper getProperty)
        {
            return Properties.GetOrAddName(getProperty, "RP");
        }

        /// <summary>
        /// Returns null when the name is absent. The other GetXxx lookups below behave the same,
        /// and each one loads its map on first use.
        /// </summary>
        public ColorSpace2 GetColorSpace(PdfName colorSpaceName)
        {
            ColorSpace2 ret;
            ColorSpaces.TryGetResource(colorSpaceName, out ret);
            return ret;
        }

        public ColorValue GetExtGState(PdfName resourceName)
        {
            ColorValue extGSTate;
            ExtGStates.TryGetResource(resourceName, out extGSTate);
            return extGSTate;
        }

        public Font GetFont(PdfName resourceName)
        {
            Font ret;
            Fonts.TryGetResource(resourceName, out ret);
            return ret;
        }

        public PdfShading GetShading(PdfName resourceName)
        {
            PdfShading ret;
            Shadings.TryGetResource(resourceName, out ret);
            return ret;
        }

        public ExtGStateResource GetPattern(PdfName resourceName)
        {
            ExtGStateResource ret;
            Patterns.TryGetResource(resourceName, out ret);
            return ret;
        }

        public PdfWrapperBase GetXObject(PdfName resourceName)
        {
            PdfWrapperBase ret;
            XObjects.TryGetResource(resourceName, out ret);
            return ret;
        }

        public PdfDictWrapper GetProperties(PdfName resourceName)
        {
            PdfDictWrapper ret;
            Properties.TryGetResource(resourceName, out ret);
            return ret;
        }

        /// <summary>
        /// Deletes every Properties entry that is this group, then asks each remaining optional
        /// content membership to drop the group as well.
        /// </summary>
        public void RemoveOptionalContentGroup(OptionalContentGroup ocg)
		{
            Properties.RemoveResource(ocg);
            foreach(var item in Properties.Keys)
            {
                var ocmd=(item as OptionalContentMembership);
                if(ocmd!=null)
                    ocmd.RemoveGroup(ocg);
            }
		}

        /// <summary>
        /// Reads and writes the ProcSet entry directly on the dictionary; no map is cached for it.
        /// </summary>
        public IPdfArray ProcSet
        {
            get
            {
                return m_PdfObject.Get<IPdfArray>(PdfName.Std.ProcSet, true);
            }
            set
            {
                m_PdfObject.Set(PdfName.Std.ProcSet, value);
            }
        }

        bool m_HFonts
        {
            get { return BitFlags.HasAny(m_PdfFlags, FontLoadedFlag); }
            set { BitFlags.SetBits(ref m_PdfFlags, FontLoadedFlag, value); }
        }

        /// <summary>
        /// When the map is already built, its count answers directly. Otherwise a missing Font key
        /// gives false without building a map. Only when the key exists is the map loaded to count
        /// its wrappers, so a Font entry holding an empty dictionary also gives false.
        /// </summary>
        public bool HasFonts()
        {
            if (m_HFonts)
				return m_Fonts.Count > 0;

			if (!m_PdfObject.ContainsKey(PdfName.Std.Font))
				return false;
			return Fonts.Count > 0;
        }

        public FontMap Fonts
        {
            get
            {
                if (!m_HFonts)
                {
                    m_HFonts = true;

                    // GetOrCreate is given two factories: one builds a map over a new empty
                    // dictionary, and the other wraps the existing Font dictionary and loads its
                    // entries as fonts. The result is cached in m_Fonts, and the category
                    // properties below follow the same pattern with their own keys and bits.
                    m_Fonts = PdfObjectHelper.GetOrCreate<FontMap, IPdfDict>(m_PdfObject, PdfName.Std.Font, null, () => new FontMap(new PdfDict()), (doc, obj) => FontMap.Create(doc, obj));
                }
                return m_Fonts;
            }
        }

        bool m_HExGStates
        {
            get { return BitFlags.HasAny(m_PdfFlags, ExtGStateLoadedFlag); }
            set { BitFlags.SetBits(ref m_PdfFlags, ExtGStateLoadedFlag, value); }
        }

        public ExtGStateMap ExtGStates
        {
            
            get
            {
                if (!m_HExGStates)
                {
                    m_HExGStates = true;

                    m_ExtGStates = PdfObjectHelper.GetOrCreate<ExtGStateMap, IPdfDict>(m_PdfObject, PdfName.Std.ExtGState, null, () => new ExtGStateMap(new PdfDict()), (doc, obj) => ExtGStateMap.Create(doc, obj));
                }
                return m_ExtGStates;
            }
        }

        bool m_HXObjects
        {
            get { return BitFlags.HasAny(m_PdfFlags, XObjectLoadedFlag); }
            set { BitFlags.SetBits(ref m_PdfFlags, XObjectLoadedFlag, value); }
        }

        /// <summary>
        /// Same pattern as HasFonts for the XObject entry. The recursive walks call it first, so
        /// resources without an XObject key build no map.
        /// </summary>
        public bool HasXObjects()
        {
            if (m_HXObjects)
				return m_XObjects.Count > 0;

			if (!m_PdfObject.ContainsKey(PdfName.Std.XObject))
				return false;
			return XObjects.Count > 0;
        }    

        public XObjectMap XObjects
        {
            
            get
            {
                if (!m_HXObjects)
                {
                    m_HXObjects = true;

                    // This map supplies the keys that VisitFormXObjects, CollectFonts and
                    // ContainsFont search for forms.
                    m_XObjects = PdfObjectHelper.GetOrCreate<XObjectMap, IPdfDict>(m_PdfObject, PdfName.Std.XObject, null, () => new XObjectMap(new PdfDict()), (doc, obj) => XObjectMap.Create(doc, obj));
                }
                return m_XObjects;
            }
        }

        bool m_HShading
        {
            get { return BitFlags.HasAny(m_PdfFlags, ShadingLoadedFlag); }
            set { BitFlags.SetBits(ref m_PdfFlags, ShadingLoadedFlag, value); }
        }

        public ShadingMap Shadings
        {

            get
            {
                if (!m_HShading)
                {
                    m_HShading = true;

                    m_Shadings = PdfObjectHelper.GetOrCreate<ShadingMap, IPdfDict>(m_PdfObject, PdfName.Std.Shading, null, () => new ShadingMap(new PdfDict()), (doc, obj) => ShadingMap.Create(doc, obj));
                }
                return m_Shadings;
            }
        }

        bool m_HPattern
        {
            get { return BitFlags.HasAny(m_PdfFlags, PatternLoadedFlag); }
            set { BitFlags.SetBits(ref m_PdfFlags, PatternLoadedFlag, value); }
        }

        public PatternMap Patterns
        {
            
            get
            {
                if (!m_HPattern)
                {
                    m_HPattern = true;

                    m_Patterns = PdfObjectHelper.GetOrCreate<PatternMap, IPdfDict>(m_PdfObject, PdfName.Std.Pattern, null, () => new PatternMap(new PdfDict()), (doc, obj) => PatternMap.Create(doc, obj));
                }
                return m_Patterns;
            }
        }

        bool m_HColorSpace
        {
            get { return BitFlags.HasAny(m_PdfFlags, ColorSpaceLoadedFlag); }
            set { BitFlags.SetBits(ref m_PdfFlags, ColorSpaceLoadedFlag, value); }
        }

        public ColorSpaceMap ColorSpaces
        {
            
            get
            {
                if (!m_HColorSpace)
                {
                    m_HColorSpace = true;

                    // ColorSpaceMap.Create, unlike the other loaders, accepts entries that are not
                    // dictionaries.
                    m_ColorSpaces = PdfObjectHelper.GetOrCreate<ColorSpaceMap, IPdfDict>(m_PdfObject, PdfName.Std.ColorSpace, null, () => new ColorSpaceMap(new PdfDict()), (doc, obj) => ColorSpaceMap.Create(doc, obj));
                }
                return m_ColorSpaces;
            }
        }

        bool m_HProperty
        {
            get { return BitFlags.HasAny(m_PdfFlags, PropertiesLoadedFlag); }
            set { BitFlags.SetBits(ref m_PdfFlags, PropertiesLoadedFlag, value); }
        }

        public PropertiesMap Properties
        {
            
            get
            {
                if (!m_HProperty)
                {
                    m_HProperty = true;

                    // Properties entries are typed by CreateFontOrExGState, which is why
                    // RemoveOptionalContentGroup can find membership wrappers among the keys.
                    m_Properties = PdfObjectHelper.GetOrCreate<PropertiesMap, IPdfDict>(m_PdfObject, PdfName.Std.Properties, null, () => new PropertiesMap(new PdfDict()), (doc, obj) => PropertiesMap.Create(doc, obj));
                }
                return m_Properties;
            }
        }


    }
}
