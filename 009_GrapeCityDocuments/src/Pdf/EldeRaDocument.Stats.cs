/*
 * Defines statistics types for fonts, images and object counts, plus small helper classes whose
 * methods are passed as predicates, visitors and callbacks during document-wide passes. Image
 * passes either gather each image with the places that reference it (ImageApplier subclasses) into
 * groups, or register images and widget references in a PdfImageInfoCollection and later remove
 * references. Font passes rebind font resources from the pairs in FontsUsageStats.FontReplacements
 * and run form streams through FormStreamProcessor. The helpers keep their shared state in public
 * fields, which their methods read, so those fields are filled before a method is handed out as a
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Graphics;

// Metadata
using UserProp = GrapeCity.Documents.Pdf.Metadata.UserProp;
using GrapeCity.Documents.Pdf.Annotations;
using System.Numerics;
using GrapeCity.Documents.Pdf.Operators;
using System.IO;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.AcroForms;
using System.ComponentModel;

namespace GrapeCity.Documents.Pdf
{
	/// <summary>
	/// Represents PDF document.
	/// </summary>
	public partial class EldeRaDocument
	{
        /// <summary>
        /// Contains statistics data of the PDF document.
        /// </summary>
        public partial class DocumentStats
        {

            /// <summary>
            /// Gets the fonts size (in bytes).
            /// </summary>
            public int FontsSize
            {
                get { return fontsSize; }
                internal set { fontsSize = value; }
            }

            /// <summary>
            /// Gets the images (picture xobjects) size (in bytes).
            /// </summary>
            public int ImagesSize
            {
                get { return imagesSize; }
                internal set { imagesSize = value; }
            }

            /// <summary>
            /// Gets the streams size (in bytes) (except fonts and images).
            /// </summary>
            public int StreamsSize
            {
                get { return streamsSize; }
                internal set { streamsSize = value; }
            }

            /// <summary>
            /// Gets the dictionary containing object type names as its keys and the number of this
            /// type objects involved into this document as its corresponding values.
            /// </summary>
            public IDictionary<string, int> ObjectTypes => objectTypes;

            /// <summary>
            /// ObjectTypes returns this field directly rather than a copy, so every caller sees the
            /// same mutable dictionary and any counts added to it.
            /// </summary>
            private readonly IDictionary<string, int> objectTypes = new Dictionary<string, int>();
        }

        /// <summary>
        /// Writes an image into one place that references an image, so each reference can be
        /// pointed at another image whether it is a resource entry or a plain dictionary key.
        /// </summary>
        internal abstract class ImageApplier
        {
            public abstract void Apply(PdfImageBase Image);
        }

        internal class ResourceImageApplier : ImageApplier
        {
            public readonly PageResources Resources;
            public readonly PdfName ImageName;

            public ResourceImageApplier(PageResources Resources, PdfName Name)
            {
                this.Resources = Resources;
                this.ImageName = Name;
            }

            /// <summary>
            /// Replaces the XObject stored under ImageName with the given image; the name stays the
            /// same, so operators that draw by that name now draw the new image.
            /// </summary>
            public override void Apply(PdfImageBase Image)
            {
                Resources.XObjects.SetResource(ImageName, Image);
            }

        }

        internal class DictImageApplier : ImageApplier
        {
            public readonly IPdfDict Dict;
            public readonly PdfName Key;
            public DictImageApplier(IPdfDict Dict, PdfName Name)
            {
                this.Dict = Dict;
                this.Key = Name;
            }

            /// <summary>
            /// Overwrites the value at Key in the wrapped dictionary with the image.
            /// </summary>
            public override void Apply(PdfImageBase Image)
            {
                Dict.Set(Key, Image);
            }
        }

        /// <summary>
        /// Pairs one image with every applier recorded for it; the number of Actions equals the
        /// number of recorded references, and CompareImagesByCount sorts on that number.
        /// </summary>
        internal class ImageActions
        {
            public readonly PdfImageBase Image;
            public readonly List<ImageApplier> Actions = new List<EldeRaDocument.ImageApplier>();

            internal ImageActions(PdfImageBase Image)
            {
                this.Image = Image;
            }
        }

        /// <summary>
        /// The indexer returns the image of the entry at that position, so the index must lie
        /// between 0 and Count - 1 or the list throws.
        /// </summary>
        internal class ImageDuplicateGroup
        {
            public int Count
            {
                get { return entries.Count; }
            }

            internal readonly List<ImageActions> entries = new List<ImageActions>();

            public PdfImageBase this[int index]
            {
                get { return entries[index].Image; }
            }
        }

        internal class ImageGroupList
        {
            public List<ImageDuplicateGroup> Groups
            {
                get { return groups; }
            }

            private readonly List<ImageDuplicateGroup> groups = new List<ImageDuplicateGroup>();
        }

        /// <summary>
        /// Represents the statistics data about the fonts used by this document.
        /// </summary>
        public class FontsUsageStats
        {
            //文書に使用されたフォントのリスト
            public List<FontInfo> Fonts => fonts;
            /// <summary>
            /// Item1 is the original subset and Item2 its replacement; ReplaceFonts finds a pair by
            /// Item1.Font and removes the font resource when Item2 is null instead of rebinding it.
            /// </summary>
            public List<Tuple<FontSubsetInfo, FontSubsetInfo>> FontReplacements => fontReplacements;

            private readonly List<FontInfo> fonts = new List<FontInfo>();
            private readonly List<Tuple<FontSubsetInfo, FontSubsetInfo>> fontReplacements = new List<Tuple<FontSubsetInfo, FontSubsetInfo>>();

            //文書に使用された各フォント 
            public class FontInfo
            {
                /// <summary>
                /// Gets the font name.
                /// </summary>
                public string Name { get; internal set; }

                // 文書に使用されたフォントサブセットのリスト
                public List<FontSubsetInfo> Subsets => subsets;

                public List<MergeInfo> MergeInfos => mergeInfos;

                private readonly List<FontSubsetInfo> subsets = new List<FontSubsetInfo>();
                private readonly List<MergeInfo> mergeInfos = new List<MergeInfo>();
            }

            /// <summary>
            /// Represents merged fonts.
            /// </summary>
            public class MergeInfo
            {
                /// <summary>
                /// Gets a new font.
                /// </summary>
                public byte[] NewFont { get; internal set; }

                /// <summary>
                /// Gets merged fonts.
                /// </summary>
                public List<Font> MergedFonts { get; } = new List<Font>();
            }

            //文書に使用 各フォントサブセット
            public class FontSubsetInfo 
            {
                /// <summary>
                /// Gets the font subset name.
                /// </summary>
                public string SubsetName { get; internal set; }
                public Font Font { get; internal set; }

                public List<FontSubsetInfo> Same { get; } = new List<FontSubsetInfo>();

                // 同じフォントに対して、ここのFontSubsetInfoよりも多くのグリフが含まれる情報
                public List<FontSubsetInfo> Contains { get; } = new List<FontSubsetInfo>();

                // 同じフォントに対して、ここのFontSubsetInfoのグリフは別途の情報内にも含まれている
                public List<FontSubsetInfo> ContainedIn { get; } = new List<FontSubsetInfo>();

                // 同じフォントに対して、ここのFontSubsetInfoのグリフが別途の情報と重複
                public List<FontSubsetInfo> Intersects { get; } = new List<FontSubsetInfo>();

                public List<FontSubsetInfo> Conflicts { get; } = new List<FontSubsetInfo>();
            }
        }

		class FormStreamProcessor : ContentProcessor
		{
			/// <summary>
			/// Starts from the identity matrix with a null view state, so the stream is processed
			/// without any page transform applied.
			/// </summary>
			public FormStreamProcessor(ContentSource Source, PageResources Resources) : base(Source, System.Numerics.Matrix3x2.Identity, Resources, RenderOptions.b, (Layers.ViewState)null) 
			{
			}

			protected override void ApplyDashPattern(PdfArray textArray)
			{
				// Nothing is done for a text array when there is no font to lay it out.
				if (u.bl == null)
					return;
				u.bl.Layout(this, textArray, true);
			}

			/// <summary>
			/// Builds a processor over the given source and resources and calls dd on it at once;
			/// the processor is neither returned nor kept.
			/// </summary>
			public static void Process(ContentSource Source, PageResources Resources)
			{
				new FormStreamProcessor(Source, Resources).dd();
			}
		}

		/// <summary>
		/// Each static delegate field has the signature of one instance method below (field
		/// locking, two comparisons, four bitmap savers); Instance is created once, when the class
		/// is initialised.
		/// </summary>
		[Serializable]
		class Callbacks
		{
			public static Action<Field> LockFieldAction;
			public static Comparison<FontsUsageStats.FontSubsetInfo> SubsetComparer;
			public static Comparison<ImageActions> ImageComparer;
			public static BitmapSaver PngSaver;
			public static BitmapSaver BmpSaver;
			public static BitmapSaver JpegSaver;
			public static BitmapSaver GifSaver;
			public static readonly Callbacks Instance = new Callbacks();

			/// <summary>
			/// Sets the Read-Only flag to the field and Lock flag to all its widgets.
			/// </summary>
			/// <param name="field">The input field.</param>
			internal void LockField (Field field)
			{
				// Sets the field's ReadOnly flag first, then sets both Locked and LockedContents
				// on each widget; a field with no widgets gets only the ReadOnly flag.
				field.ReadOnly = true;
				foreach (WidgetAnnotation widget in field.Widgets)
				{
					widget.Locked = true;
					widget.LockedContents = true;
				}
			}

			/// <summary>
			/// Orders subsets by Contains count, largest first: if p1 has 3 and p2 has 5, the
			/// result is 2, so p1 sorts after p2. Equal counts return 0.
			/// </summary>
			internal int CompareSubsetsByContains(FontsUsageStats.FontSubsetInfo p1, 
				FontsUsageStats.FontSubsetInfo p2) => 
				p2.Contains.Count - p1.Contains.Count;

			/// <summary>
			/// Orders images by number of references, largest first: Left with 1 action and Right
			/// with 4 gives 3, so the image with more references comes first.
			/// </summary>
			internal int CompareImagesByCount(ImageActions Left, ImageActions Right)
			{
				return Right.Actions.Count - Left.Actions.Count;
			}

			internal void SaveAsPng2 (GcBitmap bitmap, Stream stream) => bitmap.SaveAsPng(stream, null);
			internal void SaveAsBmp2 (GcBitmap bitmap, Stream stream) => bitmap.SaveAsBmp(stream, null);
			internal void SaveAsJpeg2 (GcBitmap bitmap, Stream stream) => bitmap.SaveAsJpeg(stream, null, 95);
			internal void SaveAsGif2 (GcBitmap bitmap, Stream stream) => bitmap.SaveAsGif(stream, null);
		}

#region Classes
        class PropertyState
        {
            public string PropertyName;

            /// <summary>
            /// Matches only when the namespace equals that fixed string and the name equals
            /// PropertyName; both comparisons are ordinal and case-sensitive.
            /// </summary>
            public bool Matches(UserProp q) => q.Namespace == "http://ns.adobe.com/pdfx/1.3/" && q.Name == PropertyName;
        }
		class FontFilter
		{
			public Font TargetFont;

			/// <summary>
			/// Returns true when the handler reports that it owns TargetFont; FontHandler.OwnsFont
			/// decides what counts as the same font.
			/// </summary>
			public bool Matches (FontHandler j) => j.OwnsFont(TargetFont);
		}

		class FontHandlerLookup
		{
			public Font TargetFont;

			public bool Matches (FontHandler j) => j.OwnsFont(TargetFont);
		}

		class ImageCollector
		{
			public PdfImageInfoCollection ImageInfos;

			/// <summary>
			/// Records only image XObjects: each one gets its info via GetOrAdd plus a widget
			/// reference that holds the widget and the property name. Other XObjects are ignored,
			/// and the method always returns true so the traversal goes on.
			/// </summary>
			public bool RegisterWidget (WidgetAnnotation x, IPdfDict p2, PdfName pn, IXObject x2) 
			{
				var ix = x2 as PdfImageBase;
				if (ix != null)
					ImageInfos.GetOrAdd(ix).WidgetReferences.Add(new PdfImageWidgetAnnotationReference(x, pn));
				return true;
			}

			/// <summary>
			/// Reads the raw XObject dictionary entries rather than the typed map and adds an info
			/// for every value that is an image. The Count value is read and discarded, and the
			/// method always returns true.
			/// </summary>
			public bool RegisterResources (PageResources page)
			{
				_ = ((PageResources.ResourceMap<PdfWrapperBase>)page.XObjects).Count;
				foreach (var kvp in page.XObjects.PdfDict.Dict)
				{
					var ix = kvp.Value as PdfImageBase;
					if (ix != null)
						ImageInfos.GetOrAdd(ix);
				}
				return true;
			}
		}
		class ImageReferencePruner
		{
			public EldeRaDocument Document;
			public IList<PdfImageInfo> ImageInfoList;
			public HashSet<PdfImageBase> RetainedImages;
			public List<FormEntry> PendingForms;
			public HashSet<PdfImageBase> ImagesToKeep;
			public bool KeepImages(PageResources resources)
			{
				foreach (var im in ImagesToKeep)
					resources.XObjects.RemoveResource(im);
				return true;
			}
			/// <summary>
			/// For an info whose Image is this image, the entry is removed from Dict in two cases:
			/// the image has no locations and no widget references, or this exact widget and
			/// property name appear among its widget references. Non-image XObjects and unmatched
			/// images leave Dict unchanged, and the result is always true.
			/// </summary>
			public bool RemoveWidgetReference(WidgetAnnotation widget, IPdfDict Dict, PdfName name, IXObject ImageXObject)
			{
				var ix = ImageXObject as PdfImageBase;
				if (ix != null)
				{
					foreach (var image in ImageInfoList)
					{
						if (image.Image == ix)
						{
							if (image.Locations.Count <= 0 && image.WidgetReferences.Count <= 0)
							{
								Dict.Remove(name);
								return true;
							}
							foreach (var widgetReference in image.WidgetReferences)
							{
								if (widgetReference.WidgetAnnotation == widget && widgetReference.PropName == name)
								{
									Dict.Remove(name);
									return true;
								}

							}
						}
					}
				}
				return true;
			}
		}

		class AnnotationPageContext
		{
			public Page Page;
			public Matrix3x2 Transform;
			public ImageReferencePruner Pruner;
		}
		class AnnotationContext
		{
			public AnnotationBase Annotation;
			public AnnotationPageContext PageContext;
			/// <summary>
			/// Disposes the appearance stream after use and skips forms whose stream is null.
			/// Otherwise it builds a FormEntry from the form's operators, using the transform and
			/// resources from GetAppearanceTransform. It records the entry's image operators
			/// against the pruner's info list and retained set, then appends the entry to
			/// PendingForms.
			/// </summary>
			public bool ProcessAppearance (PdfName Name, FormXObject f)
			{
				using (var s2 = f.GetStream())
					if (s2 != null)
					{
						PageContext.Page.GetAppearanceTransform(Annotation, f, PageContext.Transform, out var transform, out var resources);
						var entry = new FormEntry(f);
						entry.operators = OperatorList.b(new ContentStream2(PageContext.Pruner.Document, s2, true, resources), transform, resources, RenderOptions.b, null, false);
						entry.CollectImageOperators(PageContext.Pruner.ImageInfoList, PageContext.Pruner.RetainedImages);
						PageContext.Pruner.PendingForms.Add(entry);
					}
				return true;
			}
		}
		class FieldNameFilter
		{
			public FieldEntry FieldKey;
			/// <summary>
			/// Compares the field's Name with the entry key using exact, case-sensitive equality.
			/// </summary>
			public bool MatchesName(Field b) => b.Name == FieldKey.key;
		}
		class NameList
		{
			public List<string> Names;
		}
		class IndexedNameFilter
		{
			public int Index;
			public NameList Source;

			/// <summary>
			/// Reads Source.Names[Index] on every call, so changing Index or the list between calls
			/// changes what matches; an Index outside the list throws.
			/// </summary>
			public bool MatchesAtIndex(FieldEntry n) => n.key == Source.Names[Index];
		}
		class NameListIndexFilter
		{
			public IList<string> Names;
			public int Index;
			public Func<FieldEntry, bool> Predicate;

			public bool MatchesAtIndex(FieldEntry k) => k.key == Names[Index];
		}
		class UnusedResourceFilter
		{
			public PageResources Resources;
			public Func<Font, bool> UnusedFontPredicate;
			public bool IsUnusedFont(Font f) => !Resources.Fonts.Contains(f);
			public Func<PdfWrapperBase, bool> UnusedWrapperPredicate;
			public bool IsUnusedWrapper(PdfWrapperBase b) => !Resources.XObjects.Contains(b);
			public Func<ColorValue, bool> UnusedPatternPredicate;
			public bool IsUnusedPattern(ColorValue s) => !Resources.ExtGStates.Contains(s);
			public Func<PdfShading, bool> UnusedShadingPredicate;
			public bool IsUnusedShading(PdfShading s) => !Resources.Shadings.Contains(s);
			public Func<ExtGStateResource, bool> UnusedExtGStatePredicate;
			public bool IsUnusedExtGState(ExtGStateResource b) => !Resources.Patterns.Contains(b);
			public Func<ColorSpace2, bool> UnusedColorSpacePredicate;
			public bool IsUnusedColorSpace (ColorSpace2 i) => !Resources.ColorSpaces.Contains(i);
			public Func<PdfDictWrapper, bool> UnusedDictPredicate;
			public bool IsUnusedDict (PdfDictWrapper i) => !Resources.Properties.Contains(i);
		}

		class MergeSourceContext
		{
			public MergeDocumentsData MergeData;
			public PageResources SourceResources;
			public PageResources TargetResources;
			public bool Succeeded;
			public EldeRaDocument Owner;
			
			/// <summary>
			/// Parses the stream against the source document's resources and scans which resources
			/// it uses; when there are no target resources, any resource the scan did not find
			/// fails the check. The content of each nested form XObject, each ExtGStateResource in
			/// scan.Patterns and each Type 3 font's glyph streams is then passed to
			/// ProcessPageContent. The first failure clears Succeeded and returns false at once.
			/// Succeeded is never set to true here.
			/// </summary>
			public bool ValidateStream (Stream src)
			{
				var content = new ContentStream2(MergeData.SourceDoc, src, false, SourceResources);
				var scan = new ScanResult();

				new ResourceScanner(content, SourceResources, scan).dd();

				if (TargetResources == null && !scan.AllFound())
				{
					Succeeded = false;
					return false;
				}

				foreach (var wrapper in scan.XObjects.Values)
				{
					var form = wrapper as FormXObject;
					if (form != null)
					{
						if (!Owner.ProcessPageContent(MergeData, form.bn_, new Action<Func<Stream, bool>>(form.ReadContent)))
						{
							Succeeded = false;
							return false;
						}
					}
				}

				foreach (ExtGStateResource gstate in scan.Patterns.Values)
				{
					if (!Owner.ProcessPageContent(MergeData, gstate.ContentResources, new Action<Func<Stream, bool>>(gstate.ReadContent)))
					{
						Succeeded = false;
						return false;
					}
				}

				foreach (Font font in scan.Fonts.Values)
				{
					var type3 = font as FontType3;
					if (type3 != null)
					{
						if (!Owner.ProcessPageContent(MergeData, type3.d, new Action<Func<Stream, bool>>(type3.VisitGlyphStreams)))
						{
							Succeeded = false;
							return false;
						}
					}
				}
				return true;
			}
		}

		class MergeState
		{
			public int Minimum;
			/// <summary>
			/// The bound is inclusive: with Minimum 3, IsAtLeast(3) is true and IsAtLeast(2) is
			/// false.
			/// </summary>
			public bool IsAtLeast (int a) => a >= Minimum;
		}

		class ActionRewriter
		{
			public ActionVisitor ActionVisitor;
			public EldeRaDocument Document;

			/// <summary>
			/// A null action returns true without calling the visitor. The visitor receives the
			/// action by reference and may replace it or set it to null; setter runs only when the
			/// reference changed, so an unchanged action is never written back. The visitor's
			/// result is returned.
			/// </summary>
			public bool Visit (ActionBase action, Action<ActionBase> setter)
			{
				if (action == null)
					return true;
				var original = action;
				bool flag = this.ActionVisitor(ref action);
				if (action != original)
				{
					setter(action);
				}
				return flag;
			}
			public void SetCurrentAction (ActionBase action) => this.Document.OpenAction = action;

			/// <summary>
			/// Returns true without visiting when the catalog has no additional action under that
			/// name. A replacement is stored through SaveJavaScript, which casts it to
			/// ActionJavaScript, so it must be of that type or null.
			/// </summary>
			public bool RewriteNamedAction (PdfName name)
			{
				var saver = new ActionSaver();
				saver.Owner = this;
				saver.ActionName = name;
				if (!this.Document.Catalog.HasAdditionalAction(saver.ActionName))
				{
					return true;
				}
				return this.Visit(this.Document.Catalog.GetAdditionalAction(saver.ActionName), new Action<ActionBase>(saver.SaveJavaScript));
			}
		}
		class ActionSaver
		{
			public PdfName ActionName;
			public ActionRewriter Owner;

			public void SaveJavaScript(ActionBase a) => this.Owner.Document.Catalog.SetAdditionalAction(ActionName, (ActionJavaScript)a);
		}
		class ActionTypeScanner
		{
			public HashSet<Type> ExcludedTypes;
			
			/// <summary>
			/// Tests the exact runtime type, so a subclass of an excluded type is kept unless it is
			/// listed itself. Setting the reference to null makes Visit pass null to the setter,
			/// and returning true lets the walk continue.
			/// </summary>
			public bool RemoveExcluded(ref ActionBase b)
			{
				if (this.ExcludedTypes.Contains(b.GetType()))
					b = null;
				return true;
			}
		}

		class FontOptimizationState
		{
			public EldeRaDocument Document;
			public FontsUsageStats UsageStats;
			/// <summary>
			/// Copies the font keys into an array first, because the loop removes or rebinds
			/// entries in the same map. For each font, the first pair whose Item1.Font is that font
			/// is used. A null Item2 drops the resource name; otherwise the same name is bound to
			/// Item2.Font, so content streams keep drawing with the old name. Fonts without a pair
			/// or a name are left unchanged.
			/// </summary>
			public bool ReplaceFonts(PageResources resources)
			{
				var fr = resources.Fonts;

				var fonts = fr.Keys.ToArray();
				for (int n = 0; n < fonts.Length; n++)
				{
					var matcher = new FontReplacementMatcher();
					matcher.TargetFont = fonts[n];
					var replfst = UsageStats.FontReplacements
						.FirstOrDefault(matcher.MatchesFont);
					PdfName pb;
					if (replfst != null && fr.TryGetName(matcher.TargetFont, out pb))
					{
						if (replfst.Item2 == null)
							fr.Remove(pb);
						else
							fr.SetResource(pb, replfst.Item2.Font);
					}
				}
				return true;
			}
		}

		class FormContentRewriter
		{
			public Page Page;
			public FontOptimizationState Replacer;
			public Func<PdfName, FormXObject, bool> Callback;
			/// <summary>
			/// Uses f.bn_ when it is not null and otherwise the page's InternalResources, then runs
			/// FormStreamProcessor over the stream with those resources. A form with a null stream
			/// is skipped, and the result is always true.
			/// </summary>
			public bool ProcessForm(PdfName name, FormXObject f)
			{
				using (var stream = f.GetStream())
					if (stream != null)
					{
						var res = f.bn_ ?? Page.InternalResources;
						FormStreamProcessor.Process(new ContentStream2(Replacer.Document, stream, false, res), res);
					}
				return true;
			}
		}
		class FontReplacementMatcher
		{
			public Font TargetFont;

			/// <summary>
			/// Compares only the original side of each pair; Item2 plays no part in the match.
			/// </summary>
			public bool MatchesFont(Tuple<FontsUsageStats.FontSubsetInfo, FontsUsageStats.FontSubsetInfo> g) => g.Item1.Font == this.TargetFont;
		}

		class FontGroupFilter
		{
			public ContentStreamSet Target;
			public bool MatchesOwner (FontGroup i) => i.PdfStream == Target;
		}
		class ImageCollector2
		{
			public EldeRaDocument Document;
			public ImageGroupList ImageGroups;
			/// <summary>
			/// A separate EntryApplierFactory is created for each dictionary entry, so each
			/// delegate keeps that entry's own name. AddImageUsage receives the factory delegate
			/// rather than an applier, and an applier exists only when that delegate is invoked.
			/// Non-image values are skipped.
			/// </summary>
			public bool CollectImages (PageResources b)
			{
				var holder = new ResourceHolder();
				holder.Resources = b;
				_ = ((PageResources.ResourceMap<PdfWrapperBase>)holder.Resources.XObjects).Count;
				foreach (var kvp in holder.Resources.XObjects.PdfDict.Dict)
				{
					var factory = new EntryApplierFactory();
					factory.Holder = holder;
					factory.Entry = kvp;
					var ix = factory.Entry.Value as PdfImageBase;
					if (ix != null)
						Document.AddImageUsage(ImageGroups.Groups, ix, new Func<ImageApplier>(factory.CreateApplier));
				}
				return true;
			}

			/// <summary>
			/// Does for widget appearance entries what CollectImages does for resources: the
			/// builder keeps this entry's dictionary and key, and its Create delegate goes to
			/// AddImageUsage. Non-image XObjects are ignored.
			/// </summary>
			public bool CollectWidgetImage (WidgetAnnotation k, IPdfDict i, PdfName n, IXObject x)
			{
				var builder = new NamedDestinationBuilder();
				builder.dictionary = i;
				builder.name = n;
				var ix = x as PdfImageBase;
				if (ix != null)
					Document.AddImageUsage(ImageGroups.Groups, ix, new Func<ImageApplier>(builder.Create));
				
				return true;
			}
		}
		class ResourceHolder
		{
			public PageResources Resources;
		}
		class EntryApplierFactory
		{
			public KeyValuePair<PdfName, IPdfObject> Entry;
			public ResourceHolder Holder;

			/// <summary>
			/// The applier writes a later image back under this entry's key into the holder's
			/// resources.
			/// </summary>
			public ImageApplier CreateApplier() => new ResourceImageApplier(Holder.Resources, Entry.Key);
		}
		#endregion
	}
}
