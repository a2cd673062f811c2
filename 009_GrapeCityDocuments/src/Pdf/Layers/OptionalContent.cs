using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Layers
{
    /// <summary>The state of a layer in a usage dictionary (ViewState, PrintState, ExportState).</summary>
    public enum LayerContentState
    {
        /// <summary>The layer is shown (printed, exported).</summary>
        ON,
        /// <summary>The layer is hidden.</summary>
        OFF,
    }

    /// <summary>The state layers start in under a configuration (BaseState).</summary>
    public enum LayersBaseState
    {
        /// <summary>All layers start on.</summary>
        ON,
        /// <summary>All layers start off.</summary>
        OFF,
        /// <summary>The states are left as they are.</summary>
        Unchanged,
    }

    /// <summary>When a layer is shown, as the default configuration and the layer's usage say.</summary>
    public enum LayerInitialViewState
    {
        /// <summary>Shown when the layer is on.</summary>
        VisibleWhenOn,
        /// <summary>Always shown.</summary>
        ForceVisible,
        /// <summary>Never shown.</summary>
        Never,
    }

    /// <summary>When a layer is printed, as the default configuration and the layer's usage say.</summary>
    public enum LayerPrintState
    {
        /// <summary>Printed when it is shown.</summary>
        PrintIfVisible,
        /// <summary>Always printed.</summary>
        ForcePrint,
        /// <summary>Never printed.</summary>
        Never,
    }

    /// <summary>When a layer is exported, as the default configuration and the layer's usage say.</summary>
    public enum LayerExportState
    {
        /// <summary>Exported when it is shown.</summary>
        ExportIfVisible,
        /// <summary>Always exported.</summary>
        ForceExport,
        /// <summary>Never exported.</summary>
        Never,
    }

    /// <summary>How the states of the groups of a membership decide its visibility (P).</summary>
    public enum OptionalContentMembershipVisibilityPolicy
    {
        /// <summary>Visible when all groups are on.</summary>
        AllOn,
        /// <summary>Visible when any group is on.</summary>
        AnyOn,
        /// <summary>Visible when any group is off.</summary>
        AnyOff,
        /// <summary>Visible when all groups are off.</summary>
        AllOff,
    }

    /// <summary>The names of optional content dictionaries' entries (PDF 1.7, 8.11).</summary>
    internal static class OCNames
    {
        internal static readonly PdfName OCG = PdfName.GetOrCreate("OCG");
        internal static readonly PdfName OCMD = PdfName.GetOrCreate("OCMD");
        internal static readonly PdfName OCGs = PdfName.GetOrCreate("OCGs");
        internal static readonly PdfName Usage = PdfName.GetOrCreate("Usage");
        internal static readonly PdfName View = PdfName.GetOrCreate("View");
        internal static readonly PdfName Print = PdfName.GetOrCreate("Print");
        internal static readonly PdfName Export = PdfName.GetOrCreate("Export");
        internal static readonly PdfName Zoom = PdfName.GetOrCreate("Zoom");
        internal static readonly PdfName ViewState = PdfName.GetOrCreate("ViewState");
        internal static readonly PdfName PrintState = PdfName.GetOrCreate("PrintState");
        internal static readonly PdfName ExportState = PdfName.GetOrCreate("ExportState");
        internal static readonly PdfName Min = PdfName.GetOrCreate("min");
        internal static readonly PdfName Max = PdfName.GetOrCreate("max");
        internal static readonly PdfName Intent = PdfName.GetOrCreate("Intent");
        internal static readonly PdfName P = PdfName.GetOrCreate("P");
        internal static readonly PdfName Event = PdfName.GetOrCreate("Event");
        internal static readonly PdfName Category = PdfName.GetOrCreate("Category");
    }

    /// <summary>
    /// What marked content of the OC tag refers to: an optional content group (a layer) or a
    /// membership dictionary that combines groups.
    /// </summary>
    public abstract class OptionalContentIdentifier : PdfDictWrapper
    {
        private protected OptionalContentIdentifier(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>Gets the document of the group or membership; null for one made by code and not yet added.</summary>
        public EldeRaDocument Doc { get; internal set; }
    }

    /// <summary>
    /// An optional content group: a layer that content can belong to (PDF 1.7, 8.11.2).
    /// </summary>
    public partial class OptionalContentGroup : OptionalContentIdentifier
    {
        private OptionalContentUsage m_Usage;

        internal OptionalContentGroup(IPdfDict dict) : base(dict ?? NewDict())
        {
        }

        /// <summary>Initializes a new layer.</summary>
        public OptionalContentGroup() : base(NewDict())
        {
        }

        private static PdfDict NewDict()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.Std.Type, OCNames.OCG);
            return dict;
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new OptionalContentGroup((IPdfDict)null);

        /// <summary>Gets or sets the name of the layer as a viewer shows it.</summary>
        public string Name
        {
            get => m_PdfObject.GetString(PdfName.Std.Name, null);
            set => m_PdfObject.SetString(PdfName.Std.Name, value ?? string.Empty);
        }

        /// <summary>Gets whether the layer has a usage dictionary.</summary>
        public bool HasUsage => m_PdfObject.ContainsKey(OCNames.Usage);

        /// <summary>Gets how the layer is meant to be used (its usage dictionary), made when first needed.</summary>
        public OptionalContentUsage Usage => m_Usage ??= new OptionalContentUsage(m_PdfObject);
    }

    /// <summary>
    /// The usage dictionary of a layer: whether it is shown, printed and exported, and the zoom
    /// range it is shown in. A sub-dictionary is made when its state is first set.
    /// </summary>
    public class OptionalContentUsage
    {
        private readonly IPdfDict m_Owner;

        internal OptionalContentUsage(IPdfDict owner)
        {
            m_Owner = owner;
        }

        private IPdfDict GetUsage(bool create)
        {
            if (!m_Owner.TryGet<IPdfDict>(OCNames.Usage, out var usage, true) && create)
            {
                usage = new PdfDict();
                m_Owner.Set(OCNames.Usage, usage);
            }
            return usage;
        }

        private IPdfDict Get(PdfName key, bool create)
        {
            var usage = GetUsage(create);
            if (usage == null)
                return null;
            if (!usage.TryGet<IPdfDict>(key, out var sub, true) && create)
            {
                sub = new PdfDict();
                usage.Set(key, sub);
            }
            return sub;
        }

        private void Remove(PdfName key)
        {
            var usage = GetUsage(false);
            usage?.Remove(key);
        }

        public bool HasView => Get(OCNames.View, false) != null;
        public bool HasPrint => Get(OCNames.Print, false) != null;
        public bool HasExport => Get(OCNames.Export, false) != null;
        public bool HasZoom => Get(OCNames.Zoom, false) != null;

        /// <summary>Gets the View entry (made when first needed), or removes it when set to null.</summary>
        public StateUsage View
        {
            get => new StateUsage(Get(OCNames.View, true), OCNames.ViewState);
            set { if (value == null) Remove(OCNames.View); }
        }

        /// <summary>Gets the Print entry (made when first needed), or removes it when set to null.</summary>
        public StateUsage Print
        {
            get => new StateUsage(Get(OCNames.Print, true), OCNames.PrintState);
            set { if (value == null) Remove(OCNames.Print); }
        }

        /// <summary>Gets the Export entry (made when first needed), or removes it when set to null.</summary>
        public StateUsage Export
        {
            get => new StateUsage(Get(OCNames.Export, true), OCNames.ExportState);
            set { if (value == null) Remove(OCNames.Export); }
        }

        /// <summary>Gets the zoom range (made when first needed).</summary>
        public ZoomUsage Zoom => new ZoomUsage(Get(OCNames.Zoom, true));

        /// <summary>A usage entry with a state: View/ViewState, Print/PrintState or Export/ExportState.</summary>
        public sealed class StateUsage
        {
            private readonly IPdfDict m_Dict;
            private readonly PdfName m_Key;

            internal StateUsage(IPdfDict dict, PdfName key)
            {
                m_Dict = dict;
                m_Key = key;
            }

            private LayerContentState? State
            {
                get
                {
                    switch (m_Dict.GetName(m_Key)?.AsString())
                    {
                        case "ON": return LayerContentState.ON;
                        case "OFF": return LayerContentState.OFF;
                        default: return null;
                    }
                }
                set
                {
                    if (value == null)
                        m_Dict.Remove(m_Key);
                    else
                        m_Dict.Set(m_Key, PdfName.GetOrCreate(value.Value.ToString()));
                }
            }

            /// <summary>Gets or sets the state (ViewState); null when not given.</summary>
            public LayerContentState? ViewState { get => State; set => State = value; }

            /// <summary>Gets or sets the state (PrintState); null when not given.</summary>
            public LayerContentState? PrintState { get => State; set => State = value; }

            /// <summary>Gets or sets the state (ExportState); null when not given.</summary>
            public LayerContentState? ExportState { get => State; set => State = value; }
        }

        /// <summary>The zoom range a layer is shown in: from min (0 by default) to below max (infinite by default).</summary>
        public sealed class ZoomUsage
        {
            private readonly IPdfDict m_Dict;

            internal ZoomUsage(IPdfDict dict)
            {
                m_Dict = dict;
            }

            public float Min
            {
                get => m_Dict.GetFloat(OCNames.Min, 0f);
                set => m_Dict.SetFloat(OCNames.Min, value, 0f);
            }

            public float Max
            {
                get => m_Dict.GetFloat(OCNames.Max, float.PositiveInfinity);
                set => m_Dict.SetFloat(OCNames.Max, value, float.PositiveInfinity);
            }
        }
    }

    /// <summary>
    /// An optional content membership dictionary (PDF 1.7, 8.11.2.2): content that is visible
    /// depending on the states of several groups and a policy.
    /// </summary>
    public class OptionalContentMembership : OptionalContentIdentifier
    {
        internal OptionalContentMembership(EldeRaDocument doc, IPdfDict dict) : base(dict ?? NewDict())
        {
            Doc = doc;
        }

        /// <summary>Initializes a new, empty membership.</summary>
        public OptionalContentMembership() : this(null, null)
        {
        }

        private static PdfDict NewDict()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.Std.Type, OCNames.OCMD);
            return dict;
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new OptionalContentMembership(null, null);

        /// <summary>Gets whether the membership names any group.</summary>
        public bool HasGroups => Groups.Count > 0;

        /// <summary>
        /// Gets the groups (OCGs: one group or an array); changing the list does not change the
        /// dictionary, use <see cref="RemoveGroup"/>.
        /// </summary>
        public IList<OptionalContentGroup> Groups
        {
            get
            {
                var result = new List<OptionalContentGroup>();
                if (!m_PdfObject.TryGet<IPdfObject>(OCNames.OCGs, out var ocgs, true))
                    return result;
                if (ocgs is OptionalContentGroup group)
                    result.Add(group);
                else if (ocgs is IPdfArray array)
                {
                    int count = array.Count();
                    for (int i = 0; i < count; i++)
                    {
                        var item = array.Get<IPdfObject>(i, true);
                        if (item is OptionalContentGroup g)
                            result.Add(g);
                        else if (item is IPdfDict d)
                            result.Add(new OptionalContentGroup(d) { Doc = Doc });
                    }
                }
                else if (ocgs is IPdfDict d)
                    result.Add(new OptionalContentGroup(d) { Doc = Doc });
                return result;
            }
        }

        /// <summary>Takes a group out of the membership.</summary>
        public void RemoveGroup(OptionalContentGroup group)
        {
            if (!m_PdfObject.TryGet<IPdfObject>(OCNames.OCGs, out var ocgs, true))
                return;
            if (ReferenceEquals(ocgs, group) || ReferenceEquals(ocgs, group.PdfObject))
            {
                m_PdfObject.Remove(OCNames.OCGs);
                return;
            }
            if (ocgs is IPdfArray array)
            {
                for (int i = array.Count() - 1; i >= 0; i--)
                {
                    var item = array.Get<IPdfObject>(i, true);
                    if (ReferenceEquals(item, group) || ReferenceEquals(item, group.PdfObject))
                        array.Array.RemoveAt(i);
                }
            }
        }

        /// <summary>Gets or sets the visibility policy (P); null when not given, which means AnyOn.</summary>
        public OptionalContentMembershipVisibilityPolicy? VisibilityPolicy
        {
            get => Enum.TryParse<OptionalContentMembershipVisibilityPolicy>(m_PdfObject.GetName(OCNames.P)?.AsString(), out var p) ? p : (OptionalContentMembershipVisibilityPolicy?)null;
            set
            {
                if (value == null)
                    m_PdfObject.Remove(OCNames.P);
                else
                    m_PdfObject.Set(OCNames.P, PdfName.GetOrCreate(value.Value.ToString()));
            }
        }
    }
}
