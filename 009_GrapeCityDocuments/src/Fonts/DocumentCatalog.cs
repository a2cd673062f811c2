/*
 * Wraps the PDF document catalog dictionary and owns the wrappers for optional content, the
 * security store, the AcroForm, the page tree and the structure tree. The constructor and both
 * reset methods install these wrappers into the backing dictionary through AddReferences. Load
 * swaps in a parsed dictionary, loads each child from its raw entry and then puts the wrapper back
 * under that key. The structure tree is loaded only on first use, tracked by a flag bit. Outlines,
 * viewer preferences, Names and Dests are cached wrappers built on demand. Named destinations live
 * in both the Dests dictionary and the Names/Dests tree, so a merged string-keyed view and a
 * PdfName-keyed map keep each other in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Fonts
{
	internal partial class DocumentCatalog : Pdf.Wrappers.PdfDictWrapper
	{
		/// <summary>
		/// A new catalog starts with an empty dictionary, so there is no structure tree to parse.
		/// AddReferences must run after the child wrappers exist, because it stores them into that
		/// dictionary.
		/// </summary>
		public DocumentCatalog(EldeRaDocument doc)
			: base(new PdfDictObject())
		{
			OwnerDocument = doc;

			m_OptionalContent = new OptionalContentProperties(this);
			m_SecurityStore = new DocumentSecurityStore(this);
			m_AcroForm = new AcroForm(this);
			m_PageTree = new PageTreeNode(this);
			m_StructTreeRoot = new StructTreeRoot(this);

			StructTreeResolved = true;

			AddReferences();
		}

		/// <summary>
		/// Bit 2 of m_PdfFlags. When false, the StructTreeRoot entry may still hold the raw parsed
		/// dictionary until EnsureStructTree replaces it with m_StructTreeRoot.
		/// </summary>
		private bool StructTreeResolved
		{
			get
			{
				return BitFlags.HasAny(m_PdfFlags, 2);
			}
			set
			{
				BitFlags.SetBits(ref m_PdfFlags, 2, value);
			}
		}

		/// <summary>
		/// m_PdfObject and pdfDict are the same object here, so each TryGet reads the raw parsed
		/// entry before SetSilent overwrites that key with the wrapper. Swapping these two steps
		/// would lose the parsed data. When a key is missing, the empty wrapper is installed
		/// anyway.
		/// </summary>
		internal void Load(IPdfDict pdfDict)
		{
			EldeRaDocument.ParserLog?.BeginParseValue(GetType(), pdfDict);

			m_PdfObject = pdfDict;

			//some producers create pdf with Perms entry inside Catalog, effectively rendering
			//signed documents invalid. Let's just remove it, in case it invalidates our changes
			//to the doc that we don't care about anyway
			IPdfDictExt.Remove(m_PdfObject, PdfName.Std.Perms);

			IPdfDict ocp;
			if (IPdfDictExt.TryGet(pdfDict, PdfName.Std.OCProperties, out ocp))
				m_OptionalContent.Load(OwnerDocument.incrementalState, ocp);
			// From here on the OCProperties key points at the wrapper rather than the parsed
			// dictionary, so later reads and writes go through m_OptionalContent.
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.OCProperties, m_OptionalContent);

			IPdfDict dss;
			if (IPdfDictExt.TryGet(pdfDict, PdfName.Std.DSS, out dss))
				m_SecurityStore.Load(OwnerDocument.incrementalState, dss);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.DSS, m_SecurityStore);

			IPdfDict af;
			if (IPdfDictExt.TryGet(pdfDict, PdfName.Std.AcroForm, out af))
				m_AcroForm.ParseForm(af);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.AcroForm, m_AcroForm);

			IPdfDict pages;
			if (IPdfDictExt.TryGet(pdfDict, PdfName.Std.Pages, out pages))
				m_PageTree.Load(pages);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.Pages, m_PageTree);

			// The structure tree is left unparsed on purpose. The first StructTreeRoot access or
			// EnsureStructTree call loads it from the still-raw entry.
			StructTreeResolved = false;
			m_Loaded = true;

			// Records the parsed dictionary together with this wrapper in the owner document.
			OwnerDocument.AddParsedObject(pdfDict, this);

			EldeRaDocument.ParserLog?.EndOperation();
		}

		private protected override Pdf.Wrappers.PdfWrapperBase CreateForMerge(MergeDocumentsData mdd)
		{
			//not used
			throw new InvalidOperationException();
		}

		private protected override void MergeInto(Pdf.Wrappers.PdfWrapperBase source, MergeDocumentsData mdd)
		{
			//not used
			throw new InvalidOperationException();
		}

		internal override void WriteIndirectObject(PdfDocStreamWriter writer)
		{
			IPdfObjectExt.WriteIndirect(this, writer, false);
		}

		/// <summary>
		/// Catalog Additional Actions
		/// </summary>
		private IPdfDict GetAdditionalActions(bool create)
		{
			// With create false, a missing AA entry gives null and nothing is added, so read-only
			// checks never leave an empty AA dictionary behind. With create true, a new dictionary
			// is inserted and returned.
			IPdfDict aa;
			if (IPdfDictExt.TryGet(m_PdfObject, PdfName.Std.AA, out aa))
				return aa;

			if (!create)
				return null;

			aa = new PdfDict();
			IPdfDictExt.Set(m_PdfObject, PdfName.Std.AA, (IPdfObject)aa);
			return aa;
		}

		/// <summary>
		/// Called whenever m_PdfObject is a fresh dictionary (constructor, Reset3,
		/// ResetKeepingVersion), because that dictionary lacks the Type entry and the child wrapper
		/// entries.
		/// </summary>
		private void AddReferences()
		{
			IPdfDictExt.Set(m_PdfObject, PdfName.Std.Type, (IPdfObject)PdfName.Std.Catalog);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.OCProperties, m_OptionalContent);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.DSS, m_SecurityStore);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.AcroForm, m_AcroForm);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.Pages, m_PageTree);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.StructTreeRoot, m_StructTreeRoot);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.PageMode, PdfName.Std.Automatic);
		}

		private void EnsureDests()
		{
			// The early return also stops recursion: the DestinationNameDictionary constructor
			// reads catalog.Dests and Names.Destinations, and both call back into this method
			// after m_Dests is already set.
			if (m_Dests != null)
				return;

			//initialize Dests as early as possible, to check if the doc already contains existing Dests
			//note that named Dests is a deprecated method of navigation in PDF
			OwnerDocument.ThrowIfDecryptionFailed();
			// If a Dests dictionary exists, it is wrapped through NamedDestinations.Create, which
			// resolves every value first. Otherwise an empty NamedDestinations is made.
			m_Dests = PdfObjectHelper.GetOrCreate<NamedDestinations, IPdfDict>(
				m_PdfObject, PdfName.Std.Dests, OwnerDocument,

				() => new NamedDestinations(this),
				NamedDestinations.Create);

			// Built after m_Dests is assigned, since its constructor reads the Dests entries and
			// the Names/Dests tree to fill the merged view.
			m_DestinationNames = new DestinationNameDictionary(this);
		}

		/// <summary>
		/// Drops all catalog content, including Version, Lang and metadata. Cached wrappers are
		/// nulled so their getters rebuild against the new dictionary, and the struct-tree flag is
		/// set again because the empty dictionary has nothing to parse.
		/// </summary>
		internal void Reset3()
		{
			m_PdfFlags = 0;

			m_PdfObject = new PdfDictObject();

			m_OptionalContent.Clear();
			m_SecurityStore.Clear();
			m_AcroForm.Reset();
			m_PageTree.Reset2();
			m_StructTreeRoot.Reset();
			StructTreeResolved = true;

			HeaderVersion = null;
			m_Outlines = null;
			m_ViewerPreferences = null;
			m_Dests = null;
			m_Names = null;
			m_DestinationNames = null;
			m_PageLabels = null;

			// The new dictionary has no Metadata entry, so the setter sees no old value to detach
			// and installs the empty Metadata.
			Metadata = new Metadata();

			AddReferences();
		}

		internal void ResetKeepingVersion()
		{
			//reset everything except version and lang (it looks like some viewers use them to define
			//the default language of the doc, whereas it may not be desirable to remove them after processing)

			PdfName v = IPdfDictExt.Get<PdfName>(m_PdfObject, PdfName.Std.Version, true);
			// Version, Metadata and Lang are captured before m_PdfObject is replaced, since
			// afterwards they are no longer reachable.
			Metadata md = Metadata;
			PdfString lang = IPdfDictExt.Get<PdfString>(m_PdfObject, PdfName.Std.Lang, true);

			m_PdfFlags = 0;

			m_PdfObject = new PdfDictObject();

			m_OptionalContent.Clear();
			m_SecurityStore.Clear();
			m_AcroForm.Reset();
			m_PageTree.Reset2();
			m_StructTreeRoot.Reset();
			StructTreeResolved = true;

			HeaderVersion = null;
			m_Outlines = null;
			m_ViewerPreferences = null;
			m_Dests = null;
			m_Names = null;
			m_DestinationNames = null;
			m_PageLabels = null;

			// The kept values are written after AddReferences so they land in the new dictionary.
			// When Metadata is set, the setter finds no old value in the new dictionary and
			// reattaches md to the owner document.
			AddReferences();

			IPdfDictExt.Set(m_PdfObject, PdfName.Std.Version, (IPdfObject)v);
			Metadata = md;
			IPdfDictExt.Set(m_PdfObject, PdfName.Std.Lang, (IPdfObject)lang);
		}

		internal void EnsureStructTree()
		{
			if (StructTreeResolved)
				return;

			// The flag is set before loading, so any call that reaches back here during Load
			// returns at once. The wrapper is installed even when no StructTreeRoot entry exists.
			StructTreeResolved = true;

			IPdfDict str;
			if (IPdfDictExt.TryGet(m_PdfObject, PdfName.Std.StructTreeRoot, out str))
				m_StructTreeRoot.Load(str);
			IPdfDictExt.SetSilent(m_PdfObject, PdfName.Std.StructTreeRoot, m_StructTreeRoot);
		}

		internal void EnsurePageMode()
		{
			//initialize catalog according to what's in the parsed pdf
			if (PageMode == PageMode.UseNone)
			{
				// Only an absent or UseNone page mode is upgraded. For example, a parsed document
				// without PageMode whose outline tree has items gets UseOutlines. The else branch
				// is a no-op, because the setter ignores an unchanged value.
				if (HasOutlines())
					PageMode = PageMode.UseOutlines;
				else
					PageMode = PageMode.UseNone;
			}
		}

		internal void EnsureFields()
		{
			m_AcroForm.RefreshFields();
		}

		public PageMode PageMode
		{
			// A missing entry reads as UseNone.
			get { return IPdfDictExt.GetEnum(m_PdfObject, PdfName.Std.PageMode, PageMode.UseNone); }
			set
			{
				// Returning on an equal value avoids both a redundant write and a version bump.
				if (PageMode == value)
					return;
				IPdfDictExt.SetEnum<PageMode>(m_PdfObject, PdfName.Std.PageMode, value, PageMode.UseNone);

				// These modes need a minimum PDF version, so the owner document is asked to raise
				// its version: 1.5 for UseOC, 1.6 for UseAttachments.
				if (value == PageMode.UseOC)
					OwnerDocument.UpdateMinorVersion("1.5");
				else if (value == PageMode.UseAttachments)
					OwnerDocument.UpdateMinorVersion("1.6");
			}
		}

		public PageLayout? PageLayout
		{
			// Null means the PageLayout entry is absent.
			get { return IPdfDictExt.GetEnum<PageLayout>(m_PdfObject, PdfName.Std.PageLayout, default(PageLayout?)); }
			set
			{
				if (PageLayout == value)
					return;
				IPdfDictExt.SetEnum(
					m_PdfObject,
					PdfName.Std.PageLayout,
					value,
					default(PageLayout?));

				// Only the two-page layouts need PDF 1.5. Clearing the layout to null never raises
				// the version.
				if (value != null &&
					(value.Value == Pdf.PageLayout.TwoPageLeft || value.Value == Pdf.PageLayout.TwoPageRight))
				{
					OwnerDocument.UpdateMinorVersion("1.5");
				}
			}
		}

		public AssociatedFiles AssociatedFiles
		{
			get
			{
				// A new wrapper over the AF entry is created on every access; nothing is cached.
				return AssociatedFiles.CreateFromDict(OwnerDocument, this.m_PdfObject, PdfName.Std.AF, true);
			}
		}

		public bool HasAssociatedFiles
		{
			//optimization to avoid creating the AF array, because it is optional if empty
			get
			{
				return PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.AF, true) > 0;
			}
		}

		public void EnsurePdfAOutputIntent()
		{
			// Looks for an output intent whose subtype is GTS_PDFA1. Only when none is found is an
			// sRGB intent appended, so repeated calls add at most one.
			bool exists = false;
			foreach (OutputIntent oi in OutputIntents)
			{
				if (oi.Subtype == OutputIntent.GTS_PDFA1)
				{
					exists = true;
					break;
				}
			}

			if (!exists)
				OutputIntents.Add(OutputIntent.CreateSRgb());
		}

		public OutputIntentCollection OutputIntents
		{
			// Wraps the OutputIntents entry on each access, so the two reads in
			// EnsurePdfAOutputIntent each get their own wrapper over the same entry.
			get { return OutputIntentCollection.WrapFromDict(OwnerDocument, m_PdfObject, PdfName.Std.OutputIntents, true); }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IPdfObject GetOutlinesObject()
		{
			//faster than this.Catalog.Outlines.Get()
			return IPdfDictExt.Get<IPdfObject>(m_PdfObject, PdfName.Std.Outlines, true);
		}

		public void RefreshOutlinePage(int pageIndex)
		{
			// Does nothing unless the Outlines wrapper has been materialized.
			if (m_Outlines != null)
				m_Outlines.b(pageIndex);
		}

		/// <summary>
		/// Must run before WriteReferencedObjects for the collected set to be used. The set of
		/// outline dictionaries is handed to the document's stream writer.
		/// </summary>
		public void CollectOutlineObjects()
		{
			if (m_Outlines != null)
				m_Outlines.c();

			var outlines = this.GetOutlinesObject() as IPdfDict;
			if (outlines != null)
			{
				//preserve outlines
				HashSet<IPdfDict> parents = new HashSet<IPdfDict>();
				OutlineTree.CollectObjects(outlines, parents);
				OwnerDocument.streamWriter.OutlineObjects = parents;
			}
		}

		public void WriteReferencedObjects(PdfDocStreamWriter writer)
		{
			// With a collected set, every outline dictionary in it is written. Without one, only
			// the Outlines root object is written, if present.
			if (writer.OutlineObjects != null)
			{
				//preserve outline
				foreach (IPdfDict i in writer.OutlineObjects)
					writer.WriteObject(i);
			}
			else
			{
				IPdfObject a = this.GetOutlinesObject();

				if (a != null)
					writer.WriteObject(a);
			}
		}

		public OutlineTree Outlines
		{
			get
			{
				// Cached after the first access: an existing dictionary is read through
				// OutlineTree.Read, and a new empty OutlineTree is made otherwise.
				if (m_Outlines == null)
					m_Outlines = PdfObjectHelper.GetOrCreate<OutlineTree, IPdfDict>(
						m_PdfObject, PdfName.Std.Outlines, OwnerDocument,

						() => new OutlineTree(OwnerDocument),
						OutlineTree.Read);

				return m_Outlines;
			}
		}

		public bool HasOutlines()
		{
			// A missing Outlines key gives false without creating the wrapper. Otherwise the
			// Outlines wrapper is materialized to check its items.
			if (!IPdfDictExt.ContainsKey(m_PdfObject, PdfName.Std.Outlines))
				return false;
			return this.Outlines.ai.Count > 0;
		}

		public void RemoveOutlines()
		{
			// When the wrapper exists, its contents are emptied but the Outlines key is kept, so
			// m_Outlines stays the object stored in the dictionary. Without a wrapper, the key
			// itself is removed.
			if (m_Outlines != null)
			{
				IPdfDictExt.Clear(m_Outlines);
				return;
			}

			IPdfDictExt.Remove(m_PdfObject, PdfName.Std.Outlines);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IPdfObject GetViewerPreferencesObject()
		{
			//faster than this.Catalog.ViewerPreferences.Get()
			return IPdfDictExt.Get<IPdfObject>(m_PdfObject, PdfName.Std.ViewerPreferences, true);
		}


		public ViewerPreferences ViewerPreferences
		{
			get
			{
				// Cached like Outlines: an existing dictionary is wrapped via
				// ViewerPreferences.Create, or a new one is made.
				if (m_ViewerPreferences == null)
					m_ViewerPreferences = PdfObjectHelper.GetOrCreate<ViewerPreferences, IPdfDict>(
						m_PdfObject, PdfName.Std.ViewerPreferences, OwnerDocument,

						() => new ViewerPreferences(this),
						ViewerPreferences.Create);
				return m_ViewerPreferences;
			}
		}

		/// <summary>
		/// Dests catalog object, if any.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IPdfObject GetDestsObject()
		{
			//faster than this.Dests.Get(), used to check if anything needs processing
			return IPdfDictExt.Get<IPdfObject>(m_PdfObject, PdfName.Std.Dests, true);
		}

		public NamedDestinations Dests
		{
			get
			{
				// Dests is built on first access together with the merged name view.
				this.EnsureDests();
				return m_Dests;
			}
		}

		/// <summary>
		/// Names catalog object, if any.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IPdfObject GetNamesObject()
		{
			//faster than this.Names.Get(), used to check if anything needs processing
			return IPdfDictExt.Get<IPdfObject>(m_PdfObject, PdfName.Std.Names, true);
		}

		public NameDictionaryWrapper Names
		{
			get
			{
				// Cached; the Names wrapper created here is what the Destinations, EmbeddedFiles
				// and JavaScript trees hang off.
				if (m_Names == null)
					m_Names = PdfObjectHelper.GetOrCreate<NameDictionaryWrapper, IPdfDict>(
						m_PdfObject, PdfName.Std.Names, OwnerDocument,

						() => new NameDictionaryWrapper(this),
						NameDictionaryWrapper.Create);
				return m_Names;
			}
		}

		public IDictionary<string, IDestination> DestinationsByName
		{
			get
			{
				// Returns the string-keyed view that merges the Dests dictionary with the
				// Names/Dests tree. Edits to it are written back to one of those stores.
				this.EnsureDests();
				return m_DestinationNames;
			}
		}

		public ArticleThreads Threads
		{
			get
			{
				//not a parent wrapper
				return ArticleThreads.GetOrCreate(OwnerDocument, m_PdfObject, PdfName.Std.Threads, this, false);
			}
		}

		public IDictionary<string, FileSpecification> EmbeddedDestinations
		{
			// Going through Names creates the Names wrapper if needed, then exposes the
			// embedded-files name tree keyed by text.
			get => ((NameTreeView<FileSpecification>)Names.EmbeddedFiles).ByText;
		}

		public IDictionary<string, ActionJavaScript> EmbeddedScripts
		{
			get => ((NameTreeView<ActionJavaScript>)Names.JavaScript).ByText;
		}

		/// <summary>
		/// MarkInfo catalog object, if any.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IPdfObject GetMarkInfoObject()
		{
			//faster than this.MarkInfo.Get(), used to check if anything needs processing
			return IPdfDictExt.Get<IPdfObject>(m_PdfObject, PdfName.Std.MarkInfo, true);
		}

		public MarkInfo MarkInfo
		{
			get
			{
				// Not cached: each access goes through GetOrCreate on the MarkInfo entry.
				return PdfObjectHelper.GetOrCreate<MarkInfo, IPdfDict>(
					m_PdfObject, PdfName.Std.MarkInfo, OwnerDocument,

					() => new MarkInfo(),
					MarkInfo.Create);
			}
		}

		/// <summary>
		/// PageLabels catalog object, if any.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IPdfObject GetPageLabelsObject()
		{
			//faster than this.PageLabels.Get(), used to check if anything needs processing
			return IPdfDictExt.Get<IPdfObject>(m_PdfObject, PdfName.Std.PageLabels, true);
		}

		public PageLabelTree PageLabels
		{
			get
			{
				// Cached after the first call to PageLabelTree.GetOrCreate.
				if (m_PageLabels == null)
					m_PageLabels = PageLabelTree.GetOrCreate(OwnerDocument, m_PdfObject, PdfName.Std.PageLabels);
				return m_PageLabels;
			}
		}

		public StructTreeRoot StructTreeRoot
		{
			get
			{
				EnsureStructTree();
				return m_StructTreeRoot;
			}
		}

		public Metadata Metadata
		{
			get
			{
				// Uses Get rather than GetOrCreate, so this returns null when the document has no
				// Metadata entry.
				return PdfObjectHelper.Get<Metadata, PdfDict>(m_PdfObject, PdfName.Std.Metadata, OwnerDocument,

					Metadata.Create);
			}

			set
			{
				// The old value is read before the write so it can be detached. Assigning the same
				// instance returns early.
				Metadata old = Metadata;

				if (old == value)
					return;

				// Metadata already attached to a different document is rejected before anything
				// changes.
				if (value != null && value.Doc != null && value.Doc != this.OwnerDocument)
					throw new ArgumentException("The object already belongs to another document");

				if (old != null)
					old.DetachDocument();

				IPdfDictExt.Set(m_PdfObject, PdfName.Std.Metadata, (IPdfObject)value);

				if (value != null)
					value.SetDocument(OwnerDocument);
			}
		}

		/// <summary>
		/// The live value of PDF/A conformance level. Inspects the decoded (if needed) XMP metadata stream and extracts the PDF/A conformance level essential for validating the PDF/A status.
		/// When required and assigning the new value, ensures the XMP metadata stream exists and updates the level there.
		/// </summary>
		public PdfAConformanceLevel PdfAConformanceLevel
		{
			get
			{
				// When decryption failed, the metadata stream cannot be read, so the level reads
				// as None. A missing Metadata entry also gives None.
				if (OwnerDocument.Security.DecryptionStatus == DecryptionStatus.Failed)
					return PdfAConformanceLevel.None;

				Metadata md = this.Metadata;
				return md != null ? md.PdfA : PdfAConformanceLevel.None;
			}
			set
			{
				Metadata md = this.Metadata;
				// Creates and attaches empty Metadata first when none exists, so assigning a level
				// always has a stream to write to.
				if (md == null)
				{
					md = new Metadata();
					Metadata = md;
				}
				md.PdfA = value;
			}
		}

		public DocAction OpenAction
		{
			get
			{
				// The OpenAction value is turned into a DocAction by DocAction.Create.
				return PdfObjectHelper.Get<DocAction, IPdfObject>(m_PdfObject, PdfName.Std.OpenAction, OwnerDocument,

					(doc, value) => DocAction.Create(doc, value));
			}
			set
			{
				IPdfDictExt.Set(m_PdfObject, PdfName.Std.OpenAction, (IPdfObject)value);
			}
		}

		public bool HasOpenAction()
		{
			//efficient way to check if OpenAction is present
			return IPdfDictExt.Get<IPdfObject>(m_PdfObject, PdfName.Std.OpenAction, true) != null;
		}

		public string Version
		{
			get
			{
				// Falls back to HeaderVersion when the catalog has no Version entry.
				return IPdfDictExt.GetName(m_PdfObject, PdfName.Std.Version, HeaderVersion);
			}
			set
			{
				IPdfDictExt.SetName(m_PdfObject, PdfName.Std.Version, value, null);
			}
		}

		public string Language
		{
			get
			{
				return IPdfDictExt.GetString(m_PdfObject, PdfName.Std.Lang, null);
			}
			set
			{
				IPdfDictExt.SetString(m_PdfObject, PdfName.Std.Lang, value, null);
			}
		}

		public bool HasAdditionalAction(PdfName ev)
		{
			// Uses create false, so checking for an event never adds an AA dictionary.
			IPdfDict aa = this.GetAdditionalActions(false);
			if (aa == null)
				return false;
			return IPdfDictExt.Get<IPdfObject>(aa, ev) != null;
		}

		public ActionJavaScript GetAdditionalAction(PdfName ev)
		{
			IPdfDict aa = this.GetAdditionalActions(false);
			if (aa == null)
				return null;
			return PdfObjectHelper.Get<ActionJavaScript, IPdfDict>(aa, ev, OwnerDocument,
				(doc, dict) => ActionJavaScript.Create(doc, dict));
		}

		public void SetAdditionalAction(PdfName ev, ActionJavaScript value)
		{
			// A null value removes the event. If that leaves AA empty, the AA key is dropped too:
			// for example, an AA holding only one event ends with no AA entry at all.
			if (value == null)
			{
				var aa = this.GetAdditionalActions(false);
				if (aa == null)
					return;
				if (IPdfDictExt.Remove(aa, ev) && IPdfDictExt.Count(aa) <= 0)
					IPdfDictExt.Remove(m_PdfObject, PdfName.Std.AA);
			}
			else
			{
				// Creates the AA dictionary on demand before storing the action.
				IPdfDictExt.Set(this.GetAdditionalActions(true), ev, (IPdfObject)value);
			}
		}

		public bool HasNamedDestinations()
		{
			//checks if there are Dests without touching existing NameToDest catalog object
			if (m_Dests != null && IPdfDictExt.Count(m_Dests) > 0)
				return true;
			// Checks the raw Dests dictionary without building the NamedDestinations wrapper. An
			// empty Dests dictionary counts as having none.
			if (IPdfDictExt.TryGet(m_PdfObject, PdfName.Std.Dests, out IPdfDict dict, true) && IPdfDictExt.Count(dict) > 0)
				return true;
			return false;
		}

		internal partial class NamedDestinations : Pdf.Wrappers.PdfDictWrapper
		{
			/// <summary>
			/// m_Map is the PdfName-keyed typed view exposed as TypedDestinations, and it writes
			/// through to the same dictionary.
			/// </summary>
			private NamedDestinations(DocumentCatalog catalog, IPdfDict dests)
				: base(dests)
			{
				m_Catalog = catalog;
				m_Map = new DestinationMap(this);
			}

			public NamedDestinations(DocumentCatalog catalog)
				: this(catalog, new PdfDictObject())
			{ }

			internal static NamedDestinations Create(EldeRaDocument doc, IPdfDict dict)
			{
				//we don't know which of these keys are destinations, so just resolve all and destinations we have here will already be resolved and wrapped 
				foreach (PdfName key in dict.Dict.Keys.ToArray())
					PdfObjectHelper.Get<IDestination, IPdfObject>(dict, key, doc, (d, o) => (IDestination)DocAction.CreateDestination(d, o));
				// The catalog comes from doc.Catalog, not from a parameter.
				return new NamedDestinations(doc.Catalog, dict);
			}

			private protected override Pdf.Wrappers.PdfWrapperBase CreateForMerge(MergeDocumentsData mdd)
			{
				//not used
				throw new InvalidOperationException();
			}

			public EldeRaDocument Document
			{
				get { return m_Catalog.OwnerDocument; }
			}

			public IDictionary<PdfName, IPdfObject> Dictionary
			{
				// The raw key-to-object dictionary that DestinationMap reads and writes directly.
				get { return m_PdfObject.Dict; }
			}

			public DestinationNameDictionary Files
			{
				// The catalog's merged string view, which DestinationMap keeps in step on each
				// mutation.
				get { return m_Catalog.m_DestinationNames; }
			}

			public IDictionary<PdfName, IDestination> TypedDestinations
			{
				get { return m_Map; }
			}

			public void Clear2()
			{
				// Empties only the Dests dictionary; callers such as ClearItems handle the merged
				// view themselves.
				IPdfDictExt.Clear(m_PdfObject);
			}

			private protected partial class DestinationMap : IDictionary<PdfName, IDestination>
			{
				/// <summary>
				/// Each mutating member updates the Dests dictionary and then mirrors the change
				/// into Files. The mirror uses the Name*Item methods, which bypass the observable
				/// overrides so the change is not written back a second time.
				/// </summary>
				public DestinationMap(NamedDestinations proxy)
				{
					m_Owner = proxy;
				}

				public IDestination this[PdfName key]
				{
					get
					{
						return (IDestination)m_Owner.Dictionary[key];
					}

					set
					{
						// Replaces or inserts in the Dests dictionary, then updates the same key
						// in the merged view.
						m_Owner.Dictionary[key] = (IPdfObject)value;
						m_Owner.Files.SetNameItem(key, value);
					}
				}

				public ICollection<PdfName> Keys
				{
					get { return m_Owner.Dictionary.Keys; }
				}

				public ICollection<IDestination> Values
				{
					get
					{
						// Returns a new list snapshot; later changes to the destinations do not
						// show up in it.
						var values = m_Owner.Dictionary.Values;
						List<IDestination> list = new List<IDestination>(values.Count);
						foreach (var ipo in values)
							list.Add((IDestination)ipo);
						return list;
					}
				}

				public int Count
				{
					get { return m_Owner.Dictionary.Count; }
				}

				public bool IsReadOnly
				{
					get { return false; }
				}

				public void Add(PdfName key, IDestination value)
				{
					// If the key already exists, Dictionary.Add throws before Files is touched, so
					// the two views stay consistent.
					m_Owner.Dictionary.Add(key, (IPdfObject)value);
					m_Owner.Files.AddNameItem(key, value);
				}

				public void Add(KeyValuePair<PdfName, IDestination> item)
				{
					throw new NotSupportedException();
				}

				public void Clear()
				{
					// The names are removed from Files first, because the key collection comes
					// from Dictionary and would be empty after Clear.
					m_Owner.Files.RemoveNameItems(m_Owner.Dictionary.Keys);
					m_Owner.Dictionary.Clear();
				}

				public bool Contains(KeyValuePair<PdfName, IDestination> item)
				{
					throw new NotSupportedException();
				}

				public bool ContainsKey(PdfName key)
				{
					return m_Owner.Dictionary.ContainsKey(key);
				}

				public void CopyTo(KeyValuePair<PdfName, IDestination>[] array, int arrayIndex)
				{
					// Copies entries from arrayIndex on, in the dictionary's enumeration order,
					// casting each value to IDestination.
					foreach (var item in m_Owner.Dictionary)
						array[arrayIndex++] = new KeyValuePair<PdfName, IDestination>(item.Key, (IDestination)item.Value);
				}

				public IEnumerator<KeyValuePair<PdfName, IDestination>> GetEnumerator()
				{
					return new DestinationEnumerator(m_Owner.Dictionary);
				}

				public bool Remove(PdfName key)
				{
					// The merged view is updated only when the key actually existed.
					bool removed = m_Owner.Dictionary.Remove(key);
					if (removed)
						m_Owner.Files.RemoveNameItem(key);
					return removed;
				}

				public bool Remove(KeyValuePair<PdfName, IDestination> item)
				{
					throw new NotSupportedException();
				}

				public bool TryGetValue(PdfName key, out IDestination value)
				{
					IPdfObject ipo;
					if (m_Owner.Dictionary.TryGetValue(key, out ipo))
					{
						value = (IDestination)ipo;
						return true;
					}
					value = null;
					return false;
				}

				System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
				{
					return new DestinationEnumerator(m_Owner.Dictionary);
				}

				//the enumerator can be used only so long as destinations aren't modified
				partial class DestinationEnumerator : IEnumerator<KeyValuePair<PdfName, IDestination>>
				{
					/// <summary>
					/// Wraps the raw dictionary enumerator and casts each value as it is reached,
					/// so no copy of the destinations is made.
					/// </summary>
					public DestinationEnumerator(IEnumerable<KeyValuePair<PdfName, IPdfObject>> dests)
					{
						m_Source = dests.GetEnumerator();
					}

					public KeyValuePair<PdfName, IDestination> Current
					{
						get { return m_Current; }
					}

					object System.Collections.IEnumerator.Current
					{
						get { return m_Current; }
					}

					public void Dispose()
					{
					}

					public bool MoveNext()
					{
						// At the end, Current is reset to default instead of keeping the last
						// entry.
						bool result = m_Source.MoveNext();
						if (result)
							m_Current = new KeyValuePair<PdfName, IDestination>(m_Source.Current.Key, (IDestination)m_Source.Current.Value);
						else
							m_Current = default(KeyValuePair<PdfName, IDestination>);
						return result;
					}

					public void Reset()
					{
						m_Source.Reset();
						m_Current = default(KeyValuePair<PdfName, IDestination>);
					}
				}
			}
		}

		internal partial class DestinationNameDictionary : ObservableDictionary<string, IDestination>
		{
			/// <summary>
			/// Fills the view under IsLoading so the overrides do not write entries back to the
			/// PDF. Dests dictionary entries go in first and name tree entries second, so a name
			/// present in both ends up with the tree's destination.
			/// </summary>
			public DestinationNameDictionary(DocumentCatalog catalog)
			{
				m_Catalog = catalog;

				m_Dests = catalog.Dests;
				m_DestTree = catalog.Names.Destinations;

				BeginUpdate();
				IsLoading = true;
				foreach (var kvp in m_Dests.Dictionary)
					this[kvp.Key.AsString()] = (IDestination)kvp.Value;
				foreach (KeyValuePair<PdfString, IDestination> kvp in (IEnumerable<KeyValuePair<PdfString, IDestination>>)m_DestTree.ByKey)
					this[kvp.Key.AsString()] = kvp.Value;
				IsLoading = false;
				EndUpdate();
			}

			private protected bool IsLoading
			{
				get
				{
					// Bit 2 of m_Flags.
					return BitFlags.HasAny(m_Flags, 2);
				}
				set
				{
					BitFlags.SetBits(ref m_Flags, 2, value);
				}
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			protected bool ShouldWriteToNames()
			{
				// A non-empty name tree always takes new entries. Otherwise a non-empty Dests
				// dictionary takes them. A document with neither follows
				// WriteNamedDestinationsToNames. For example, with three tree entries, a new name
				// goes to the tree even if Dests also has entries.
				if (m_DestTree.ByKey.Count > 0)
					return true;
				if (IPdfDictExt.Count(m_Dests) > 0)
					return false;

				//the doc has no dests, so we can decide to write new dests as names
				return Document.WriteNamedDestinationsToNames;
			}

			protected override void AddItem(string key, IDestination value)
			{
				// The in-memory item is stored first, then persisted to whichever store
				// ShouldWriteToNames picks.
				base.AddItem(key, value);
				if (!IsLoading)
				{
					if (ShouldWriteToNames())
						m_DestTree.ByKey[PdfString.FromString(key)] = value;
					else
						IPdfDictExt.Set((IPdfDict)m_Dests, PdfName.GetOrCreate(key), (IPdfObject)value);
				}
			}

			protected override void SetItem(string key, IDestination value)
			{
				// Same routing as AddItem, so the store chosen for a replaced key can differ from
				// where it was first read.
				base.SetItem(key, value);
				if (!IsLoading)
				{
					if (ShouldWriteToNames())
						m_DestTree.ByKey[PdfString.FromString(key)] = value;
					else
						IPdfDictExt.Set((IPdfDict)m_Dests, PdfName.GetOrCreate(key), (IPdfObject)value);
				}
			}

			protected override bool RemoveItem(string key)
			{
				// The key is removed from both stores, since the view cannot tell which one held
				// it.
				bool r = base.RemoveItem(key);
				if (r && !IsLoading)
				{
					m_DestTree.ByKey.Remove(PdfString.FromString(key));
					IPdfDictExt.Remove(m_Dests, PdfName.GetOrCreate(key));
				}
				return r;
			}

			protected override void ClearItems()
			{
				// Empties both the name tree and the Dests dictionary when not loading.
				base.ClearItems();
				if (!IsLoading)
				{
					m_DestTree.ByKey.Clear();
					m_Dests.Clear2();
				}
			}

			//these methods are used to synchronize changes made outside of these dictionaries
			public void SetNameItem(PdfName name, IDestination destination)
			{
				// These helpers write m_Items directly without calling the overrides, so syncing a
				// change made in another store never routes it back into the PDF.
				m_Items[name.AsString()] = destination;
			}

			public void AddNameItem(PdfName name, IDestination destination)
			{
				m_Items[name.AsString()] = destination;
			}

			public void RemoveNameItem(PdfName name)
			{
				m_Items.Remove(name.AsString());
			}

			public void RemoveNameItems(ICollection<PdfName> names)
			{
				foreach (PdfName name in names)
					m_Items.Remove(name.AsString());
			}

			public void SetStringItem(PdfString name, IDestination destination)
			{
				m_Items[name.AsString()] = destination;
			}

			public void AddStringItem(PdfString name, IDestination destination)
			{
				m_Items[name.AsString()] = destination;
			}

			public void RemoveStringItem(PdfString name)
			{
				m_Items.Remove(name.AsString());
			}

			public void RemoveStringItems(ICollection<PdfString> names)
			{
				foreach (PdfString name in names)
					m_Items.Remove(name.AsString());
			}

			public EldeRaDocument Document
			{
				get { return m_Catalog.OwnerDocument; }
			}
		}
		internal partial class NameDictionaryWrapper : Pdf.Wrappers.PdfDictWrapper
		{
			private NameDictionaryWrapper(DocumentCatalog catalog, IPdfDict names)
				: base(names)
			{
				// m_Catalog supplies the owner document and lets Destinations call back into
				// EnsureDests.
				m_Catalog = catalog;
			}

			public NameDictionaryWrapper(DocumentCatalog catalog)
				: this(catalog, new PdfDictObject())
			{
			}

			internal static NameDictionaryWrapper Create(EldeRaDocument doc, IPdfDict dict)
			{
				// Attaches to doc.Catalog rather than to a passed-in catalog.
				return new NameDictionaryWrapper(doc.Catalog, dict);
			}

			private protected override Pdf.Wrappers.PdfWrapperBase CreateForMerge(MergeDocumentsData mdd)
			{
				//not used
				throw new InvalidOperationException();
			}

			internal override bool Empty
			{
				get { return base.Empty; }
			}

			public EldeRaDocument Document
			{
				get { return m_Catalog.OwnerDocument; }
			}

			public DestinationTree Destinations
			{
				get
				{
					// m_Destinations is assigned before EnsureDests runs. EnsureDests may build
					// the DestinationNameDictionary, which reads this property again; it then gets
					// the assigned tree instead of looping.
					if (m_Destinations == null)
					{
						m_Destinations = DestinationTree.GetOrCreate(this.Document, m_PdfObject, PdfName.Std.Dests);
						m_Catalog.EnsureDests();
					}
					return m_Destinations;
				}
			}

			public EmbeddedFileTree EmbeddedFiles
			{
				get
				{
					// Cached after the first GetOrCreate on the EmbeddedFiles entry.
					if (m_EmbeddedFiles == null)
						m_EmbeddedFiles = EmbeddedFileTree.GetOrCreate(this.Document, m_PdfObject, PdfName.Std.EmbeddedFiles);
					return m_EmbeddedFiles;
				}
			}

			public JavaScriptTree JavaScript
			{
				get
				{
					// Cached after the first GetOrCreate on the JavaScript entry.
					if (m_JavaScript == null)
						m_JavaScript = JavaScriptTree.GetOrCreate(this.Document, m_PdfObject, PdfName.Std.JavaScript);
					return m_JavaScript;
				}
			}

			/// <summary>
			/// Faster alternative of this.Catalog.Names.Dests.Count for efficiency,
			/// used to check if Dests have anything.
			/// </summary>
			public bool HasDestinations()
			{
				// A Dests key whose tree is still unloaded counts as present even if that tree
				// turns out to be empty.
				if (m_Destinations != null && m_Destinations.ByKey.Count > 0)
					return true;

				//do not touch existing dests wrapper
				return IPdfDictExt.ContainsKey(m_PdfObject, PdfName.Std.Dests);
			}
		}
	}
}
