/*
 * Holds the settings for reading CSV text: column and row separators, quote character, encoding,
 * quoting mode, a header flag and an optional column subset. The three separator-like settings
 * guard each other. Each setter compares the new value with the current values of the other two
 * and throws InvalidOperationException if either contains the other. Because of this, changing
 * several of them at once can need an intermediate value to pass the checks.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  internal class CsvReadOptions
  {
    private string columnSeparator = FormatContext.e.j.d;
    private string rowSeparator = Environment.NewLine;
    private char valueDelimiter = '"';
    private Encoding encoding = Encoding.UTF8;
    private ValueQuoteType quoteValuesType;
    private bool exportColumnValues = true;
    private IEnumerable<int> includeColumnIndices;

    public string ColumnSeparator
    {
      get => this.columnSeparator;
      set
      {
        // Containment is checked both ways. With a row separator of "\r\n", a column separator of
        // "\n" is rejected because "\r\n" contains it. A null value throws NullReferenceException
        // from its own Contains call, and an empty string is rejected because every string
        // contains it.
        if (value.Contains(this.rowSeparator) || this.rowSeparator.Contains(value))
          throw new InvalidOperationException("The column separator can't contain the same string as row separator!");
        if (value.Contains(this.valueDelimiter.ToString()) || this.valueDelimiter.ToString().Contains(value))
          throw new InvalidOperationException("The column separator can't contain the same string as cell separator!");
        this.columnSeparator = value;
      }
    }

    public string RowSeparator
    {
      get => this.rowSeparator;
      set
      {
        if (value.Contains(this.columnSeparator) || this.columnSeparator.Contains(value))
          throw new InvalidOperationException("The row separator can't contain the same string as column separator!");
        if (value.Contains(this.valueDelimiter.ToString()) || this.valueDelimiter.ToString().Contains(value))
          throw new InvalidOperationException("The row separator can't contain the same string as cell separator!");
        this.rowSeparator = value;
      }
    }

    public char QuoteChar
    {
      get => this.valueDelimiter;
      set
      {
        // A one-character string contains the separator only when the two are equal. The second
        // test also rejects a quote char that appears anywhere inside a longer separator.
        if (value.ToString().Contains(this.columnSeparator) || this.columnSeparator.Contains(value.ToString()))
          throw new InvalidOperationException("The cell separator can't contain the same character as column separator!");
        if (value.ToString().Contains(this.rowSeparator) || this.rowSeparator.Contains(value.ToString()))
          throw new InvalidOperationException("The cell separator can't contain the same character as row separator!");
        this.valueDelimiter = value;
      }
    }

    public Encoding Encoding
    {
      get => this.encoding;
      set => this.encoding = value;
    }

    public ValueQuoteType QuoteType
    {
      get => this.quoteValuesType;
      set => this.quoteValuesType = value;
    }

    public bool HasHeader
    {
      get => this.exportColumnValues;
      set => this.exportColumnValues = value;
    }

    /// <summary>
    /// Null by default; this class stores whatever sequence is assigned.
    /// </summary>
    public IEnumerable<int> Columns
    {
      get => this.includeColumnIndices;
      set => this.includeColumnIndices = value;
    }
  }
}
