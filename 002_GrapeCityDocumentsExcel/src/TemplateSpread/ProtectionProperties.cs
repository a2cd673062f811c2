/*
 * Gives typed access to the Hidden and Locked flags in a PropertyBag. Locked defaults to true and
 * Hidden to false, so a bag with nothing set reads as locked and not hidden. The new Properties
 * and HasProperties members here hide the base members only for references typed as this class.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class ProtectionProperties : PropertyBag
  {
    public static readonly PropertyKey HiddenKey = PropertyKey.Define("Hidden", false, typeof (bool), typeof (ProtectionProperties));
    public static readonly PropertyKey LockedKey = PropertyKey.Define("Locked", true, typeof (bool), typeof (ProtectionProperties));

    public new bool Properties
    {
      get
      {
        return this.GetValue<bool>(ProtectionProperties.HiddenKey);
      }
      set
      {
        this.SetValue(ProtectionProperties.HiddenKey, (object) value);
      }
    }

    public new bool HasProperties
    {
      get
      {
        return this.GetValue<bool>(ProtectionProperties.LockedKey);
      }
      set
      {
        this.SetValue(ProtectionProperties.LockedKey, (object) value);
      }
    }
  }
}
