/*
 * Keeps the regions both in a list, which gives index and enumeration order, and in a dictionary
 * by name, which gives lookup, and keeps the two in step. Add builds a region tied to the shared
 * context and passes the context's AllowMerge as the region's SkipDefaults argument.
 */
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class TemplateRegionCollection : IEnumerable<TemplateRegion>, IEnumerable
  {
    private List<TemplateRegion> regions = new List<TemplateRegion>();
    private Dictionary<string, TemplateRegion> regionsByName = new Dictionary<string, TemplateRegion>();
    private TemplateContext context;

    public TemplateRegionCollection(TemplateContext context) => this.Context = context;

    public TemplateRegion Add(string name = null)
    {
      TemplateRegion region = new TemplateRegion(this.Context.AllowMerge);
      region.Name = name;
      region.Context = this.Context;
      // The dictionary is updated first, so a duplicate or null name throws before the list
      // changes. Names match case-sensitively.
      this.regionsByName.Add(region.Name, region);
      this.regions.Add(region);
      return region;
    }

    public TemplateContext Context
    {
      get => this.context;
      private set => this.context = value;
    }

    public TemplateRegion this[int index] => this.regions[index];

    public TemplateRegion this[string name] => this.regionsByName[name];

    public int IndexOfRegion(TemplateRegion region) => this.regions.IndexOf(region);

    public IEnumerator<TemplateRegion> GetEnumerator() => (IEnumerator<TemplateRegion>) this.regions.GetEnumerator();

    internal void ClearRegions()
    {
      this.regions.Clear();
      this.regionsByName.Clear();
    }

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

    public int RegionCount => this.regions.Count;
  }
}
