/*
 * Reads the dataValidations element of a sheet by walking JSON tokens directly, building one
 * DataValidation3 per object in its array. Each object's properties set type, operator, messages,
 * range and flags. A nested c_ array supplies the formula1 and formula2 values, and a lossless
 * object can carry a highlight style that ParseHighlightStyle reads. Finished validations are
 * added to the sheet's DataValidations.Rules list when IncludeStyles is on and their formulas pass
 * validation, while ReadAttribute copies the element's own attributes onto the collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Reader;
using Microsoft.Extensions.Logging;

#nullable enable
namespace GrapeCity.Documents.Excel
{
  internal class DataValidationsReader : SheetPartBase
  {
    private readonly Worksheet2 worksheet;
    /// <summary>
    /// Collection from the sheet that ReadAttribute updates.
    /// </summary>
    private IDataValidation dataValidations;
    /// <summary>
    /// Rules list of the same collection; ReadElements appends accepted validations to it.
    /// </summary>
    private IList<DataValidation3> validationItems;

    public DataValidationsReader(Worksheet2 sheet)
    {
      this.worksheet = sheet;
      this.b = "dataValidations";
      this.dataValidations = this.worksheet.DataValidations;
      this.validationItems = this.worksheet.DataValidations.Rules;
      this.c = 2;
    }

    /// <summary>
    /// Loop ends are found by token type plus nesting depth measured from the starting depth.
    /// EndArray at depth closes the list and EndObject at depth+1 closes one validation. Depths
    /// depth+2 to depth+4 bound the formula array, each formula object and its value array.
    /// </summary>
    public override void ReadElements(JsonReader jsonReader)
    {
      int depth = jsonReader.aah();
      while (jsonReader.aai())
      {
        if (jsonReader.aaq() != JsonTokenType.EndArray || depth != jsonReader.aah())
        {
          if (jsonReader.aaq() == JsonTokenType.StartObject)
          {
            DataValidation3 validation = new DataValidation3();
            // These three fields are later set from allowBlank, showInputMessage and
            // showErrorMessage; starting them at false makes an absent attribute read as false.
            validation.p = false;
            validation.q = false;
            validation.r = false;
            while (jsonReader.aai())
            {
              if (jsonReader.aaq() != JsonTokenType.EndObject || jsonReader.aah() != depth + 1)
              {
                if (jsonReader.aaq() == JsonTokenType.PropertyName)
                {
                  // Each case reads the property's value and uses continue to move to the next
                  // token of the same object; unknown property names fall to default and are
                  // skipped.
                  switch ((jsonReader.aao() as string)!)
                  {
                    case "type":
                      // Enum names are matched ignoring case; a name that matches no member makes
                      // Enum.Parse throw.
                      validation.Type = (ValidationType) System.Enum.Parse(typeof (ValidationType), jsonReader.aam()!, true);
                      continue;
                    case "operator":
                      validation.Operator = (ValidationOperator2) System.Enum.Parse(typeof (ValidationOperator2), jsonReader.aam()!, true);
                      continue;
                    case "errorStyle":
                      validation.t = (ValidationAlertStyle2) System.Enum.Parse(typeof (ValidationAlertStyle2), jsonReader.aam()!, true);
                      continue;
                    case "imeMode":
                      validation.o = (IMEModeType) System.Enum.Parse(typeof (IMEModeType), jsonReader.aam()!, true);
                      continue;
                    case "allowBlank":
                      validation.p = jsonReader.aaj();
                      continue;
                    case "showDropDown":
                      validation.s = jsonReader.aaj();
                      continue;
                    case "showInputMessage":
                      validation.q = jsonReader.aaj();
                      continue;
                    case "showErrorMessage":
                      validation.r = jsonReader.aaj();
                      continue;
                    case "errorTitle":
                      validation.u = jsonReader.aam();
                      continue;
                    case "error":
                      validation.v = jsonReader.aam();
                      continue;
                    case "promptTitle":
                      validation.w = jsonReader.aam();
                      continue;
                    case "prompt":
                      validation.x = TextDecoder.Decode(jsonReader.aam()!);
                      continue;
                    case "sqref":
                      validation.Sqref = jsonReader.aam();
                      continue;
                    case "lossless":
                      // nv is cleared while the lossless object is walked and set again
                      // afterwards.
                      jsonReader.nv = false;
                      // Steps onto the property's value; if that value is not an object, nothing
                      // inside it is read.
                      jsonReader.aai();
                      if (jsonReader.aaq() == JsonTokenType.StartObject)
                      {
                        int losslessDepth = jsonReader.aah();
                        while (jsonReader.aai() && (jsonReader.aaq() != JsonTokenType.EndObject || losslessDepth != jsonReader.aah()))
                        {
                          if (jsonReader.aaq() == JsonTokenType.PropertyName)
                          {
                            if (jsonReader.aao() is string && jsonReader.aao() as string == "highlightStyle")
                              validation.z = DataValidationsReader.ParseHighlightStyle(jsonReader.aam()!);
                          }
                        }
                      }
                      jsonReader.nv = true;
                      continue;
                    case "c_":
                      while (jsonReader.aai() && (jsonReader.aaq() != JsonTokenType.EndArray || jsonReader.aah() != depth + 2))
                      {
                        if (jsonReader.aaq() == JsonTokenType.StartObject)
                        {
                          // A formula entry names its slot in n_ and holds its value in c_; a
                          // missing or unrecognised n_ falls back to Formula1.
                          FormulaIndex key = FormulaIndex.Formula1;
                          object? formulaValue = (object?) null;
                          while (jsonReader.aai() && (jsonReader.aaq() != JsonTokenType.EndObject || jsonReader.aah() != depth + 3))
                          {
                            if (jsonReader.aaq() == JsonTokenType.PropertyName)
                            {
                              switch ((jsonReader.aao() as string)!)
                              {
                                case "c_":
                                  while (jsonReader.aai() && (jsonReader.aaq() != JsonTokenType.EndArray || jsonReader.aah() != depth + 4))
                                  {
                                    // Only string, integer and float tokens count, and each later
                                    // one overwrites the earlier, so the last scalar in the array
                                    // becomes the value.
                                    if (jsonReader.aaq() == JsonTokenType.String || jsonReader.aaq() == JsonTokenType.Integer || jsonReader.aaq() == JsonTokenType.Float)
                                      formulaValue = jsonReader.aao();
                                  }
                                  continue;
                                case "n_":
                                  switch (jsonReader.aam())
                                  {
                                    case "formula1":
                                      key = FormulaIndex.Formula1;
                                      continue;
                                    case "formula2":
                                      key = FormulaIndex.Formula2;
                                      continue;
                                    default:
                                      continue;
                                  }
                              }
                            }
                          }
                          // A null value or an empty string leaves the formula slot unset;
                          // non-string values such as numbers are stored unchanged.
                          if (formulaValue != null)
                          {
                            if (formulaValue is string)
                            {
                              string text = (string) formulaValue;
                              if (!string.IsNullOrEmpty(text))
                              {
                                string formula = TextDecoder.Decode(text);
                                // Quoted text is handled by type. For Custom it is kept and
                                // prefixed with "="; otherwise one pair of enclosing quotes is
                                // removed. Example: the list text "a,b" in quotes becomes a,b,
                                // while a lone quote character, of length 1, is stored as is.
                                if (formula.StartsWith("\"", StringComparison.Ordinal))
                                {
                                  if (validation.Type == ValidationType.Custom)
                                  {
                                    formula = "=" + formula;
                                  }
                                  else 
                                  {
                                    if (formula.Length > 1 && formula.EndsWith("\"", StringComparison.Ordinal))
                                        formula = formula.Substring(1, formula.Length - 2);
                                  }
                                  validation.f(key, formula);
                                }
                                else
                                {
                                  // Unquoted text goes through ParseFormulaValue; for example,
                                  // "A1" on a whole-number validation becomes "=A1".
                                  object parsedValue = DataValidationsReader.ParseFormulaValue(validation, formula);
                                  validation.f(key, parsedValue);
                                }
                              }
                            }
                            else
                              validation.f(key, formulaValue);
                          }
                        }
                      }
                      continue;
                    default:
                      continue;
                  }
                }
              }
              else
                break;
            }
            // The IncludeStyles check and formula validation run only after the object ends, once
            // all properties and formulas are set.
            if (this.a.bs.IncludeStyles && DataValidationsReader.ValidateFormulas(this.worksheet, validation, this.a.bs.InvalidFormulaHandling))
              this.validationItems.Add(validation);
          }
        }
        else
          break;
      }
    }

    /// <summary>
    /// Hands ConditionalFormatValidator.g a callback that logs the exception with the sheet name,
    /// the item's y value and the handling mode; the result decides whether the validation is kept.
    /// </summary>
    private static bool ValidateFormulas(Worksheet2 sheet, DataValidation3 item, InvalidFormulaHandling handling) => ConditionalFormatValidator.g(sheet, item, handling, (e, h) => DataValidationsReader.logger.LogWarning((Exception) e, "Catch InvalidFormulaException in data validation formula: sheet[{SheetName}], range[{Range}], handling[{InvalidFormulaHandling}]", new object[3]
    {
      (object) sheet.Name,
      (object) item.y,
      (object) h
    }));

    /// <summary>
    /// Parses a highlight style from its own JSON text by wrapping the UTF-8 bytes in a stream and
    /// reading until an EndObject at the starting depth.
    /// </summary>
    public static HighlightStyle ParseHighlightStyle(string jsonString)
    {
      HighlightStyle style = new HighlightStyle();
      using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
      {
        using (JsonReader reader = JsonReaderFactory.a((Stream) memoryStream))
        {
          int depth = reader.aah();
          while (reader.aai() && (reader.aaq() != JsonTokenType.EndObject || depth != reader.aah()))
          {
            if (reader.aaq() == JsonTokenType.PropertyName)
            {
              switch ((reader.aao() as string)!)
              {
                case "position":
                  // Casting an integer to an enum does not throw, so the catch only covers
                  // failures while reading the value, which then fall back to None.
                  try
                  {
                    style.Position = (CornerAnchor) reader.aak();
                    break;
                  }
                  catch (Exception )
                  {
                    style.Position = CornerAnchor.None;
                    break;
                  }
                case "type":
                  style.Type = (ShapeKind) reader.aak();
                  break;
                case "color":
                  style.Color = reader.aam();
                  break;
                case "image":
                  style.Image = reader.aam();
                  break;
              }
            }
          }
        }
      }
      // A style without a color defaults to red, "rgb(255, 0, 0)".
      if (style.Color == null)
        style.Color = "rgb(255, 0, 0)";
      return style;
    }

    /// <summary>
    /// Copies three attributes of the dataValidations element onto the collection: disablePrompts
    /// to IsEnabled, xWindow to ErrorStyle and yWindow to ValidationType. Any other name returns
    /// without a change.
    /// </summary>
    public override void ReadAttribute(JsonReader jsonReader)
    {
      if (jsonReader.aaq() != JsonTokenType.PropertyName)
        return;
      string? aao = jsonReader.aao() as string;
      if (aao == "disablePrompts")
        this.dataValidations.IsEnabled = jsonReader.aaj();
      else if (aao == "xWindow")
        this.dataValidations.ErrorStyle = jsonReader.aak();
      else
      {
        if (!(aao == "yWindow"))
          return;
        this.dataValidations.ValidationType = jsonReader.aak();
      }
    }

    /// <summary>
    /// Date and time validations store a number when the text parses as a double; for example,
    /// "45000" gives 45000.0. Everything else, including date text that does not parse, becomes a
    /// formula with "=" in front, so "TODAY()" gives "=TODAY()".
    /// </summary>
    public static object ParseFormulaValue(DataValidation3 dataValidation, string value)
    {
      if (dataValidation.Type == ValidationType.Date || dataValidation.Type == ValidationType.Time)
      {
        double result;
        if (double.TryParse(value, NumberStyles.Float, (IFormatProvider) FormatContext.e, out result))
          return (object) result;
      }
      return (object) ("=" + value);
    }

    /// <summary>
    /// Shared by all instances and used from the ValidateFormulas callback.
    /// </summary>
    private static readonly ILogger logger = LoggerFactory.a<DataValidationsReader>();
  }
}
