/*
 * Keeps each category of a PDF resource dictionary as a two-way map. The wrapped dictionary goes
 * from resource name to wrapper object, and NameLookup goes back from wrapper to one name. A typed
 * subclass's Create wraps an existing category dictionary and calls LoadEntries with a factory,
 * which fills NameLookup and deletes entries that yield no wrapper. After loading, every mutating
 * method edits both sides, so a name found in one can be resolved in the other. GetOrAddName is
 * the path that mints a new name when content refers to a resource that is not yet listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
    using System.Runtime.CompilerServices;

    internal partial class PageResources
    {
        /// <summary>
        /// Generic base for one category, where T0 is the wrapper type stored as dictionary values.
        /// The map is itself a dictionary wrapper over that category's dictionary.
        /// </summary>
        public abstract class ResourceMap<T0>
			: PdfDictWrapper 
            where T0 : PdfWrapperBase
        {
            /// <summary>
            /// Reverse index from wrapper to name. A wrapper stored under several names keeps only
            /// one of them here, so Count, Keys and Values count distinct wrappers, not dictionary
            /// entries.
            /// </summary>
            public readonly Dictionary<T0, PdfName> NameLookup = new Dictionary<T0, PdfName>();

            private protected ResourceMap(IPdfDict pdfObject)
                : base(pdfObject)
            {
            }

            /// <summary>
            /// Builds NameLookup from the current dictionary. The keys are copied with ToList first
            /// because entries are removed inside the loop, and changing a dictionary while
            /// enumerating it would throw. getT0 turns each raw entry into a wrapper, and an entry
            /// for which no wrapper results is deleted. If two names give the same wrapper, the
            /// first name visited stays as its reverse name.
            /// </summary>
            private protected void LoadEntries<TObject>(Func<EldeRaDocument, TObject, T0> getT0)
            where TObject:class,IPdfObject
            {
                foreach (var pdfName in m_PdfObject.Dict.Keys.ToList())
                {
                    var t0 = PdfObjectHelper.Get<T0, TObject>(m_PdfObject, pdfName, null, getT0);
                    if(t0!=null)
                    {
						if (!this.NameLookup.ContainsKey(t0))
						{
							this.NameLookup.Add(t0, pdfName);
						}
					}
                    else
                    {
                        m_PdfObject.Remove(pdfName);
                    }                    
                }
            }

            /// <summary>Gets the resources of the map (the wrappers, each once).</summary>
            public IEnumerable<T0> Values => NameLookup.Keys;

            /// <summary>Gets the dictionary of the map (names to resources).</summary>
            public IPdfDict PdfDict => m_PdfObject;

            /// <summary>
            /// Empties both the dictionary and the reverse index, so later lookups by name and by
            /// wrapper both miss.
            /// </summary>
            public void ClearEntries()
            {
                m_PdfObject.Clear();
                NameLookup.Clear();
            }

            /// <summary>
            /// Counts dictionary entries, not distinct wrappers, whose wrapper reports IsLoaded.
            /// The foreach casts each stored value to T0, so it expects every value to be a wrapper
            /// of that type.
            /// </summary>
            public int CountLoaded()
            {
                int n = 0;
                foreach (T0 t0 in m_PdfObject.Dict.Values)
                {
                    if (t0.IsLoaded)
                        n++;
                }
                return n;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Contains(T0 res)
            {
                return NameLookup.ContainsKey(res);
            }

            /// <summary>
            /// Stores res under resourceName, replacing any entry with that name. The reverse index
            /// is only added to, so a wrapper already named elsewhere keeps its earlier reverse
            /// name.
            /// </summary>
            public void Add(T0 res, PdfName resourceName)
            {
                m_PdfObject.Set(resourceName, res);

                if (this.NameLookup.ContainsKey(res) == false)
                {
                    this.NameLookup.Add(res, resourceName);
                }
            }

            /// <summary>
            /// Returns the wrapper's existing name, or mints one from defaultPrefix plus a counter
            /// and records it on both sides. The counter starts at the number of distinct wrappers
            /// and rises past names already taken. Example: prefix "F", two fonts in NameLookup,
            /// and dictionary keys F0 and F2. The first try, F2, is taken, so the new font is
            /// stored as F3.
            /// </summary>
            public PdfName GetOrAddName(T0 res, string defaultPrefix)
            {
                PdfName ret;
                if (NameLookup.TryGetValue(res, out ret))
                {
                    return ret;
                }

                // This is a new object

                var number = NameLookup.Count;
                while (true)
                {

                    // Create the resource name. Use infixed counter if necessary
                    ret = new PdfName(defaultPrefix + number.ToString());

                    // Tests the dictionary, which holds every name including extra names of a
                    // wrapper stored more than once, so a minted name never overwrites an existing
                    // entry.
                    if (!m_PdfObject.ContainsKey(ret))
                    {
                        // This name doesn't exist yet

                        m_PdfObject.Set(ret, res);

                        // Update references
                        this.NameLookup.Add(res, ret);


                        return ret;
                    }
                    number++;
                }
            }

            /// <summary>
            /// Looks up by name and casts the stored object straight to T0. A missing name gives
            /// false and a null wrapper.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool TryGetResource(PdfName resourceName, out T0 pdfObject)
            {
                if (!m_PdfObject.TryGetValue(resourceName, out IPdfObject instance))
                {
                    pdfObject = default(T0);
                    return false;
                }

                pdfObject = (T0)instance;
                return true;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool TryGetName(T0 res, out PdfName resourceName)
            {
                return this.NameLookup.TryGetValue(res, out resourceName);
            }

            /// <summary>
            /// Drops the reverse entry of whatever wrapper sits under the name, then removes the
            /// name itself.
            /// </summary>
            public void Remove(PdfName resourceName)
            {
                if (m_PdfObject.TryGetValue(resourceName, out IPdfObject instance))
                {
                    NameLookup.Remove((T0)instance);
                }
                m_PdfObject.Remove(resourceName);
            }

            /// <summary>
            /// Removes every name whose value is this exact object, compared by reference, then
            /// removes its reverse entry. Matching keys are gathered first because the dictionary
            /// cannot change while it is being enumerated.
            /// </summary>
            public void RemoveResource(T0 res)
            {
                List<PdfName> toRemove = new List<PdfName>();
                foreach (var item in m_PdfObject.Dict)
                {
                    if (object.ReferenceEquals(item.Value, res))
                    {
                        toRemove.Add(item.Key);
                    }
                }
                foreach (var item in toRemove)
                {
                    m_PdfObject.Remove(item);
                }
                NameLookup.Remove(res);
            }

            /// <summary>
            /// Puts newRes under the name and makes that name its reverse name, while the wrapper
            /// previously under the name loses its reverse entry. The indexer overwrites, so if
            /// newRes had another name, only the reverse index forgets it and its dictionary entry
            /// stays.
            /// </summary>
            public void SetResource(PdfName resourceName, T0 newRes)
            {

                if (m_PdfObject.TryGetValue(resourceName, out IPdfObject oldFont))
                {
                    NameLookup.Remove((T0)oldFont);
                }
                m_PdfObject.Set(resourceName, newRes);

                NameLookup[newRes] = resourceName;
            }

            /// <summary>
            /// Points every name that held res, matched by reference, at newRes, then moves res's
            /// reverse name over to newRes. If res had no reverse entry, the dictionary is still
            /// rewritten but newRes gets no reverse name.
            /// </summary>
            public void ReplaceResource(T0 res, T0 newRes)
            {
                // rewrite the references in the res dictionary
                var keys = new List<PdfName>();
                foreach (var pair in m_PdfObject.Dict)
                {
                    if (object.ReferenceEquals(pair.Value, res))
                        keys.Add(pair.Key);
                }
                foreach (var key in keys)
                {
                    m_PdfObject.Set(key, newRes);
                }

                // move the resource name of the old res to the new res
                if (NameLookup.TryGetValue(res, out PdfName resName))
                {
                    NameLookup[newRes] = resName;
                    NameLookup.Remove(res);
                }
            }

            public int Count
            {
                get { return NameLookup.Count; }
            }

            public IEnumerable<T0> Keys
            {
                get { return this.NameLookup.Keys; }
            }
        }

        public class FontMap : ResourceMap<Font>
        {
            /// <summary>Gets the font stored under a name (see <see cref="ResourceMap{T0}.TryGetResource"/>).</summary>
            public bool g(PdfName resourceName, out Font font) => TryGetResource(resourceName, out font);

            internal FontMap(IPdfDict pdfObject)
                : base(pdfObject)
            {
            }

            /// <summary>
            /// Wraps an existing dictionary and loads each entry as a Font, deleting entries for
            /// which Font.Create gives null.
            /// </summary>
            internal static FontMap Create(EldeRaDocument doc, IPdfDict pdfDict)
            {
                var resFont = new FontMap(pdfDict);
                resFont.LoadEntries<IPdfDict>((d, p) => Font.Create(d, p));
                return resFont;
            }

            /// <summary>
            /// Merging gets a fresh map over no dictionary rather than a copy of this one. Each
            /// category map below does the same.
            /// </summary>
            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
            {
                return new FontMap(null);
            }
        }

        public class ExtGStateMap : ResourceMap<ColorValue>
        {
            internal ExtGStateMap(IPdfDict pdfObject) : base(pdfObject) { }

            internal static ExtGStateMap Create(EldeRaDocument doc, IPdfDict pdfDict)
            {
                var resExtGStates = new ExtGStateMap(pdfDict);
                resExtGStates.LoadEntries<IPdfDict>((d, p) => ColorValue.Create(d, p));
                return resExtGStates;
            }

            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
            {
                return new ExtGStateMap(null);
            }
        }

        public class XObjectMap : ResourceMap<PdfWrapperBase>
        {
            internal XObjectMap(IPdfDict pdfObject) : base(pdfObject) { }

            internal static XObjectMap Create(EldeRaDocument doc, IPdfDict pdfDict)
            {
                var resObjects = new XObjectMap(pdfDict);
                // XObject entries are read as stream objects and handed to XObjectFactory, which
                // chooses the concrete wrapper.
                resObjects.LoadEntries<PdfStreamObjectBase>((d, p) => XObjectFactory.Create(d, p));
                return resObjects;
            }

            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
            {
                return new XObjectMap(null);
            }
        }

        public class ShadingMap : ResourceMap<PdfShading>
        {
            internal ShadingMap(IPdfDict pdfObject) : base(pdfObject) { }

            internal static ShadingMap Create(EldeRaDocument doc, IPdfDict pdfDict)
            {
                var resShadings = new ShadingMap(pdfDict);
                resShadings.LoadEntries<IPdfDict>((d, p) => PdfShading.Wrap(d, p));
                return resShadings;
            }

            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
            {
                return new ShadingMap(null);
            }
        }

        public class PatternMap : ResourceMap<ExtGStateResource>
        {
            internal PatternMap(IPdfDict pdfObject) : base(pdfObject) { }

            internal static PatternMap Create(EldeRaDocument doc, IPdfDict pdfDict)
            {
                var resPatterns = new PatternMap(pdfDict);
                resPatterns.LoadEntries<IPdfDict>((d, p) => ExtGStateResource.Create(d, p));
                return resPatterns;
            }

            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
            {
                return new PatternMap(null);
            }
        }

        public class ColorSpaceMap : ResourceMap<ColorSpace2>
        {
            internal ColorSpaceMap(IPdfDict pdfObject) : base(pdfObject) { }

            internal static ColorSpaceMap Create(EldeRaDocument doc, IPdfDict pdfDict)
            {
                var resColorSpaces = new ColorSpaceMap(pdfDict);
                // Color space entries are read as any PDF object, not only dictionaries, so names
                // and arrays reach ColorSpace2.Create as well.
                resColorSpaces.LoadEntries<IPdfObject>((d, p) => ColorSpace2.Create(d, p));
                return resColorSpaces;
            }

            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
            {
                return new ColorSpaceMap(null);
            }
        }

        public class PropertiesMap : ResourceMap<PdfDictWrapper>
        {
            internal PropertiesMap(IPdfDict pdfObject) : base(pdfObject) { }

            internal static PropertiesMap Create(EldeRaDocument doc, IPdfDict pdfDict)
            {
                var resProperties = new PropertiesMap(pdfDict);
                // Each entry is wrapped according to its /Type (see CreateFontOrExGState).
                // Optional content groups and memberships get their own wrappers, and anything
                // else gets a generic dictionary wrapper.
                resProperties.LoadEntries<IPdfDict>((d, p) => CreateFontOrExGState(d, p));
                return resProperties;
            }

            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
            {
                return new PropertiesMap(null);
            }
        }
    }
}
