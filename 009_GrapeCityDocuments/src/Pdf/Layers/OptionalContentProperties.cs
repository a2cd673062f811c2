#nullable disable
using System;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Layers
{
	/// <summary>
	/// Contains information about layers in pdf document.
	/// </summary>
	public class OptionalContentProperties : PdfDictWrapper
	{
		private readonly DocumentCatalog _catalog;

		#region .ctor
		
		internal OptionalContentProperties(DocumentCatalog catalog) 
			: base(new PdfDict())
		{
			_catalog = catalog;
		}

		internal void Load(PdfCrossRefParser parser, IPdfDict dict)
		{
			EldeRaDocument.ParserLog?.BeginParseValue(GetType(), dict);

			m_PdfObject = dict;
			// Builds the group collection wrapper right after the dictionary is swapped in, so the
			// layers held in the loaded OCGs array are wrapped before anything else asks for them.
			GetGroupCollection();

			// Registering the parsed dictionary lets later lookups of the same object reuse this
			// wrapper rather than creating a second one.
			Doc.AddParsedObject(dict, this);

			EldeRaDocument.ParserLog?.EndOperation();
		}
		
		#endregion
		
		#region PdfWrapperBase

		/// <summary>
		/// Returning null means this wrapper contributes nothing of its own when documents are
		/// merged.
		/// </summary>
		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
		{
			return null;
		}

		private protected override void MergeInto(PdfWrapperBase prepared, MergeDocumentsData mergeData)
		{
		}

		
		#endregion
		
		internal void Reset()
		{
			
		}

		/// <summary>
		/// Before a save: properties that list layers get the default configuration (D) the
		/// syntax requires, when they have none.
		/// </summary>
		internal void PrepareToWrite()
		{
			if (HasGroups && !HasDefaultConfig)
				m_PdfObject.Set(PdfName.Std.D, new PdfDict());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal OptionalContentGroupCollection GetGroupCollection()
		{
			return OptionalContentGroupCollection.Get(Doc, m_PdfObject, PdfName.Std.OCGs, this, true);
		}
		
		/// <summary>
		/// Gets the document which contains this collection of layers.
		/// </summary>
		public EldeRaDocument Doc => _catalog.Doc;

		/// <summary>
		/// Gets the collection of layers in a document. May contain unreferenced layers (those not present in document content).
		/// </summary>
		public OptionalContentGroupCollection Groups => GetGroupCollection();
		/// <summary>
		/// Gets a value indicating whether this values of this collection of layers were
		/// set or loaded.
		/// </summary>
		public bool HasGroups => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.OCGs, true) > 0;
		
		/// <summary>
		/// Gets the default configuration of layers in a document.
		/// The default configuration is a layer configuration which is applied to a newly opened document.
		/// </summary>
		public OptionalContentConfiguration DefaultConfig
		{
			get
			{
				// The configuration is created when the D entry is missing, so reading this
				// property can add a default configuration to the dictionary.
				var res = PdfObjectHelper.GetOrCreate<OptionalContentConfiguration, IPdfDict>(m_PdfObject, PdfName.Std.D, Doc,
					() => new OptionalContentConfiguration(),
					(doc, dict) => OptionalContentConfiguration.Get(doc, dict));
				// The back reference is set on every access, so a configuration that was loaded
				// rather than created still knows its owner.
				res.DefaultConfig = this;
				return res;
			}
		}

		/// <summary>
		/// Use this rather than DefaultConfig when only testing, because DefaultConfig creates the
		/// D entry if it is absent.
		/// </summary>
		public bool HasDefaultConfig => m_PdfObject.ContainsKey(PdfName.Std.D);
		
		/// <summary>
		/// Gets the collection of configurations of layers in a document.
		/// The first configuration in this collection is the document's default configuration.
		/// Other configurations may be used when some viewer requires a configuration other than
		/// default.
		/// </summary>
		public OptionalContentConfigurationCollection Configs => OptionalContentConfigurationCollection.Get(Doc, m_PdfObject, PdfName.Std.Configs, this, true);

		/// <summary>
		/// Gets a value indicating whether this values of this document's configuration were
		/// set or loaded.
		/// </summary>
		public bool HasConfigs => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.Configs, true) > 0;
		
		/// <summary>
		/// Gets a layer with specified name.
		/// </summary>
		/// <param name="layerName">
		/// The layer name.
		/// </param>
		/// <returns>
		/// Returns the layer with specified name, or null if there's no such layer.
		/// </returns>
		public OptionalContentGroup GetLayer(string layerName)
		{
			// Checking HasGroups first avoids creating an empty OCGs array just to look up a name.
			return HasGroups ? Groups.FindByName(layerName) : null;
		}

		/// <summary>
		/// Adds a layer with the specified name to <see cref="Groups"/> collection and to the end of the <see cref="OptionalContentConfiguration.Order"/> array.
		/// </summary>
		/// <param name="name">
		/// The name of the layer to be added.
		/// </param>
		/// <returns>
		/// Returns an <see cref="OptionalContentGroup"/> object that represents the layer.
		/// </returns>
		public OptionalContentGroup AddLayer(string name)
		{
			var result = new OptionalContentGroup { Name = name };
			// The layer is registered in the groups collection first and then appended to the
			// default Order array, so a new layer is both known to the document and listed in the
			// viewer's layer order.
			Groups.Add(result);
			DefaultConfig.Order.Add(result);

			return result;
		}

		/// <summary>
		/// Removes the specified layers from the document. 
		/// </summary>
		/// <param name="removeContent">
		/// If true, the method will remove the content of the <paramref name="layers"/> from document pages as well as all the layer's properties. 
		/// </param>
		/// <param name="layers">
		/// The layers be be removed.
		/// </param>
		public void RemoveLayers(bool removeContent, params OptionalContentGroup[] layers)
		{
			// An empty list returns at once, before pages, structure items or annotations are
			// visited.
			if (layers.Length == 0)
				return;

			// Content is removed from every page before the layer objects are detached, while the
			// layers can still be matched against page content.
			if (removeContent)
			{
				// remove the content of layers from pages:
				foreach (var page in Doc.Pages)
				{
					page.RemoveLayersContent(layers);
				}
			}

			foreach (var layer in layers)
			{
				// Each Has check avoids creating an empty array or configuration only to remove
				// something from it.
				if (HasGroups)
					Groups.Remove(layer);

				if (HasDefaultConfig)
					DefaultConfig.OnRemoveLayer(layer);

				if (HasConfigs)
				{
					foreach (var c in Configs)
						c.OnRemoveLayer(layer);
				}
			}

			// Returning true from the callback keeps the traversal going, so every structure item
			// and annotation drops references to all the removed layers.
			Doc.ForEachStructItem(resources =>
			{
				foreach (var layer in layers)
					resources.RemoveOptionalContentGroup(layer);
				return true;
			});

			Doc.ForEachAnnotation(annot =>
			{
				foreach (var layer in layers)
					annot.RemoveLayer(layer);
				return true;
			});
		}

		/// <summary>
		/// Removes the layer from the document with all its properties. 
		/// </summary>
		/// <param name="layer">
		/// The layer to be removed.
		/// </param>
		public void RemoveLayer(OptionalContentGroup layer)
		{
			// Removing one layer this way keeps its content on the pages and detaches only the
			// layer object and its references.
			RemoveLayers(false, layer);
		}
		
		/// <summary>
		/// Removes the layer from the document with all its properties. 
		/// </summary>
		/// <param name="name">
		/// The name of the layer to be removed.
		/// </param>
		public void RemoveLayer(string name)
		{
			// Unlike GetLayer, the name overloads look up Groups directly and throw when no layer
			// has that name.
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));
			RemoveLayer(layer);
		}



		/// <summary>
		/// Gets a value indicating whether the specified layer is visible initially (when document is opened).
		/// </summary>
		/// <param name="layer">
		/// The layer to check the value.
		/// </param>
		/// <returns>
		/// Returns true if the layer is visible, false otherwise.
		/// </returns>
		public bool GetLayerDefaultState(OptionalContentGroup layer)
		{
			// A layer counts as visible unless it is listed in OFF, so a layer in neither ON nor
			// OFF reads as visible.
			return !DefaultConfig.OFF.Contains(layer);
		}

		/// <summary>
		/// Gets a value indicating whether the specified layer is visible initially (when document is opened).
		/// </summary>
		/// <param name="name">
		/// The name of the layer.
		/// </param>
		/// <returns>
		/// Returns true if the layer is visible, false otherwise.
		/// </returns>
		public bool GetLayerDefaultState(string name)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));

			return GetLayerDefaultState(layer);
		}
		
		/// <summary>
		/// Sets whether the specified layer is visible initially (when document is opened).
		/// </summary>
		/// <param name="layer">
		/// The layer.
		/// </param>
		/// <param name="on">
		/// The value to be set: true means the layer is visible, false - invisible.
		/// </param>
		public void SetLayerDefaultState(OptionalContentGroup layer, bool on)
		{
			// The layer is moved between ON and OFF so that it ends up in only one of the two
			// lists.
			if (on)
			{
				DefaultConfig.OFF.Remove(layer);
				DefaultConfig.ON.Add(layer);
			}
			else
			{
				DefaultConfig.OFF.Add(layer);
				DefaultConfig.ON.Remove(layer);

			}
		}

		/// <summary>
		/// Sets whether the specified layer is visible initially (when document is opened).
		/// </summary>
		/// <param name="name">
		/// The name of the layer.
		/// </param>
		/// <param name="on">
		/// The value to be set: true means the layer is visible, false - invisible.
		/// </param>
		public void SetLayerDefaultState(string name, bool on)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));
			SetLayerDefaultState(layer, on);
		}
		
		/// <summary>
		/// Gets a value indicating whether the specified layer is locked initially (when the document is opened).
		/// When the layer is locked, it can't be changed by users.
		/// </summary>
		/// <param name="layer">
		/// The layer.
		/// </param>
		/// <returns>
		/// Returns a value indicating whether the layer is locked.
		/// </returns>
		public bool GetLayerLocked(OptionalContentGroup layer)
		{
			return DefaultConfig.Locked.Contains(layer);
		}
		
		/// <summary>
		/// Gets a value indicating whether the specified layer is locked initially (when the document is opened).
		/// When the layer is locked, it can't be changed by users.
		/// </summary>
		/// <param name="name">
		/// The layer name.
		/// </param>
		/// <returns>
		/// Returns a value indicating whether the layer is locked.
		/// </returns>
		public bool GetLayerLocked(string name)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));

			return GetLayerLocked(layer);
		}
		
		/// <summary>
		/// Sets a value indicating whether the specified layer is locked initially (when the document is opened).
		/// When the layer is locked, it can't be changed by users.
		/// </summary>
		/// <param name="layer">
		/// The layer.
		/// </param>
		/// <param name="locked">
		/// Set the layer's locked state to this value.
		/// </param>
		public void SetLayerLocked(OptionalContentGroup layer, bool locked)
		{
			// Only the default configuration's Locked list changes; other configurations in
			// Configs are left as they are.
			if (locked)
				DefaultConfig.Locked.Add(layer);
			else
				DefaultConfig.Locked.Remove(layer);
		}

		/// <summary>
		/// Sets a value indicating whether the specified layer is locked initially (when the document is opened).
		/// When the layer is locked, it can't be changed by users.
		/// </summary>
		/// <param name="name">
		/// The name of the layer.
		/// </param>
		/// <param name="value">
		/// Set the layer's locked state to this value.
		/// </param>
		public void SetLayerLocked(string name, bool value)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));
			SetLayerLocked(layer, value);
		}

		#region ViewState

		/// <summary>
		/// Gets the layer's initial view state, that is the state that is applied after the layer is added to <see cref="DocumentViewState.Layers"/>.
		/// </summary>
		/// <param name="layer">
		/// The layer.
		/// </param>
		/// <returns>
		/// The layer's initial view state.
		/// </returns>
		/// <seealso cref="LayerInitialViewState"/>
		/// <see cref="SetLayerInitialViewState(OptionalContentGroup,LayerInitialViewState)"/>
		public LayerInitialViewState GetLayerInitialViewState(OptionalContentGroup layer)
		{
			// A view state on the layer's usage takes effect only when a View usage application in
			// the default configuration also lists the layer; otherwise VisibleWhenOn is reported.
			var pdfState = layer.Usage.View.ViewState;
			if (pdfState != null)
			{
				string[] cat = { "View" };
				foreach (var ua in DefaultConfig.UsageApplications)
				{
					// categories must match and the layer must be in the Groups set
					if (UsageApplication.CategoriesMatch(ua.Category, cat)
					    && ua.Groups.Contains(layer))
					{
						// An ON state maps to ForceVisible, and any other stored state maps to
						// Never.
						return pdfState == LayerContentState.ON
							? LayerInitialViewState.ForceVisible
							: LayerInitialViewState.Never;
					}
				}
			}

			return LayerInitialViewState.VisibleWhenOn;
		}

		/// <summary>
		/// Gets the layer's initial view state, that is the state that is applied after the layer is added to <see cref="DocumentViewState.Layers"/>.
		/// </summary>
		/// <param name="name">
		/// The name of the layer.
		/// </param>
		/// <returns>
		/// The layer's initial view state.
		/// </returns>
		/// <seealso cref="LayerInitialViewState"/>
		/// <see cref="SetLayerInitialViewState(OptionalContentGroup,LayerInitialViewState)"/>
		public LayerInitialViewState GetLayerInitialViewState(string name)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));
			return GetLayerInitialViewState(layer);
		}

		/// <summary>
		/// Sets the layer's initial view state, that is the state that is applied after the layer is added to <see cref="DocumentViewState.Layers"/>.
		/// </summary>
		/// <param name="layer">
		/// The layer.
		/// </param>
		/// <param name="value">
		/// The new initial view state for the layer.
		/// </param>
		/// <seealso cref="LayerInitialViewState"/>
		/// <seealso cref="GetLayerInitialViewState(OptionalContentGroup)"/>
		public void SetLayerInitialViewState(OptionalContentGroup layer, LayerInitialViewState value)
		{
			var config = DefaultConfig;
			string[] cat = {"View"};
			// Only the first usage application matching the View category is edited, while the
			// getter accepts any matching one.
			var ua = config.UsageApplications.FindByCategory(cat);
			switch (value)
			{
				case LayerInitialViewState.VisibleWhenOn:
					// Going back to VisibleWhenOn clears the layer's View usage and drops it from
					// the usage application, so the getter finds no stored state.
					layer.Usage.View = null;
					if (ua != null)
						ua.Groups.Remove(layer);
					return;

				case LayerInitialViewState.Never:
				case LayerInitialViewState.ForceVisible:
					break;
				
				default:
					// Values outside the three handled states leave the layer unchanged.
					return;
			}

			// Setting ViewState goes through the Usage.View object, the same one the VisibleWhenOn
			// branch clears by setting it to null.
			layer.Usage.View.ViewState = value == LayerInitialViewState.Never ? LayerContentState.OFF : LayerContentState.ON;

			// A View usage application is created on first use so the state written above is
			// applied. Without it the getter would report VisibleWhenOn.
			if (ua == null)
			{
				ua = new UsageApplication
				{
					Category = new[] { "View" },
					Event = "View"
				};
				config.UsageApplications.Add(ua);
			}

			ua.Groups.Add(layer);
		}

		/// <summary>
		/// Sets the layer's initial view state, that is the state that is applied after the layer is added to <see cref="DocumentViewState.Layers"/>.
		/// </summary>
		/// <param name="name">
		/// The name of the layer.
		/// </param>
		/// <param name="value">
		/// The new initial view state for the layer.
		/// </param>
		/// <seealso cref="LayerInitialViewState"/>
		/// <seealso cref="GetLayerInitialViewState(OptionalContentGroup)"/>
		public void SetLayerInitialViewState(string name, LayerInitialViewState value)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));
			SetLayerInitialViewState(layer, value);
		}

		#endregion ViewState
		
		#region Print
		
		/// <summary>
		/// Gets whether the <see cref="OptionalContentGroup"/> is to be printed when the document is printed.
		/// </summary>
		/// <param name="layer">
		/// The <see cref="OptionalContentGroup"/> to be queried.
		/// </param>
		/// <returns>
		/// Returns the current print state of the specified <see cref="OptionalContentGroup"/>.
		/// </returns>
		public LayerPrintState GetLayerPrintState(OptionalContentGroup layer)
		{
			// The same rule applies as for view state: the print state counts only when a Print
			// usage application in the default configuration also lists this layer.
			var pdfState = layer.Usage.Print.PrintState;
			if (pdfState != null)
			{
				string[] cat = { "Print" };
				foreach (var ua in DefaultConfig.UsageApplications)
				{
					if (UsageApplication.CategoriesMatch(ua.Category, cat)
					    && ua.Groups.Contains(layer))
					{
						return pdfState == LayerContentState.ON
							? LayerPrintState.ForcePrint
							: LayerPrintState.Never;
					}
				}
			}

			// default is 'PrintIfVisible', do not use usage dictionary, it overrides the document default state
			return LayerPrintState.PrintIfVisible;
		}

		/// <summary>
		/// Gets print state of an <see cref="OptionalContentGroup" /> with specified name.
		/// </summary>
		/// <param name="name">
		/// The <see cref="OptionalContentGroup" /> name.
		/// </param>
		/// <returns>
		/// Returns a value that specifies the current print state of the specified <see cref="OptionalContentGroup" />.
		/// </returns>
		public LayerPrintState GetLayerPrintState(string name)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));

			return GetLayerPrintState(layer);
		}

		/// <summary>
		/// Sets whether the document viewer will print content in an <see cref="OptionalContentGroup"/>
		/// when the document is printed.
		/// </summary>
		/// <param name="value">
		/// A value indicating how printing should be handled.
		/// </param>
		/// <param name="layer">
		/// The <see cref="OptionalContentGroup"/> in question.
		/// </param>
		public void SetLayerPrintState(OptionalContentGroup layer, LayerPrintState value)
		{
			var config = DefaultConfig;
			string[] cat = {"Print"};
			var ua = config.UsageApplications.FindByCategory(cat);
			switch (value)
			{
				case LayerPrintState.PrintIfVisible:
					// Clearing the Print usage restores PrintIfVisible, where printing follows the
					// layer's visibility.
					layer.Usage.Print = null;
					if (ua != null)
						ua.Groups.Remove(layer);
					return;

				case LayerPrintState.Never:
				case LayerPrintState.ForcePrint:
					break;
				
				default:
					return;
			}

			// Never is stored as OFF and ForcePrint as ON, matching how GetLayerPrintState maps
			// them back.
			layer.Usage.Print.PrintState = value == LayerPrintState.Never ? LayerContentState.OFF : LayerContentState.ON;

			// A Print usage application is added if none exists, so the stored state is read back
			// as ForcePrint or Never rather than PrintIfVisible.
			if (ua == null)
			{
				ua = new UsageApplication
				{
					Category = new[] { "Print" },
					Event = "Print"
				};
				config.UsageApplications.Add(ua);
			}

			ua.Groups.Add(layer);
		}

		/// <summary>
		/// Sets whether the document viewer will print content in an <see cref="OptionalContentGroup"/>
		/// when the document is printed.
		/// </summary>
		/// <param name="name">
		/// The name of the <see cref="OptionalContentGroup"/> in question.
		/// </param>
		/// <param name="value">
		/// A value indicating how printing should be handled.
		/// </param>
		public void SetLayerPrintState(string name, LayerPrintState value)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));

			SetLayerPrintState(layer, value);
		}

		#endregion Print
		
		#region Export

		/// <summary>
		/// Gets whether the <see cref="OptionalContentGroup"/> is to be exported when the document is exported.
		/// </summary>
		/// <param name="layer">
		/// The <see cref="OptionalContentGroup"/> to be queried.
		/// </param>
		/// <returns>
		/// Returns the current export state of the specified <see cref="OptionalContentGroup"/>.
		/// </returns>
		public LayerExportState GetLayerExportState(OptionalContentGroup layer)
		{
			// The same rule applies as for print: the export state counts only when an Export
			// usage application in the default configuration lists the layer.
			var pdfState = layer.Usage.Export.ExportState;
			if (pdfState != null)
			{
				string[] cat = { "Export" };
				foreach (var ua in DefaultConfig.UsageApplications)
				{
					if (UsageApplication.CategoriesMatch(ua.Category, cat)
					    && ua.Groups.Contains(layer))
					{
						return pdfState == LayerContentState.ON
							? LayerExportState.ForceExport
							: LayerExportState.Never;
					}
				}
			}

			// default is 'ExportIfVisible', do not use usage dictionary, it overrides the document default state
			return LayerExportState.ExportIfVisible;
		}

		/// <summary>
		/// Gets export state of an <see cref="OptionalContentGroup" /> with specified name.
		/// </summary>
		/// <param name="name">
		/// The <see cref="OptionalContentGroup" /> name.
		/// </param>
		/// <returns>
		/// Returns a value that specifies the current export state of the specified <see cref="OptionalContentGroup" />.
		/// </returns>
		public LayerExportState GetLayerExportState(string name)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));

			return GetLayerExportState(layer);
		}

		/// <summary>
		/// Sets whether the document viewer will export content in an <see cref="OptionalContentGroup"/>
		/// when the document is exported.
		/// </summary>
		/// <param name="value">
		/// A value indicating how exporting should be handled.
		/// </param>
		/// <param name="layer">
		/// The <see cref="OptionalContentGroup"/> in question.
		/// </param>
		public void SetLayerExportState(OptionalContentGroup layer, LayerExportState value)
		{
			var config = DefaultConfig;
			string[] cat = {"Export"};
			var ua = config.UsageApplications.FindByCategory(cat);
			switch (value)
			{
				case LayerExportState.ExportIfVisible:
					// Clearing the Export usage restores ExportIfVisible, where exporting follows
					// the layer's visibility.
					layer.Usage.Export = null;
					if (ua != null)
						ua.Groups.Remove(layer);
					return;

				case LayerExportState.Never:
				case LayerExportState.ForceExport:
					break;
				
				default:
					return;
			}

			// Never is stored as OFF and ForceExport as ON, matching the mapping used by
			// GetLayerExportState.
			layer.Usage.Export.ExportState = value == LayerExportState.Never ? LayerContentState.OFF : LayerContentState.ON;

			// An Export usage application is added on first use so the state written above is
			// honoured by the getter.
			if (ua == null)
			{
				ua = new UsageApplication
				{
					Category = new[] { "Export" },
					Event = "Export"
				};
				config.UsageApplications.Add(ua);
			}

			ua.Groups.Add(layer);
		}

		/// <summary>
		/// Sets whether the document viewer will export content in an <see cref="OptionalContentGroup"/>
		/// when the document is exported.
		/// </summary>
		/// <param name="value">
		/// A value indicating how exporting should be handled.
		/// </param>
		/// <param name="name">
		/// The name of the <see cref="OptionalContentGroup"/> in question.
		/// </param>
		public void SetLayerExportState(string name, LayerExportState value)
		{
			var layer = Groups.FindByName(name);
			if (layer == null)
				throw new Exception(string.Format(Strings.LayerDoesNotExist, name));

			SetLayerExportState(layer, value);
		}

		#endregion Export
		
		public void Clear()
		{
			// This empties the whole properties dictionary, including the groups and every
			// configuration.
			m_PdfObject.Clear();
		}
	}
}
