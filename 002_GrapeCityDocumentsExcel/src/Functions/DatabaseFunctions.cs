/*
 * Implements the spreadsheet database functions (DAVERAGE, DCOUNT, DCOUNTA, DGET, DMAX, DMIN,
 * DPRODUCT, DSTDEV, DSTDEVP, DSUM, DVAR, DVARP), which aggregate one column of a table over the
 * rows that satisfy a criteria table. Each function reads a database range, a field and a criteria
 * range and checks the field kind. It then builds a DatabaseIterator, which resolves the field to
 * a column and compiles the criteria into OR-ed rows of AND-ed CriteriaTerm objects. The function
 * pulls matching rows with MoveNext, reads Current, and accumulates the numbers. Most of the
 * functions stop at the first error cell they see. CriteriaBuilder separately turns range and
 * criterion argument pairs into parallel arrays of ranges, operators and values.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions {
  static class CriteriaBuilder {
    /// <summary>
    /// Pairs args as (range, criterion): element 2i is the range and 2i+1 is its criterion, so an
    /// odd trailing element is ignored; for example, 5 args give count 2. args must hold at least
    /// one element, because args[0] is read before the loop to supply the sheet and format context
    /// used to parse every criterion.
    /// </summary>
    public static void BuildCriteria(RangeReference[] args, ICalcState context, out int count, out RangeReference[] ranges, out CompareOperator[] operators, out object[] values) {
      count = args.Length / 2;
      ranges = new RangeReference[count];
      operators = new CompareOperator[count];
      values = new object[count];
      RangeReference first = args[0];
      IIndexedValues sheet = first.SheetInfo;
      FormatContext culture = first.CellInfo;
      for (int i = 0; i < count; i++) {
        int index = i * 2;
        ranges[i] = args[index];
        // A null criterion slot becomes an equality test against the empty string instead of being
        // evaluated.
        if (args[index + 1] == null) {
          operators[i] = CompareOperator.EqualsTo;
          values[i] = "";
        } else {
          // The criterion is evaluated in the caller's calc state and then split by ParseCriteria
          // into an operator and a comparison value, always using the first range's sheet and
          // format context.
          CalcValue criterion = args[index + 1].Evaluate(context);
          CompareOperator op;
          object value;
          ValueConverter.ParseCriteria(sheet, criterion, out op, out value, culture, false);
          operators[i] = op;
          values[i] = value;
        }
      }
    }
  }

  class DAverageFunction : NumberFunction {
    public DAverageFunction() : base(new string[] { "DAVERAGE" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Averages the numeric cells of the field column over matching rows. The field must be text or
    /// a number; a logical field gives #VALUE! here, whereas DMAX, DSUM and the like accept it.
    /// Non-numeric cells are skipped. Example: matches holding 2, 4 and "x" give sum 6, count 2 and
    /// result 3.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number) {
        context.Error = CalcError.Value;
        return 0d;
      }
      double sum = 0d;
      int count = 0;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          sum += value.Number;
          count++;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      // No numeric match gives #DIV/0! rather than 0. This includes an iterator that could not
      // resolve the field or criteria and so yields no rows.
      if (count == 0) {
        context.Error = CalcError.Div0;
        return 0d;
      }
      return sum / count;
    }
  }

  class DCountFunction : NumberFunction {
    public DCountFunction() : base(new string[] { "DCOUNT" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Counts matching rows. When a field is held, only rows whose field cell is a number are
    /// counted. When no field is held, the iterator returns a row-index value for each match, so
    /// every matching row counts.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      System.Nullable<CalcValue> field = default(System.Nullable<CalcValue>);
      if (args.IsOmitted(1)) {
        field = new System.Nullable<CalcValue>(args.GetCellInfo(context, 1));
      }
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      // Only a single-area database range is accepted; a range with several areas gives #VALUE!
      // before any row is read.
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      // A held field must be text (a header name), a number (a 1-based column) or a logical; any
      // other kind gives #VALUE! before the iterator is built.
      if (field.HasValue) {
        CalcValue fieldValue = field.Value;
        if (fieldValue.RawKind != CellValueType2.Text) {
          fieldValue = field.Value;
          if (fieldValue.RawKind != CellValueType2.Number) {
            fieldValue = field.Value;
            if (fieldValue.RawKind != CellValueType2.Logical) {
              context.Error = CalcError.Value;
              return 0d;
            }
          }
        }
      }
      int count = 0;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      // Setup errors from the iterator (a header-only database, an unresolvable field, or a
      // criteria range with no data rows) are reported only when criteria.ValueType is not its
      // default. Otherwise iteration yields no rows and the count is 0.
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        // These two tests are not exclusive branches. With a field, a numeric cell is counted
        // here, and the else-if below still catches an error cell and aborts with it; text,
        // logical and empty field cells are ignored.
        if (field.HasValue && value.RawKind == CellValueType2.Number) {
          count++;
        }
        if (!field.HasValue && value.RawKind != CellValueType2.Error) {
          count++;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      return count;
    }
  }

  class DCountAFunction : NumberFunction {
    public DCountAFunction() : base(new string[] { "DCOUNTA" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Counts matching rows whose field cell is non-empty, or every matching row when no field is
    /// held. Unlike DCOUNT, the error check comes first, so an error cell in the field column
    /// aborts with that error even though it is non-empty.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      System.Nullable<CalcValue> field = default(System.Nullable<CalcValue>);
      if (args.IsOmitted(1)) {
        field = new System.Nullable<CalcValue>(args.GetCellInfo(context, 1));
      }
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.HasValue) {
        CalcValue fieldValue = field.Value;
        if (fieldValue.RawKind != CellValueType2.Text) {
          fieldValue = field.Value;
          if (fieldValue.RawKind != CellValueType2.Number) {
            fieldValue = field.Value;
            if (fieldValue.RawKind != CellValueType2.Logical) {
              context.Error = CalcError.Value;
              return 0d;
            }
          }
        }
      }
      int count = 0;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
        if (field.HasValue) {
          if (value.RawKind != CellValueType2.Empty) {
            count++;
          }
        } else {
          count++;
        }
      }
      return count;
    }
  }

  class DGetFunction : ElementFunction {
    public DGetFunction() : base(new string[] { "DGET" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Returns the field value of the single matching row. No match gives #VALUE!. A second match
    /// sets #NUM! but still returns the first row's value, so the error reaches callers only
    /// through context. An empty field throws ArgumentNullException instead of producing a cell
    /// error.
    /// </summary>
    protected override CalcValue EvaluateValue(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      CalcValue result;
      result = default(CalcValue);
      if (database == null || field.Kind == CellValueType2.Empty || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return result;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return result;
      }
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      // Current is read before the second MoveNext because MoveNext moves the iterator's row
      // position, after which Current would point at the second match.
      if (rows.MoveNext()) {
        result = rows.Current;
        if (rows.MoveNext()) {
          context.Error = CalcError.Num;
          return result;
        }
      } else {
        context.Error = CalcError.Value;
        return result;
      }
      return result;
    }
  }

  class DMaxFunction : NumberFunction {
    public DMaxFunction() : base(new string[] { "DMAX" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Returns the largest numeric field value among matching rows. Text, logical and empty cells
    /// are ignored, and the first error cell aborts with its error.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      bool found = false;
      double max = double.MinValue;
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          // The found flag forces the first numeric value to replace the double.MinValue seed, so
          // the seed never reaches the result.
          if (!found || value.Number > max) {
            max = value.Number;
          }
          found = true;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      // No numeric match returns 0 without setting an error; for example, matches holding only
      // text return 0.
      if (!found) {
        return 0d;
      }
      return max;
    }
  }

  class DMinFunction : NumberFunction {
    public DMinFunction() : base(new string[] { "DMIN" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Mirrors DMAX with the comparison reversed. Example: matches holding 7, -2 and "a" give -2,
    /// and no numeric match gives 0 with no error.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      bool found = false;
      double min = double.MaxValue;
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          if (!found || value.Number < min) {
            min = value.Number;
          }
          found = true;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      if (!found) {
        return 0d;
      }
      return min;
    }
  }

  class DProductFunction : NumberFunction {
    public DProductFunction() : base(new string[] { "DPRODUCT" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Multiplies the numeric field values of matching rows; for example, 2, 3 and 0.5 give 3.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      double product = 1d;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      bool found = false;
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          product *= value.Number;
          found = true;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      // With no numeric match the result is 0, not the seed 1, because found stays false.
      if (!found) {
        return 0d;
      }
      return product;
    }
  }

  class DStdevFunction : NumberFunction {
    public DStdevFunction() : base(new string[] { "DSTDEV" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Computes the sample standard deviation from running sums as sqrt((n*Σx² − (Σx)²) /
    /// (n*(n−1))). Example: 2 and 4 give n=2, Σx=6 and Σx²=20, so (40−36)/2 = 2 and the result is
    /// √2 ≈ 1.414.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      double sum = 0d;
      double sumOfSquares = 0d;
      double count = 0d;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          sum += value.Number;
          sumOfSquares += value.Number * value.Number;
          count++;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      // At least two numbers are needed because n−1 is a divisor; 0 or 1 numeric matches give
      // #DIV/0!.
      if (count <= 1d) {
        context.Error = CalcError.Div0;
        return 0d;
      }
      // Math.Max clamps a small negative numerator left by floating-point cancellation (for
      // example, with identical values), so Sqrt is never given a negative number and cannot
      // return NaN.
      return System.Math.Sqrt(System.Math.Max(0d, (count * sumOfSquares - sum * sum) / (count * (count - 1d))));
    }
  }

  class DStdevpFunction : NumberFunction {
    public DStdevpFunction() : base(new string[] { "DSTDEVP" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Computes the population standard deviation from the same running sums as DSTDEV, divided by
    /// n² instead. Example: 2 and 4 give (40−36)/4 = 1, so the result is 1; a single value gives 0.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      double sum = 0d;
      double sumOfSquares = 0d;
      double count = 0d;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          sum += value.Number;
          sumOfSquares += value.Number * value.Number;
          count++;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      // Only an empty set of numeric matches gives #DIV/0!, since n² is non-zero from one value
      // upward.
      if (count < 1d) {
        context.Error = CalcError.Div0;
        return 0d;
      }
      return System.Math.Sqrt(System.Math.Max(0d, (count * sumOfSquares - sum * sum) / (count * count)));
    }
  }

  class DSumFunction : NumberFunction {
    public DSumFunction() : base(new string[] { "DSUM" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Sums the numeric field values of matching rows. No match, or no numeric cell, returns 0
    /// without an error; the first error cell aborts with that error.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      double sum = 0d;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          sum += value.Number;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      return sum;
    }
  }

  class DVarFunction : NumberFunction {
    public DVarFunction() : base(new string[] { "DVAR" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Computes the sample variance, the DSTDEV formula without the square root: 2 and 4 give 2.
    /// Fewer than two numbers give #DIV/0!.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      double sum = 0d;
      double sumOfSquares = 0d;
      double count = 0d;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          sum += value.Number;
          sumOfSquares += value.Number * value.Number;
          count++;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      if (count <= 1d) {
        context.Error = CalcError.Div0;
        return 0d;
      }
      return System.Math.Max(0d, (count * sumOfSquares - sum * sum) / (count * (count - 1d)));
    }
  }

  class DVarpFunction : NumberFunction {
    public DVarpFunction() : base(new string[] { "DVARP" }) {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
    }
    /// <summary>
    /// Computes the population variance (n*Σx² − (Σx)²)/n². Example: 2 and 4 give 1, and a single
    /// value gives 0; no numeric match gives #DIV/0!.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args) {
      RangeReference database = args.GetValue(context, 0);
      CalcValue field = args.GetCellInfo(context, 1);
      RangeReference criteria = args.GetValue(context, 2);
      if (database == null || criteria == null) {
        throw new System.ArgumentNullException("arguments");
      }
      if (database.AreaCount > 1) {
        context.Error = CalcError.Value;
        return 0d;
      }
      if (field.RawKind != CellValueType2.Text && field.RawKind != CellValueType2.Number && field.RawKind != CellValueType2.Logical) {
        context.Error = CalcError.Value;
        return 0d;
      }
      double sum = 0d;
      double sumOfSquares = 0d;
      double count = 0d;
      DatabaseIterator rows = new DatabaseIterator(database, field, criteria);
      if (criteria.ValueType != default && rows.Error != CalcError.None) {
        context.Error = rows.Error;
        return 0d;
      }
      while (rows.MoveNext()) {
        CalcValue value = rows.Current;
        if (value.RawKind == CellValueType2.Number) {
          sum += value.Number;
          sumOfSquares += value.Number * value.Number;
          count++;
        } else if (value.RawKind == CellValueType2.Error) {
          context.Error = value.Error;
          return 0d;
        }
      }
      if (count <= 0d) {
        context.Error = CalcError.Div0;
        return 0d;
      }
      return System.Math.Max(0d, (count * sumOfSquares - sum * sum) / (count * count));
    }
  }

  /// <summary>
  /// Forward-only cursor over the data rows of a database range that satisfy a criteria range. Row
  /// 0 of both ranges is the header row, and _row starts at 0, so the first MoveNext lands on data
  /// row 1. Every early exit from the constructor leaves _criteria null, and a null _criteria makes
  /// MoveNext return false at once, so a failed setup yields no rows.
  /// </summary>
  class DatabaseIterator {
    private readonly RangeReference _database;
    /// <summary>
    /// The current database row; after MoveNext returns true it stays on the matched row, which
    /// Current reads.
    /// </summary>
    private int _row;
    /// <summary>
    /// Zero-based database column of the field, or -1 when no field was given; in that case Current
    /// returns the row index instead of a cell.
    /// </summary>
    private readonly int _column;
    private readonly CalcError _error;
    /// <summary>
    /// The outer list has one entry per criteria data row, and these entries are OR-ed. Each inner
    /// list holds one term per criteria column, and these terms are AND-ed.
    /// </summary>
    private readonly System.Collections.Generic.List<System.Collections.Generic.List<CriteriaTerm>> _criteria;

    public CalcError Error {
      get {
        return this._error;
      }
    }

    public CalcValue Current {
      get {
        if (_column < 0) {
          // Without a field column the returned value carries the row index in Number; DCOUNT and
          // DCOUNTA use it only to count the match.
          return new CalcValue() { Number = _row };
        }
        return _database.GetCell(_row, _column);
      }
    }

    public DatabaseIterator(RangeReference database, System.Nullable<CalcValue> field, RangeReference criteria) {
      // When the range's ValueType is not default and only the header row exists, there are no
      // data rows. Construction stops here with _database and _criteria unset, and MoveNext tests
      // _criteria before touching _database.
      if (database.ValueType != default && database.RowCount == 1) {
        this._error = CalcError.Value;
        return;
      }
      _database = database;
      int[] columns;
      if (!field.HasValue) {
        _column = -1;
      } else {
        CalcValue fieldValue = field.Value;
        if (fieldValue.RawKind == CellValueType2.Number) {
          // A numeric field is a 1-based column position: field 3 on a 4-column database gives
          // _column 2, while 0 or 5 fall outside 0..3 and give #VALUE! below.
          _column = NumberConverter.ToIntOrRefError(fieldValue.Number, ref this._error) - 1;
        } else if (fieldValue.RawKind == CellValueType2.Logical) {
          // A logical field maps TRUE to the first column and FALSE to -1, which then fails the
          // range check.
          _column = fieldValue.Logical ? 0 : -1;
        } else if (fieldValue.RawKind == CellValueType2.Text) {
          // A text field is looked up in the header row by FindColumn; an unknown name yields -1
          // and so #VALUE!.
          string fieldName = fieldValue.GetText(_database.SheetInfo);
          _column = DatabaseIterator.FindColumn(_database, fieldName);
        } else {
          _column = -1;
        }
        // Any unresolved or out-of-range column ends construction before _criteria is built.
        if (_column < 0 || _column >= _database.ColumnCount) {
          this._error = CalcError.Value;
          _column = -1;
          return;
        }
      }
      this._criteria = new System.Collections.Generic.List<System.Collections.Generic.List<CriteriaTerm>>();
      // Maps each criteria column to a database column index. The entry is -1 when the criteria
      // header is empty or an error, converts to empty text, or names no database column.
      columns = new int[criteria.ColumnCount];
      for (int col = 0; col < criteria.ColumnCount; col++) {
        CalcValue header = criteria.GetCell(0, col);
        if (header.RawKind == CellValueType2.Empty || header.RawKind == CellValueType2.Error) {
          columns[col] = -1;
        } else {
          CalcError error = CalcError.None;
          string headerText = ValueConverter.ToText(header, ref error, _database.SheetInfo, _database.CellInfo);
          if (string.IsNullOrEmpty(headerText)) {
            columns[col] = -1;
          } else {
            int index = DatabaseIterator.FindColumn(_database, headerText);
            columns[col] = index;
          }
        }
      }
      for (int row = 1; row < criteria.RowCount; row++) {
        System.Collections.Generic.List<CriteriaTerm> terms = new System.Collections.Generic.List<CriteriaTerm>();
        for (int col = 0; col < criteria.ColumnCount; col++) {
          CalcValue cell = criteria.GetCell(row, col);
          CriteriaTerm term = new CriteriaTerm();
          // A non-empty cell under an unmapped header becomes AlwaysFalse, so that whole criteria
          // row matches nothing. Otherwise ParseCriteriaWildcard supplies the operator and value.
          // Column -1 therefore appears only on AlwaysFalse or AlwaysTrue terms, which MoveNext
          // handles without reading a cell.
          if (cell.RawKind != CellValueType2.Empty) {
            if (columns[col] < 0) {
              term.Column = columns[col];
              term.Operator = CompareOperator.AlwaysFalse;
              terms.Add(term);
            } else {
              CompareOperator op;
              object value;
              ValueConverter.ParseCriteriaWildcard(_database.SheetInfo, cell, out op, out value, _database.CellInfo);
              term.Column = columns[col];
              term.Operator = op;
              term.Value = value;
              terms.Add(term);
            }
          } else {
            // An empty criteria cell places no condition; a criteria row whose cells are all empty
            // consists only of AlwaysTrue terms and matches every database row.
            term.Column = columns[col];
            term.Operator = CompareOperator.AlwaysTrue;
            terms.Add(term);
          }
        }
        // Every criteria column adds one term, so a row is skipped here only when the criteria
        // range has no columns.
        if (terms.Count > 0) {
          this._criteria.Add(terms);
        }
      }
      // A criteria range with only its header row has no conditions and is rejected with #VALUE!.
      if (this._criteria.Count == 0) {
        this._criteria = null;
        this._error = CalcError.Value;
        return;
      }
    }

    /// <summary>
    /// Returns the first database column whose header text equals name under an ordinal,
    /// case-insensitive comparison, so duplicate headers resolve to the leftmost. Returns -1 when
    /// none match. Conversion errors from the header cells are discarded.
    /// </summary>
    private static int FindColumn(RangeReference database, string name) {
      for (int col = 0; col < database.ColumnCount; col++) {
        CalcValue header = database.GetCell(0, col);
        CalcError error = CalcError.None;
        if (string.Equals(ValueConverter.ToText(header, ref error, database.SheetInfo, database.CellInfo), name, System.StringComparison.OrdinalIgnoreCase)) {
          return col;
        }
      }
      return -1;
    }

    /// <summary>
    /// Rewinds to the header row, so the next MoveNext starts again at data row 1.
    /// </summary>
    public void Reset() {
      _row = 0;
    }

    /// <summary>
    /// Advances to the next data row on which at least one criteria row has all its terms
    /// satisfied, and returns true leaving _row there for Current. With two criteria rows, a
    /// database row is accepted when every term of either row passes. Returns false once the rows
    /// run out, leaving _row at or past RowCount.
    /// </summary>
    public bool MoveNext() {
      if (this._criteria == null) {
        return false;
      }
      IIndexedValues sheet = _database.SheetInfo;
      int rowCount = _database.RowCount;
      // Incrementing before testing means the previously matched row is not returned again and
      // header row 0 is never tested.
      _row++;
      while (_row < rowCount) {
        foreach (System.Collections.Generic.List<CriteriaTerm> terms in this._criteria) {
          bool matched = true;
          foreach (CriteriaTerm term in terms) {
            if (term.Operator != CompareOperator.AlwaysTrue) {
              // AlwaysFalse fails this criteria row at once; the foreach then tries the next
              // criteria row against the same database row.
              if (term.Operator == CompareOperator.AlwaysFalse) {
                matched = false;
                break;
              }
              CalcValue cell = _database.GetCell(_row, term.Column);
              // Comparisons use the culture of the range's Owner, while the criteria values were
              // parsed with the database's format context.
              if (!CriteriaMatcher.Matches(sheet, cell, term.Operator, term.Value, _database.Owner.Culture)) {
                matched = false;
                break;
              }
            }
          }
          if (matched) {
            return true;
          }
        }
        _row++;
      }
      return false;
    }
  }

  /// <summary>
  /// One compiled condition: the database column to read, the comparison operator, and the parsed
  /// value to compare against.
  /// </summary>
  class CriteriaTerm {
    public int Column;
    public CompareOperator Operator;
    public object Value;
    public CriteriaTerm() {
    }
  }
}
