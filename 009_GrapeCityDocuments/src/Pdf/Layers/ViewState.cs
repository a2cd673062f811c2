/*
 * Tracks which optional content groups (layers) of a document count as on for viewing, printing
 * and exporting, and answers whether a group or a membership is active in a given mode. The
 * constructor and Reset apply the document's default configuration. ApplyConfiguration fills three
 * sets from the base state and the ON/OFF arrays, then runs the view, zoom, print and export usage
 * events in that order, so later events override earlier ones. Setting Zoom reruns only the zoom,
 * print and export events. A per-layer UI state set by callers overrides the sets, but only when a
 * single group is queried.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Internal;
using GrapeCity.Documents.Pdf.Localization;
using System.Linq;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Layers
{
    /// <summary>
    /// Represents the view state.
    /// </summary>
    public class ViewState
    {
        /// <summary>
        /// The current document.
        /// </summary>
        public readonly EldeRaDocument Doc;

        /// <summary>
        /// Groups that are on in View mode. The three sets are equal right after the base state is
        /// applied and differ only through the print and export usage events. A group missing from
        /// a set is treated as off in that mode.
        /// </summary>
        private readonly HashSet<OptionalContentGroup> _viewableLayers = 
            new HashSet<OptionalContentGroup>();
        private readonly HashSet<OptionalContentGroup> _printableLayers =
            new HashSet<OptionalContentGroup>();
        private readonly HashSet<OptionalContentGroup> _exportableLayers =
            new HashSet<OptionalContentGroup>();
        // layer UI state stored in the view: true=ON, false=OFF, null=no state
        private readonly Dictionary<OptionalContentGroup, bool> _layerUIState = 
            new Dictionary<OptionalContentGroup, bool>();
        /// <summary>
        /// The configuration last applied; null until one is applied and again after Reset. It is
        /// compared by reference, so ApplyConfiguration skips a repeat call with the same object.
        /// </summary>
        private OptionalContentConfiguration _config;
        /// <summary>
        /// Starts at 1 and changes only through Zoom, which reapplies the zoom-dependent events.
        /// </summary>
        private float _zoom = 1f;
        /// <summary>
        /// When true, IsLayerActive reports every resolved layer as active and bypasses both the UI
        /// state and the sets.
        /// </summary>
        private bool _ignoreLayersState;
        /// <summary>
        /// The mode used by the single-argument IsLayerActive overload.
        /// </summary>
        private ViewMode _mode = ViewMode.View;

        /// <summary>
        /// Views the contents of the document.
        /// </summary>
        public enum ViewMode
        {
            /// <summary>
            /// Each mode selects one of the three layer sets in IsLayerActive.
            /// </summary>
            View,
            Print,
            Export
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewState"/> class.
        /// </summary>
        /// <param name="doc">The current document.</param>
        /// <param name="ignoreLayersState">Determines whether the instance should ignore the layers state.</param>
        public ViewState(EldeRaDocument doc, bool ignoreLayersState = false)
        {
            Doc = doc;
            _ignoreLayersState = ignoreLayersState;
            // With no document nothing is filled, and IsLayerActive then reports every layer as
            // active.
            if (Doc != null)
            {
                // The default configuration is applied only when the document has groups or an
                // explicit default configuration. Otherwise the sets stay empty, and IsLayerActive
                // returns true through its own check.
                if (Doc.OptionalContent.HasGroups || Doc.OptionalContent.HasDefaultConfig)
                {
                    ApplyConfiguration(Doc.OptionalContent.DefaultConfig);
                }
            }
        }

        /// <summary>
        /// Applies usage applications whose event and category are both View. A group whose view
        /// state is ON is added to all three sets, and one whose state is OFF is removed from all
        /// three. Groups without usage or view data, or with no state, are left as they are.
        /// </summary>
        void ApplyViewEvent()
        {
            if (_config == null || !_config.HasUsageApplications)
                return;
            foreach (var ua in _config.UsageApplications)
            {
                if (ua.Event != "View")
                    continue;
                if (ua.Category == null)
                    continue;
                foreach (var category in ua.Category)
                {
                    if (category != "View")
                        continue;
                    foreach(var group in ua.Groups)
                    {
                        if (!group.HasUsage || !group.Usage.HasView)
                            continue;
                        // The state is read as nullable, so an absent value skips the group
                        // instead of being treated as a default state.
                        var viewState = (LayerContentState?)group.Usage.View.ViewState;
                        if (viewState == null)
                            continue;
                        switch (viewState)
                        {
                            case LayerContentState.ON:
                                // ON here also grants printing and exporting, which the later
                                // print and export events may take away again.
                                _viewableLayers.Add(group);
                                _printableLayers.Add(group);
                                _exportableLayers.Add(group);
                                break;
                            case LayerContentState.OFF:
                                _viewableLayers.Remove(group);
                                _printableLayers.Remove(group);
                                _exportableLayers.Remove(group);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies usage applications with event View and category Zoom, driven by _zoom. Every
        /// group with zoom usage is either added to or removed from all three sets. This overrides
        /// both the configuration's ON/OFF decisions and ApplyViewEvent.
        /// </summary>
        void ApplyZoomEvent()
        {
            if (_config == null || !_config.HasUsageApplications)
                return;
            foreach (var ua in _config.UsageApplications)
            {
                if (ua.Event != "View")
                    continue;
                if (ua.Category == null)
                    continue;
                foreach (var category in ua.Category)
                {
                    if (category != "Zoom")
                        continue;
                    foreach (var group in ua.Groups)
                    {
                        if (!group.HasUsage || !group.Usage.HasZoom)
                            continue;
                        var min = group.Usage.Zoom.Min;
                        var max = group.Usage.Zoom.Max;
                        // The range is half-open. With min 1 and max 2, a zoom of 1 or 1.5 turns
                        // the group on, while a zoom of 2 turns it off.
                        if (_zoom >= min && _zoom < max)
                        {
                            _viewableLayers.Add(group);
                            _printableLayers.Add(group);
                            _exportableLayers.Add(group);
                        }
                        else
                        {
                            _viewableLayers.Remove(group);
                            _printableLayers.Remove(group);
                            _exportableLayers.Remove(group);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies Print-event, Print-category usage applications to the printable set only.
        /// Because it runs after the view and zoom events, a print state of OFF hides a group from
        /// printing while it stays viewable.
        /// </summary>
        void ApplyPrintEvent()
        {
            if (_config == null || !_config.HasUsageApplications)
                return;
            foreach (var ua in _config.UsageApplications)
            {
                if (ua.Event != "Print")
                    continue;
                if (ua.Category == null)
                    continue;
                foreach (var category in ua.Category)
                {
                    if (category != "Print")
                        continue;
                    foreach (var group in ua.Groups)
                    {
                        if (!group.HasUsage || !group.Usage.HasPrint)
                            continue;
                        var printState = (LayerContentState?)group.Usage.Print.PrintState;
                        if (printState == null)
                            continue;
                        switch (printState)
                        {
                            case LayerContentState.ON:
                                _printableLayers.Add(group);
                                break;
                            case LayerContentState.OFF:
                                _printableLayers.Remove(group);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like ApplyPrintEvent, but for the exportable set and the Export event and
        /// category. It runs last, so it has the final say over exportability.
        /// </summary>
        void ApplyExportEvent()
        {
            if (_config == null || !_config.HasUsageApplications)
                return;
            foreach (var ua in _config.UsageApplications)
            {
                if (ua.Event != "Export")
                    continue;
                if (ua.Category == null)
                    continue;
                foreach (var category in ua.Category)
                {
                    if (category != "Export")
                        continue;
                    foreach (var group in ua.Groups)
                    {
                        if (!group.HasUsage || !group.Usage.HasExport)
                            continue;
                        var exportState = (LayerContentState?)group.Usage.Export.ExportState;
                        if (exportState == null)
                            continue;
                        switch (exportState)
                        {
                            case LayerContentState.ON:
                                _exportableLayers.Add(group);
                                break;
                            case LayerContentState.OFF:
                                _exportableLayers.Remove(group);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the configuration to the view.
        /// </summary>
        /// <param name="configuration">The optional content configuration.</param>
        public void ApplyConfiguration(OptionalContentConfiguration configuration)
        {
            // Without a document there are no groups to fill, so the call does nothing, even when
            // the configuration is null.
            if (Doc == null)
                return;
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            // Reapplying the same object does nothing, so the sets are not rebuilt. Reset clears
            // _config so that the default configuration can be applied again.
            if (ReferenceEquals(_config, configuration))
                return;
            _config = configuration;
            // ON starts from every document group and removes the OFF list; OFF starts empty and
            // adds the ON list. Any other base state leaves the sets as they were before the
            // events run. Example: groups A, B, C with base ON and OFF = [B] give {A, C} in all
            // three sets.
            var baseState = (LayersBaseState)_config.BaseState;
            switch (baseState)
            {
                case LayersBaseState.ON:
                    _viewableLayers.Clear();
                    // Groups are copied from the document at this point, so a group added to the
                    // document later is absent from the sets until the next apply.
                    _viewableLayers.UnionWith(Doc.OptionalContent.Groups);
                    _printableLayers.Clear();
                    _printableLayers.UnionWith(Doc.OptionalContent.Groups);
                    _exportableLayers.Clear();
                    _exportableLayers.UnionWith(Doc.OptionalContent.Groups);
                    if (_config.HasOFF)
                    {
                        foreach (var layer in _config.OFF)
                        {
                            _viewableLayers.Remove(layer);
                            _printableLayers.Remove(layer);
                            _exportableLayers.Remove(layer);
                        }
                    }
                    break;
                case LayersBaseState.OFF:
                    _viewableLayers.Clear();
                    _printableLayers.Clear();
                    _exportableLayers.Clear();
                    if (_config.HasON)
                    {
                        foreach (var layer in _config.ON)
                        {
                            _viewableLayers.Add(layer);
                            _printableLayers.Add(layer);
                            _exportableLayers.Add(layer);
                        }
                    }
                    break;
            }
            // Order matters. The view and zoom events set all three sets, then the print and
            // export events refine their own set, so the later calls win.
            ApplyViewEvent();
            ApplyZoomEvent();
            ApplyPrintEvent();
            ApplyExportEvent();
        }

        /// <summary>
        /// Sets the layer UI state.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="state">The layer UI state.</param>
        public void SetLayerUIState(OptionalContentGroup layer, bool? state) 
        {
            // Null means no UI state. It is stored as an absent key, so IsLayerActive falls back
            // to the configured sets.
            if (state.HasValue)
            {
                _layerUIState[layer] = state.Value;
            }
            else
            {
                _layerUIState.Remove(layer);
            }
        }

        /// <summary>
        /// Sets the layer UI state.
        /// </summary>
        /// <param name="layerName">The name of the layer.</param>
        /// <param name="state">The layer UI state.</param>
        public void SetLayerUIState(string layerName, bool? state)
        {
            OptionalContentGroup layer;
            // The name is resolved through the document. An unknown name, or a missing document,
            // throws instead of being ignored.
            if (Doc == null || (layer = Doc.OptionalContent.GetLayer(layerName)) == null)
            {
                throw new Exception(string.Format(Strings.LayerDoesNotExist, layerName));
            }
            SetLayerUIState(layer, state);
        }

        /// <summary>
        /// Sets the UI state for the specified layers.
        /// </summary>
        /// <param name="state">The layer UI state.</param>
        /// <param name="layers">
        /// The <see cref="OptionalContentGroup"/> objects or the names of the <see cref="OptionalContentGroup"/> objects.
        /// </param>
        public void SetLayersUIState(bool? state, params object[] layers)
        {
            // Each item goes to the matching overload. An unknown name throws partway through and
            // leaves the earlier items already updated.
            foreach (var l in layers)
            {
                switch (l)
                {
                    case string name:
                        SetLayerUIState(name, state);
                        break;
                    // Anything that is not a string is cast, so an object of any other type throws
                    // InvalidCastException.
                    default:
                        // must be OptionalContentGroup
                        SetLayerUIState((OptionalContentGroup)l, state);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the UI state for the layers in the current document except for the specified layers.
        /// </summary>
        /// <param name="state">The layer UI state.</param>
        /// <param name="layers">
        /// The <see cref="OptionalContentGroup"/> objects or the names of the <see cref="OptionalContentGroup"/> objects 
        /// to exclude.
        /// </param>
        public void SetLayersUIStateExcept(bool? state, params object[] layers)
        {
            // Without document groups there is nothing to set. Otherwise every group not matched
            // by reference or by name in layers gets the state. An empty layers array affects all
            // groups, and a null state clears all of them.
            if (Doc == null || !Doc.OptionalContent.HasGroups)
                return;
            foreach (var layer in Doc.OptionalContent.Groups)
            {
                if (!IsLayerExclusion(layers, layer))
                {
                    SetLayerUIState(layer, state);
                }
            }
        }

        /// <summary>
        /// Gets the layer UI state.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <returns>The layer UI state.</returns>
        public bool? GetLayerUIState(OptionalContentGroup layer)
        {
            // A missing key means no UI state was set and is reported as null.
            if (_layerUIState.TryGetValue(layer, out bool v))
                return v;
            return null;
        }

        /// <summary>
        /// Gets the layer UI state.
        /// </summary>
        /// <param name="layerName">The name of the layer.</param>
        /// <returns>The layer UI state.</returns>
        public bool? GetLayerUIState(string layerName)
        {
            OptionalContentGroup layer;
            // Uses the same resolution as the name-based setter, so an unknown name throws instead
            // of returning null.
            if (Doc == null || (layer = Doc.OptionalContent.GetLayer(layerName)) == null)
            {
                throw new Exception(string.Format(Strings.LayerDoesNotExist, layerName));
            }
            return GetLayerUIState(layer);
        }

        /// <summary>
        /// Resets the state of the view.
        /// </summary>
        public void Reset()
        {
            // Discards all UI overrides and the configuration, then rebuilds the sets from the
            // default configuration as the constructor does. _config must be cleared first, or
            // ApplyConfiguration would skip the default configuration as already applied. _zoom,
            // Mode and the ignore flag are kept, so the zoom event still uses the current zoom.
            _layerUIState.Clear();
            _config = null;
            _viewableLayers.Clear();
            _printableLayers.Clear();
            _exportableLayers.Clear();
            if (Doc != null)
            {
                if (Doc.OptionalContent.HasGroups || Doc.OptionalContent.HasDefaultConfig)
                {
                    ApplyConfiguration(Doc.OptionalContent.DefaultConfig);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified optional content layer is active.
        /// </summary>
        /// <param name="layer">
        /// The <see cref="OptionalContentIdentifier"/>(<see cref="OptionalContentGroup"/> or
        ///    <see cref="OptionalContentMembership"/>) object or the name of the layer in group object.
        /// </param>
        /// <returns>
        /// <value><c>true</c> if the specified optional content layer is active; otherwise, <value><c>false</c></value>.
        /// </value>
        public bool IsLayerActive(object layer)
        {
            return IsLayerActive(layer, _mode);
        }

        /// <summary>
        /// Determines whether the specified optional content layer is active.
        /// </summary>
        /// <param name="layer">
        /// The <see cref="OptionalContentIdentifier"/>(<see cref="OptionalContentGroup"/> or
        ///    <see cref="OptionalContentMembership"/>) object or the name of the layer in group object.
        /// </param>
        /// <param name="mode">The view mode.</param>
        /// <returns>
        /// <value><c>true</c> if the specified optional content layer is active; otherwise, <value><c>false</c></value>.
        /// </value>
        public bool IsLayerActive(object layer, ViewMode mode)
        {
            // Without a document every layer counts as active.
            if (Doc == null)
                return true;
            // A string is resolved by name through FindByName. Any other object that is not an
            // identifier falls through to the argument check below.
            var ocg = layer as OptionalContentIdentifier;
            if (ocg == null)
            {
                switch (layer)
                {
                    case string name:
                        if (Doc.OptionalContent.HasGroups)
                        {
                            if (null != (ocg = Doc.OptionalContent.Groups.FindByName(name)))
                                break;
                        }
                        // layer name is given but there are no OCGs in the document or no OCG with such a name
                        throw new Exception(string.Format(Strings.LayerDoesNotExist, name));
                }
            }
            // Resolution happens before the ignore check, so an unknown name or an argument of the
            // wrong type throws even when the layer state is ignored.
            if (ocg == null)
                throw new ArgumentException(nameof(layer));
            // ignore layers state
            if (_ignoreLayersState)
                return true;
            // no layer states defined for the document
            if (!Doc.OptionalContent.HasGroups && !Doc.OptionalContent.HasDefaultConfig)
                return true;
            // For a single group, a group from another document counts as active. Otherwise the UI
            // state decides if one is set, and if not, membership in the mode's set decides.
            if (ocg is OptionalContentGroup group)
            {
                if (!ReferenceEquals(group.Doc, Doc))
                    return true;
                // check UI state
                if (_layerUIState.TryGetValue(group, out bool b))
                {
                    return b;
                }
                // Any mode other than Print and Export uses the viewable set.
                switch (mode)
                {
                    case ViewMode.Print:
                        return _printableLayers.Contains(group);
                    case ViewMode.Export:
                        return _exportableLayers.Contains(group);
                    default:
                        return _viewableLayers.Contains(group);
                }
            }
            // OCMD
            var m = (OptionalContentMembership)ocg;
            // A membership from another document, or one with no groups, counts as active.
            if (!ReferenceEquals(m.Doc, Doc))
                return true;
            if (!m.HasGroups)
                return true;
            var layers = m.Groups;
            // at least one element of VE or a nested array in this entry must not be false
            if (layers.Count <= 0)
                return true;
            // A membership is judged only by its groups against the mode's set; UI state set with
            // SetLayerUIState is not consulted here. AnyOn and any policy not listed below share
            // the last branch.
            var policy = m.VisibilityPolicy.GetEnumValue(OptionalContentMembershipVisibilityPolicy.AnyOn);
            HashSet<OptionalContentGroup> target;
            switch (mode)
            {
                case ViewMode.Print:
                    target = _printableLayers;
                    break;
                case ViewMode.Export:
                    target = _exportableLayers;
                    break;
                default:
                    target = _viewableLayers;
                    break;
            }
            // Example with groups A and B and a target set holding only A: AllOn gives false,
            // AllOff gives false, AnyOff gives true and AnyOn gives true. Each loop stops at the
            // first group that decides the result.
            switch (policy)
            {
                case OptionalContentMembershipVisibilityPolicy.AllOn:
                    foreach (var l in layers)
                    {
                        if (!target.Contains(l))
                        {
                            return false;
                        }
                    }
                    return true;
                case OptionalContentMembershipVisibilityPolicy.AllOff:
                    foreach (var l in layers)
                    {
                        if (target.Contains(l))
                        {
                            return false;
                        }
                    }
                    return true;
                case OptionalContentMembershipVisibilityPolicy.AnyOff:
                    foreach (var l in layers)
                    {
                        if (!target.Contains(l))
                        {
                            return true;
                        }
                    }
                    return false;
                case OptionalContentMembershipVisibilityPolicy.AnyOn:
                default:
                    foreach (var l in layers)
                    {
                        if (target.Contains(l))
                        {
                            return true;
                        }
                    }
                    return false;
            }
        }

        /// <summary>
        /// Determines whether the specified optional content layer is visible.
        /// </summary>
        /// <param name="layer">
        /// The <see cref="OptionalContentIdentifier"/>(<see cref="OptionalContentGroup"/> or
        ///    <see cref="OptionalContentMembership"/>) object or the name of the layer in group object.
        /// </param>
        /// <returns>
        /// <value><c>true</c> if the specified optional content layer is visible; otherwise, <value><c>false</c></value>.
        /// </value>
        public bool IsLayerVisible(object layer)
        {
            // Always uses View regardless of Mode; the print and export helpers below likewise fix
            // their mode.
            return IsLayerActive(layer, ViewMode.View);
        }

        /// <summary>
        /// Determines whether the specified optional content layer is printable.
        /// </summary>
        /// <param name="layer">
        /// The <see cref="OptionalContentIdentifier"/>(<see cref="OptionalContentGroup"/> or
        ///    <see cref="OptionalContentMembership"/>) object or the name of the layer in group object.
        /// </param>
        /// <returns>
        /// <value><c>true</c> if the specified optional content layer is printable; otherwise, <value><c>false</c></value>.
        /// </value>
        public bool IsLayerPrintable(object layer)
        {
            return IsLayerActive(layer, ViewMode.Print);
        }

        /// <summary>
        /// Determines whether the specified optional content layer is exportable.
        /// </summary>
        /// <param name="layer">
        /// The <see cref="OptionalContentIdentifier"/>(<see cref="OptionalContentGroup"/> or
        ///    <see cref="OptionalContentMembership"/>) object or the name of the layer in group object.
        /// </param>
        /// <returns>
        /// <value><c>true</c> if the specified optional content layer is exportable; otherwise, <value><c>false</c></value>.
        /// </value>
        public bool IsLayerExportable(object layer)
        {
            return IsLayerActive(layer, ViewMode.Export);
        }

        /// <summary>
        /// Gets the current configuration.
        /// </summary>
        /// <value>The current configuration.</value>
        public OptionalContentConfiguration CurrentConfiguration => _config;

        /// <summary>
        /// Gets or sets the document zoom level.
        /// </summary>
        /// <value>The document zoom level.</value>
        public float Zoom
        {
            get => _zoom;
            set
            {
                // An equal value skips the rerun. Only the events that follow the view event are
                // rerun, which keeps the same override order as ApplyConfiguration.
                if (_zoom == value)
                    return;
                _zoom = value;
                ApplyZoomEvent();
                ApplyPrintEvent();
                ApplyExportEvent();
            }
        }

        /// <summary>
        /// Gets or sets the view mode.
        /// </summary>
        /// <value>The view mode.</value>
        public ViewMode Mode
        {
            get => _mode;
            // A new mode only affects later IsLayerActive calls made without a mode argument; the
            // sets are not recomputed.
            set => _mode = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the layers state should be ignored.
        /// </summary>
        /// <value><c>true</c> to ignore the state; otherwise, <c>false</c>.</value>
        public bool IgnoreLayersState
        {
            get => _ignoreLayersState;
            // Takes effect on the next IsLayerActive call. The sets are kept, so turning the flag
            // off restores the configured results.
            set => _ignoreLayersState = value;
        }

        /// <summary>
        /// Returns true if layer matches any item by reference or by exact, case-sensitive name.
        /// Items of any other type never match.
        /// </summary>
        private static bool IsLayerExclusion(object[] layers, OptionalContentGroup layer)
        {
            if (layers.Length == 0)
                return false;
            foreach (var l in layers)
            {
                if (l is OptionalContentGroup group && ReferenceEquals(layer, group))
                    return true;
                if (l is string name && layer.Name == name)
                    return true;
            }
            return false;
        }
    }
}
