/*
 * Carries a cell type as raw JSON, with the style's bh holding the "typeName" value and ch holding
 * the other properties. The string constructor splits an object into these parts, and Json joins
 * them on a deep copy, leaving the stored object unchanged. For example, {"typeName":"x","a":1} is
 * stored as bh "x" and {"a":1}.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
  internal class JsonCellType : BaseCellType
  {
    private AutoIo.Styles.CellStyle style;

    internal AutoIo.Styles.CellStyle Style
    {
      get
      {
        if (this.style == null)
          this.style = new AutoIo.Styles.CellStyle()
          {
            bh = "0"
          };
        return this.style;
      }
    }

    internal JsonCellType(AutoIo.Styles.CellStyle style)
    {
      this.style = style;
    }

    public string Json
    {
      get
      {
        JToken jtoken = ((JToken) this.Style.ch).DeepClone();
        jtoken[(object) "typeName"] = (JToken) this.style.bh;
        return jtoken.ToString();
      }
    }

    public JsonCellType(string jonCellType)
    {
      this.style = new AutoIo.Styles.CellStyle();
      // JObject.Parse throws on text that is not a JSON object. A typeName that is not a string is
      // removed without being stored.
      JObject jobject = JObject.Parse(jonCellType);
      JToken jtoken = jobject.GetValue("typeName");
      if (jtoken != null)
      {
        if (jtoken.Type == JTokenType.String)
          this.Style.bh = (string) jtoken;
        jobject.Remove("typeName");
      }
      this.style.ch = jobject;
    }
  }
}
