/*
 * Holds the settings for writing CSV text: separators, quote character, encoding, an optional
 * ICsvParser, and four quoting and header flags that all start true. As in the read options, the
 * column separator, row separator and quote char setters each compare against the two values
 * currently stored. A value that contains either of them, or is contained in one, is rejected with
 * InvalidOperationException.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  using System;
  using System.Text;

  internal class CsvWriteOptions
  {
    private string columnSeparator = FormatContext.e.j.d;
    private string rowSeparator = Environment.NewLine;
    private char valueDelimiter = '"';
    private Encoding encoding = Encoding.UTF8;
    private bool hasHeaders = true;
    private bool escapeCharacters = true;
    private bool forceColumnValues = true;
    private bool ignoreEmptyRows = true;
    /// <summary>
    /// Null until a caller assigns a parser; nothing in this class creates one.
    /// </summary>
    private ICsvParser parser;

    public ICsvParser Parser
    {
      get => this.parser;
      set => this.parser = value;
    }

    public string ColumnSeparator
    {
      get => this.columnSeparator;
      set
      {
        if (value.Contains(this.rowSeparator) || this.rowSeparator.Contains(value))
          throw new InvalidOperationException("The column separator can't contain the same string as row separator!");
        // With the default quote char '"', any column separator containing a double quote fails
        // here. To swap the column and row separators, route one of them through a temporary
        // value, since each check runs against the values already stored.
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
          throw new InvalidOperationException("The row separator can't can't contain the same string as column separator!");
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
        if (value.ToString().Contains(this.columnSeparator) || this.columnSeparator.Contains(value.ToString()))
          throw new InvalidOperationException("The cell separator can't contain the same character as column separator!");
        if (value.ToString().Contains(this.rowSeparator) || this.rowSeparator.Contains(value.ToString()))
          throw new InvalidOperationException("The cell separator can't contain the same character as row separator!");
        this.valueDelimiter = value;
      }
    }

    /// <summary>
    /// AlwaysQuote, IncludeHeader, QuoteStrings and QuoteEmpty are stored in hasHeaders,
    /// escapeCharacters, forceColumnValues and ignoreEmptyRows, so each of them defaults to true.
    /// </summary>
    public bool AlwaysQuote
    {
      get => this.hasHeaders;
      set => this.hasHeaders = value;
    }

    public bool IncludeHeader
    {
      get => this.escapeCharacters;
      set => this.escapeCharacters = value;
    }

    public Encoding Encoding
    {
      get => this.encoding;
      set => this.encoding = value;
    }

    public bool QuoteStrings
    {
      get => this.forceColumnValues;
      set => this.forceColumnValues = value;
    }

    public bool QuoteEmpty
    {
      get => this.ignoreEmptyRows;
      set => this.ignoreEmptyRows = value;
    }
  }
}
