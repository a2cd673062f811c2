using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Maps cell controls to the XForms related property bags.
    /// </summary>
    internal class ControlTypeMapper
    {
        private const string CheckboxStr = "Checkbox";
        private const string XFControlsStr = "XFControls";
        private const string XFComplementStr = "XFComplement";
        private const string XFComplementsStr = "XFComplements";
        private const string CellControlStr = "CellControl";
        private const string XFControlsPropStr = "XFControls";
        private const string MappedFeaturePropertyBagsStr = "MappedFeaturePropertyBags";
        private const string XFComplementsMapperExtRef = "XFComplementsMapperExtRef";

        /// <summary>
        /// Gets all property bags.
        /// </summary>
        /// <remarks>
        /// All XForms related information is stored in property bags.
        /// This list has all bags sequentially,
        /// but the order may be different from the order of usage.
        /// </remarks>
        public List<ComponentNode> Nodes => _propertyBags;

        /// <summary>
        /// Gets the dictionary that maps the 0-based index of a cell control to the index of its XFComplement property bag.
        /// </summary>
        /// <remarks>
        /// This dictionary is set up by <see cref="Reload"/> when loading
        /// and by <see cref="AddCheckbox"/> when a checkbox is added.
        /// </remarks>
        public Dictionary<int, int> IndexMap => _cellControlBags;

        /// <summary>
        /// Gets the type of the control with the specified index.
        /// </summary>
        /// <param name="cellControlBagIndex">The 0-based index of the cell control.</param>
        /// <remarks>
        /// Only Checkbox is supported now.
        /// </remarks>
        public CellControlType GetControlType(int cellControlBagIndex)
        {
            //cellControlBagIndex -> XFComplement bag index
            if (!_cellControlBags.TryGetValue(cellControlBagIndex, out int complementBagIndex))
            {
                // A cell control index that is absent from the map, for example after Clear or
                // before Reload, is reported as no control rather than throwing.
                return CellControlType.None;
            }

            // The map can hold indices read from a saved workbook, so every link is range-checked
            // before the list is indexed.
            if (complementBagIndex < 0 || complementBagIndex >= _propertyBags.Count)
            {
                return CellControlType.None;
            }

            // complementBagIndex is an XFComplement bag index that has "XFControls" link
            var xfControlsBagIndex = _propertyBags[complementBagIndex].GetLinkToBagInd(XFControlsPropStr);
            // GetLinkToBagInd may yield an index outside the list when the link is missing, and
            // that also maps to None.
            if (xfControlsBagIndex < 0 || xfControlsBagIndex >= _propertyBags.Count)
            {
                return CellControlType.None;
            }

            //The XFControls bag has a link to the "CellControl" bag
            int bagInd = _propertyBags[xfControlsBagIndex].GetLinkToBagInd(CellControlStr);
            if (bagInd < 0 || bagInd >= _propertyBags.Count)
            {
                return CellControlType.None;
            }

            // Only the property name of the bag at the end of the chain decides the type, so any
            // other name gives None.
            var propertyName = _propertyBags[bagInd].PropertyName;
            if (propertyName == CheckboxStr)
            {
                return CellControlType.Checkbox;
            }

            return CellControlType.None;
        }

        /// <summary>
        /// Creates XForms Checkbox CellControl bag
        /// and returns its index.
        /// </summary>
        /// <remarks>
        /// If a checkbox control already exists, its index is returned.
        /// </remarks>
        public int AddCheckbox()
        {
            //the PropertyBag with the XF Complements Mapper External Reference
            ComponentNode xfComplementsBag = null;
            // Only the first XFComplements bag is used; any later one is ignored here and in
            // Reload.
            for (int i = 0; i < _propertyBags.Count; i++)
            {
                if (_propertyBags[i].PropertyName == XFComplementsStr)
                {
                    xfComplementsBag = _propertyBags[i];
                    break;
                }
            }
            if (xfComplementsBag != null)
            {
                //simple check if we have a Checkbox CellControl
                List<int> xfComplements = xfComplementsBag.GetLinkToBagInds(MappedFeaturePropertyBagsStr);
                // The loop position i is passed to GetControlType as a cell control index, so the
                // result depends on IndexMap matching MappedFeaturePropertyBags, as Reload sets it
                // up.
                for (int i = 0; i < xfComplements.Count; i++)
                {
                    //if there is a CellControl for checkbox for that index
                    if (GetControlType(i) == CellControlType.Checkbox)
                    {
                        return i;
                    }
                }
            }

            // Each index is read from Count just before its Add, so it is the position the new bag
            // gets. The bags are added in link order: Checkbox, XFControls, XFComplement, each
            // later one pointing back at the one before.
            int cellControlBagInd = _propertyBags.Count;
            ComponentNode cellControlBag = new()
            {
                PropertyName = "Checkbox",
            };
            _propertyBags.Add(cellControlBag);

            int complementsBagInd = _propertyBags.Count;
            ComponentNode complementsBag = new()
            {
                PropertyName = XFControlsPropStr
            };
            complementsBag.Properties.Add(new ReferenceValue() { PropertyName = CellControlStr, BagInd = cellControlBagInd });
            _propertyBags.Add(complementsBag);

            int xfComplementBagInd = _propertyBags.Count;
            ComponentNode xfComplementBag = new()
            {
                PropertyName = XFComplementStr
            };
            xfComplementBag.Properties.Add(new ReferenceValue() { PropertyName = XFControlsPropStr, BagInd = complementsBagInd });
            _propertyBags.Add(xfComplementBag);

            // The container is created only when none exists, and it is appended after the three
            // new bags, so its index is higher than theirs.
            if (xfComplementsBag == null)
            {
                xfComplementsBag = new()
                {
                    PropertyName = "XFComplements",
                    PropertyFormatId = XFComplementsMapperExtRef
                };
                xfComplementsBag.Properties.Add(new ChildListValue() { PropertyName = MappedFeaturePropertyBagsStr });
                _propertyBags.Add(xfComplementsBag);
            }
            ChildListValue propBag = null;
            // A loaded XFComplements bag may lack the MappedFeaturePropertyBags list, so it is
            // looked up and added if absent.
            foreach (var prop in xfComplementsBag.Properties)
            {
                if ((prop as ChildListValue) is ChildListValue pb && prop.PropertyName == MappedFeaturePropertyBagsStr)
                {
                    propBag = pb;
                    break;
                }
            }
            if (propBag == null)
            {
                propBag = new ChildListValue() { PropertyName = MappedFeaturePropertyBagsStr };
                xfComplementsBag.Properties.Add(propBag);
            }
            // The new control's index is its position in the child list. With two entries already
            // there, the new checkbox gets index 2.
            int cellControlPropertyBagInd = propBag.Bags.Count;
            propBag.Bags.Add(new ReferenceValue() { BagInd = xfComplementBagInd });
            // IndexMap is updated directly so GetControlType works without a Reload.
            _cellControlBags[cellControlPropertyBagInd] = xfComplementBagInd;
            return cellControlPropertyBagInd;
        }

        /// <summary>
        /// Loads CellControl bags
        /// </summary>
        /// <remarks>
        /// The 0-based index in the MappedFeaturePropertyBags of the XFComplements bag is the index of the CellControl.
        /// This index is stored to the cellControlBags dictionary while
        /// the XFComplement bag index is a value there.
        /// </remarks>
        public void Reload()
        {
            // Clearing first means a workbook without an XFComplements bag ends with an empty map.
            IndexMap.Clear();
            ComponentNode xfComplementsBag = null;
            foreach (var bag in _propertyBags)
            {
                if (bag.PropertyName == XFComplementsStr)
                {
                    xfComplementsBag = bag;
                    break;
                }
            }

            if (xfComplementsBag == null)
            {
                return;
            }

            List<int> bagIndices = xfComplementsBag.GetLinkToBagInds(MappedFeaturePropertyBagsStr);
            for (int i = 0; i < bagIndices.Count; i++)
            {
                // Keys are list positions 0..n-1 and values are the linked bag indices, unchecked
                // here; GetControlType checks their range.
                IndexMap[i] = bagIndices[i];
            }
        }

        /// <summary>
        /// Both collections are cleared together so the map never refers to bags that are gone.
        /// </summary>
        public void Clear()
        {
            _propertyBags.Clear();
            _cellControlBags.Clear();
        }

        private readonly List<ComponentNode> _propertyBags = new();

        /// <summary>
        /// The dictionary that maps the 0-based index of a cell control to the index of its XFComplement property bag
        /// </summary>
        private readonly Dictionary<int, int> _cellControlBags = new();
    }
}
