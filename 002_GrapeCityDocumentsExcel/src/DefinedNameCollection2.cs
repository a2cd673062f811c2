/*
 * Keeps defined names as CellFormat5 entries, in a list for order and in a case-insensitive
 * dictionary keyed by FontName. The owner is either a FeatureBuilder (workbook scope) or a
 * WorkbookContext3 (sheet scope). Most edits lazily parse an entry's Text into a
 * FormulaArrayContext, first as a plain formula and then as an array formula, rewrite tokens in
 * that tree, and write it back to Text in file format. Deletes and hides expand the affected set
 * to every name that depends on it and drop their cached Tag/Extra. They then fan out to each
 * sheet's collection or forward to the owning context.
 */
#nullable disable
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class DefinedNameCollection2 : INameCollection, IEnumerable<CellFormat5>, IEnumerable
  {
    /// <summary>
    /// Must be a FeatureBuilder or a WorkbookContext3. Engine, GetPackageReader and the cascade
    /// methods branch on which one it is.
    /// </summary>
    private object owner;
    private List<CellFormat5> items = new List<CellFormat5>();
    private Dictionary<string, CellFormat5> itemsByName = new Dictionary<string, CellFormat5>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);

    public int Count => this.items.Count;

    private FeatureBuilder Engine
    {
      get
      {
        // Any owner that is not a FeatureBuilder is cast to WorkbookContext3, so another type
        // throws InvalidCastException here.
        return this.owner is FeatureBuilder builder ? builder : ((WorkbookContext3) this.owner).s;
      }
    }

    public DefinedNameCollection2(object owner) => this.owner = owner;

    /// <summary>
    /// Removes nothing directly. Each entry's tree reports through IsInsertionInRange whether index
    /// touches it, and a result of 1 or more sends that name to Delete.
    /// </summary>
    public void RemoveAt(int index)
    {
      foreach (CellFormat5 entry in this.items)
      {
        // Lazy parse: a plain defined-name parse is tried first, and if it returns null, the same
        // state is retried with IsArray set.
        if (entry.Value == null)
        {
          ParseState parseState = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
          IPackageReader reader = this.GetPackageReader();
          entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          if (entry.Value == null)
          {
            parseState.IsArray = true;
            entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          }
        }
        if (((FormulaArrayContext) entry.Value).IsInsertionInRange(index, this.Engine.ei) >= 1)
          this.Delete(entry.FontName);
      }
    }

    /// <summary>
    /// Workbook-scope collections parse with no reader. Sheet-scope ones pass their
    /// WorkbookContext3 as the IPackageReader.
    /// </summary>
    private IPackageReader GetPackageReader()
    {
      if (this.owner is FeatureBuilder)
        return (IPackageReader) null;
      return this.owner is WorkbookContext3 context ? (IPackageReader) context : (IPackageReader) null;
    }

    /// <summary>
    /// RemapReference's result is graded. A result of 2 or more means Text is regenerated from the
    /// tree, and 1 or more means the name goes to Delete. For example, 2 gives both, 1 only
    /// deletes, and 0 leaves the entry alone. Refresh then clears every entry's Extra.
    /// </summary>
    public void SetScope(string sheetName, int sheetIndex)
    {
      foreach (CellFormat5 entry in this.items)
      {
        if (entry.Value == null)
        {
          ParseState parseState = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
          IPackageReader reader = this.GetPackageReader();
          entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          if (entry.Value == null)
          {
            parseState.IsArray = true;
            entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          }
        }
        int num = ((FormulaArrayContext) entry.Value).RemapReference(sheetName, sheetIndex, this.Engine.ei);
        if (num >= 2)
        {
          entry.NotifyChanged();
          // File output with origin 0,0 and relative style off is the stored form that every
          // rewrite in this class uses for Text.
          entry.Text = this.Engine.WriteFormula(entry.Value as FormulaArrayContext, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
        }
        if (num >= 1)
          this.Delete(entry.FontName);
      }
      this.Refresh();
    }

    private void SetRefersToAll(string oldValue, string newValue, List<CellFormat5> entries)
    {
      foreach (CellFormat5 entry in entries)
        this.SetRefersTo(oldValue, newValue, entry);
    }

    /// <summary>
    /// Hands the text replacement for this one entry to the engine's eu method.
    /// </summary>
    public void SetRefersTo(string oldValue, string newValue, CellFormat5 entry) => this.Engine.eu(entry, oldValue, newValue);

    public void SetRefersTo(string oldValue, string newValue) => this.SetRefersToAll(oldValue, newValue, this.items);

    /// <summary>
    /// Fills in sheetName on each cell reference whose n.ipo is 0 and whose n.ipp is null. Unlike
    /// the other lazy parses, this one throws InvalidFormulaException when both parse attempts
    /// fail.
    /// </summary>
    private void QualifyReferences(string sheetName, List<CellFormat5> entries)
    {
      foreach (CellFormat5 entry in entries)
      {
        bool flag = false;
        if (entry.Value == null)
        {
          ParseState parseState = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
          IPackageReader reader = this.GetPackageReader();
          entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          if (entry.Value == null)
          {
            parseState.IsArray = true;
            entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          }
          if (entry.Value == null)
            throw new InvalidFormulaException(entry.Text);
        }
        foreach (CellReferenceToken reference in ((FormulaArrayContext) entry.Value).GetNodes<CellReferenceToken>())
        {
          if (reference.n.ipo == 0 && reference.n.ipp == null)
          {
            reference.n.ipp = sheetName;
            flag = true;
          }
        }
        if (flag)
        {
          entry.NotifyChanged();
          entry.Text = this.Engine.WriteFormula(entry.Value as FormulaArrayContext, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
        }
      }
    }

    /// <summary>
    /// Adds a defined-names prefix to the error message and keeps the original message inside
    /// brackets.
    /// </summary>
    public void Show(string sheetName)
    {
      try
      {
        this.QualifyReferences(sheetName, this.items);
      }
      catch (InvalidFormulaException ex)
      {
        throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
      }
    }

    /// <summary>
    /// Every SheetRangeToken whose w equals oldName, compared ordinally and case-sensitively, gets
    /// newName, and the entry's Text is rewritten. The entry stored under oldName, matched
    /// case-insensitively, is then re-keyed to newName with its FontName unchanged. Dictionary.Add
    /// throws if newName is already a key.
    /// </summary>
    public void SetComment(string oldName, string newName)
    {
      foreach (CellFormat5 entry in this.items)
      {
        bool flag = false;
        if (entry.Value == null)
        {
          ParseState parseState = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
          IPackageReader reader = this.GetPackageReader();
          entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          if (entry.Value == null)
          {
            parseState.IsArray = true;
            entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          }
        }
        foreach (SheetRangeToken sheetRange in ((FormulaArrayContext) entry.Value).GetNodes<SheetRangeToken>())
        {
          if (sheetRange.w == oldName)
          {
            sheetRange.w = newName;
            flag = true;
          }
        }
        if (flag)
        {
          entry.NotifyChanged();
          entry.Text = this.Engine.WriteFormula(entry.Value as FormulaArrayContext, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
        }
      }
      if (!this.itemsByName.ContainsKey(oldName))
        return;
      CellFormat5 renamed = this.itemsByName[oldName];
      this.itemsByName.Remove(oldName);
      this.itemsByName.Add(newName, renamed);
    }

    /// <summary>
    /// Only tokens whose w equals tableName are touched. Either end of the range, y or z, that
    /// equals oldName is renamed, so both ends can change in one pass.
    /// </summary>
    public void SetSheetRange(string tableName, string oldName, string newName)
    {
      foreach (CellFormat5 entry in this.items)
      {
        bool flag = false;
        if (entry.Value == null)
        {
          ParseState parseState = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
          IPackageReader reader = this.GetPackageReader();
          entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          if (entry.Value == null)
          {
            parseState.IsArray = true;
            entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          }
        }
        foreach (SheetRangeToken sheetRange in ((FormulaArrayContext) entry.Value).GetNodes<SheetRangeToken>())
        {
          if (sheetRange.w == tableName)
          {
            if (sheetRange.y == oldName)
            {
              sheetRange.y = newName;
              flag = true;
            }
            if (sheetRange.z == oldName)
            {
              sheetRange.z = newName;
              flag = true;
            }
          }
        }
        if (flag)
        {
          entry.NotifyChanged();
          entry.Text = this.Engine.WriteFormula(entry.Value as FormulaArrayContext, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
        }
      }
    }

    /// <summary>
    /// Renames a name. Without force, the old name must exist and must not be hidden. newName must
    /// be unused here, and at workbook scope in every sheet's collection as well. The same entry
    /// object keeps its place in items, so only FontName, ApplyPair and the dictionary key change.
    /// Workbook scope then repeats the rename in each sheet with force true, which skips the
    /// existence check there. Sheet scope hands the rename to the context's at method.
    /// </summary>
    public void AddLink(string oldName, string newName, bool force = false)
    {
      if (!force)
      {
        // The string indexer returns null for an unknown name rather than throwing.
        CellFormat5 entry = this[oldName];
        if (entry == null || entry.IsHidden)
          throw new ArgumentException("temp");
      }
      if (this.Contains(newName))
        throw new ArgumentException("Name already exists.", "newName");
      if (this.owner is FeatureBuilder)
      {
        foreach (IWorksheet3 sheet in ((FeatureBuilder) this.owner).ei.cy)
        {
          if (sheet.dl.ek.Contains(newName))
            throw new ArgumentException("Name already exists in worksheet.", "newName");
        }
      }
      if (this.itemsByName.ContainsKey(oldName))
      {
        CellFormat5 entry = this.itemsByName[oldName];
        entry.FontName = newName;
        entry.ApplyPair(oldName, newName);
        this.itemsByName.Remove(oldName);
        this.itemsByName.Add(newName, entry);
      }
      if (this.owner is FeatureBuilder)
      {
        foreach (IWorksheet3 sheet in ((FeatureBuilder) this.owner).ei.cy)
          sheet.dl.ek.AddLink(oldName, newName, true);
      }
      else
        ((WorkbookContext3) this.owner).at(oldName, newName, force);
    }

    /// <summary>
    /// Wraps the single name in a case-insensitive set. The entry itself stays in items and
    /// itemsByName. RemoveNames clears the caches and forwards the set outward.
    /// </summary>
    public void Delete(string name)
    {
      this.RemoveNames(new HashSet<string>((IEnumerable<string>) new string[1]
      {
        name
      }, (IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The set passed in grows, because ClearCachedDependents adds dependents to it. At workbook
    /// scope, each sheet gets its own copy with the names that sheet defines itself taken out.
    /// Sheets left with an empty copy are skipped, and sheet scope passes the set to the context's
    /// i method.
    /// </summary>
    public void RemoveNames(HashSet<string> names)
    {
      this.ClearCachedDependents(names);
      if (this.owner is FeatureBuilder)
      {
        foreach (IWorksheet3 sheet in ((FeatureBuilder) this.owner).ei.cy)
        {
          HashSet<string> stringSet = new HashSet<string>((IEnumerable<string>) names);
          foreach (CellFormat5 entry in sheet.dl.ek)
            stringSet.Remove(entry.FontName);
          if (stringSet.Count != 0)
            ((DefinedNameCollection2) sheet.dl.ek).RemoveNames(stringSet);
        }
      }
      else
        ((WorkbookContext3) this.owner).i(names);
    }

    /// <summary>
    /// Runs the cross-sheet cache clearing for one name, matched case-insensitively. No hidden flag
    /// is set here.
    /// </summary>
    public void MarkHidden(string name)
    {
      this.ClearDependentsAcrossSheets(new HashSet<string>((IEnumerable<string>) new string[1]
      {
        name
      }, (IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Repeats passes until one adds nothing, so the set ends up containing indirect dependents
    /// too. Each pass adds any name whose cached tree (Tag) calls a name already in the set. For
    /// example, with names {A} and items in order [C uses B, B uses A], pass 1 adds B, pass 2 adds
    /// C and pass 3 adds none. Entries with a null Tag are never added. Tag and Extra are then
    /// dropped for every name in the set.
    /// </summary>
    public void ClearCachedDependents(HashSet<string> names)
    {
      bool flag;
      do
      {
        flag = false;
        foreach (CellFormat5 entry in this.items)
        {
          if (!names.Contains(entry.FontName) && DefinedNameCollection2.ReferencesAny(entry.Tag as FormulaToken, names))
          {
            names.Add(entry.FontName);
            flag = true;
          }
        }
      }
      while (flag);
      foreach (CellFormat5 entry in this.items)
      {
        if (names.Contains(entry.FontName))
        {
          entry.Tag = null;
          entry.Extra = null;
        }
      }
    }

    /// <summary>
    /// Same fan-out as RemoveNames, but each sheet recurses into its own
    /// ClearDependentsAcrossSheets, and sheet scope ends in the context's j method.
    /// </summary>
    public void ClearDependentsAcrossSheets(HashSet<string> names)
    {
      this.ClearCachedDependents(names);
      if (this.owner is FeatureBuilder)
      {
        foreach (IWorksheet3 sheet in ((FeatureBuilder) this.owner).ei.cy)
        {
          HashSet<string> stringSet = new HashSet<string>((IEnumerable<string>) names);
          foreach (CellFormat5 entry in sheet.dl.ek)
            stringSet.Remove(entry.FontName);
          if (stringSet.Count != 0)
            ((DefinedNameCollection2) sheet.dl.ek).ClearDependentsAcrossSheets(stringSet);
        }
      }
      else
        ((WorkbookContext3) this.owner).j(names);
    }

    /// <summary>
    /// Depth-first search through Arguments and then ArrayRows. A FunctionToken matches when its
    /// FunctionName is in the set, using the set's comparer. A null token matches nothing.
    /// </summary>
    private static bool ReferencesAny(FormulaToken token, HashSet<string> names)
    {
      if (token == null)
        return false;
      if (token is FunctionToken function && names.Contains(function.FunctionName))
        return true;
      foreach (FormulaToken argument in token.Arguments)
      {
        if (DefinedNameCollection2.ReferencesAny(argument, names))
          return true;
      }
      foreach (FormulaToken row in token.ArrayRows)
      {
        if (DefinedNameCollection2.ReferencesAny(row, names))
          return true;
      }
      return false;
    }

    /// <summary>
    /// The stored Text is ParseFormula's normalized output, not the raw input. A duplicate name
    /// still raises ArgumentException from Add(data).
    /// </summary>
    public void Add(string name, string formula, bool ignoreExternalReference = false)
    {
      CellFormat5 data;
      try
      {
        data = new CellFormat5()
        {
          FontName = name,
          Text = this.ParseFormula(formula, false, ignoreExternalReference)
        };
      }
      catch (InvalidFormulaException ex)
      {
        throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
      }
      this.Add(data);
    }

    /// <summary>
    /// The duplicate check runs before either container changes, so a rejected add leaves both
    /// untouched.
    /// </summary>
    public void Add(CellFormat5 data)
    {
      if (this.itemsByName.ContainsKey(data.FontName))
        throw new ArgumentException(LocalizedMessages.ExceptionFormulaDuplicateName);
      this.items.Add(data);
      this.itemsByName.Add(data.FontName, data);
    }

    /// <summary>
    /// Text starting with "=" is a formula. The "=" is stripped and the rest is parsed, retrying in
    /// the opposite array mode if needed. Unqualified cell references get the current sheet's name,
    /// and the result is written in file form. Other text is a constant. If it fails to parse, or
    /// its root is a cell reference, a name, or anything with arguments, it is wrapped in double
    /// quotes. For example, A1 parses to a CellReferenceToken and is stored as "A1" in quotes.
    /// Anything else that parses is stored as the parser writes it.
    /// </summary>
    private string ParseFormula(string formula, bool asArray, bool ignoreExternalReference)
    {
      IWorksheet3 sheet = (IWorksheet3) null;
      FeatureBuilder engine;
      if (this.owner is FeatureBuilder)
      {
        engine = this.owner as FeatureBuilder;
        // At workbook scope the current sheet is engine.ei.cw. At sheet scope it is the context's
        // Sheet.
        sheet = engine.ei.cw;
      }
      else
      {
        engine = ((WorkbookContext3) this.owner).s;
        sheet = ((WorkbookContext3) this.owner).Sheet;
      }
      if (formula.StartsWith("=", StringComparison.Ordinal))
      {
        formula = formula.Substring(1);
        ParseState listener = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, asArray, false, false, false, (FormatContext) null, ignoreExternalReference);
        FormulaArrayContext parsed = engine.ParseFormula(formula, listener, sheet.dl as IPackageReader);
        if (parsed == null)
        {
          // The retry flips the requested mode, so an array-first request retries as non-array.
          listener.IsArray = !asArray;
          parsed = engine.ParseFormula(formula, listener, sheet.dl as IPackageReader);
          if (parsed == null)
            throw new InvalidFormulaException(formula);
        }
        foreach (CellReferenceToken reference in parsed.GetNodes<CellReferenceToken>())
        {
          if (reference.n.ipp == null)
            reference.n.ipp = sheet.Name;
        }
        INameCollection workbookNames = this.Engine.ek;
        foreach (NameToken nameToken in parsed.GetNodes<NameToken>())
        {
          // A name token gets the sheet name only if it has none yet and is not a workbook name,
          // its r flag is false, and the sheet's own names contain it.
          if (nameToken.SheetName == null && !workbookNames.Contains(nameToken.Name) && (!nameToken.r && sheet.dl.ek.Contains(nameToken.Name)))
            nameToken.SheetName = sheet.Name;
        }
        formula = engine.WriteFormula(parsed, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
      }
      else
      {
        ParseState listener = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
        FormulaArrayContext parsed = engine.ParseFormula(formula, listener, sheet.dl as IPackageReader);
        formula = parsed == null || parsed.RootNode is CellReferenceToken || parsed.RootNode is NameToken || parsed.RootNode.Arguments.Count > 0 ? "\"" + formula + "\"" : engine.WriteFormula(parsed, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
      }
      return formula;
    }

    /// <summary>
    /// Replaces the Text of an existing name; an unknown name makes this[name] null and the
    /// assignment throws. Unless suppressRefresh is set, Delete clears the caches of the name and
    /// its dependents. Any formula containing "LAMBDA" as a case-insensitive substring also
    /// triggers the cross-sheet clearing.
    /// </summary>
    public void AddHidden(string name, string formula, bool asArray, bool suppressRefresh = false, bool ignoreExternalReference = false)
    {
      try
      {
        this[name].Text = this.ParseFormula(formula, asArray, ignoreExternalReference);
      }
      catch (InvalidFormulaException ex)
      {
        throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
      }
      if (suppressRefresh)
        return;
      this.Delete(name);
      if (formula.IndexOf("LAMBDA", StringComparison.OrdinalIgnoreCase) >= 0)
        this.MarkHidden(name);
    }

    /// <summary>
    /// Parses and caches Value on first use, trying non-array only and throwing a wrapped error if
    /// that parse fails. General format writes relative to the sheet's active cell, so relative
    /// references come out as seen from that cell. Other formats use origin 0,0.
    /// </summary>
    public string GetFormula(string name, bool relativeStyle, OutputFormat format = OutputFormat.General, bool ignoreExternalReference = false)
    {
      IWorksheet3 sheet = (IWorksheet3) null;
      FeatureBuilder engine;
      if (this.owner is FeatureBuilder)
      {
        engine = this.owner as FeatureBuilder;
        sheet = engine.ei.cw;
      }
      else
      {
        engine = ((WorkbookContext3) this.owner).s;
        sheet = ((WorkbookContext3) this.owner).Sheet;
      }
      CellFormat5 entry = this[name];
      if (entry.Value == null)
      {
        try
        {
          ParseState listener = new ParseState(engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, ignoreExternalReference);
          FormulaArrayContext parsed = engine.ParseFormula(entry.Text, listener, sheet.dl as IPackageReader);
          if (parsed == null)
            throw new InvalidFormulaException(entry.Text);
          entry.Value = parsed;
        }
        catch (InvalidFormulaException ex)
        {
          throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
        }
      }
      ParsedFormula options = (ParsedFormula) null;
      options = format == OutputFormat.General ? new ParsedFormula(this.Engine.ei, sheet.ActiveCell.X, sheet.ActiveCell.Y, relativeStyle, OutputFormat.General, (string) null, false, false, false, (FormatContext) null, false) : new ParsedFormula(this.Engine.ei, 0, 0, relativeStyle, format, (string) null, false, false, false, (FormatContext) null, false);
      return engine.WriteFormula(entry.Value as FormulaArrayContext, options);
    }

    /// <summary>
    /// Removes the entry from both containers. Unknown names are ignored.
    /// </summary>
    public void RemoveName(string name)
    {
      if (!this.itemsByName.ContainsKey(name))
        return;
      this.items.Remove(this.itemsByName[name]);
      this.itemsByName.Remove(name);
    }

    /// <summary>
    /// Relies on entry.FontName still matching its dictionary key for the dictionary removal to
    /// take effect.
    /// </summary>
    public void RemoveName(CellFormat5 entry)
    {
      this.items.Remove(entry);
      this.itemsByName.Remove(entry.FontName);
    }

    /// <summary>
    /// Null or empty names return false before the lookup, which also avoids Dictionary's
    /// ArgumentNullException on null.
    /// </summary>
    public bool Contains(string name)
    {
      return !string.IsNullOrEmpty(name) && this.itemsByName.ContainsKey(name);
    }

    public void Clear()
    {
      this.items.Clear();
      this.itemsByName.Clear();
    }

    public CellFormat5 this[int index] => this.items[index];

    /// <summary>
    /// A missing name yields null, but a null name still throws ArgumentNullException from
    /// TryGetValue.
    /// </summary>
    public CellFormat5 this[string name]
    {
      get
      {
        CellFormat5 entry;
        return this.itemsByName.TryGetValue(name, out entry) ? entry : (CellFormat5) null;
      }
    }

    public bool TryGetName(string name, out CellFormat5 entry) => this.itemsByName.TryGetValue(name, out entry);

    public IEnumerator<CellFormat5> GetEnumerator() => this.items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => (IEnumerator) this.items.GetEnumerator();

    /// <summary>
    /// Starts from MemberwiseClone, then builds fresh containers holding Copy() of every entry. If
    /// this collection's owner is source, the clone is owned by target. Otherwise, across
    /// workbooks, a workbook-level owner becomes target.s and any other owner becomes null. Each
    /// copy is reparsed and has references to the source sheet renamed to the target sheet. Across
    /// workbooks, positive n.ipo indexes are remapped. Entries that changed get Text rewritten.
    /// </summary>
    public DefinedNameCollection2 CloneForSheet(WorkbookContext3 source, WorkbookContext3 target)
    {
      DefinedNameCollection2 clone = (DefinedNameCollection2) this.MemberwiseClone();
      bool sameWorkbook = source.s.ei == target.s.ei;
      if (this.owner == source)
        clone.owner = (object) target;
      else if (!sameWorkbook)
      {
        if (this.owner is FeatureBuilder)
          clone.owner = (object) target.s;
        else if (this.owner != source)
          clone.owner = (object) null;
      }
      clone.items = new List<CellFormat5>();
      clone.itemsByName = new Dictionary<string, CellFormat5>((IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
      foreach (CellFormat5 original in this.items)
      {
        CellFormat5 copy = original.Copy();
        clone.items.Add(copy);
        clone.itemsByName.Add(copy.FontName, copy);
      }
      List<CellFormat5> entries = new List<CellFormat5>();
      entries.AddRange((IEnumerable<CellFormat5>) clone.items);
      foreach (CellFormat5 entry in entries)
      {
        ParseState parseState = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
        IPackageReader reader = this.GetPackageReader();
        FormulaArrayContext parsed;
        bool modified;
        try
        {
          // Each copy is reparsed from Text regardless of any existing Value.
          entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          if (entry.Value == null)
          {
            parseState.IsArray = true;
            entry.Value = this.Engine.ParseFormula(entry.Text, parseState, reader);
          }
        }
        catch (InvalidFormulaException ex)
        {
          throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
        }
        parsed = (FormulaArrayContext) entry.Value;
        modified = parsed.RenameReference(source.Sheet.Name, target.Sheet.Name);
        if (!sameWorkbook)
        {
          // Remapped indexes are cached in source.s.ei.de when it exists, so later clones reuse
          // them. Otherwise a throwaway dictionary is used.
          Dictionary<int, int> dictionary = source.s.ei.de ?? new Dictionary<int, int>();
          foreach (CellReferenceToken reference in parsed.GetNodes<CellReferenceToken>())
          {
            if (reference.n.ipo > 0)
            {
              int num;
              if (!dictionary.TryGetValue(reference.n.ipo, out num))
              {
                num = source.s.ei.en(reference.n.ipo, target.s.ei);
                dictionary.Add(reference.n.ipo, num);
              }
              // For example, if index 3 maps to 5 in the target workbook, ipo becomes 5 and the
              // entry counts as modified. An index that maps to itself changes nothing.
              if (reference.n.ipo != num)
              {
                reference.n.ipo = num;
                modified = true;
              }
            }
          }
        }
        if (modified)
        {
          entry.NotifyChanged();
          entry.Text = this.Engine.WriteFormula(entry.Value as FormulaArrayContext, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
        }
      }
      return clone;
    }

    /// <summary>
    /// Walks backwards so removing an item does not shift the indexes still to visit. The entry
    /// named tableName, matched case-sensitively, is removed. Every other entry has its matching
    /// range tokens turned into cell references, and its Text is rewritten even when nothing
    /// changed.
    /// </summary>
    public void Validate(string tableName)
    {
      for (int index = this.items.Count - 1; index >= 0; --index)
      {
        if (this.items[index].FontName.Equals(tableName))
          this.RemoveName(this.items[index]);
        else
        {
          if (this.items[index].Value == null)
          {
            try
            {
              ParseState parseState = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
              IPackageReader reader = this.GetPackageReader();
              this.items[index].Value = this.Engine.ParseFormula(this.items[index].Text, parseState, reader);
              if (this.items[index].Value == null)
              {
                parseState.IsArray = true;
                this.items[index].Value = this.Engine.ParseFormula(this.items[index].Text, parseState, reader);
              }
            }
            catch (InvalidFormulaException ex)
            {
              throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
            }
          }
          FormulaToken root = ((FormulaArrayContext) this.items[index].Value).RootNode;
          ((FormulaArrayContext) this.items[index].Value).RootNode = this.ReplaceNameInTree(tableName, root);
          this.items[index].Text = this.Engine.WriteFormula((FormulaArrayContext) this.items[index].Value, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
        }
      }
    }

    /// <summary>
    /// A leaf SheetRangeToken whose w equals tableName is replaced by a CellReferenceToken that
    /// ei.dy builds from x, y and z, keeping the old source positions. Recursion follows Arguments
    /// only, not ArrayRows. The returned node is stored back into the parent's slot.
    /// </summary>
    public FormulaToken ReplaceNameInTree(string tableName, FormulaToken node)
    {
      if (node == null)
        return (FormulaToken) null;
      int row;
      int column;
      if (node.Arguments.Count <= 0 && node is SheetRangeToken && ((SheetRangeToken) node).w.Equals(tableName))
        return (FormulaToken) new CellReferenceToken(this.Engine.ei.dy(tableName, ((SheetRangeToken) node).x, ((SheetRangeToken) node).y, ((SheetRangeToken) node).z, out row, out column), node.StartPosition, node.EndPosition);
      for (int index = 0; index < node.Arguments.Count; ++index)
        node.Arguments[index] = this.ReplaceNameInTree(tableName, node.Arguments[index]);
      return node;
    }

    /// <summary>
    /// Clears only Extra on every entry; Tag, Value and Text stay.
    /// </summary>
    public void Refresh()
    {
      foreach (CellFormat5 entry in this.items)
        entry.Extra = null;
    }

    /// <summary>
    /// Round-trips the text through the parser into file form, trying plain and then array mode. If
    /// both fail, the input comes back unchanged. There is no "=" handling or sheet qualification
    /// here.
    /// </summary>
    public string Normalize(string formula)
    {
      ParseState listener = new ParseState(this.Engine.ei, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext) null, false);
      IPackageReader reader = this.GetPackageReader();
      FormulaArrayContext parsed = this.Engine.ParseFormula(formula, listener, reader);
      if (parsed == null)
      {
        listener.IsArray = true;
        parsed = this.Engine.ParseFormula(formula, listener, reader);
        if (parsed == null)
          return formula;
      }
      formula = this.Engine.WriteFormula(parsed, new ParsedFormula(this.Engine.ei, 0, 0, false, OutputFormat.File, (string) null, false, false, false, (FormatContext) null, false));
      return formula;
    }
  }
}
