using System;
using System.Collections.Generic;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Layers
{
    /// <summary>The names of optional content configuration entries (PDF 1.7, table 101).</summary>
    internal static class OCConfigNames
    {
        internal static readonly PdfName BaseState = PdfName.GetOrCreate("BaseState");
        internal static readonly PdfName ON = PdfName.GetOrCreate("ON");
        internal static readonly PdfName OFF = PdfName.GetOrCreate("OFF");
        internal static readonly PdfName Locked = PdfName.GetOrCreate("Locked");
        internal static readonly PdfName Order = PdfName.GetOrCreate("Order");
        internal static readonly PdfName AS = PdfName.GetOrCreate("AS");
    }

    public partial class OptionalContentGroup
    {
        /// <summary>
        /// Gets the layer of a group dictionary: the one already made for it in the document, else
        /// a new one, kept for the next time.
        /// </summary>
        internal static OptionalContentGroup Wrap(EldeRaDocument doc, IPdfDict dict)
        {
            if (dict is OptionalContentGroup group)
                return group;
            if (doc != null && !dict.ObjID.IsEmpty() && doc.GetParsedObject(dict.ObjID) is OptionalContentGroup known)
                return known;
            var result = new OptionalContentGroup(dict) { Doc = doc };
            if (doc != null && !dict.ObjID.IsEmpty())
                doc.AddParsedObject(dict, result);
            return result;
        }
    }

    /// <summary>
    /// A list of layers kept in an array of a dictionary (OCGs, ON, OFF, Locked, the OCGs of a
    /// usage application).
    /// </summary>
    public class OptionalContentGroupCollection : PdfCollection<OptionalContentGroup>
    {
        /// <summary>Makes an empty list.</summary>
        public OptionalContentGroupCollection()
        {
        }

        /// <summary>
        /// Gets the list stored under a key of a dictionary; when there is none, a new list set
        /// into the dictionary when create is true, else null.
        /// </summary>
        internal static OptionalContentGroupCollection Get(EldeRaDocument doc, IPdfDict dict, PdfName key, PdfWrapperBase owner, bool create)
        {
            dict.Dict.TryGetValue(key, out var value);
            var result = Create<OptionalContentGroupCollection, OptionalContentGroup, IPdfDict>(doc, value, create, false, false, OptionalContentGroup.Wrap);
            if (result != null && value == null)
                dict.Set(key, result);
            return result;
        }

        /// <summary>Finds the first layer with a name; null when there is none.</summary>
        public OptionalContentGroup FindByName(string name)
        {
            foreach (var group in this)
                if (group != null && group.Name == name)
                    return group;
            return null;
        }
    }

    /// <summary>
    /// The order in which a viewer lists the layers (Order): layers, nested arrays of them and
    /// labels.
    /// </summary>
    public class OptionalContentOrder : PdfCollection<IPdfObject>
    {
        /// <summary>Makes an empty order.</summary>
        public OptionalContentOrder()
        {
        }

        internal static OptionalContentOrder Get(EldeRaDocument doc, IPdfDict dict, PdfName key)
        {
            dict.Dict.TryGetValue(key, out var value);
            var result = Create<OptionalContentOrder, IPdfObject, IPdfObject>(doc, value, true, false, false,
                (d, o) => o is IPdfDict g && !(o is IPdfArray) ? OptionalContentGroup.Wrap(d, g) : o);
            if (value == null)
                dict.Set(key, result);
            return result;
        }
    }

    /// <summary>
    /// A usage application of a configuration (AS): for an event (View, Print, Export), the
    /// categories of usage to apply to the groups listed.
    /// </summary>
    public class UsageApplication : PdfDictWrapper
    {
        private OptionalContentGroupCollection m_Groups;

        internal UsageApplication(EldeRaDocument doc, IPdfDict dict) : base(dict ?? new PdfDict())
        {
            Doc = doc;
        }

        /// <summary>Makes a new usage application.</summary>
        public UsageApplication() : this(null, null)
        {
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new UsageApplication();

        internal EldeRaDocument Doc { get; set; }

        /// <summary>Gets or sets the event (View, Print or Export).</summary>
        public string Event
        {
            get => m_PdfObject.GetName(OCNames.Event)?.AsString();
            set => m_PdfObject.SetName(OCNames.Event, value);
        }

        /// <summary>Gets or sets the categories (View, Print, Export, Zoom, User, Language).</summary>
        public string[] Category
        {
            get
            {
                var names = m_PdfObject.GetNameArray(OCNames.Category, true);
                if (names == null)
                    return null;
                return Array.ConvertAll(names, n => n.AsString());
            }
            set
            {
                if (value == null)
                {
                    m_PdfObject.Remove(OCNames.Category);
                    return;
                }
                var array = new PdfArray();
                foreach (var c in value)
                    array.Add(PdfName.GetOrCreate(c));
                m_PdfObject.Set(OCNames.Category, array);
            }
        }

        /// <summary>Gets the groups the usage applies to (OCGs).</summary>
        public OptionalContentGroupCollection Groups => m_Groups ??= OptionalContentGroupCollection.Get(Doc, m_PdfObject, OCNames.OCGs, this, true);

        /// <summary>Returns true when both lists hold the same categories, in any order.</summary>
        public static bool CategoriesMatch(string[] a, string[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            var set = new HashSet<string>(a);
            foreach (var c in b)
                if (!set.Contains(c))
                    return false;
            return true;
        }
    }

    /// <summary>The usage applications of a configuration (AS).</summary>
    public class UsageApplicationCollection : PdfCollection<UsageApplication>
    {
        /// <summary>Makes an empty list.</summary>
        public UsageApplicationCollection()
        {
        }

        internal static UsageApplicationCollection Get(EldeRaDocument doc, IPdfDict dict, PdfName key, bool create)
        {
            dict.Dict.TryGetValue(key, out var value);
            var result = Create<UsageApplicationCollection, UsageApplication, IPdfDict>(doc, value, create, false, false, (d, o) => o as UsageApplication ?? new UsageApplication(d, o));
            if (result != null && value == null)
                dict.Set(key, result);
            return result;
        }

        /// <summary>Finds the usage application with the same categories; null when there is none.</summary>
        public UsageApplication FindByCategory(string[] categories)
        {
            foreach (var ua in this)
                if (ua != null && UsageApplication.CategoriesMatch(ua.Category, categories))
                    return ua;
            return null;
        }
    }

    /// <summary>
    /// An optional content configuration (D, or one of Configs): the states layers start in
    /// (BaseState, ON, OFF), the locked layers, the order they are listed in and the usage
    /// applications.
    /// </summary>
    public class OptionalContentConfiguration : PdfDictWrapper
    {
        private OptionalContentGroupCollection m_On;
        private OptionalContentGroupCollection m_Off;
        private OptionalContentGroupCollection m_Locked;
        private OptionalContentOrder m_Order;
        private UsageApplicationCollection m_UsageApplications;

        internal OptionalContentConfiguration(EldeRaDocument doc, IPdfDict dict) : base(dict ?? new PdfDict())
        {
            Doc = doc;
        }

        /// <summary>Makes a new, empty configuration.</summary>
        public OptionalContentConfiguration() : this(null, null)
        {
        }

        /// <summary>Wraps a configuration dictionary read from a file.</summary>
        internal static OptionalContentConfiguration Get(EldeRaDocument doc, IPdfDict dict) => new OptionalContentConfiguration(doc, dict);

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new OptionalContentConfiguration();

        internal EldeRaDocument Doc { get; set; }

        /// <summary>Gets or sets the optional content properties this is the default configuration of.</summary>
        internal PdfDictWrapper DefaultConfig { get; set; }

        /// <summary>Gets or sets the name of the configuration.</summary>
        public string Name
        {
            get => m_PdfObject.GetString(PdfName.Std.Name, null);
            set => m_PdfObject.SetString(PdfName.Std.Name, value);
        }

        /// <summary>Gets or sets the state all layers start in (BaseState); ON when not given.</summary>
        public LayersBaseState BaseState
        {
            get
            {
                switch (m_PdfObject.GetName(OCConfigNames.BaseState)?.AsString())
                {
                    case "OFF": return LayersBaseState.OFF;
                    case "Unchanged": return LayersBaseState.Unchanged;
                    default: return LayersBaseState.ON;
                }
            }
            set
            {
                if (value == LayersBaseState.ON)
                    m_PdfObject.Remove(OCConfigNames.BaseState);
                else
                    m_PdfObject.Set(OCConfigNames.BaseState, PdfName.GetOrCreate(value.ToString()));
            }
        }

        public bool HasON => PdfObjectHelper.GetArrayCount(m_PdfObject, OCConfigNames.ON, true) > 0;
        public bool HasOFF => PdfObjectHelper.GetArrayCount(m_PdfObject, OCConfigNames.OFF, true) > 0;
        public bool HasUsageApplications => PdfObjectHelper.GetArrayCount(m_PdfObject, OCConfigNames.AS, true) > 0;

        /// <summary>Gets the layers that start on (ON).</summary>
        public OptionalContentGroupCollection ON => m_On ??= OptionalContentGroupCollection.Get(Doc, m_PdfObject, OCConfigNames.ON, this, true);

        /// <summary>Gets the layers that start off (OFF).</summary>
        public OptionalContentGroupCollection OFF => m_Off ??= OptionalContentGroupCollection.Get(Doc, m_PdfObject, OCConfigNames.OFF, this, true);

        /// <summary>Gets the layers the user may not turn on or off (Locked).</summary>
        public OptionalContentGroupCollection Locked => m_Locked ??= OptionalContentGroupCollection.Get(Doc, m_PdfObject, OCConfigNames.Locked, this, true);

        /// <summary>Gets the order the layers are listed in (Order).</summary>
        public OptionalContentOrder Order => m_Order ??= OptionalContentOrder.Get(Doc, m_PdfObject, OCConfigNames.Order);

        /// <summary>Gets the usage applications (AS).</summary>
        public UsageApplicationCollection UsageApplications => m_UsageApplications ??= UsageApplicationCollection.Get(Doc, m_PdfObject, OCConfigNames.AS, true);

        /// <summary>Takes a layer that is removed from the document out of every list of the configuration.</summary>
        internal void OnRemoveLayer(OptionalContentGroup layer)
        {
            ON.Remove(layer);
            OFF.Remove(layer);
            Locked.Remove(layer);
            RemoveFromOrder(Order, layer);
            foreach (var ua in UsageApplications)
                ua?.Groups.Remove(layer);
        }

        private static void RemoveFromOrder(IList<IPdfObject> order, OptionalContentGroup layer)
        {
            for (int i = order.Count - 1; i >= 0; i--)
            {
                var item = order[i];
                if (ReferenceEquals(item, layer) || ReferenceEquals(item, layer.PdfObject))
                    order.RemoveAt(i);
                else if (item is IPdfArray nested)
                    RemoveFromOrder(nested.Array, layer);
            }
        }
    }

    /// <summary>The alternate configurations of a document (Configs).</summary>
    public class OptionalContentConfigurationCollection : PdfCollection<OptionalContentConfiguration>
    {
        /// <summary>Makes an empty list.</summary>
        public OptionalContentConfigurationCollection()
        {
        }

        internal static OptionalContentConfigurationCollection Get(EldeRaDocument doc, IPdfDict dict, PdfName key, PdfWrapperBase owner, bool create)
        {
            dict.Dict.TryGetValue(key, out var value);
            var result = Create<OptionalContentConfigurationCollection, OptionalContentConfiguration, IPdfDict>(doc, value, create, false, false, (d, o) => o as OptionalContentConfiguration ?? new OptionalContentConfiguration(d, o));
            if (result != null && value == null)
                dict.Set(key, result);
            return result;
        }
    }
}
