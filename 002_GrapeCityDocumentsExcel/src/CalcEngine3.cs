/*
 * Compiles formulas, resolves defined names, follows cell dependencies and calculates cells on
 * demand for a workbook. Formula text goes through ParseFormula or CompileFormula: functions are
 * bound, SINGLE wrappers are added and LET/LAMBDA local names are marked, and the tree is then
 * registered with the FormulaRegistry. Edits are recorded as dirty ranges on each sheet's
 * SheetCalcCache. FlushPendingChanges pushes them through ApplyDependencyChanges, which widens
 * them to every dependent range and invalidates watches. CalculateCore evaluates one cell at a
 * time on a stack it shares with MarkCalcState and FinishCircularCheck, which hand cycles to
 * RecalculateDirty or to iterative recalculation. Callers must balance the suspend, batch and
 * update-lock counters.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Serves as the CalcProperties hooks the workbook calls when sheets, names and tables change. It
  /// is also the INameProvider that compiled formulas query for sheets, defined names and user
  /// values.
  /// </summary>
  internal class CalcEngine3 : CalcProperties, INameProvider
  {
    /// <summary>
    /// Shared parser: b returns the text that ParseFormula hands back, and a returns the Formula2
    /// tree that CompileFormula binds.
    /// </summary>
    private readonly FormulaCompiler compiler;
    private bool needsRecalc;
    /// <summary>
    /// Created lazily by the Formulas property. While it is null, ShouldRecalc, IsVolatile and
    /// IsForcedRecalc read false, and the ShouldRecalc setter does nothing.
    /// </summary>
    private FormulaRegistry formulas;
    private DefinedNameStore definedNames;
    /// <summary>
    /// Nesting depth of BeginSuspend. Unforced FlushPendingChanges calls do nothing while it is
    /// above zero, and EndSuspend flushes when it drops back to zero.
    /// </summary>
    private int suspendCount;
    private bool calcPaused;
    /// <summary>
    /// Cells currently inside CalculateCore, innermost on top. Cells left here after an abort are
    /// retried by the outermost frame, and MarkCalcState gives every entry a cycle state.
    /// </summary>
    private readonly Stack<CellAddress2> pendingCalcs;
    /// <summary>
    /// Nesting depth of CalculateCore. When it reaches 50, the current chain is aborted.
    /// </summary>
    private int calcDepth;
    /// <summary>
    /// Set when calcDepth reaches 50. It stops evaluation and result storing in every frame until
    /// the outermost frame retries pending cells or the depth returns to zero.
    /// </summary>
    private bool aborted;
    /// <summary>
    /// Written by MarkCalcState and reset to None by FinishCircularCheck.
    /// </summary>
    internal CalcStateFlags CalcStatusFlag;
    private bool calcEnabled;
    /// <summary>
    /// True between BeginCalcPhase and EndCalcPhase. While it is set, finishing the cycle check
    /// moves from the end of CalculateCore to EndCalcPhase.
    /// </summary>
    private bool inCalcPhase;
    /// <summary>
    /// Time of the last RefreshPeriodically pass, used to run that pass at most once a minute.
    /// </summary>
    private DateTime lastRefresh;
    /// <summary>
    /// Batch nesting depth. Caches are cleared when it leaves zero and when it comes back to zero.
    /// </summary>
    private int batchCount;
    /// <summary>
    /// Update-lock nesting depth. BeginUpdateLock sets canCalculate only when this is zero.
    /// </summary>
    private int updateLockCount;
    private bool canCalculate;
    private bool iterationEnabled;
    /// <summary>
    /// When set through IterationEnabled, it takes precedence for reads of IterationEnabled only.
    /// IterationRequested always reads and writes iterationEnabled itself.
    /// </summary>
    private bool? iterationOverride;
    private int maxIterations;
    private double iterationTolerance;
    /// <summary>
    /// Set by CalculateCore during an iteration pass when a value moved by at least
    /// IterationTolerance. RecalculateIteratively clears it before each pass and stops once a pass
    /// leaves it false.
    /// </summary>
    internal bool ValuesChanged;
    /// <summary>
    /// Serial date of the current time, computed once and reused so every formula in a pass sees
    /// the same moment. It is cleared by ClearCachedTimestamp and by ApplyDependencyChanges.
    /// </summary>
    private double? cachedTimestamp;
    /// <summary>
    /// Exposed through SyncRoot. This class never locks on it itself.
    /// </summary>
    private readonly object syncRoot;
    private CalcWorker worker;
    private RangeCursorOptions workbook;
    private string activeSheetName;
    private bool resultPending;
    private bool recalcRunning;
    private bool buildingDependencies;
    private bool iterating;
    private bool forcingCalc;
    private bool held;
    private bool calcDirty;
    private bool requiresRecheck;
    private bool deferred;
    /// <summary>
    /// Static, so it is shared by every engine instance. It keeps CalculateCore from starting a
    /// second workbook-wide ed call while one started there is still running.
    /// </summary>
    private static bool recalculatingAll;

    public bool IsCalculating
    {
      get
      {
        return calcDepth > 0;
      }
    }

    public bool IsAborted
    {
      get
      {
        return aborted;
      }
    }

    public CalcStateFlags CalcStatus
    {
      get
      {
        return CalcStatusFlag;
      }
    }

    public CalcWorker Worker
    {
      get
      {
        // The worker is created on first access here, so CalcTaskScheduler and RegisterWorkItem
        // create it. WorkerThread, IsWorkerRunning and the Start, Stop and SetWorkerEnabled
        // methods never create it; without a worker they give null or false, or do nothing.
        if (worker == null)
          worker = new CalcWorker(this);
        return worker;
      }
    }

    public TaskScheduler CalcTaskScheduler
    {
      get
      {
        return Worker.p;
      }
    }

    public object SyncRoot
    {
      get
      {
        return syncRoot;
      }
    }

    public Thread WorkerThread
    {
      get
      {
        if (worker == null)
          return null;
        return worker.q;
      }
    }

    public bool IsWorkerRunning
    {
      get
      {
        if (worker == null)
          return false;
        return worker.r;
      }
    }

    public void SetWorkerEnabled(bool enabled)
    {
      if (worker != null)
        worker.a(enabled);
    }

    public void StopWorker()
    {
      if (worker != null)
        worker.b();
    }

    public void StartWorker()
    {
      if (worker != null)
        worker.c();
    }

    internal static string DecodeNumericEntity(Match match)
    {
      return char.ConvertFromUtf32(int.Parse(match.Groups[match.Groups.Count - 1].Value));
    }

    /// <summary>
    /// The workbook this engine serves. Sheets (cz), sheet names (cy) and user values (db) are all
    /// read through it, so it must be set before most members are used.
    /// </summary>
    public RangeCursorOptions OperatorNames
    {
      get
      {
        return workbook;
      }

      set
      {
        workbook = value;
      }
    }

    public bool CanCalculate
    {
      get
      {
        return canCalculate || !(updateLockCount > 0);
      }

      set
      {
        canCalculate = value;
      }
    }

    public bool IsDirty
    {
      get
      {
        return ShouldRecalc || IsVolatile;
      }
    }

    public bool IsForcedRecalc
    {
      get
      {
        if (formulas == null)
          return false;
        return formulas.n;
      }
    }

    public bool ShouldRecalc
    {
      get
      {
        if (formulas == null)
          return false;
        return formulas.l;
      }

      set
      {
        if (formulas == null)
          return;
        formulas.l = value;
      }
    }

    public bool IsVolatile
    {
      get
      {
        if (formulas == null)
          return false;
        return formulas.m;
      }
    }

    public bool IsCalcPaused
    {
      get
      {
        return calcPaused;
      }

      set
      {
        // Only a real change does anything. Turning the pause off forces a flush of the edits
        // gathered while paused.
        if (calcPaused != value)
        {
          calcPaused = value;
          if (!calcPaused)
            FlushPendingChanges(true);
        }
      }
    }

    /// <summary>
    /// Returns a LockScope for a using block. Calculate and RecalculateWorkbook wrap their work in
    /// BeginCalcScope(true, false).
    /// </summary>
    public IDisposable BeginCalcScope(bool a, bool b)
    {
      return new LockScope(this, a, b);
    }

    public void RegisterWorkItem(object item)
    {
      // Objects of any other type are ignored without error. A CalcWorkItem also forces the worker
      // to be created.
      CalcWorkItem workItem = item as CalcWorkItem;
      if (workItem != null)
        Worker.Add(workItem);
    }

    public void BeginUpdateLock()
    {
      // canCalculate is set to true only when the outermost lock begins. Nested locks leave its
      // current value.
      if (updateLockCount == 0)
        canCalculate = true;
      ++updateLockCount;
    }

    public void EndUpdateLock()
    {
      --updateLockCount;
    }

    public void BeginBatch()
    {
      BeginUpdateLock();
      // Caches are cleared only on entering the outermost batch, and again in EndBatch when the
      // last batch ends. Work inside a batch therefore starts and finishes with fresh caches.
      if (batchCount == 0)
        ClearSheetCaches();
      ++batchCount;
    }

    public void EndBatch()
    {
      --batchCount;
      // The batch count is clamped at zero, so an unmatched EndBatch still clears caches instead
      // of leaving a negative count. The update lock it releases is not clamped.
      if (batchCount <= 0)
      {
        batchCount = 0;
        ClearSheetCaches();
      }

      EndUpdateLock();
    }

    private void ClearSheetCaches()
    {
      // For each sheet, runs hp and then empties the formula cache of its SheetCalcCache. Used by
      // batches and at the start of RecalculateDirty.
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        sheet.hp();
        ((SheetCalcCache)sheet.dn).ClearFormulaCache();
      }
    }

    public bool IsBatching
    {
      get
      {
        return batchCount > 0;
      }
    }

    public double CurrentTimestamp
    {
      get
      {
        // Stays fixed until ClearCachedTimestamp or ApplyDependencyChanges resets it. Two reads a
        // minute apart inside one pass therefore return the same value.
        if (!cachedTimestamp.HasValue)
          cachedTimestamp = DateConversion.c(DateTime.Now);
        return cachedTimestamp.Value;
      }
    }

    public FormulaRegistry Formulas
    {
      get
      {
        if (formulas == null)
          formulas = new FormulaRegistry(this);
        return formulas;
      }
    }

    public qk SheetNames
    {
      get
      {
        return OperatorNames.cy;
      }
    }

    public oj UserDefinedValues
    {
      get
      {
        return OperatorNames.db;
      }
    }

    public string ActiveSheetName
    {
      get
      {
        return activeSheetName;
      }

      set
      {
        activeSheetName = value;
      }
    }

    public DefinedNames DefinedNames
    {
      get
      {
        if (definedNames == null)
          definedNames = new DefinedNameStore(this);
        return definedNames;
      }
    }

    public bool ResultPending
    {
      get
      {
        return resultPending;
      }

      set
      {
        resultPending = value;
      }
    }

    public bool RecalcRunning
    {
      get
      {
        return recalcRunning;
      }

      set
      {
        recalcRunning = value;
      }
    }

    public bool BuildingDependencies
    {
      get
      {
        return buildingDependencies;
      }

      set
      {
        buildingDependencies = value;
      }
    }

    public bool Iterating
    {
      get
      {
        return iterating;
      }

      set
      {
        iterating = value;
      }
    }

    public bool ForcingCalc
    {
      get
      {
        return forcingCalc;
      }

      set
      {
        forcingCalc = value;
      }
    }

    public bool IterationEnabled
    {
      get
      {
        // A value set through the IterationEnabled setter wins. Before any such set, the flag set
        // through IterationRequested is returned.
        if (iterationOverride.HasValue)
          return iterationOverride.Value;
        return iterationEnabled;
      }

      set
      {
        iterationOverride = value;
      }
    }

    public bool IterationRequested
    {
      get
      {
        return iterationEnabled;
      }

      set
      {
        iterationEnabled = value;
      }
    }

    public int MaxIterations
    {
      get
      {
        return maxIterations;
      }

      set
      {
        maxIterations = value;
      }
    }

    public double IterationTolerance
    {
      get
      {
        return iterationTolerance;
      }

      set
      {
        iterationTolerance = value;
      }
    }

    public bool Held
    {
      get
      {
        return held;
      }

      set
      {
        held = value;
      }
    }

    public bool NeedsRecalc
    {
      get
      {
        // The answer is recomputed only after RequiresRecheck is set, which the constructor does.
        // The scan starts from false and stops at the first sheet that has a non-null DirtyRegions
        // whose l is false, or that has any watch. Between rechecks the cached answer is returned
        // unchanged.
        if (RequiresRecheck)
        {
          RequiresRecheck = false;
          needsRecalc = false;
          foreach (Worksheet2 sheet in OperatorNames.cz)
          {
            SheetCalcCache cache = (SheetCalcCache)sheet.dn;
            IntervalSet<int> dirty = cache.DirtyRegions;
            List<FeatureFormula> watches = cache.Watches;
            if (dirty != null && !dirty.l || watches.Count > 0)
            {
              needsRecalc = true;
              break;
            }
          }
        }

        return needsRecalc;
      }
    }

    public bool IsCalcDirty
    {
      get
      {
        return calcDirty;
      }

      set
      {
        calcDirty = value;
      }
    }

    public bool RequiresRecheck
    {
      get
      {
        return requiresRecheck;
      }

      set
      {
        requiresRecheck = value;
      }
    }

    public bool Deferred
    {
      get
      {
        return deferred;
      }

      set
      {
        deferred = value;
      }
    }

    public bool CalcEnabled
    {
      get
      {
        return calcEnabled;
      }

      set
      {
        if (calcEnabled != value)
        {
          calcEnabled = value;
          // Turning calculation back on calls the workbook's ed. Turning it off only records the
          // flag, after which CalculateCore, RecalculateWorkbook, RecalculateIteratively and
          // FlushPendingChanges return early.
          if (calcEnabled)
            OperatorNames.ed();
        }
      }
    }

    public CalcEngine3()
    {
      compiler = new FormulaCompiler();
      pendingCalcs = new Stack<CellAddress2>();
      calcEnabled = true;
      lastRefresh = DateTime.Now;
      // Iterative defaults: at most 100 passes, stopping early once no value moves by 0.001 or
      // more.
      maxIterations = 100;
      iterationTolerance = 0.001;
      syncRoot = new object();
      // Starts set, so the first read of NeedsRecalc scans the sheets instead of returning the
      // false default.
      RequiresRecheck = true;
      gnh.a();
    }

    public void SetCalcEnabled(bool enabled, bool recalculate)
    {
      if (calcEnabled != enabled)
      {
        calcEnabled = enabled;
        // Unlike the CalcEnabled setter, re-enabling calls ed only when recalculate is true. An
        // unchanged value does nothing at all.
        if (calcEnabled & recalculate)
          OperatorNames.ed();
      }
    }

    public void BeginCalcPhase()
    {
      inCalcPhase = true;
    }

    public void EndCalcPhase()
    {
      // The cycle check finishes here only when no cell calculation is on the stack. Otherwise the
      // outermost CalculateCore finishes it once its depth drops to zero, since inCalcPhase is now
      // false.
      inCalcPhase = false;
      if (pendingCalcs.Count == 0)
        FinishCircularCheck();
    }

    private void FinishCircularCheck()
    {
      // If MarkCalcState recorded Circle during the run, the flag is cleared first so
      // RecalculateDirty starts clean. An Iterative mark triggers no recalculation. Either way the
      // flag ends at None.
      if ((CalcStatusFlag & CalcStateFlags.Circle) != 0)
      {
        CalcStatusFlag = CalcStateFlags.None;
        RecalculateDirty();
      }

      CalcStatusFlag = CalcStateFlags.None;
    }

    public void ClearCachedTimestamp()
    {
      cachedTimestamp = null;
    }

    public void RefreshPeriodically()
    {
      DateTime now = DateTime.Now;
      // Returns unless a full minute has passed since the last pass. A call 59 seconds after the
      // previous one does nothing and leaves lastRefresh unchanged.
      if (now.Subtract(lastRefresh) < new TimeSpan(0, 1, 0))
        return;
      lastRefresh = now;
      // One slot per registered formula (Formulas.o). Each sheet fills the slots through fv before
      // Formulas.f receives the combined array.
      bool[] used = new bool[Formulas.o];
      foreach (Worksheet2 sheet in OperatorNames.dx(true))
        sheet.fv(used);
      Formulas.f(used);
    }

    public string ParseFormula(string formula, CellAddress3 cell, bool decodeEntities, bool trusted, bool validate = false, bool extended = false)
    {
      string original = formula;
      // Named entities and the two-digit numeric forms are replaced first, then five-digit numeric
      // entities through NumericEntityPattern, and FormulaText.g is applied last. The exception
      // message still shows the undecoded original.
      if (decodeEntities)
      {
        formula = UnescapeXmlEntities(formula);
        formula = FormulaText.g(NumericEntityPattern.Replace(formula, DecodeNumericEntity));
      }

      string result;
      ParseOptions2 options = new ParseOptions2(OperatorNames, cell.a, cell.b, FormulaKind.General, true, extended, false, false, null, false);
      // Trusted text without validate is returned as is and never parsed. Trusted text with
      // validate is tried with the options as built, then with e cleared. Untrusted text is tried
      // with e cleared first, and with e set only when validate is true.
      if (trusted)
      {
        if (validate)
        {
          result = compiler.b(formula, options);
          if (result == null)
          {
            options.e = false;
            result = compiler.b(formula, options);
          }
        }
        else
          result = formula;
      }
      else
      {
        options.e = false;
        result = compiler.b(formula, options);
        if (result == null & validate)
        {
          options.e = true;
          result = compiler.b(formula, options);
        }
      }

      // A null from every attempt becomes an InvalidFormulaException carrying the text as it was
      // before decoding.
      if (result == null)
        throw new InvalidFormulaException(original);
      return result;
    }

    public int EvaluateFormula(string formula, CellAddress3 cell, bool decodeEntities, bool trusted, bool validate = false, bool extended = false, FormulaKind kind = FormulaKind.General)
    {
      try
      {
        // Parses the text and registers it with the FormulaRegistry under the given kind,
        // returning the int that Formulas.d gives. A parse failure is rethrown with the one-cell
        // address and the formula text, replacing the inner message.
        return Formulas.d(ParseFormula(formula, cell, decodeEntities, trusted, validate, extended), kind, false);
      }
      catch (InvalidFormulaException)
      {
        throw new InvalidFormulaException($"The formula in {new CellRange(cell.a, cell.b, 1, 1)} is Invalid! [{formula}]");
      }
    }

    internal static string UnescapeXmlEntities(string text)
    {
      // Works in place on a char array with a shrinking logical length, so no intermediate strings
      // are built. An ampersand among the last four characters is never treated as an entity
      // start, and every check below reads only inside the array.
      char[] chars = text.ToCharArray();
      int length = chars.Length;
      // After a replacement the scan resumes after the new character, so decoded text is not
      // decoded again: "&amp;lt;" becomes "&lt;", not "<".
      for (int i = 0; i < length; i++)
      {
        if (chars[i] != '&' || i >= length - 4)
          continue;
        char next = chars[i + 1];
        if (next == 'a')
        {
          next = chars[i + 2];
          if (next == 'p')
          {
            if (i <= length - 6 && chars[i + 3] == 'o' && chars[i + 4] == 's' && chars[i + 5] == ';')
              ReplaceEntity(chars, i, 6, '\'', ref length);
          }
          else if (next == 'm' && i <= length - 5 && chars[i + 3] == 'p' && chars[i + 4] == ';')
            ReplaceEntity(chars, i, 5, '&', ref length);
        }
        else if (next == 'q')
        {
          if (i <= length - 6 && chars[i + 2] == 'u' && chars[i + 3] == 'o' && chars[i + 4] == 't' && chars[i + 5] == ';')
            ReplaceEntity(chars, i, 6, '"', ref length);
        }
        else if (next == 'g')
        {
          if (chars[i + 2] == 't' && chars[i + 3] == ';')
            ReplaceEntity(chars, i, 4, '>', ref length);
        }
        else if (next == 'l' && chars[i + 2] == 't' && chars[i + 3] == ';')
          ReplaceEntity(chars, i, 4, '<', ref length);
        else if (next == '#' && i < length - 5)
        {
          if (chars[i + 2] == '3')
          {
            if (chars[i + 3] == '4' && chars[i + 4] == ';')
              ReplaceEntity(chars, i, 5, '"', ref length);
            else if (chars[i + 3] == '8' && chars[i + 4] == ';')
              ReplaceEntity(chars, i, 5, '&', ref length);
            else if (chars[i + 3] == '9' && chars[i + 4] == ';')
              ReplaceEntity(chars, i, 5, '\'', ref length);
          }
          else if (chars[i + 2] == '6')
          {
            if (chars[i + 3] == '0' && chars[i + 4] == ';')
              ReplaceEntity(chars, i, 5, '<', ref length);
            else if (chars[i + 3] == '2' && chars[i + 4] == ';')
              ReplaceEntity(chars, i, 5, '>', ref length);
          }
        }
      }

      return new string(chars, 0, length);
    }

    private static void ReplaceEntity(char[] chars, int index, int entityLength, char value, ref int length)
    {
      // Writes the character over the '&' and shifts the tail left over the rest of the entity.
      // For "a&amp;b" at index 1 with length 5, 'b' moves to index 2 and length drops from 7 to 3,
      // giving "a&b".
      chars[index] = value;
      Array.Copy(chars, index + entityLength, chars, index + 1, length - index - entityLength);
      length -= entityLength - 1;
    }

    public int GetSheetIndex(string name)
    {
      return SheetNames.i(name, false, false);
    }

    public string GetSheetName(int index)
    {
      return SheetNames.e(index);
    }

    public CellResult GetDefinedNameRef(DefinedName name)
    {
      // Returns a result of kind Error unless the name's resolved tree is a single reference with
      // iwd not above zero, a non-empty iwe and a null iwf. Callers test the kind rather than
      // null.
      CellResult result = default(CellResult);
      result.iwg = CellResultKind.Error;
      if (name == null)
        return result;
      ArrayRef reference = name.q as ArrayRef;
      if (reference == null)
        return result;
      if (reference.n.iwd > 0 || string.IsNullOrEmpty(reference.n.iwe) || reference.n.iwf != null)
        return result;
      return reference.n;
    }

    public object GetUserDefinedValue(int index)
    {
      return UserDefinedValues.b(index);
    }

    public DefinedName FindDefinedName(string key)
    {
      DefinedName name;
      if (!DefinedNames.ls(key, out name))
        return null;
      // Values are resolved lazily. The first lookup of a name whose r is still null compiles and
      // evaluates it through ResolveDefinedName, with this engine as name provider, so compile
      // errors can surface here.
      if (name.r == null)
        ResolveDefinedName(name, this);
      return name;
    }

    public bool HasDefinedName(string key)
    {
      return DefinedNames.lr(key);
    }

    public Formula2 CompileFormula(string formula, ParseOptions2 options, INameProvider names)
    {
      Formula2 result = compiler.a(formula, options);
      if (result != null)
      {
        // Records whether any bound function has hh set. The value ends up in result.u.
        bool flagged = false;
        BindFunctions(result.m, true, ref flagged);
        result.b(options.g);
        // SINGLE wrappers are new call nodes with no function bound, so binding and result.b run
        // again when WrapSingleRoot reports a change. Array-capable nodes may stay unwrapped only
        // in General formulas.
        if (WrapSingleRoot(result, result.o == FormulaKind.General))
        {
          BindFunctions(result.m, true, ref flagged);
          result.b(options.g);
        }

        result.u = flagged;
        // The scope walk runs only when the text mentions LET or LAMBDA, which skips it for most
        // formulas.
        if (FormulaDecoder.aa(formula, "LET", options.p) || FormulaDecoder.aa(formula, "LAMBDA", options.p))
          ResolveLocalNames(result.m, new Stack<Dictionary<string, FormulaReference>>(), result, options);
        // Runs after the scope walk, so its non-resolveAll branch skips names already marked
        // local.
        MarkFutureFunctions(result, options.k, names, options.m);
      }

      return result;
    }

    /// <summary>
    /// Walks the tree with a stack of scopes, one dictionary per enclosing LET or LAMBDA, keyed by
    /// the upper-cased name. A node marked r is treated as a local name by MarkFutureFunctions and
    /// MarkUsedNames.
    /// </summary>
    private void ResolveLocalNames(FormulaReference node, Stack<Dictionary<string, FormulaReference>> scopes, Formula2 formula, ParseOptions2 options)
    {
      NameRef call = node as NameRef;
      if (call != null)
      {
        List<FormulaReference> args = call.p;
        // LET and LAMBDA calls open their own scope and handle their own arguments, so the generic
        // argument pass below does not run for them.
        if (FormulaDecoder.y(call.c))
        {
          ResolveLetNames(args, scopes, formula, options);
          return;
        }

        if (FormulaDecoder.z(call.c))
        {
          ResolveLambdaParams(call, scopes, formula, options);
          return;
        }

        // A call with no bound function whose name matches a visible local is marked local. For
        // example, f(2) inside LET(f, LAMBDA(x, x), f(2)).
        if (call.g == null && LookupLocalName(call.c, scopes, options) != null)
          call.r = true;
        ResolveArguments(call.p, scopes, formula, options);
        return;
      }

      CellRef2 nameNode = node as CellRef2;
      if (nameNode != null)
      {
        // A bare name matching a local is marked. Its q children are then walked in the same
        // scopes.
        if (LookupLocalName(nameNode.d, scopes, options) != null)
          nameNode.r = true;
        if (nameNode.q.Count > 0)
        {
          foreach (FormulaReference child in nameNode.q)
            ResolveLocalNames(child, scopes, formula, options);
        }

        return;
      }

      // Nodes of type ee only pass the walk on to their p children.
      ee array = node as ee;
      if (array != null && array.p != null)
      {
        foreach (FormulaReference child in array.p)
          ResolveLocalNames(child, scopes, formula, options);
      }
    }

    private void ResolveLetNames(IList<FormulaReference> args, Stack<Dictionary<string, FormulaReference>> scopes, Formula2 formula, ParseOptions2 options)
    {
      int count = args.Count;
      // LET takes name/value pairs followed by one result expression, so the count must be odd and
      // at least 3. LET(x, 1, x + 1) has 3 arguments, while LET(x, 1) and LET(x, 1, y, 2) are
      // rejected.
      if (count < 3 || count % 2 == 0)
        throw new InvalidFormulaException("You've entered too few arguments for this function: \"" + new string(formula.l) + "\"");
      Dictionary<string, FormulaReference> scope = new Dictionary<string, FormulaReference>();
      scopes.Push(scope);
      // Each value is walked before its own name is added, so a value sees only the names defined
      // before it. Keys are upper-cased with the culture in options.p, so x and X count as the
      // same name twice.
      for (int i = 0; i < args.Count - 2; i += 2)
      {
        // A name must be a plain CellRef2 without a dot. Anything else makes the whole formula
        // invalid.
        CellRef2 nameNode = args[i] as CellRef2;
        if (nameNode == null)
          throw new InvalidFormulaException(new string(formula.l));
        nameNode.r = true;
        string name = nameNode.d;
        if (name.Contains("."))
          throw new InvalidFormulaException(new string(formula.l));
        FormulaReference value = args[i + 1];
        ResolveLocalNames(value, scopes, formula, options);
        string key = name.ToUpper((CultureInfo)options.p);
        if (scope.ContainsKey(key))
          throw new InvalidFormulaException($"You can't define the same name \"{name}\" twice in formula \"{new string(formula.l)}\"");
        // An omitted value is stored as a MissingArgNode, so later lookups of this name never
        // return null.
        if (value == null)
          value = new MissingArgNode();
        scope.Add(key, value);
      }

      // The result expression is walked with every pair in scope. A bare name there is only marked
      // when it is local.
      FormulaReference last = args[args.Count - 1];
      CellRef2 lastName = last as CellRef2;
      if (lastName != null)
      {
        if (LookupLocalName(lastName.d, scopes, options) != null)
          lastName.r = true;
      }
      else
        ResolveLocalNames(last, scopes, formula, options);
      // Popping restores the caller's scope chain. Siblings of this LET are walked with the same
      // stack.
      scopes.Pop();
    }

    private void ResolveLambdaParams(FormulaReference node, Stack<Dictionary<string, FormulaReference>> scopes, Formula2 formula, ParseOptions2 options)
    {
      List<FormulaReference> args = node.p;
      Dictionary<string, FormulaReference> scope = new Dictionary<string, FormulaReference>();
      scopes.Push(scope);
      bool optionalSeen = false;
      // Every argument except the last names a parameter; the last is the body.
      for (int i = 0; i < args.Count - 1; i++)
      {
        // A parameter parsed as an Area3D2 is rewritten as a CellRef2 when exactly one of w and y
        // is set. The y form also sets h. Areas with both or neither set are invalid.
        if (!(args[i] is CellRef2))
        {
          Area3D2 area = args[i] as Area3D2;
          if (area == null)
            throw new InvalidFormulaException(new string(formula.l));
          CellRef2 parameter;
          if (area.w != null ^ area.y != null)
          {
            if (area.w != null)
              parameter = new CellRef2(area.w, area.m, area.n);
            else
            {
              parameter = new CellRef2(area.y, area.m, area.n);
              parameter.h = true;
            }
          }
          else
            throw new InvalidFormulaException(new string(formula.l));
          args[i] = parameter;
        }

        CellRef2 nameNode = args[i] as CellRef2;
        nameNode.r = true;
        string name = nameNode.d;
        // Once a parameter with h appears, a later parameter without h makes the formula invalid.
        if (nameNode.h)
          optionalSeen = true;
        else if (optionalSeen)
          throw new InvalidFormulaException(new string(formula.l));
        if (name.Contains("."))
          throw new InvalidFormulaException(new string(formula.l));
        FormulaReference value = args[i + 1];
        string key = name.ToUpper((CultureInfo)options.p);
        if (scope.ContainsKey(key))
          throw new InvalidFormulaException($"You can't define the same name \"{name}\" twice in formula \"{new string(formula.l)}\"");
        scope.Add(key, value);
      }

      // The body is walked with all parameters in scope.
      FormulaReference body = args[args.Count - 1];
      CellRef2 bodyName = body as CellRef2;
      if (bodyName != null)
      {
        if (LookupLocalName(bodyName.d, scopes, options) != null)
          bodyName.r = true;
      }
      else
        ResolveLocalNames(body, scopes, formula, options);
      scopes.Pop();
      // After the LAMBDA's own scope is popped, its q children are walked in the enclosing scopes,
      // so they cannot see its parameters.
      if (node.q.Count > 0)
      {
        foreach (FormulaReference child in node.q)
          ResolveLocalNames(child, scopes, formula, options);
      }
    }

    /// <summary>
    /// Bare names that match a local are marked. An Area3D2 whose w is a local name is replaced in
    /// the list by a CellRef2 built from w, m and n. All other arguments are walked recursively.
    /// </summary>
    private void ResolveArguments(IList<FormulaReference> args, Stack<Dictionary<string, FormulaReference>> scopes, Formula2 formula, ParseOptions2 options)
    {
      for (int i = 0; i < args.Count; i++)
      {
        FormulaReference argument = args[i];
        CellRef2 nameNode = argument as CellRef2;
        if (nameNode != null)
        {
          if (LookupLocalName(nameNode.d, scopes, options) != null)
            nameNode.r = true;
        }
        else
        {
          Area3D2 area = argument as Area3D2;
          if (area != null)
          {
            if (LookupLocalName(area.w, scopes, options) != null)
              argument = new CellRef2(area.w, area.m, area.n);
          }
          else
            ResolveLocalNames(argument, scopes, formula, options);
        }

        args[i] = argument;
      }
    }

    /// <summary>
    /// Searches from the innermost scope outward by popping the top dictionary, recursing into the
    /// rest and pushing it back, so the stack is the same on return. If the entry is a local
    /// CellRef2 alias, its name is looked up further out. In LET(a, 1, LET(b, a, b)), looking up b
    /// finds the alias a and returns the outer value 1. An empty name or empty stack gives null.
    /// </summary>
    private static FormulaReference LookupLocalName(string name, Stack<Dictionary<string, FormulaReference>> scopes, ParseOptions2 options)
    {
      if (scopes.Count == 0 || string.IsNullOrEmpty(name))
        return null;
      Dictionary<string, FormulaReference> scope = scopes.Pop();
      FormulaReference result;
      string key = name.ToUpper((CultureInfo)options.p);
      if (scope.ContainsKey(key))
      {
        CellRef2 alias = scope[key] as CellRef2;
        if (alias != null && alias.r)
        {
          FormulaReference outer = LookupLocalName(alias.d, scopes, options);
          if (outer == null)
            result = scope[key];
          else
            result = outer;
        }
        else
          result = scope[key];
      }
      else
        result = LookupLocalName(name, scopes, options);
      scopes.Push(scope);
      return result;
    }

    public void RenameDefinedName(DefinedName name, string oldSheetName, string newSheetName)
    {
      bool changed = false;
      // The tree is compiled on first use, retrying with e set. Any failure is reported as an
      // invalid defined-name formula.
      if (name.p == null)
      {
        ParseOptions2 options = new ParseOptions2(OperatorNames, 0, 0, FormulaKind.DefinedName, false, false, false, false, null, false);
        try
        {
          name.p = CompileFormula(name.m, options, null);
          if (name.p == null)
          {
            options.e = true;
            name.p = CompileFormula(name.m, options, null);
          }

          if (name.p == null)
            throw new InvalidFormulaException(name.m);
        }
        catch (InvalidFormulaException ex)
        {
          throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
        }
      }

      // Only references whose iwd is zero are renamed. iwe and iwf are compared separately, so
      // only the one equal to the old sheet name changes.
      foreach (ArrayRef reference in ((Formula2)name.p).m<ArrayRef>())
      {
        if (reference.n.iwd == 0)
        {
          if (reference.n.iwe == oldSheetName)
          {
            reference.n.iwe = newSheetName;
            changed = true;
          }

          if (reference.n.iwf == oldSheetName)
          {
            reference.n.iwf = newSheetName;
            changed = true;
          }
        }
      }

      // Names qualified by a sheet get the new sheet name when their a is not above zero and their
      // c equals the old name.
      foreach (CellRef2 nameNode in ((Formula2)name.p).m<CellRef2>())
      {
        if (nameNode.a <= 0 && nameNode.c == oldSheetName)
        {
          nameNode.c = newSheetName;
          changed = true;
        }
      }

      // Only a real change runs name.b and rewrites the text m from the edited tree. Names that
      // never mentioned the old sheet keep their text exactly.
      if (changed)
      {
        name.b();
        name.m = SerializeFormula(name.p as Formula2, new WriteContext(OperatorNames, 0, 0, false, TextSourceKind.File, null, false, false, false, null, false));
      }
    }

    /// <summary>
    /// Wraps nodes marked s in SINGLE calls, first below the root through WrapSingleNodes and then
    /// the root itself. With allowArrays true, nodes with t set are left alone. s is cleared on
    /// each wrapped node so it is wrapped only once.
    /// </summary>
    private static bool WrapSingleRoot(Formula2 formula, bool allowArrays)
    {
      bool changed = WrapSingleNodes(formula.m, allowArrays);
      if (formula.m != null && formula.m.s)
      {
        if (!allowArrays || !formula.m.t)
        {
          NameRef single = new NameRef(0, 0, 0, "SINGLE");
          single.p.Add(formula.m);
          formula.m.s = false;
          formula.m = single;
          changed = true;
        }
      }

      return changed;
    }

    /// <summary>
    /// After replacing a child, the walk still recurses into the original child, so its own
    /// children are checked too. With an s child at p[1], p[1] becomes SINGLE(child) and the walk
    /// continues inside child.
    /// </summary>
    private static bool WrapSingleNodes(FormulaReference node, bool allowArrays)
    {
      if (node == null)
        return false;
      bool changed = false;
      for (int i = 0; i < node.p.Count; i++)
      {
        FormulaReference child = node.p[i];
        if (child != null && child.s)
        {
          if (!allowArrays || !child.t)
          {
            NameRef single = new NameRef(0, 0, 0, "SINGLE");
            single.p.Add(child);
            node.p[i] = single;
            child.s = false;
            changed = true;
          }
        }

        if (WrapSingleNodes(child, allowArrays))
          changed = true;
      }

      return changed;
    }

    /// <summary>
    /// Binds call nodes to function invokers in pre-order, fills defaults for omitted arguments,
    /// and computes each call's result type after its children. plusContext is true at the root and
    /// survives only through chains of Add and Sub. In 1+2-3 both operators bind to ADDPLUS or
    /// SUBPLUS, while the + inside SUM(1+2) gets ADD1 because SUM resets the context.
    /// </summary>
    private void BindFunctions(FormulaReference node, bool plusContext, ref bool flagged)
    {
      if (node == null)
        return;
      bool keepContext = false;
      NameRef call = node as NameRef;
      if (call != null)
      {
        IFunctionInvoker function = null;
        if (call.i)
        {
          if (call.a == ej.Add)
          {
            // An Add with exactly two arguments whose first is null binds to ADD2 in any context.
            if (call.p.Count == 2 && call.p[0] == null)
              function = gnh.ude["ADD2"][0];
            else if (plusContext)
              function = gnh.ude["ADDPLUS"][0];
            else
              function = gnh.ude["ADD1"][0];
          }
          else if (call.a == ej.Sub & plusContext)
            function = gnh.ude["SUBPLUS"][0];
          else
          {
            string key = ek.a(call.a).ToUpperInvariant();
            // Other operators are looked up by their upper-cased operator text and narrowed by
            // SelectOverload.
            function = SelectOverload(node, gnh.ude[key]);
          }

          if (plusContext && (call.a == ej.Add || call.a == ej.Sub))
            keepContext = true;
        }
        else
        {
          string key = call.c.ToUpperInvariant();
          // Named calls bind only when b is zero and the upper-cased name is in the table.
          // Otherwise, or when SelectOverload returns null, g stays null and the call stays
          // unbound.
          if (call.b == 0 && gnh.udd.ContainsKey(key))
            function = SelectOverload(node, gnh.udd[key]);
        }

        if (function != null)
        {
          call.g = function;
          // The stored name is upper-cased only once a function has been bound.
          if (call.c != null)
            call.c = call.c.ToUpperInvariant();
          if (function.hh)
            flagged = true;
          call.bh = ValueKindMapper.a(function.gw);
          call.e = function.gx;
          call.d = function.gy;
          call.f = function.gz;
          // A call with q children is accepted only when its bh is Value. Any other kind makes the
          // formula invalid.
          if (call.q.Count > 0 && call.bh != ValueTypes.Value)
            throw new InvalidFormulaException("There's a problem with this formula.");
          for (int i = 0; i < call.p.Count; i++)
          {
            FormulaReference argument = call.p[i];
            ArgSpec spec = function.oe(i);
            ValueTypes expected;
            if (spec != null)
              expected = ValueKindMapper.a(spec.e);
            else
              expected = ValueTypes.None;
            // An omitted argument becomes a literal of the slot's expected kind, using the ArgSpec
            // default f when there is one. A Number slot with default 5 gets NumberNode 5, a Text
            // slot without a default gets a null TextNode, and Element or Value slots get
            // MissingArgNode. Any other kind throws, including None when no ArgSpec exists.
            // Inserted nodes are flagged o.
            if (argument == null)
            {
              switch (expected)
              {
                case ValueTypes.Number:
                  argument = new NumberNode(0, 0, spec != null && spec.f != null ? (double)spec.f : 0d);
                  break;
                case ValueTypes.Text:
                  argument = new TextNode(0, 0, spec != null && spec.f != null ? (string)spec.f : null);
                  break;
                case ValueTypes.Logical:
                  argument = new LogicalNode(0, 0, spec != null && spec.f != null && (bool)spec.f);
                  break;
                case ValueTypes.Element:
                  argument = new MissingArgNode();
                  break;
                case ValueTypes.Value:
                  argument = new MissingArgNode();
                  break;
              }

              if (argument == null)
                throw new InvalidFormulaException("expectedType doesn't match");
              argument.o = true;
              call.p[i] = argument;
            }

            // Every argument records its slot's expected kind in bi, whether it was supplied or
            // filled in.
            argument.bi = expected;
          }
        }
      }

      if (!keepContext)
        plusContext = false;
      foreach (FormulaReference child in node.p)
        BindFunctions(child, plusContext, ref flagged);
      foreach (FormulaReference child in node.q)
        BindFunctions(child, plusContext, ref flagged);

      // Runs after the children are bound, so their bh values are final. The invoker's oi maps the
      // argument types, with null arguments counted as None, to the call's result type.
      if (call != null && call.g != null)
      {
        List<ArgType> types = new List<ArgType>();
        foreach (FormulaReference argument in call.p)
        {
          if (argument == null)
            types.Add(ArgType.None);
          else
            types.Add((ArgType)argument.bh);
        }

        call.bh = (ValueTypes)call.g.oi(types.ToArray());
      }
    }

    /// <summary>
    /// Sets f, and sometimes g, on bare name nodes that name table functions. The 7-character
    /// _xleta. prefix is stripped and sets f. With resolveAll, a table name gets g and f when some
    /// overload has hg. Otherwise only non-local names are checked; any that resolve as a workbook
    /// or sheet name, or are LAMBDA or LET, are skipped. The remaining table names get f, plus g
    /// when an overload has hg.
    /// </summary>
    private static void MarkFutureFunctions(Formula2 formula, RangeCursorOptions book, INameProvider names, bool resolveAll)
    {
      foreach (CellRef2 node in formula.m<CellRef2>())
      {
        string name = node.d;
        if (name.StartsWith("_xleta."))
        {
          name = name.Substring(7);
          node.d = name;
          node.f = true;
        }
        else if (resolveAll)
        {
          IList<IFunctionInvoker> functions;
          if (gnh.udd.TryGetValue(name.ToUpperInvariant(), out functions))
          {
            foreach (IFunctionInvoker function in functions)
            {
              if (function.hg)
              {
                node.g = true;
                break;
              }
            }

            if (node.g)
              node.f = true;
          }
        }
        else if (!node.r)
        {
          // Each of these checks ends the work on this node, so a user-defined name that matches a
          // function name is never marked.
          if (!string.IsNullOrEmpty(node.b) && book != null && book.ek(book.em(node.b), node.c, node.d))
            continue;
          if (node.a > 0 && book != null && book.ek(node.a, node.c, node.d))
            continue;
          if (!string.IsNullOrEmpty(node.c))
          {
            Worksheet2 sheet = book.cz[node.c];
            if (sheet != null && (sheet.dn as SheetCalcCache).HasName(name))
              continue;
          }

          if (names != null && names.HasDefinedName(name))
            continue;
          if (book != null && book.da.DefinedNames.lr(name))
            continue;
          IList<IFunctionInvoker> candidates;
          if (!FormulaDecoder.z(name) && !FormulaDecoder.y(name) && gnh.udd.TryGetValue(name.ToUpperInvariant(), out candidates))
          {
            foreach (IFunctionInvoker function in candidates)
            {
              if (function.hg)
              {
                node.g = true;
                break;
              }
            }

            node.f = true;
          }
        }
      }
    }

    /// <summary>
    /// Sheet-level names are searched sheet by sheet first, then workbook-level names. The answer
    /// is whether the stored text contains LAMBDA in any letter case.
    /// </summary>
    private bool IsLambdaName(string name)
    {
      DefinedName definedName = null;
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        if (sheet.dn.Names.lr(name))
        {
          definedName = sheet.dn.Names[name];
          break;
        }
      }

      if (definedName == null && DefinedNames.lr(name))
        definedName = DefinedNames[name];
      if (definedName == null)
        return false;
      return definedName.m.ToUpperInvariant().Contains("LAMBDA");
    }

    /// <summary>
    /// A single candidate is returned without any argument-count check. Otherwise three passes take
    /// the first candidate whose hd..he range admits the argument count. Pass one needs every
    /// supplied argument's bh to equal its ArgSpec kind. Pass two lets Element, Value and
    /// missing-ArgSpec slots accept anything. Pass three needs only the count. Null arguments are
    /// ignored in the type tests, and no fit returns null.
    /// </summary>
    private IFunctionInvoker SelectOverload(FormulaReference node, IList<IFunctionInvoker> candidates)
    {
      if (candidates.Count <= 1)
        return Accept(node, candidates[0]);

      for (int i = 0; i < candidates.Count; i++)
      {
        if (node.p.Count < candidates[i].hd || node.p.Count > candidates[i].he)
          continue;
        bool matched = true;
        for (int k = 0; k < node.p.Count; k++)
        {
          ArgSpec spec = candidates[i].oe(k);
          if (node.p[k] != null)
          {
            if (spec == null || ValueKindMapper.a(spec.e) != node.p[k].bh)
            {
              matched = false;
              break;
            }
          }
        }

        if (matched)
          return Accept(node, candidates[i]);
      }

      for (int i = 0; i < candidates.Count; i++)
      {
        if (node.p.Count < candidates[i].hd || node.p.Count > candidates[i].he)
          continue;
        bool matched = true;
        for (int k = 0; k < node.p.Count; k++)
        {
          ArgSpec spec = candidates[i].oe(k);
          if (spec != null && spec.e != ArgType.Element && spec.e != ArgType.Value && node.p[k] != null && ValueKindMapper.a(spec.e) != node.p[k].bh)
          {
            matched = false;
            break;
          }
        }

        if (matched)
          return Accept(node, candidates[i]);
      }

      for (int i = 0; i < candidates.Count; i++)
      {
        if (node.p.Count >= candidates[i].hd && node.p.Count <= candidates[i].he)
          return Accept(node, candidates[i]);
      }

      return null;
    }

    private IFunctionInvoker Accept(FormulaReference node, IFunctionInvoker candidate)
    {
      // A candidate with hg set is refused when a defined name with the same upper-cased text
      // holds a LAMBDA. The user's name wins, and the call stays unbound.
      if (candidate.hg && IsLambdaName(((NameRef)node).c.ToUpperInvariant()))
        return null;
      return candidate;
    }

    public string SerializeFormula(Formula2 formula, WriteContext context)
    {
      return FormulaCompiler.c(formula, context);
    }

    public static void WriteFormula(ValueWriter writer, Formula2 formula, WriteContext context)
    {
      FormulaCompiler.d(writer, formula, context);
    }

    private bool TryGetLiteralValue(Formula2 formula, bool checkReferenceError, out object value)
    {
      value = null;
      // Only a root with no children can be a literal.
      if (formula.m.p.Count != 0)
        return false;
      CalcResultCell result = new CalcResultCell(null, true);
      if (formula.m is NumberNode)
      {
        result.qw(((NumberNode)formula.m).a);
        value = result;
        return true;
      }

      if (formula.m is TextNode)
      {
        result.qx(((TextNode)formula.m).a);
        value = result;
        return true;
      }

      if (formula.m is LogicalNode)
      {
        result.qy(((LogicalNode)formula.m).a);
        value = result;
        return true;
      }

      if (formula.m is ErrorNode)
      {
        result.qz(((ErrorNode)formula.m).a);
        value = result;
        return true;
      }

      ArrayRef reference = formula.m as ArrayRef;
      if (reference != null)
      {
        // A lone reference becomes the workbook's eb result, or CalcError.Ref when
        // checkReferenceError is set and the reference's ab is true.
        if (checkReferenceError && reference.n.ab)
        {
          result.qz(CalcError.Ref);
          value = result;
          return true;
        }

        value = OperatorNames.eb(reference.n, false);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the references of a formula made only of references joined by the Union operator;
    /// A1,B2:C3 gives two entries. Any other operator, function call or literal makes it return
    /// null.
    /// </summary>
    private static List<CellResult> GetUnionReferences(Formula2 formula)
    {
      List<CellResult> references = new List<CellResult>();
      foreach (FormulaReference node in formula.m<FormulaReference>())
      {
        NameRef call = node as NameRef;
        if (call != null && call.a != default(ej))
        {
          if (call.a == ej.Union)
            continue;
          return null;
        }

        ArrayRef reference = node as ArrayRef;
        if (reference == null)
          return null;
        references.Add(reference.n);
      }

      return references;
    }

    /// <summary>
    /// Compiles text as a defined-name formula at the given row and column. It returns, in order of
    /// preference, a literal value, a reference result holding the union's references, or a
    /// NameTarget with no name provider. A null compile gives null, and errors are rethrown
    /// wrapped.
    /// </summary>
    public object EvaluateNameValue(string formula, int row = 0, int column = 0)
    {
      Formula2 parsed;
      try
      {
        ParseOptions2 options = new ParseOptions2(OperatorNames, row, column, FormulaKind.DefinedName, false, false, false, false, null, false);
        parsed = CompileFormula(formula, options, null);
      }
      catch (InvalidFormulaException ex)
      {
        throw new InvalidFormulaException("The formula is invalid! [" + ex.Message + "]");
      }

      if (parsed == null)
        return null;
      object value;
      if (TryGetLiteralValue(parsed, false, out value))
        return value;
      List<CellResult> references = GetUnionReferences(parsed);
      if (references != null && references.Count > 0)
        return new CalcResultCell(null, true) { jc = references };
      return new NameTarget(formula, parsed, OperatorNames, (INameProvider)null, FormulaKind.DefinedName);
    }

    /// <summary>
    /// Fills q with the tree root and r with the name's value. An existing tree p is used through
    /// o(); otherwise m is compiled, retrying with e set, and p receives parsed.o(). Empty text
    /// leaves r unset, so FindDefinedName tries again on the next lookup. Unlike EvaluateNameValue,
    /// a lone reference with ab set yields CalcError.Ref.
    /// </summary>
    public void ResolveDefinedName(DefinedName name, INameProvider names)
    {
      Formula2 parsed = null;
      if (name.p != null)
        parsed = ((Formula2)name.p).o();
      else
      {
        if (string.IsNullOrEmpty(name.m))
          return;
        ParseOptions2 options = new ParseOptions2(OperatorNames, 0, 0, FormulaKind.DefinedName, false, false, false, false, null, false);
        try
        {
          parsed = CompileFormula(name.m, options, null);
          if (parsed == null)
          {
            options.e = true;
            parsed = CompileFormula(name.m, options, null);
          }

          if (parsed == null)
            throw new InvalidFormulaException(name.m);
        }
        catch (InvalidFormulaException ex)
        {
          throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
        }

        name.p = parsed.o();
      }

      name.q = parsed.m;
      object value;
      if (TryGetLiteralValue(parsed, true, out value))
      {
        name.r = value;
        return;
      }

      List<CellResult> references = GetUnionReferences(parsed);
      if (references != null && references.Count > 0)
      {
        CalcResultCell result = new CalcResultCell(null, true);
        result.jc = references;
        name.r = result;
        return;
      }

      name.r = new NameTarget(name.m, parsed, OperatorNames, names, FormulaKind.DefinedName);
    }

    /// <summary>
    /// Succeeds only when the whole formula is one reference. A reference without a sheet takes
    /// sheetName, which may itself be null; any other formula returns null.
    /// </summary>
    public CalcReferenceResult ParseReferenceOnly(string formula, string sheetName = null)
    {
      Formula2 parsed;
      try
      {
        ParseOptions2 options = new ParseOptions2(OperatorNames, 0, 0, FormulaKind.General, false, true, false, false, null, false);
        parsed = CompileFormula(formula, options, null);
      }
      catch (InvalidFormulaException ex)
      {
        throw new InvalidFormulaException("The formula is invalid! [" + ex.Message + "]");
      }

      if (parsed == null)
        return null;
      if (parsed.m.p.Count == 0 && parsed.m is ArrayRef)
      {
        CalcResultCell result = new CalcResultCell(null, true);
        CellResult reference = ((ArrayRef)parsed.m).n;
        if (reference.iwe == null)
          reference.iwe = sheetName;
        result.jc = new CellResult[] { reference };
        return result;
      }

      return null;
    }

    /// <summary>
    /// Each sheet gets its own SheetCalcCache. The rest of this class casts sheet.dn back to that
    /// type, so the two must stay in step.
    /// </summary>
    CalcContext CalcProperties.fc(Worksheet2 sheet)
    {
      return new SheetCalcCache(sheet);
    }

    ICellFormulaFactory CalcProperties.fg(CellFormulaSource source)
    {
      return new CellFormulaBinding(OperatorNames, source);
    }

    /// <summary>
    /// Forwards to the registry, then to workbook-level names, then to each sheet's names. Compile
    /// errors from the names are rewrapped as invalid defined-name errors, and sheets updated
    /// before a failure stay updated.
    /// </summary>
    void CalcProperties.fm(int index, string name)
    {
      Formulas.q(index, name);
      try
      {
        DefinedNames.lw(index);
        foreach (Worksheet2 sheet in OperatorNames.cz)
          sheet.dn.Names.lw(index);
      }
      catch (InvalidFormulaException ex)
      {
        throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
      }
    }

    /// <summary>
    /// Same order as fm: registry, then workbook-level names, then each sheet's names.
    /// </summary>
    void CalcProperties.fn(string name, int index)
    {
      Formulas.r(name, index);
      try
      {
        DefinedNames.lx(name, index);
        foreach (Worksheet2 sheet in OperatorNames.cz)
          sheet.dn.Names.lx(name, index);
      }
      catch (InvalidFormulaException ex)
      {
        throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
      }
    }

    /// <summary>
    /// Does nothing when the names are equal or oldName is null. The registry returns the formulas
    /// affected by the rename. After each sheet's names are updated, and only if that set is not
    /// empty, every watch that has dependencies or whose formula is in the set raises Changed.
    /// </summary>
    void CalcProperties.fo(string oldName, string newName)
    {
      if (oldName == newName)
        return;
      if (oldName != null)
      {
        HashSet<FormulaBase> affected = Formulas.s(oldName, newName);
        try
        {
          DefinedNames.ly(oldName, newName);
        }
        catch (InvalidFormulaException ex)
        {
          throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
        }

        foreach (Worksheet2 sheet in OperatorNames.cz)
        {
          try
          {
            sheet.dn.Names.ly(oldName, newName);
          }
          catch (InvalidFormulaException ex)
          {
            throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
          }

          if (affected.Count > 0)
          {
            foreach (FeatureFormula watch in ((SheetCalcCache)sheet.dn).Watches)
            {
              if (watch.HasDependencies || affected.Contains(watch.Formula))
                watch.RaiseChanged();
            }
          }
        }
      }
    }

    void CalcProperties.hh(string oldName, string newName, Worksheet2 oldSheet, Worksheet2 newSheet)
    {
      Formulas.t(oldName, newName, oldSheet, newSheet);
    }

    /// <summary>
    /// Same pattern as fo without watch notification. Equal names and a null oldName are ignored.
    /// </summary>
    void CalcProperties.fp(string oldName, string newName)
    {
      if (oldName == newName)
        return;
      if (oldName != null)
      {
        Formulas.v(oldName, newName);
        try
        {
          DefinedNames.lz(oldName, newName);
          foreach (Worksheet2 sheet in OperatorNames.cz)
            sheet.dn.Names.lz(oldName, newName);
        }
        catch (InvalidFormulaException ex)
        {
          throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
        }
      }
    }

    /// <summary>
    /// Needs both a table name and an old name. The rename goes to the registry, the workbook-level
    /// names and every sheet's names.
    /// </summary>
    void CalcProperties.fq(string tableName, string oldName, string newName)
    {
      if (oldName == newName)
        return;
      if (tableName != null && oldName != null)
      {
        Formulas.w(tableName, oldName, newName);
        try
        {
          DefinedNames.ma(tableName, oldName, newName);
          foreach (Worksheet2 sheet in OperatorNames.cz)
            sheet.dn.Names.ma(tableName, oldName, newName);
        }
        catch (InvalidFormulaException ex)
        {
          throw new InvalidFormulaException("The formula in defined names is invalid! [" + ex.Message + "]");
        }
      }
    }

    void CalcProperties.fx(string name)
    {
      if (name != null)
        Formulas.x(name);
    }

    public void OnSheetRemoved(string name)
    {
      if (name != null)
        Formulas.y(name);
    }

    bool CalcProperties.gd(object formula)
    {
      FormulaTarget target = formula as FormulaTarget;
      return target != null && target.x;
    }

    /// <summary>
    /// Entries with gb set, and objects that are not FormulaBase, give an empty sequence rather
    /// than null.
    /// </summary>
    IEnumerable<CellResult> CalcProperties.gf(object formula)
    {
      FormulaBase entry = formula as FormulaBase;
      if (entry != null && !entry.gb)
        return entry.ft;
      return Array.Empty<CellResult>();
    }

    /// <summary>
    /// Yields one NameRefInfo per bare name node in tree order, keeping duplicates. b gets the name
    /// and a gets its sheet qualifier.
    /// </summary>
    IEnumerable<NameRefInfo> CalcProperties.gg(object formula)
    {
      FormulaTarget target = formula as FormulaTarget;
      if (target == null)
        yield break;
      foreach (CellRef2 node in target.t.m<CellRef2>())
      {
        NameRefInfo info = new NameRefInfo();
        info.b = node.d;
        info.a = node.c;
        yield return info;
      }
    }

    /// <summary>
    /// Recognises only a root that is exactly SUBTOTAL with two arguments: a number literal and an
    /// Area3D2 naming this table and column, with z null and x zero. The number is truncated, so
    /// 109 gives 109 and 9.7 gives 9. Anything else gives -1.
    /// </summary>
    int CalcProperties.ge(int index, string tableName, string columnName)
    {
      FormulaTarget formula = Formulas.b(index) as FormulaTarget;
      if (formula == null)
        return -1;
      NameRef call = formula.t.m as NameRef;
      if (call != null && string.Equals(call.c, "SUBTOTAL", StringComparison.OrdinalIgnoreCase) && call.p.Count == 2)
      {
        NumberNode function = call.p[0] as NumberNode;
        Area3D2 reference = call.p[1] as Area3D2;
        if (function != null && reference != null && reference.w == tableName && reference.y == columnName && reference.z == null && (int)reference.x == 0)
          return Convert.ToInt32(Math.Truncate(function.a));
      }

      return -1;
    }

    /// <summary>
    /// Drops every nested suspension at once and forces a flush, however many BeginSuspend calls
    /// are outstanding.
    /// </summary>
    public void ResetSuspend()
    {
      suspendCount = 0;
      FlushPendingChanges(true);
    }

    public void BeginSuspend()
    {
      ++suspendCount;
    }

    public void EndSuspend()
    {
      // Calls at zero are ignored. Only the call that brings the count back to zero flushes.
      if (suspendCount > 0)
      {
        --suspendCount;
        if (suspendCount == 0)
          FlushPendingChanges(true);
      }
    }

    public void FlushPendingChanges(bool force = true)
    {
      // Nothing happens when calculation is disabled or nothing was marked dirty. An unforced call
      // also waits while suspended or paused. The dirty flag is cleared before the work, so edits
      // recorded during ApplyDependencyChanges set it again for the next flush.
      if (!CalcEnabled || !IsCalcDirty || !force && (suspendCount > 0 || calcPaused))
        return;
      IsCalcDirty = false;
      Dictionary<Worksheet2, CellRange3> dirty = new Dictionary<Worksheet2, CellRange3>();
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        CellRange3 ranges = null;
        SheetCalcCache cache = (SheetCalcCache)sheet.dn;
        // Each sheet's dirtyRanges and its own dq (when dq.j is false) are merged into one set,
        // and both sources are cleared so the same edit is not pushed twice.
        if (cache.dirtyRanges != null)
        {
          ranges = cache.dirtyRanges;
          cache.dirtyRanges = null;
        }

        if (sheet.dq != null && !sheet.dq.j)
        {
          if (ranges != null)
            ranges.n(sheet.dq);
          else
            ranges = sheet.dq;
          sheet.dq = null;
        }

        if (ranges != null)
          dirty.Add(sheet, ranges);
      }

      // recalcRanges are gathered separately and passed as the dynamicChanged argument.
      Dictionary<Worksheet2, CellRange3> recalc = new Dictionary<Worksheet2, CellRange3>();
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        SheetCalcCache cache = (SheetCalcCache)sheet.dn;
        if (cache.recalcRanges != null)
        {
          recalc.Add(sheet, cache.recalcRanges);
          cache.recalcRanges = null;
        }
      }

      // When no sheet recorded anything, no dependency work runs at all.
      if (dirty.Count > 0 || recalc.Count > 0)
        ApplyDependencyChanges(dirty, recalc, false, false);
    }

    /// <summary>
    /// For every sheet and every given formula index, marks that index's shared-formula area dirty
    /// and clears the cache of a dynamic formula with that index. It then clears each sheet's
    /// dependents and runs an unforced flush, which still waits while suspended or paused.
    /// </summary>
    public void InvalidateCells(IEnumerable<int> indexes)
    {
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        SheetCalcCache cache = sheet.dn as SheetCalcCache;
        foreach (int index in indexes)
        {
          if (cache.SharedFormulas.ContainsKey(index))
            cache.MarkDirty(cache.SharedFormulas[index].Area, false);
          if (cache.dynamicFormulaMap != null && cache.dynamicFormulaMap.ContainsKey(index))
            cache.dynamicFormulaMap[index].ClearCache();
        }
      }

      foreach (Worksheet2 sheet in OperatorNames.cz)
        ((SheetCalcCache)sheet.dn).ClearDependents();
      FlushPendingChanges(false);
    }

    /// <summary>
    /// Breadth-first over sheets. Each round takes the ranges reached so far, adjusts them against
    /// the sheet's dr groups, and collects per target sheet what BuildResults gives for the dynamic
    /// formulas whose AllCells combine with them to a set whose j is false. With recursive false,
    /// the first round's findings are returned.
    /// </summary>
    public IDictionary<Worksheet2, CellRange3> CollectDependents(Worksheet2 sheet, CellRange3 ranges, bool recursive)
    {
      Dictionary<Worksheet2, CellRange3> result = new Dictionary<Worksheet2, CellRange3>();
      Dictionary<Worksheet2, CellRange3> current = new Dictionary<Worksheet2, CellRange3>();
      Dictionary<Worksheet2, CellRange3> found = new Dictionary<Worksheet2, CellRange3>();
      current.Add(sheet, ranges);
      while (current.Count > 0)
      {
        foreach (KeyValuePair<Worksheet2, CellRange3> pair in current)
        {
          CellRange3 area = pair.Value.aa();
          Worksheet2 owner = pair.Key;
          SheetCalcCache cache = owner.dn as SheetCalcCache;
          foreach (KeyValuePair<int, List<CellRange>> group in owner.dr)
          {
            foreach (CellRange range in group.Value)
            {
              if (area.r(range))
              {
                area.u(range);
                area.o(new CellRange(range.g, range.h, 1, 1));
              }
            }
          }

          foreach (RangeCollector collector in cache.DynamicFormulas.Values)
          {
            if (collector.Target == null)
              continue;
            CellRange3 overlap = collector.AllCells.aa();
            overlap.p(area);
            if (overlap.j)
              continue;
            foreach (DependencyEntry entry in collector.BuildResults(overlap))
            {
              CellRange3 targetRanges = null;
              if (!found.TryGetValue(entry.jsu as Worksheet2, out targetRanges))
              {
                targetRanges = new CellRange3();
                found.Add(entry.jsu as Worksheet2, targetRanges);
              }

              targetRanges.n(entry.b);
            }
          }
        }

        if (!recursive)
        {
          result = found;
          break;
        }

        // For the next round, each found set has v applied with the ranges already in result. Only
        // sets whose j is still false seed the next round and are merged into result, so the loop
        // ends when a round adds nothing.
        current.Clear();
        foreach (KeyValuePair<Worksheet2, CellRange3> pair in found)
        {
          CellRange3 known = null;
          if (result.TryGetValue(pair.Key, out known))
            pair.Value.v(known);
          if (!pair.Value.j)
            current.Add(pair.Key, pair.Value);
        }

        foreach (KeyValuePair<Worksheet2, CellRange3> pair in current)
        {
          CellRange3 known = null;
          if (!result.TryGetValue(pair.Key, out known))
          {
            known = new CellRange3();
            result.Add(pair.Key, known);
          }

          known.n(pair.Value);
        }

        found.Clear();
      }

      return result;
    }

    /// <summary>
    /// Returns true as soon as the registered formula has a reference with iwd above zero, a name
    /// with a above zero, or a call with b above zero. It also returns true for a name whose
    /// definition (sheet-level first, then workbook-level) passes HasExternalReferences. An index
    /// that is not a FormulaTarget gives false.
    /// </summary>
    public bool HasOutsideReferences(Worksheet2 sheet, int index)
    {
      FormulaTarget formula = Formulas.b(index) as FormulaTarget;
      if (formula == null)
        return false;
      foreach (FormulaReference node in formula.t.m<FormulaReference>())
      {
        ArrayRef reference = node as ArrayRef;
        if (reference != null)
        {
          if (reference.n.iwd <= 0)
            continue;
          return true;
        }

        CellRef2 nameNode = node as CellRef2;
        if (nameNode != null)
        {
          if (nameNode.a > 0)
            return true;
          Worksheet2 owner = sheet;
          if (!string.IsNullOrEmpty(nameNode.c))
            owner = sheet.Workbook.cz[nameNode.c];
          DefinedName definedName = owner.dn.FindName(nameNode.d);
          if (definedName == null)
            definedName = sheet.Workbook.da.FindDefinedName(nameNode.d);
          if (!HasExternalReferences(owner, owner.Workbook, definedName))
            continue;
          return true;
        }

        NameRef call = node as NameRef;
        if (call != null && call.b > 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Checks the name's tree q for references with iwd above zero or names with a above zero, then
    /// its value r. A reference result is scanned for cells with iwd above zero. A NameTarget's
    /// results are scanned the same way, and its nested names are followed through this method.
    /// </summary>
    private static bool HasExternalReferences(Worksheet2 sheet, RangeCursorOptions book, DefinedName name)
    {
      if (name == null)
        return false;
      if (book == null && sheet != null)
        book = sheet.Workbook;
      FormulaReference root = name.q as FormulaReference;
      if (root != null)
      {
        foreach (FormulaReference node in Formula2.n<FormulaReference>(root))
        {
          ArrayRef reference = node as ArrayRef;
          if (reference != null)
          {
            if (reference.n.iwd <= 0)
              continue;
            return true;
          }

          CellRef2 nameNode = node as CellRef2;
          if (nameNode != null && nameNode.a > 0)
            return true;
        }
      }

      CalcReferenceResult value = name.r as CalcReferenceResult;
      if (value != null)
      {
        if (value.ix == ResultKind.Reference)
        {
          foreach (CellResult cell in value.jc)
          {
            if (cell.iwd > 0)
              return true;
          }
        }
      }
      else
      {
        NameTarget target = name.r as NameTarget;
        if (target != null)
        {
          foreach (CalcReferenceResult item in target.ad.jqs)
          {
            if (item.ix == ResultKind.Reference)
            {
              foreach (CellResult cell in item.jc)
              {
                if (cell.iwd > 0)
                  return true;
              }
            }
          }

          foreach (DefinedName2 nested in target.ad.b)
          {
            if (nested.n > 0)
              return true;
            // A nested name is followed only when it differs from this name, or carries a sheet
            // qualifier other than the given sheet's. A name is never re-entered for itself.
            if (!(nested.p == name.l) || !string.IsNullOrEmpty(nested.o) && (sheet == null || !(nested.o == sheet.Name)))
            {
              DefinedName referenced = null;
              Worksheet2 owner = sheet;
              if (!string.IsNullOrEmpty(nested.o))
              {
                owner = book.cz[nested.o];
                referenced = owner.dn.FindName(nested.p);
              }
              else
              {
                if (owner != null)
                  referenced = owner.dn.FindName(nested.p);
                if (referenced == null)
                  referenced = book.da.FindDefinedName(nested.p);
              }

              if (referenced != null && HasExternalReferences(owner, book, referenced))
                return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Stored indexes are one-based, so map is read at index minus one and the new value is the
    /// entry plus one: iwd 3 with map[2] = 0 becomes 1. Negative entries leave the index unchanged.
    /// A reference past the end of map becomes an Error with its index and both sheet names
    /// cleared.
    /// </summary>
    public void RemapSheetIndexes(int[] map)
    {
      Formulas.p(map);
      foreach (DefinedName name in EnumerateDefinedNames())
      {
        Formula2 formula = name.p as Formula2;
        if (formula == null)
          continue;
        bool changed = false;
        foreach (FormulaReference node in formula.m<FormulaReference>())
        {
          ArrayRef reference = node as ArrayRef;
          if (reference != null)
          {
            if (reference.n.iwd > 0)
            {
              int index = reference.n.iwd - 1;
              if (index >= map.Length)
              {
                reference.n.iwg = CellResultKind.Error;
                reference.n.iwd = 0;
                reference.n.iwe = null;
                reference.n.iwf = null;
                changed = true;
              }
              else if (map[index] >= 0)
              {
                reference.n.iwd = map[index] + 1;
                changed = true;
              }
            }

            continue;
          }

          CellRef2 nameNode = node as CellRef2;
          if (nameNode != null)
          {
            if (nameNode.a > 0)
            {
              int index = nameNode.a - 1;
              if (map[index] >= 0)
              {
                nameNode.a = map[index] + 1;
                changed = true;
              }
            }

            continue;
          }

          NameRef call = node as NameRef;
          if (call != null && call.b > 0)
          {
            int index = call.b - 1;
            if (map[index] >= 0)
            {
              call.b = map[index] + 1;
              changed = true;
            }
          }
        }

        // Only names that changed get fresh text. Every watch on every sheet raises Changed
        // afterwards, whether or not anything moved.
        if (changed)
          name.m = SerializeFormula(name.p as Formula2, new WriteContext(OperatorNames, 0, 0, false, TextSourceKind.File, null, false, false, false, null, false));
      }

      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        foreach (FeatureFormula watch in ((SheetCalcCache)sheet.dn).Watches)
        {
          if (watch != null)
            watch.RaiseChanged();
        }
      }
    }

    /// <summary>
    /// Starts from the registry's table and adds every name node with a above zero from the defined
    /// names. Nodes are filed by index, then by sheet qualifier, with an unqualified name under the
    /// empty string.
    /// </summary>
    public Dictionary<int, Dictionary<string, HashSet<string>>> GetSheetNameRefs()
    {
      Dictionary<int, Dictionary<string, HashSet<string>>> result = Formulas.n();
      foreach (DefinedName name in EnumerateDefinedNames())
      {
        Formula2 formula = name.p as Formula2;
        if (formula == null)
          continue;
        foreach (CellRef2 nameNode in formula.m<CellRef2>())
        {
          if (nameNode.a <= 0)
            continue;
          Dictionary<string, HashSet<string>> bySheet = null;
          if (!result.TryGetValue(nameNode.a, out bySheet))
          {
            bySheet = new Dictionary<string, HashSet<string>>();
            result.Add(nameNode.a, bySheet);
          }

          string sheetName = nameNode.c;
          if (sheetName == null)
            sheetName = string.Empty;
          HashSet<string> names = null;
          if (!bySheet.TryGetValue(sheetName, out names))
          {
            names = new HashSet<string>();
            bySheet.Add(sheetName, names);
          }

          names.Add(nameNode.d);
        }
      }

      return result;
    }

    /// <summary>
    /// Builds a list indexed by sheet index minus one. Indexes from the registry, defined names and
    /// watches are touched first, so each gets a list even if no cell lands in it. Then every
    /// shared formula's and watch's referenced cells, except those with ab, go into their iwd list.
    /// </summary>
    public List<DependencyCell>[] BuildCellGroups()
    {
      List<List<DependencyCell>> groups = new List<List<DependencyCell>>();
      List<int> indexes = new List<int>();
      indexes.AddRange((IEnumerable<int>)Formulas.o());
      indexes.AddRange(CollectNameSheetIndexes());
      indexes.AddRange(CollectWatchSheetIndexes());
      foreach (int index in indexes)
        GetGroup(groups, index - 1);
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        foreach (FormulaEntryCache entry in ((SheetCalcCache)sheet.dn).SharedFormulas.Values)
        {
          foreach (CellResult cell in CollectReferenceCells(sheet, entry.formula))
          {
            if (cell.ab)
              continue;
            List<DependencyCell> group = GetGroup(groups, cell.iwd - 1);
            DependencyCell item = new DependencyCell();
            item.ixd = cell.iwe;
            item.b = cell.iwf;
            // A cell with q is stored as its own rectangle. Other shared-formula cells are
            // expanded over the formula's area by ExpandRanges. Watch cells below are always
            // stored as their own rectangle.
            if (cell.q)
            {
              item.c = new CellRange3();
              item.c.o(ToCellRange(cell));
            }
            else
              item.c = ExpandRanges(cell, entry.Area);
            group.Add(item);
          }
        }

        foreach (FeatureFormula watch in ((SheetCalcCache)sheet.dn).Watches)
        {
          if (watch.Formula == null || watch.Formula.gb)
            continue;
          FormulaTarget formula = (FormulaTarget)watch.Formula;
          foreach (CellResult cell in CollectReferenceCells(sheet, formula))
          {
            if (cell.ab)
              continue;
            List<DependencyCell> group = GetGroup(groups, cell.iwd - 1);
            DependencyCell item = new DependencyCell();
            item.ixd = cell.iwe;
            item.b = cell.iwf;
            item.c = new CellRange3();
            item.c.o(ToCellRange(cell));
            group.Add(item);
          }
        }
      }

      return groups.ToArray();
    }

    /// <summary>
    /// Pads with nulls up to the index and creates the list on first use. Asking for index 3 when
    /// the list holds one entry adds three nulls, then fills slot 3.
    /// </summary>
    private static List<DependencyCell> GetGroup(List<List<DependencyCell>> groups, int index)
    {
      while (groups.Count <= index)
        groups.Add(null);
      if (groups[index] == null)
        groups[index] = new List<DependencyCell>();
      return groups[index];
    }

    /// <summary>
    /// Copies m, n, y and z into g, h, i and j as they stand.
    /// </summary>
    private static CellRange ToCellRange(CellResult cell)
    {
      CellRange range = default(CellRange);
      range.g = cell.m;
      range.h = cell.n;
      range.i = cell.y;
      range.j = cell.z;
      return range;
    }

    /// <summary>
    /// Indexes are deduplicated by the set and returned in ascending order.
    /// </summary>
    private IList<int> CollectNameSheetIndexes()
    {
      HashSet<int> indexes = new HashSet<int>();
      foreach (DefinedName name in EnumerateDefinedNames())
      {
        Formula2 formula = name.p as Formula2;
        if (formula != null)
          AddReferencedIndexes(formula, indexes);
      }

      List<int> result = indexes.ToList();
      result.Sort();
      return result;
    }

    private IList<int> CollectWatchSheetIndexes()
    {
      HashSet<int> indexes = new HashSet<int>();
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        foreach (FeatureFormula watch in ((SheetCalcCache)sheet.dn).Watches)
        {
          if (watch.Formula == null || watch.Formula.gb)
            continue;
          FormulaTarget formula = (FormulaTarget)watch.Formula;
          if (formula.t != null)
            AddReferencedIndexes(formula.t, indexes);
        }
      }

      List<int> result = indexes.ToList();
      result.Sort();
      return result;
    }

    /// <summary>
    /// Collects every positive sheet index: iwd from references, a from names and areas, and b from
    /// calls. Zero or negative values are skipped.
    /// </summary>
    private static void AddReferencedIndexes(Formula2 formula, HashSet<int> indexes)
    {
      foreach (FormulaReference node in formula.m<FormulaReference>())
      {
        ArrayRef reference = node as ArrayRef;
        if (reference != null)
        {
          if (reference.n.iwd > 0)
            indexes.Add(reference.n.iwd);
          continue;
        }

        CellRef2 nameNode = node as CellRef2;
        if (nameNode != null)
        {
          if (nameNode.a > 0)
            indexes.Add(nameNode.a);
          continue;
        }

        Area3D2 area = node as Area3D2;
        if (area != null)
        {
          if (area.a > 0)
            indexes.Add(area.a);
          continue;
        }

        NameRef call = node as NameRef;
        if (call != null && call.b > 0)
          indexes.Add(call.b);
      }
    }

    /// <summary>
    /// Runs ResolveSheetNames over every registered FormulaTarget tree and every defined name that
    /// already has a compiled tree.
    /// </summary>
    public void ResolveAllNames()
    {
      for (int i = 0; i < Formulas.o; i++)
      {
        FormulaTarget formula = Formulas.b(i) as FormulaTarget;
        if (formula != null)
          ResolveSheetNames(formula.t);
      }

      foreach (DefinedName name in EnumerateDefinedNames())
      {
        Formula2 formula = name.p as Formula2;
        if (formula != null)
          ResolveSheetNames(formula);
      }
    }

    /// <summary>
    /// Replaces a sheet name stored as text with the workbook's em result plus one, then clears the
    /// text. Nodes that already have a positive index keep it.
    /// </summary>
    private void ResolveSheetNames(Formula2 formula)
    {
      foreach (FormulaReference node in formula.m<FormulaReference>())
      {
        ArrayRef reference = node as ArrayRef;
        if (reference != null)
        {
          if (reference.n.iwd <= 0 && !string.IsNullOrEmpty(reference.n.iwc))
          {
            reference.n.iwd = OperatorNames.em(reference.n.iwc) + 1;
            reference.n.iwc = null;
          }

          continue;
        }

        CellRef2 nameNode = node as CellRef2;
        if (nameNode != null)
        {
          if (nameNode.a <= 0 && !string.IsNullOrEmpty(nameNode.b))
          {
            nameNode.a = OperatorNames.em(nameNode.b) + 1;
            nameNode.b = null;
          }

          continue;
        }

        Area3D2 area = node as Area3D2;
        if (area != null && area.a <= 0 && !string.IsNullOrEmpty(area.b))
        {
          area.a = OperatorNames.em(area.b) + 1;
          area.b = null;
        }
      }
    }

    /// <summary>
    /// Yields workbook-level names first, then each sheet's names. The workbook-level ones come
    /// through FindDefinedName, which resolves values not yet resolved.
    /// </summary>
    private IEnumerable<DefinedName> EnumerateDefinedNames()
    {
      foreach (DefinedName name in DefinedNames)
        yield return FindDefinedName(name.l);
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        foreach (DefinedName name in sheet.dn.Names)
          yield return sheet.dn.FindName(name.l);
      }
    }

    /// <summary>
    /// Turns a reference written relative to a formula block into the ranges it covers for each
    /// span of area. A relative start (s, t) adds the span's Start, and a relative end (v, w) adds
    /// End minus one. With n = p = 1, both relative, and a column span with Start 3 and End 6,
    /// columns 4 to 6 result.
    /// </summary>
    private static CellRange3 ExpandRanges(CellResult cell, CellRange3 area)
    {
      CellRange3 result = new CellRange3();
      foreach (FormattedRange columns in area)
      {
        int firstColumn = cell.n;
        if (cell.t)
          firstColumn += columns.Start;
        int lastColumn = cell.p;
        if (cell.w)
          lastColumn += columns.End - 1;
        foreach (IndexRange rows in (IEnumerable<IndexRange>)columns.Formatting)
        {
          int firstRow = cell.m;
          if (cell.s)
            firstRow += rows.Start;
          int lastRow = cell.o;
          if (cell.v)
            lastRow += rows.End - 1;
          result.o(new CellRange(firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1));
        }
      }

      return result;
    }

    /// <summary>
    /// An existing entry is extended through n. A new sheet stores the given set object itself.
    /// </summary>
    private static void MergeRanges(IDictionary<Worksheet2, CellRange3> target, Worksheet2 sheet, CellRange3 ranges)
    {
      CellRange3 existing = null;
      if (target.TryGetValue(sheet, out existing))
        existing.n(ranges);
      else
        target.Add(sheet, ranges);
    }

    /// <summary>
    /// For sheets already known, v is applied to the found set with an aa of the known set. When
    /// the result's j is false, it is returned and merged into known. Unknown sheets are returned
    /// and recorded whole. Sets in found are changed in place.
    /// </summary>
    private static Dictionary<Worksheet2, CellRange3> SelectNewRanges(IDictionary<Worksheet2, CellRange3> found, Dictionary<Worksheet2, CellRange3> known)
    {
      Dictionary<Worksheet2, CellRange3> result = new Dictionary<Worksheet2, CellRange3>();
      foreach (KeyValuePair<Worksheet2, CellRange3> pair in found)
      {
        CellRange3 existing = null;
        if (known.TryGetValue(pair.Key, out existing))
        {
          pair.Value.v(existing.aa());
          if (!pair.Value.j)
          {
            result.Add(pair.Key, pair.Value);
            existing.n(pair.Value.aa());
          }
        }
        else
        {
          result.Add(pair.Key, pair.Value);
          known.Add(pair.Key, pair.Value);
        }
      }

      return result;
    }

    /// <summary>
    /// For each sheet linked through ArrayFormulaDependents, combines ranges through p with each
    /// collector's GetSheetResult for this sheet. When the result's j is false, the collector's
    /// GetVisibleArea is added under the linked sheet. targetedOnly skips collectors whose Target.w
    /// is false.
    /// </summary>
    private static void AddLinkedRanges(Worksheet2 sheet, CellRange3 ranges, bool visibleFlag, bool targetedOnly, IDictionary<Worksheet2, CellRange3> result)
    {
      IDictionary<Worksheet2, IList<RangeCollector>> links = ((SheetCalcCache)sheet.dn).ArrayFormulaDependents;
      if (links == null)
        return;
      foreach (KeyValuePair<Worksheet2, IList<RangeCollector>> link in links)
      {
        CellRange3 found = new CellRange3();
        foreach (RangeCollector collector in link.Value)
        {
          if (targetedOnly && !collector.Target.w)
            continue;
          CellRange3 sheetArea = collector.GetSheetResult(sheet);
          if (sheetArea == null)
            continue;
          CellRange3 overlap = ranges.aa();
          overlap.p(sheetArea);
          if (!overlap.j)
            found.n(collector.GetVisibleArea(sheet, overlap, visibleFlag));
        }

        if (!found.j)
          MergeRanges(result, link.Key, found);
      }
    }

    /// <summary>
    /// Follows ArrayFormulaDependents links in rounds. Each round adds linked ranges, plus hb's
    /// result on the source sheet. With recursive true, SelectNewRanges keeps only what is new, so
    /// the loop ends when a round finds nothing new.
    /// </summary>
    public IDictionary<Worksheet2, CellRange3> GetDependentsTransitive(Worksheet2 sheet, CellRange3 ranges, bool c, bool recursive)
    {
      Dictionary<Worksheet2, CellRange3> result = new Dictionary<Worksheet2, CellRange3>();
      IDictionary<Worksheet2, CellRange3> current = new Dictionary<Worksheet2, CellRange3>();
      current.Add(sheet, ranges);
      do
      {
        Dictionary<Worksheet2, CellRange3> found = new Dictionary<Worksheet2, CellRange3>();
        foreach (KeyValuePair<Worksheet2, CellRange3> pair in current)
        {
          if (((SheetCalcCache)pair.Key.dn).ArrayFormulaDependents == null)
            continue;
          AddLinkedRanges(pair.Key, pair.Value, true, false, found);
          foreach (KeyValuePair<Worksheet2, CellRange3> item in found.ToList())
          {
            CellRange3 own = pair.Key.hb(item.Value.aa());
            if (own != null && !own.j)
              MergeRanges(found, pair.Key, own);
          }
        }

        if (!recursive)
        {
          result = found;
          break;
        }

        current = SelectNewRanges(found, result);
      } while (current.Count != 0);

      return result;
    }

    /// <summary>
    /// Spreads changed ranges to everything that depends on them, marks the result on each sheet,
    /// and invalidates watches whose formulas read any affected or dynamicChanged area.
    /// </summary>
    public void ApplyDependencyChanges(IDictionary<Worksheet2, CellRange3> changed, IDictionary<Worksheet2, CellRange3> dynamicChanged, bool excludeSources = false, bool skipCloned = false)
    {
      // The next read of CurrentTimestamp takes a new time, so formulas recalculated after this
      // change see the current moment.
      cachedTimestamp = null;
      Dictionary<Worksheet2, CellRange3> affected = new Dictionary<Worksheet2, CellRange3>();
      // affected starts as aa copies of the changed sets and grows into the full closure. The
      // caller's sets are not added to it directly.
      foreach (KeyValuePair<Worksheet2, CellRange3> pair in changed)
        affected.Add(pair.Key, pair.Value.aa());
      IDictionary<Worksheet2, CellRange3> dependents = CollectDirectDependents(changed, excludeSources);
      if (dynamicChanged != null)
      {
        foreach (KeyValuePair<Worksheet2, CellRange3> pair in dynamicChanged)
          AddLinkedRanges(pair.Key, pair.Value, false, true, dependents);
      }

      // Areas of cloned dynamic formulas that have a target are always added as dependents, unless
      // skipCloned is set.
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        foreach (RangeCollector collector in ((SheetCalcCache)sheet.dn).DynamicFormulas.Values)
        {
          if (!skipCloned && collector.Target != null && collector.IsCloned)
            MergeRanges(dependents, sheet, collector.AllCells.aa());
        }
      }

      // Repeats until SelectNewRanges finds nothing outside affected. A chain A1 to B1 to C1 is
      // followed to its end, and a cycle stops once all its ranges are known.
      Dictionary<Worksheet2, CellRange3> pending = SelectNewRanges(dependents, affected);
      while (pending.Count > 0)
      {
        dependents = CollectDirectDependents(pending, false);
        pending = SelectNewRanges(dependents, affected);
      }

      // With excludeSources, the original changed ranges are taken back out through v, and a sheet
      // whose set then has j true is dropped. Only dependents get marked.
      if (excludeSources)
      {
        foreach (KeyValuePair<Worksheet2, CellRange3> pair in changed)
        {
          CellRange3 ranges = null;
          if (affected.TryGetValue(pair.Key, out ranges))
          {
            ranges.v(pair.Value.aa());
            if (ranges.j)
              affected.Remove(pair.Key);
          }
        }
      }

      // Each sheet's affected ranges go to fu and are added to dp.
      foreach (KeyValuePair<Worksheet2, CellRange3> pair in affected)
      {
        pair.Key.fu(pair.Value);
        pair.Key.dp.n(pair.Value);
      }

      // dynamicChanged areas join affected only after marking. They trigger watches below without
      // being passed to fu.
      if (dynamicChanged != null)
      {
        foreach (KeyValuePair<Worksheet2, CellRange3> pair in dynamicChanged)
          MergeRanges(affected, pair.Key, pair.Value);
      }

      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        foreach (FeatureFormula watch in ((SheetCalcCache)sheet.dn).Watches)
        {
          if (watch.Formula == null || watch.Formula.gb)
            continue;
          FormulaTarget formula = (FormulaTarget)watch.Formula;
          CellRange3 own = new CellRange3();
          // For a read-only watch, its own one-cell position is the area passed to formula.l.
          if (watch.IsReadOnly)
            own.o(new CellRange() { g = watch.Row, h = watch.Column, i = 1, j = 1 });
          bool invalidated = false;
          // A watch raises Invalidated at most once, on the first dependency entry for an affected
          // sheet whose ranges, combined through p, have j false.
          foreach (DependencyEntry entry in formula.l(own, sheet))
          {
            foreach (KeyValuePair<Worksheet2, CellRange3> pair in affected)
            {
              if (entry.jsu == (object)pair.Key)
              {
                CellRange3 overlap = pair.Value.aa();
                overlap.p(entry.b);
                if (!overlap.j)
                {
                  watch.RaiseInvalidated();
                  invalidated = true;
                  break;
                }
              }
            }

            if (invalidated)
              break;
          }
        }
      }
    }

    /// <summary>
    /// One step of propagation: linked array dependents from AddLinkedRanges plus the sheet's own
    /// gz result. includeSelf is passed through to gz.
    /// </summary>
    private static IDictionary<Worksheet2, CellRange3> CollectDirectDependents(IDictionary<Worksheet2, CellRange3> ranges, bool includeSelf)
    {
      Dictionary<Worksheet2, CellRange3> result = new Dictionary<Worksheet2, CellRange3>();
      foreach (KeyValuePair<Worksheet2, CellRange3> pair in ranges)
      {
        AddLinkedRanges(pair.Key, pair.Value, false, false, result);
        CellRange3 own = pair.Key.gz(pair.Value.aa(), includeSelf);
        if (own != null && !own.j)
          MergeRanges(result, pair.Key, own);
      }

      return result;
    }

    /// <summary>
    /// Builds, per sheet that the formula reads, the ranges read when the formula is placed over
    /// changed. Each b range shifts an aa copy of changed through x. Each d rectangle is placed per
    /// span of changed. c ranges are added unchanged. Sheets whose set ends with j true are left
    /// out.
    /// </summary>
    public static IList<DependencyEntry> FindAffectedRanges(Worksheet2 sheet, CellRange3 changed, FormulaTarget formula)
    {
      List<DependencyEntry> result = new List<DependencyEntry>();
      foreach (SheetRangeSet group in GroupDependencyRanges(sheet, formula))
      {
        DependencyEntry entry = new DependencyEntry() { jsu = group.jst, b = new CellRange3() };
        foreach (CellRange range in group.b)
        {
          CellRange3 shifted = changed.aa();
          shifted.x(range.g, range.h, range.i - 1, range.j - 1);
          foreach (FormattedRange columns in shifted)
          {
            FilterRangeCollection overflow = new FilterRangeCollection();
            FilterRangeCollection wrapped = new FilterRangeCollection();
            foreach (IndexRange rows in (IEnumerable<IndexRange>)columns.Formatting)
            {
              // Rows at or beyond 1048576 are taken modulo 1048576, start and length alike. A span
              // starting at 1048580 is replaced by one starting at 4.
              if (rows.Start >= 1048576)
              {
                overflow.p(rows.Start, rows.Length);
                wrapped.p(rows.Start % 1048576, rows.Length % 1048576);
              }
            }

            columns.Formatting.aa(overflow);
            columns.Formatting.r(wrapped);
          }

          entry.b.n(shifted);
        }

        foreach (RelativeRect rect in group.d)
        {
          for (int i = 0; i < changed.i; i++)
          {
            FormattedRange columns = changed[i];
            for (int k = 0; k < columns.Formatting.g; k++)
            {
              // An end whose flag is set keeps its stored value, and the others are offset by the
              // span. b and d hold one past the last column and row, so last minus first is
              // already a count: a fixed column 2 has a = 2, b = 3 and a width of 1.
              int firstRow = rect.g ? rect.c : rect.c + columns.Formatting[k].Start;
              int lastRow = rect.h ? rect.d : rect.d - 1 + columns.Formatting[k].End;
              int firstColumn = rect.e ? rect.a : rect.a + columns.Start;
              int lastColumn = rect.f ? rect.b : rect.b - 1 + columns.End;
              entry.b.o(new CellRange() { h = firstColumn, g = firstRow, j = lastColumn - firstColumn, i = lastRow - firstRow });
            }
          }
        }

        foreach (CellRange range in group.c)
          entry.b.o(range);
        if (!entry.b.j)
          result.Add(entry);
      }

      return result;
    }

    /// <summary>
    /// Merges into one SheetRangeSet per sheet the ranges a formula reads. These come from names in
    /// fu, keeping only cells with iwd not above zero whose iwe names an existing sheet, and from
    /// the formula's own z sets, where a null jst means the given sheet.
    /// </summary>
    public static IList<SheetRangeSet> GroupDependencyRanges(Worksheet2 sheet, FormulaTarget formula)
    {
      Dictionary<Worksheet2, SheetRangeSet> groups = new Dictionary<Worksheet2, SheetRangeSet>();
      if (formula.fu != null)
      {
        foreach (ExternalRef reference in formula.fu)
        {
          DefinedName name = (reference.iwl ?? sheet).dn.FindName(reference.b);
          if (name == null)
            name = sheet.Workbook.da.FindDefinedName(reference.b);
          foreach (CellResult cell in EnumerateNameReferences(sheet, name, null))
          {
            if (cell.iwd > 0)
              continue;
            Worksheet2 target = sheet.Workbook.cz[cell.iwe];
            if (target == null)
              continue;
            SheetRangeSet group = null;
            if (!groups.TryGetValue(target, out group))
            {
              group = new SheetRangeSet() { jst = target };
              groups.Add(target, group);
            }

            // From names, a cell with q goes to c and one with r goes to b. Any other cell becomes
            // a RelativeRect whose e, f, g and h flags are the negations of t, w, s and v.
            if (cell.q || cell.r)
            {
              CellRange range = default(CellRange);
              range.g = cell.m;
              range.h = cell.n;
              range.i = cell.o - range.g + 1;
              range.j = cell.p - range.h + 1;
              if (cell.q)
                group.c.Add(range);
              else
                group.b.Add(range);
            }
            else
            {
              RelativeRect rect = new RelativeRect() { a = cell.n, c = cell.m, b = cell.p + 1, d = cell.o + 1 };
              rect.e = !cell.t;
              rect.f = !cell.w;
              rect.g = !cell.s;
              rect.h = !cell.v;
              group.d.Add(rect);
            }
          }
        }
      }

      foreach (SheetRangeSet item in formula.z)
      {
        SheetRangeSet group = null;
        Worksheet2 target = item.jst as Worksheet2;
        if (target == null)
          target = sheet;
        if (!groups.TryGetValue(target, out group))
        {
          group = new SheetRangeSet() { jst = target };
          groups.Add(target, group);
        }

        group.b.AddRange(item.b);
        group.c.AddRange(item.c);
        group.d.AddRange(item.d);
      }

      return groups.Values.ToList();
    }

    /// <summary>
    /// Gathers name cells with iwd above zero, a cell from the workbook's ej for each nested name
    /// in ab, and all of aa. Any exception ends collection, and the cells gathered so far are
    /// returned.
    /// </summary>
    public static IList<CellResult> CollectReferenceCells(Worksheet2 sheet, FormulaTarget formula)
    {
      List<CellResult> result = new List<CellResult>();
      try
      {
        if (formula.fu != null)
        {
          foreach (ExternalRef reference in formula.fu)
          {
            DefinedName name = (reference.iwl ?? sheet).dn.FindName(reference.b);
            if (name == null)
              name = sheet.Workbook.da.FindDefinedName(reference.b);
            foreach (CellResult cell in EnumerateNameReferences(sheet, name, null))
            {
              if (cell.iwd > 0)
                result.Add(cell);
            }
          }
        }

        if (formula.ab != null)
        {
          foreach (DefinedName2 nested in formula.ab)
            result.Add(sheet.Workbook.ej(nested.n, nested.o, nested.p));
        }

        foreach (CellResult cell in formula.aa)
          result.Add(cell);
      }
      catch (Exception)
      {
      }

      return result;
    }

    /// <summary>
    /// Lazily yields the cells a defined name refers to, filling an empty sheet name with the given
    /// sheet's name. visited holds names already entered, so a name reached twice, even through A
    /// referring to B and B to A, is expanded once.
    /// </summary>
    private static IEnumerable<CellResult> EnumerateNameReferences(Worksheet2 sheet, DefinedName name, HashSet<DefinedName> visited = null)
    {
      if (name == null)
        yield break;
      if (visited == null)
        visited = new HashSet<DefinedName>();
      if (visited.Contains(name))
        yield break;
      visited.Add(name);
      CalcReferenceResult value = name.r as CalcReferenceResult;
      if (value != null)
      {
        if (value.ix == ResultKind.Reference)
        {
          foreach (CellResult reference in value.jc)
          {
            CellResult cell = reference;
            if (string.IsNullOrEmpty(cell.iwe))
              cell.iwe = sheet.Name;
            yield return cell;
          }
        }

        yield break;
      }

      NameTarget target = name.r as NameTarget;
      if (target == null)
        yield break;
      foreach (CalcReferenceResult item in target.ad.jqs)
      {
        if (item.ix != ResultKind.Reference)
          continue;
        foreach (CellResult reference in item.jc)
        {
          CellResult cell = reference;
          if (string.IsNullOrEmpty(cell.iwe))
            cell.iwe = sheet.Name;
          yield return cell;
        }
      }

      // Nested names with n above zero come from the workbook's ej and are skipped when ab is set.
      // Qualified names are looked up on their own sheet only. Unqualified ones are looked up on
      // the given sheet, then at workbook level. Names whose text begins with _xlfn.LAMBDA are not
      // followed.
      foreach (DefinedName2 nested in target.ad.b)
      {
        DefinedName referenced = null;
        Worksheet2 owner = sheet;
        if (nested.n > 0)
        {
          CellResult cell = owner.Workbook.ej(nested.n, nested.o, nested.p);
          if (!cell.ab)
            yield return cell;
          continue;
        }

        if (!string.IsNullOrEmpty(nested.o))
        {
          owner = owner.Workbook.cz[nested.o];
          if (owner == null)
            continue;
          referenced = owner.dn.FindName(nested.p);
        }
        else
        {
          referenced = owner.dn.FindName(nested.p);
          if (referenced == null)
            referenced = owner.Workbook.da.FindDefinedName(nested.p);
        }

        if (referenced == null || referenced.m != null && referenced.m.StartsWith("_xlfn.LAMBDA", StringComparison.OrdinalIgnoreCase))
          continue;
        foreach (CellResult cell in EnumerateNameReferences(owner, referenced, visited))
          yield return cell;
      }
    }

    public FormulaBase GetFormula(int index)
    {
      return Formulas.b(index);
    }

    public int FindFormulaIndex(string formula, FormulaKind kind)
    {
      return Formulas.d(formula, kind, false);
    }

    public int RegisterFormula(string formula, CalcValue2 value, bool c, FormulaKind kind, FormulaMode mode, CellRange? area, int g)
    {
      return Formulas.c(formula, value, c, kind, mode, area, g);
    }

    public void Calculate(CellAddress2 item)
    {
      string text = null;
      Calculate(item, out text);
    }

    public void Calculate(CellAddress2 item, out string text)
    {
      // On the worker thread while the worker is running, the calculation is abandoned: every
      // pending cell still in Calculating goes back to Dirty, the stack is emptied, and text stays
      // null. If the worker is not running it calculates directly. Other threads calculate inside
      // a calc scope.
      if (Thread.CurrentThread == WorkerThread)
      {
        if (IsWorkerRunning)
        {
          text = null;
          if (pendingCalcs != null && pendingCalcs.Count > 0)
          {
            foreach (CellAddress2 pending in pendingCalcs)
            {
              CellListener state = pending.a.fz(pending.c, pending.d);
              if (state.h == CellCalcState.Calculating)
              {
                state.h = CellCalcState.Dirty;
                pending.a.gb(pending.c, pending.d, state);
              }
            }

            pendingCalcs.Clear();
          }

          return;
        }

        CalculateCore(item, out text);
        return;
      }

      using (BeginCalcScope(true, false))
      {
        CalculateCore(item, out text);
      }
    }

    /// <summary>
    /// Calculates one cell: marks it Calculating, evaluates its registered formula through the
    /// sheet's SheetCalcCache, compares with the old value during iteration, and stores the result
    /// or returns text. Nested calls push onto pendingCalcs and raise calcDepth, so the stack
    /// mirrors the chain in progress.
    /// </summary>
    public void CalculateCore(CellAddress2 item, out string text)
    {
      text = null;
      if (!CalcEnabled)
        return;
      // With iteration requested and no forced recalc under way, a single cell is not calculated
      // alone. The workbook's ed runs once, guarded against re-entry by the static flag, then
      // RecalculateWorkbook runs. Its ForcingCalc keeps inner calls from coming back here.
      if (IterationRequested && !ForcingCalc)
      {
        if (!recalculatingAll)
        {
          recalculatingAll = true;
          try
          {
            OperatorNames.ed();
          }
          finally
          {
            recalculatingAll = false;
          }
        }

        RecalculateWorkbook(false);
        return;
      }

      if (aborted)
        return;
      // A chain 50 deep aborts the run. The 50th nested call sets aborted and returns. Frames
      // above it skip storing and leave their cells on pendingCalcs for the outermost frame to
      // retry.
      if (calcDepth >= 50)
      {
        aborted = true;
        return;
      }

      pendingCalcs.Push(item);
      calcDepth++;
      // Held for the whole evaluation and released in finally, so nested calls stack their locks.
      BeginUpdateLock();
      try
      {
        CellListener state = item.a.fz(item.c, item.d);
        // Cells already in Calculating, Interative or AsyncWait keep that state instead of being
        // reset.
        if (state.h != CellCalcState.Calculating && state.h != CellCalcState.Interative && state.h != CellCalcState.AsyncWait)
        {
          state.h = CellCalcState.Calculating;
          item.a.gb(item.c, item.d, state);
        }

        FormulaBase entry = Formulas.b(state.g);
        ArrayFormula2 arrayFormula = entry as ArrayFormula2;
        // Array formulas are evaluated through their own gk and stored at once. The item is popped
        // here because the normal path below does not run.
        if (arrayFormula != null)
        {
          arrayFormula.gk.i(ref state, OperatorNames.cy, OperatorNames.db);
          item.a.gb(item.c, item.d, state);
          if (pendingCalcs.Count > 0)
            pendingCalcs.Pop();
          return;
        }

        FormulaTarget formula = entry as FormulaTarget;
        if (formula == null)
          return;
        CellRange area = CellRange.jar;
        // When fz is set, the range holding this cell is found. During a batch it comes from gy by
        // position. Otherwise it is the first range listed by gy for this formula index whose b
        // returns true for the cell.
        if (formula.fz)
        {
          if (IsBatching)
            area = item.a.gy(item.b, item.c);
          else
          {
            foreach (CellRange range in item.a.gy(state.g))
            {
              if (range.b(item.c, item.b))
              {
                area = range;
                break;
              }
            }
          }
        }

        // Text-only mode, when item.e is set and the root has s, returns text through the out
        // parameter and stores nothing.
        bool textOnly = item.e && formula.t.s;
        CalcValue2 value = default(CalcValue2);
        ValueGrid values = null;
        bool waiting = false;
        // ga formulas evaluate to a grid. Without gc only element [0, 0] is kept and handled as a
        // single value.
        if (formula.ga)
        {
          if (item.a.fs(item.b, item.c))
            ResultPending = true;
          values = item.a.dn.EvaluateArray(state.g, item.b, item.c, out waiting, textOnly, null);
          if (!formula.gc)
          {
            value = values[0, 0];
            values = null;
          }
        }
        else
          value = item.a.dn.EvaluateCell(state.g, item.b, item.c, area, out waiting, textOnly, null);

        if (!aborted)
        {
          // State is read again because evaluation may have run other cells and MarkCalcState may
          // have changed this one.
          state = item.a.fz(item.c, item.d);
          // A cell marked Interative outside an iteration pass keeps its old value. During
          // iteration, a change of at least IterationTolerance sets ValuesChanged, so
          // RecalculateIteratively runs another pass.
          if (state.h != CellCalcState.Interative || Iterating)
          {
            if (state.h == CellCalcState.Interative)
            {
              IIndexedValueReader reader = OperatorNames as IIndexedValueReader;
              // Single values compare directly. Grids differ when their sizes differ or any
              // element differs, with null old elements read as 0. A switch between grid and
              // single value always counts as a change.
              if (values == null && state.i != CellValueType.Array)
              {
                if (HasChanged(value.g(reader), GetCellValue(state)))
                  ValuesChanged = true;
              }
              else if (values != null && state.i == CellValueType.Array)
              {
                var previous = state.ivs.ivo;
                if (values.id != previous.id || values.ie != previous.ie)
                  ValuesChanged = true;
                else
                {
                  for (int row = 0; row < values.id; row++)
                  {
                    for (int column = 0; column < values.ie; column++)
                    {
                      object previousValue = previous[row, column].g(reader);
                      if (previousValue == null)
                        previousValue = 0d;
                      if (HasChanged(values[row, column].g(reader), previousValue))
                      {
                        ValuesChanged = true;
                        break;
                      }
                    }
                  }
                }
              }
              else
                ValuesChanged = true;
            }

            if (values != null)
            {
              // A result still waiting on asynchronous input is stored in AsyncWait so a later
              // pass can update it.
              if (waiting)
              {
                state.h = CellCalcState.AsyncWait;
                state.ivq = true;
              }

              if (textOnly)
              {
                value = values[0, 0];
                text = GetText(value);
              }
              else
                item.a.gc(item.b, item.c, item.d, state, values);
            }
            else if (textOnly)
              text = GetText(value);
            else
            {
              value.i(ref state, OperatorNames.cy, OperatorNames.db);
              if (waiting)
                state.h = CellCalcState.AsyncWait;
              item.a.gb(item.c, item.d, state);
            }
          }

          if (pendingCalcs.Count > 0)
            pendingCalcs.Pop();
        }

        // Only the outermost frame retries leftover cells, clearing aborted before each so the
        // retry gets a fresh depth budget.
        if (calcDepth == 1)
        {
          while (pendingCalcs.Count > 0)
          {
            aborted = false;
            string ignored = null;
            Calculate(pendingCalcs.Pop(), out ignored);
          }
        }
      }
      finally
      {
        calcDepth--;
        // When the last frame exits, the abort and pending-result flags reset. Outside a calc
        // phase, a Circle recorded by MarkCalcState then triggers RecalculateDirty through
        // FinishCircularCheck.
        if (calcDepth == 0)
        {
          aborted = false;
          ResultPending = false;
          if (!inCalcPhase)
            FinishCircularCheck();
        }

        EndUpdateLock();
      }
    }

    /// <summary>
    /// A null current value counts as 0, matching GetCellValue for empty cells. Doubles differ only
    /// by at least IterationTolerance: with 0.001, 1.0004 against 1.0 is unchanged and 1.002 is
    /// changed. Other values use object.Equals, so an int 1 and a double 1.0 differ.
    /// </summary>
    private bool HasChanged(object current, object previous)
    {
      if (current == null)
        current = 0d;
      if (current is double && previous is double)
        return Math.Abs((double)current - (double)previous) >= IterationTolerance;
      return !object.Equals(current, previous);
    }

    private string GetText(CalcValue2 value)
    {
      // Non-text values give null. Text is read from the shared table when k is zero or more,
      // otherwise from n.
      if (value.h != CellValueType.Text)
        return null;
      if (value.k >= 0)
        return OperatorNames.cy.e(value.k);
      return value.n;
    }

    private object GetCellValue(CellListener cell)
    {
      switch (cell.i)
      {
        // Empty reads as 0, the same value HasChanged uses for a null current result.
        case CellValueType.Empty:
          return 0d;
        case CellValueType.Number:
          return cell.i();
        case CellValueType.Text:
          return SheetNames.e(cell.j());
        case CellValueType.Logical:
          return cell.k();
        case CellValueType.Error:
          return cell.l();
        case CellValueType.UserDefined:
          return OperatorNames.db.b(cell.n());
        default:
          return null;
      }
    }

    public bool HasVolatileCells()
    {
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        if (((SheetCalcCache)sheet.dn).IsClean())
          return true;
      }

      return false;
    }

    public void RecalculateWorkbook(bool full)
    {
      using (BeginCalcScope(true, false))
      {
        if (!CalcEnabled)
          return;
        // ForcingCalc keeps CalculateCore from starting another workbook recalculation while this
        // one runs. It is reset in finally, so an exception cannot leave it set. Iteration follows
        // the plain pass when requested.
        ForcingCalc = true;
        try
        {
          using (OperatorNames.de.pn())
          {
            RecalculateAllSheets(full, false);
            if (IterationRequested)
              RecalculateIteratively();
          }
        }
        finally
        {
          ForcingCalc = false;
        }
      }
    }

    public void RecalculateAllSheets(bool full, bool keepWorkerState)
    {
      // Unless keepWorkerState is set, the worker's l and m are cleared before the sheets from
      // dx(true) recalculate.
      if (!keepWorkerState)
      {
        Worker.l = null;
        Worker.m = null;
      }

      using (OperatorNames.de.pn())
      {
        foreach (Worksheet2 sheet in OperatorNames.dx(true))
          sheet.dn.Recalculate(full);
      }
    }

    /// <summary>
    /// Maps every defined name (workbook-level with a null sheet, sheet-level with its sheet name)
    /// to whether a shared formula or watch uses it, directly or through other names. Names
    /// starting with _xlchart are always reported as used.
    /// </summary>
    public Dictionary<NameKey, bool> CollectChartRefs()
    {
      Dictionary<NameKey, bool> usage = CreateNameUsageMap();
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        string sheetName = sheet.Name;
        foreach (FormulaEntryCache entry in ((SheetCalcCache)sheet.dn).SharedFormulas.Values)
          MarkUsedNames(entry.formula.t, usage, sheetName);
        foreach (FeatureFormula watch in ((SheetCalcCache)sheet.dn).Watches)
        {
          if (watch.Formula != null && !watch.Formula.gb)
          {
            FormulaTarget formula = (FormulaTarget)watch.Formula;
            if (formula.t != null)
              MarkUsedNames(formula.t, usage, sheetName);
          }
        }
      }

      if (usage != null)
      {
        List<NameKey> chartNames = new List<NameKey>();
        foreach (KeyValuePair<NameKey, bool> pair in usage)
        {
          if (pair.Key != null && pair.Key.b != null && pair.Key.b.StartsWith("_xlchart"))
            chartNames.Add(pair.Key);
        }

        foreach (NameKey key in chartNames)
          usage[key] = true;
      }

      return usage;
    }

    private Dictionary<NameKey, bool> CreateNameUsageMap()
    {
      Dictionary<NameKey, bool> usage = new Dictionary<NameKey, bool>();
      foreach (DefinedName name in DefinedNames)
        usage.Add(new NameKey(name.l, null), false);
      foreach (Worksheet2 sheet in OperatorNames.cz)
      {
        foreach (DefinedName name in sheet.dn.Names)
          usage.Add(new NameKey(name.l, sheet.Name), false);
      }

      return usage;
    }

    /// <summary>
    /// An empty sheet part means a workbook-level name. A name not yet compiled is compiled here,
    /// and the tree is not stored.
    /// </summary>
    private Formula2 GetNameFormula(NameKey key)
    {
      DefinedName name;
      if (string.IsNullOrEmpty(key.a))
        name = DefinedNames[key.b];
      else
        name = OperatorNames.cz[key.a].dn.Names[key.b];
      if (name.p != null)
        return (Formula2)name.p;
      ParseOptions2 options = new ParseOptions2(OperatorNames, 0, 0, FormulaKind.DefinedName, false, false, false, false, null, false);
      return CompileFormula(name.m, options, null);
    }

    /// <summary>
    /// Local LET/LAMBDA names are skipped. An unqualified name matches a workbook-level key first,
    /// then a name of the formula's sheet. Each name is marked before its formula is walked, so
    /// names that refer to each other are visited once and the recursion ends.
    /// </summary>
    private void MarkUsedNames(Formula2 formula, Dictionary<NameKey, bool> usage, string sheetName)
    {
      foreach (CellRef2 node in formula.m<CellRef2>())
      {
        if (node.r)
          continue;
        NameKey key = new NameKey(node.d, node.c);
        bool used;
        if (string.IsNullOrEmpty(node.c))
        {
          if (!usage.ContainsKey(key))
          {
            key.a = sheetName;
            if (!usage.ContainsKey(key))
              continue;
          }

          used = usage[key];
        }
        else
        {
          if (!usage.ContainsKey(key))
            continue;
          used = usage[key];
        }

        if (!used)
        {
          usage[key] = true;
          MarkUsedNames(GetNameFormula(key), usage, sheetName);
        }
      }
    }

    /// <summary>
    /// Turns circular mode off on every sheet, then runs RecalcCircular passes up to MaxIterations
    /// times, stopping after the first pass that leaves ValuesChanged false. With the default 100,
    /// a cycle that never settles runs all 100 passes. Iterating is reset even if a pass throws.
    /// </summary>
    public void RecalculateIteratively()
    {
      if (!CalcEnabled)
        return;
      foreach (Worksheet2 sheet in OperatorNames.dx(true))
        sheet.dn.SetCircularMode(false);
      Iterating = true;
      try
      {
        for (int i = 0; i < MaxIterations; i++)
        {
          ValuesChanged = false;
          foreach (Worksheet2 sheet in OperatorNames.dx(true))
            sheet.dn.RecalcCircular(false);
          if (!ValuesChanged)
            break;
        }
      }
      finally
      {
        Iterating = false;
      }

      foreach (Worksheet2 sheet in OperatorNames.dx(true))
        sheet.dn.ClearCircular();
    }

    public void RecalculateDirty()
    {
      // Skipped while another run or an iteration is active.
      if (RecalcRunning || Iterating)
        return;
      ClearSheetCaches();
      RecalcRunning = true;
      BuildingDependencies = true;
      foreach (Worksheet2 sheet in OperatorNames.dx(true))
        sheet.dn.SetCircularMode(true);
      try
      {
        // Circular regions are dirtied and recalculated twice, first with BuildingDependencies set
        // and then without it.
        DirtyCircularRegions();
        foreach (Worksheet2 sheet in OperatorNames.dx(true))
          sheet.dn.RecalcCircular(true);
        BuildingDependencies = false;
        DirtyCircularRegions();
        foreach (Worksheet2 sheet in OperatorNames.dx(true))
          sheet.dn.RecalcCircular(true);
        // Afterwards, Circle cells become Interative when iteration is requested. Otherwise both
        // Circle and Interative cells become Valid.
        if (IterationRequested)
        {
          foreach (Worksheet2 sheet in OperatorNames.dx(true))
            sheet.hq(CellCalcState.Circle, CellCalcState.Interative);
        }
        else
        {
          foreach (Worksheet2 sheet in OperatorNames.dx(true))
          {
            sheet.hq(CellCalcState.Circle, CellCalcState.Valid);
            sheet.hq(CellCalcState.Interative, CellCalcState.Valid);
          }
        }
      }
      finally
      {
        RecalcRunning = false;
      }

      foreach (Worksheet2 sheet in OperatorNames.dx(true))
        sheet.dn.ClearCircular();
    }

    /// <summary>
    /// Each sheet's CircularRegions is taken through aa, ad is applied to that result, and it is
    /// passed to fu.
    /// </summary>
    private void DirtyCircularRegions()
    {
      foreach (Worksheet2 sheet in OperatorNames.dx(true))
      {
        CellRange3 regions = sheet.dn.CircularRegions;
        if (regions != null)
        {
          regions = regions.aa();
          regions.ad();
          sheet.fu(regions);
        }
      }
    }

    public void ResetFormulaCache()
    {
      Formulas.l();
    }

    /// <summary>
    /// Sets CalcStatusFlag to Iterative when iteration is requested, or Circle otherwise. Each
    /// pending cell not already Interative gets the matching cell state, so the whole chain on the
    /// stack is flagged. Nothing happens during iteration or after an abort.
    /// </summary>
    public void MarkCalcState()
    {
      if (Iterating || aborted)
        return;
      CalcStateFlags state = IterationRequested ? CalcStateFlags.Iterative : CalcStateFlags.Circle;
      if (inCalcPhase)
        CalcStatusFlag = state;
      if (pendingCalcs.Count > 0)
      {
        CalcStatusFlag = state;
        foreach (CellAddress2 item in pendingCalcs)
        {
          CellListener cell = item.a.fz(item.c, item.d);
          if (cell.h != CellCalcState.Interative)
          {
            if (state == CalcStateFlags.Circle)
              cell.h = CellCalcState.Circle;
            else
              cell.h = CellCalcState.Interative;
            item.a.gb(item.c, item.d, cell);
          }
        }
      }
    }

    public int GetObjectIndex(object value)
    {
      return UserDefinedValues.g(value, 1);
    }

    /// <summary>
    /// A quick case-insensitive text check, so formulas that cannot contain any key skip parsing.
    /// </summary>
    private static bool ContainsAnyKey(string text, IReadOnlyDictionary<string, string> replacements)
    {
      if (replacements == null || string.IsNullOrEmpty(text))
        return false;
      foreach (string key in replacements.Keys)
      {
        if (text.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Replaces the names of calls without i that are keys in replacements. Positions m and n come
    /// from the text without the leading equals sign, so 1 is added when one was present: a call
    /// covering 7 to 10 in the body becomes an edit at 8 of length 3.
    /// </summary>
    public string ReplaceNamesInFormula(string formula, IReadOnlyDictionary<string, string> replacements, bool c, bool definedName)
    {
      if (!ContainsAnyKey(formula, replacements))
        return formula;
      bool hasEquals = formula.StartsWith("=", StringComparison.Ordinal);
      string body = hasEquals ? formula.Substring(1) : formula;
      ParseOptions2 options = new ParseOptions2(OperatorNames, 0, 0, definedName ? FormulaKind.DefinedName : FormulaKind.General, c, false, false, false, null, false);
      Formula2 parsed = CompileFormula(body, options, null);
      List<TextReplacement> edits = new List<TextReplacement>();
      foreach (NameRef call in parsed.m<NameRef>())
      {
        string replacement;
        if (!call.i && replacements.TryGetValue(call.c, out replacement))
        {
          short start = call.m;
          int offset = hasEquals ? 1 : 0;
          edits.Add(new TextReplacement() { Start = start + offset, Length = call.n - start, Replacement = replacement });
        }
      }

      if (edits.Count < 1)
        return formula;
      // Edits are applied from the end of the text backward, so each removal and insert leaves
      // earlier start positions valid.
      edits.Sort(TextReplacement.CompareByStart);
      StringBuilder builder = new StringBuilder(formula);
      foreach (TextReplacement edit in edits)
      {
        builder.Remove(edit.Start, edit.Length);
        builder.Insert(edit.Start, edit.Replacement);
      }

      return builder.ToString();
    }

    public void ResetWorker()
    {
      Worker.k();
    }

    /// <summary>
    /// Matches exactly five decimal digits between &amp;# and ;. The two-digit forms handled in
    /// UnescapeXmlEntities never match it.
    /// </summary>
    internal static readonly Regex NumericEntityPattern = new Regex("&#(\\d{5});", RegexOptions.CultureInvariant);

    /// <summary>
    /// One pending edit of formula text: a start and length in the full text, and the text to put
    /// there.
    /// </summary>
    private struct TextReplacement
    {
      public int Start { get; set; }

      public int Length { get; set; }

      public string Replacement { get; set; }

      /// <summary>
      /// Orders by descending Start, so sorting puts the latest edits first. Equal starts compare
      /// as equal.
      /// </summary>
      public static int CompareByStart(TextReplacement x, TextReplacement y)
      {
        if (x.Start == y.Start)
          return 0;
        if (x.Start > y.Start)
          return -1;
        return 1;
      }
    }
  }
}
