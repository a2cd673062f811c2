/*
 * Writes .NET data into a worksheet range: sequences, 2-D arrays, nested sequences, string-keyed
 * dictionaries, DataTable and DataRowView rows, and objects read through public properties. The
 * Import methods find an item type, or take a DataTable's columns, build an ImportPlan of
 * ColumnMapping entries and a fill type, and dispatch to a fill routine, through
 * ReflectionHelper.InvokeGeneric when the type is known only at run time. Fill routines read items
 * in pooled segments, turn each column into typed arrays via the mapping's accessor, and write
 * them as typed runs or through the range's Value setter. InsufficientSpaceHandling picks
 * truncation or cell insertion; DateTime and TimeSpan columns are then formatted.
 */
#nullable disable

using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using GrapeCity.Documents.Excel.Resources;
using Math = System.Math;

namespace GrapeCity.Documents.Excel;
#region FromData fill

internal static class DataImportHelper
{
  /// <summary>
  /// Number of items buffered per segment by FillRows, FillObjectsAsRow and FillObjectsAsBag, and
  /// the size requested for each pooled array. It is static and mutable, so ResetWorkerCount
  /// changes the segment size for every later import in the process.
  /// </summary>
  private static int _insertPartSize = 10 * 1024;

  /// <summary>
  /// Shared empty result of GetFormattedRanges; ApplyFormats only reads its Count, so the same
  /// instance can be handed out every time.
  /// </summary>
  private static readonly CalcOperand s_emptyRanges = new CalcOperand();
  /// <summary>
  /// Open generic definitions compared against GetGenericTypeDefinition() results when scanning an
  /// item type's interfaces for dictionary and sequence shapes.
  /// </summary>
  private static readonly Type s_readOnlyDictionaryType = typeof(IReadOnlyDictionary<,>);
  private static readonly Type s_dictionaryType = typeof(IDictionary<,>);
  private static readonly Type s_nonGenericDictionaryType = typeof(IDictionary);
  private static readonly Type s_enumerableType = typeof(IEnumerable);
  private static readonly Type s_genericEnumerableType = typeof(IEnumerable<>);

  /// <summary>
  /// Value types that IsScalarType accepts. FillWithNestedIEnumerable writes ragged rows one at a
  /// time across the sheet only for these; string and the nullable forms are absent, so ragged
  /// nested strings or nullables take the column-by-column path instead.
  /// </summary>
  private static readonly HashSet<Type> s_scalarTypes = new HashSet<Type>() {
    typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
    typeof(float), typeof(double), typeof(decimal), typeof(bool), typeof(char), typeof(DateTime), typeof(TimeSpan), typeof(CalcError),
  };

  /// <summary>
  /// Maps every type treated as a primitive, including string and the nullable forms, to a
  /// one-column mapping. Key membership defines a primitive for IsPrimitiveType,
  /// TryGetColumnsInfoFromPrimitives and GetBindableMembers. These mappings carry no accessor; only
  /// their type and ValueKind are used, and only the DateTime and TimeSpan entries set a ValueKind,
  /// which is what makes ApplyFormats give those columns a number format.
  /// </summary>
  private static readonly Dictionary<Type, ColumnMapping[]> s_primitiveColumns = new Dictionary<Type, ColumnMapping[]>() {
    { typeof(sbyte), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(sbyte), AllowNull = false } } },
    { typeof(byte), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(byte), AllowNull = false } } },
    { typeof(short), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(short), AllowNull = false } } },
    { typeof(ushort), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(ushort), AllowNull = false } } },
    { typeof(int), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(int), AllowNull = false } } },
    { typeof(CalcError), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(CalcError), AllowNull = false } } },
    { typeof(uint), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(uint), AllowNull = false } } },
    { typeof(long), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(long), AllowNull = false } } },
    { typeof(ulong), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(ulong), AllowNull = false } } },
    { typeof(float), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(float), AllowNull = false } } },
    { typeof(double), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(double), AllowNull = false } } },
    { typeof(decimal), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(decimal), AllowNull = false } } },
    { typeof(bool), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(bool), AllowNull = false } } },
    { typeof(DateTime), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(DateTime), AllowNull = false, ValueKind = ValueKind3.DateTime } } },
    { typeof(TimeSpan), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(TimeSpan), AllowNull = false, ValueKind = ValueKind3.TimeSpan } } },
    { typeof(char), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(char), AllowNull = false } } },
    { typeof(string), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(string), AllowNull = false } } },
    { typeof(sbyte?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(sbyte?), AllowNull = false } } },
    { typeof(byte?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(byte?), AllowNull = false } } },
    { typeof(short?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(short?), AllowNull = false } } },
    { typeof(ushort?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(ushort?), AllowNull = false } } },
    { typeof(int?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(int?), AllowNull = false } } },
    { typeof(CalcError?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(CalcError?), AllowNull = false } } },
    { typeof(uint?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(uint?), AllowNull = false } } },
    { typeof(long?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(long?), AllowNull = false } } },
    { typeof(ulong?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(ulong?), AllowNull = false } } },
    { typeof(float?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(float?), AllowNull = false } } },
    { typeof(double?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(double?), AllowNull = false } } },
    { typeof(decimal?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(decimal?), AllowNull = false } } },
    { typeof(bool?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(bool?), AllowNull = false } } },
    { typeof(DateTime?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(DateTime?), AllowNull = false, ValueKind = ValueKind3.DateTime } } },
    { typeof(TimeSpan?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(TimeSpan?), AllowNull = false, ValueKind = ValueKind3.TimeSpan } } },
    { typeof(char?), new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(char?), AllowNull = false } } },
  };

  /// <summary>
  /// Probes the item shape in a fixed order and returns the first match, with a null item type
  /// giving the empty plan. The 2-D check runs first because a double[,] reports double as its item
  /// type and would otherwise be taken as a flat primitive sequence. The dictionary checks run
  /// before the nested check because a string-keyed dictionary is also a sequence of KeyValuePair
  /// items. The property bag is the fallback, and a type with no bindable primitive properties ends
  /// as the empty plan through FromColumns.
  /// </summary>
  private static ImportPlan GetColumns(IEnumerable data, object first, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.Interfaces)] Type itemType) {
    if (itemType == null)
      return ImportPlan.Empty2;

    ColumnMapping[] info;
    // This check looks at the data object itself, not the item type, since only the container
    // reveals that the values form a rectangle.
    if (TryGetColumnsInfoFrom2DArray(data, itemType, out info))
      return new ImportPlan(info, ColumnFillType.PrimitiveArray2D);

    if (TryGetColumnsInfoFromPrimitives(itemType, out info))
      return new ImportPlan(info, ColumnFillType.Primitives);

    // Interfaces are read once and shared by the following interface-based checks; a
    // Dictionary<string, T> implements both IReadOnlyDictionary and IDictionary, so it is caught
    // by the read-only check first.
    Type[] interfaces = GetAllInterfaces(itemType);
    if (TryGetColumnsInfoForReadOnlyDictionaryType(first, interfaces, null, out info))
      return ImportPlan.FromColumns(info);

    if (TryGetColumnsInfoForNDictionaryType(first, interfaces, null, out info))
      return ImportPlan.FromColumns(info);

    // Non-generic IDictionary items such as Hashtable are handled here; only keys that are strings
    // become columns.
    if (TryGetColumnsInfoForDictionaryType(first, itemType, null, out info))
      return ImportPlan.FromColumns(info);

    // Items that are themselves sequences, such as int[] or List<string>, become one sheet row
    // each, with element i in column i.
    if (TryGetColumnsInfoFromNestedPrimitives(interfaces, itemType, out info))
      return new ImportPlan(info, ColumnFillType.NestedPrimitives);

    if (TryGetColumnsInfoForTypedData(itemType, first, out info))
      return ImportPlan.FromColumns(info);

    if (TryGetColumnsInfoForDynamicType(itemType, first, out info))
      return ImportPlan.FromColumns(info);

    // Reached only when the item type is exactly object (for example an object[] or
    // IEnumerable<object>); the single column passes each value through EnsureExcelObject and is
    // filled like a flat primitive sequence.
    if (TryGetColumnsInfoForObjectType(itemType, out info))
      return new ImportPlan(info, ColumnFillType.Primitives);

    return ImportPlan.FromColumns(GetColumnsInfoForPropertyBag(itemType));
  }

  /// <summary>
  /// Builds the one-column mapping for object items; the accessor is EnsureExcelObject, so values
  /// that are not IConvertible scalars or TimeSpan are written as blanks.
  /// </summary>
  private static bool TryGetColumnsInfoForObjectType(Type type, out ColumnMapping[] info) {
    if (type != typeof(object)) {
      info = null;
      return false;
    }

    info = new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(object), ValueAccessor = new Func<object, object>(EnsureExcelObject) } };
    return true;
  }

  /// <summary>
  /// Uses the first IReadOnlyDictionary&lt;,&gt; interface found; it qualifies only with string
  /// keys. Columns come from the keys of the given first item unless names are supplied, so keys
  /// that appear only in later items produce no column.
  /// </summary>
  private static bool TryGetColumnsInfoForReadOnlyDictionaryType(object item, Type[] interfaces, IEnumerable<string> names, out ColumnMapping[] info) {
    Type dictionaryType = interfaces.FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == s_readOnlyDictionaryType);
    if (dictionaryType != null) {
      Type[] arguments = dictionaryType.GetGenericArguments();
      if (arguments[0] == typeof(string)) {
        info = GetColumnsInfoForNestedPrimitiveDictionaryType(item, arguments[1], names);
        return true;
      }
    }

    info = null;
    return false;
  }

  /// <summary>
  /// Same as the read-only dictionary check, but for IDictionary&lt;,&gt;; it also receives a names
  /// list when the column selector returned strings.
  /// </summary>
  private static bool TryGetColumnsInfoForNDictionaryType(object item, Type[] interfaces, IEnumerable<string> names, out ColumnMapping[] info) {
    Type dictionaryType = interfaces.FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == s_dictionaryType);
    if (dictionaryType != null) {
      Type[] arguments = dictionaryType.GetGenericArguments();
      if (arguments[0] == typeof(string)) {
        info = GetColumnsInfoForNestedPrimitiveNDictionaryType(item, arguments[1], names);
        return true;
      }
    }

    info = null;
    return false;
  }

  [RequiresUnreferencedCode("It gets bindable members, which is not AOT compatible.")]
  private static ColumnMapping[] GetColumnsInfoForPropertyBag(Type type) {
    IReadOnlyList<PropertyInfo> properties = GetBindableMembers(type);
    ColumnMapping[] columns = new ColumnMapping[properties.Count];
    int index = 0;
    foreach (PropertyInfo property in properties) {
      columns[index] = ColumnMapping.FromProperty(type, property);
      index++;
    }

    return columns;
  }

  /// <summary>
  /// Handles item types that are sequences. An item type that is an array of rank two or more, such
  /// as int[,], is rejected with an exception. If the element type is a primitive, that element's
  /// shared mapping is returned; otherwise any enumerable item, generic or not, gets a single
  /// object column filtered by EnsureExcelObject. string never reaches here, because GetColumns
  /// matches it as a primitive first.
  /// </summary>
  private static bool TryGetColumnsInfoFromNestedPrimitives(Type[] interfaces, Type type, out ColumnMapping[] info) {
    if (type.IsArray && type.GetArrayRank() > 1) {
      throw NotSupportedNestedMultidimensionalArray();
    }

    bool isEnumerable = false;
    // TryGetElementType turns List<int> into int and int[] into int; interfaces already computed
    // by the caller are reused.
    if (TryGetElementType(type, interfaces, out Type elementType)) {
      if (TryGetColumnsInfoFromPrimitives(elementType, out ColumnMapping[] primitiveColumns)) {
        info = primitiveColumns;
        return true;
      }

      isEnumerable = true;
    }

    if (isEnumerable || s_enumerableType.IsAssignableFrom(type)) {
      info = new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(object), ValueAccessor = new Func<object, object>(EnsureExcelObject) } };
      return true;
    }

    info = null;
    return false;
  }

  /// <summary>
  /// Succeeds only when data is an Array of rank exactly 2: rank 1 returns false so other checks
  /// run, and rank 3 or more throws. A primitive element type reuses its shared mapping; any other
  /// element type becomes one object column through EnsureExcelObject.
  /// </summary>
  private static bool TryGetColumnsInfoFrom2DArray(IEnumerable data, Type type, out ColumnMapping[] info) {
    Array array = data as Array;
    if (array == null) {
      info = null;
      return false;
    }

    int rank = array.Rank;
    if (rank < 2) {
      info = null;
      return false;
    }

    if (rank > 2) {
      throw NotSupported2DArray();
    }

    if (TryGetColumnsInfoFromPrimitives(type, out ColumnMapping[] primitiveColumns)) {
      info = primitiveColumns;
      return true;
    }

    info = new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(object), ValueAccessor = new Func<object, object>(EnsureExcelObject) } };
    return true;
  }

  /// <summary>
  /// Non-generic dictionary columns are built from the first item's string keys, silently skipping
  /// keys of other types, or from the supplied names. Each getter returns null for a key missing in
  /// a given item, so that cell stays blank.
  /// </summary>
  private static bool TryGetColumnsInfoForDictionaryType(object item, Type type, IEnumerable<string> names, out ColumnMapping[] info) {
    if (s_nonGenericDictionaryType.IsAssignableFrom(type)) {
      IDictionary dictionary = item as IDictionary;
      if (dictionary != null) {
        List<ColumnMapping> columns = new List<ColumnMapping>(dictionary.Count);
        foreach (string name in names ?? dictionary.Keys.OfType<string>()) {
          columns.Add(new ColumnMapping { ColumnName = name, ColumnType = typeof(object), ValueAccessor = new Func<IDictionary, object>(Getter) });

          // The local function captures the foreach variable, which C# creates anew for each
          // iteration, so every column's getter looks up its own key.
          object Getter(IDictionary a) {
            if (a.Contains(name))
              return EnsureExcelObject(a[name]);

            return null;
          }
        }

        info = columns.ToArray();
        return true;
      }
    }

    info = null;
    return false;
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static ColumnMapping[] GetColumnsInfoForNestedPrimitiveDictionaryType(object item, Type type, IEnumerable<string> names) =>
    (ColumnMapping[])ReflectionHelper.InvokeGeneric(new Func<IReadOnlyDictionary<string, object>, IEnumerable<string>, ColumnMapping[]>(GetBagAlsoLikeGenericMethod<object>), new Type[] { type }, new object[] { item, names });

  /// <summary>
  /// Builds columns for a string-keyed read-only dictionary. For T equal to object each column goes
  /// through EnsureExcelObject; for a primitive T each column is typed T with nullability and value
  /// kind from T. Any other T adds no column, so a dictionary of, say, lists yields no columns and
  /// FromColumns turns that into an empty import.
  /// </summary>
  private static ColumnMapping[] GetBagAlsoLikeGenericMethod<T>(IReadOnlyDictionary<string, T> map, IEnumerable<string> names) {
    List<ColumnMapping> columns = new List<ColumnMapping>(map.Count);
    foreach (string name in names ?? map.Keys) {
      if (typeof(T) == typeof(object)) {
        columns.Add(new ColumnMapping { ColumnName = name, ColumnType = typeof(object), ValueAccessor = new Func<IReadOnlyDictionary<string, object>, object>(ObjectGetter) });
      } else if (IsPrimitiveType<T>()) {
        // Example: IReadOnlyDictionary<string, int> with keys "a" and "b" gives two int columns
        // with AllowNull false and a numeric value kind, which WriterCache routes to the
        // int-to-double writer.
        Type gettedType = typeof(T);
        columns.Add(new ColumnMapping { ColumnName = name, ColumnType = gettedType, ValueAccessor = new Func<IReadOnlyDictionary<string, T>, T>(Getter), AllowNull = ColumnMapping.IsNullable(gettedType), ValueKind = ToValueKind(gettedType) });
      }

      object ObjectGetter(IReadOnlyDictionary<string, object> a) {
        if (a.TryGetValue(name, out var result))
          return EnsureExcelObject(result);

        return null;
      }

      // A key missing from a later item yields default(T): 0 for int, which is written as the
      // number 0, but null for int? or string, which leaves the cell blank.
      T Getter(IReadOnlyDictionary<string, T> a) {
        if (a.TryGetValue(name, out var result))
          return result;

        return default(T);
      }
    }

    return columns.ToArray();
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static ColumnMapping[] GetColumnsInfoForNestedPrimitiveNDictionaryType(object item, Type type, IEnumerable<string> names) =>
    (ColumnMapping[])ReflectionHelper.InvokeGeneric(new Func<IDictionary<string, object>, IEnumerable<string>, ColumnMapping[]>(GetNBagAlsoLikeGenericMethod<object>), new Type[] { type }, new object[] { item, names });

  /// <summary>
  /// Same column building as GetBagAlsoLikeGenericMethod, for IDictionary&lt;string, T&gt;; names,
  /// when supplied, set both the columns and their order.
  /// </summary>
  private static ColumnMapping[] GetNBagAlsoLikeGenericMethod<T>(IDictionary<string, T> map, IEnumerable<string> names) {
    List<ColumnMapping> columns = new List<ColumnMapping>(map.Count);
    IEnumerable<string> colNames = names ?? map.Keys;
    foreach (string name in colNames) {
      if (typeof(T) == typeof(object)) {
        columns.Add(new ColumnMapping { ColumnName = name, ColumnType = typeof(object), ValueAccessor = new Func<IDictionary<string, object>, object>(ObjectGetter) });
      } else if (IsPrimitiveType<T>()) {
        Type gettedType = typeof(T);
        columns.Add(new ColumnMapping { ColumnName = name, ColumnType = gettedType, ValueAccessor = new Func<IDictionary<string, T>, T>(Getter), AllowNull = ColumnMapping.IsNullable(gettedType), ValueKind = ToValueKind(gettedType) });
      }

      object ObjectGetter(IDictionary<string, object> a) {
        if (a.TryGetValue(name, out var result))
          return EnsureExcelObject(result);

        return null;
      }

      T Getter(IDictionary<string, T> a) {
        if (a.TryGetValue(name, out var result))
          return result;

        return default(T);
      }
    }

    return columns.ToArray();
  }

  /// <summary>
  /// DataRowView items take their columns from the view's underlying table; the check needs the
  /// first item to be a DataRowView, since the table is reached through that instance.
  /// </summary>
  private static bool TryGetColumnsInfoForDynamicType(Type type, object item, out ColumnMapping[] info) {
    if (type == typeof(DataRowView)) {
      if (item is DataRowView rowView) {
        info = GetColumnsInfoForData(rowView.DataView.Table.Columns, true);
        return true;
      }
    }

    info = null;
    return false;
  }

  /// <summary>
  /// Creates one mapping per table column in table order. Each getter reads by the column's
  /// position i, which must match the row's own column order; a column type with no typed reader
  /// becomes an object column whose getter returns null, so it imports blank.
  /// </summary>
  private static ColumnMapping[] GetColumnsInfoForData(DataColumnCollection columns, bool isDataView) {
    int count = columns.Count;
    ColumnMapping[] infoArray = new ColumnMapping[count];
    for (int i = 0; i < count; i++) {
      DataColumn column = columns[i];
      string columnName = column.ColumnName;
      // resultType can differ from DataType: a value-type column that allows DBNull becomes
      // Nullable<T>, and an unsupported type becomes object.
      var getter = RowValueReaderFactory.CreateGetter2D(column.DataType, column.AllowDBNull, i, isDataView, out var resultType);
      infoArray[i] = new ColumnMapping { ColumnName = columnName, ColumnType = resultType, ValueAccessor = getter, ValueKind = ToValueKind(resultType) };
    }

    return infoArray;
  }

  /// <summary>
  /// DataRow items use the columns of the row's own table; DataRowView readers are not used for
  /// them.
  /// </summary>
  private static bool TryGetColumnsInfoForTypedData(Type type, object item, out ColumnMapping[] info) {
    if (type == typeof(DataRow)) {
      if (item is DataRow dataRow) {
        info = GetColumnsInfoForData(dataRow.Table.Columns, false);
        return true;
      }
    }

    info = null;
    return false;
  }

  [RequiresUnreferencedCode("This method uses reflection to construct generic types or get members. Read the user manual or contact support if it has AOT compatibility issues at runtime.")]
  public static DataImportResult ImportObjects<T>(RangeImpl range, IEnumerable<T> data, DataImportOptions options) {
    IEnumerable<object> objData = data.Cast<object>();
    if (!objData.Any())
      return DataImportResult.Empty;

    object first = objData.FirstOrDefault();

    // isItemTypeDefault is true when the item type equals the sequence's own element type; then
    // the already-typed data can go straight to the generic fill with T. Otherwise the item type
    // came from the ItemTypeProvider or the first item, and FillWithItemType re-types the data by
    // reflection.
    Type itemType = GetItemType(data, options, first, out bool isTypeKnown, out bool isItemTypeDefault);
    ImportPlan plan = GetColumnInfo(data, options, first, itemType, isTypeKnown);

    if (plan.FillType == ColumnFillType.Empty)
      return DataImportResult.Empty;

    if (isItemTypeDefault) {
      return FillWith1DArrayOrCollection<T>(range, data, plan, options);
    } else {
      return FillWithItemType(range, data, itemType, plan, options);
    }
  }

  [RequiresUnreferencedCode("This method uses reflection to construct generic types or get members. Read the user manual or contact support if it has AOT compatibility issues at runtime.")]
  public static DataImportResult ImportEnumerable(RangeImpl range, IEnumerable data, DataImportOptions options) {
    var objData = data.Cast<object>();
    if (!objData.Any())
      return DataImportResult.Empty;

    object first = objData.FirstOrDefault();

    // The default-type flag is discarded because this path has no static T to fill with.
    Type itemType = GetItemType(data, options, first, out bool isTypeKnown, out _);
    ImportPlan plan = GetColumnInfo(data, options, first, itemType, isTypeKnown);

    if (plan.FillType == ColumnFillType.Empty)
      return DataImportResult.Empty;

    // A DataView enumerates DataRowView objects, so it is cast and filled as a DataRowView
    // sequence with the Objects plan built from the view's table.
    if (data is DataView dataView)
      return FillWith1DArrayOrCollection<DataRowView>(range, dataView.Cast<DataRowView>(), plan, options);

    return FillWithItemType(range, data, itemType, plan, options);
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static ImportPlan GetColumnInfo(IEnumerable data, DataImportOptions options, object first, Type itemType, bool isTypeKnown) {
    var columnsProvider = options.ColumnsSelector;

    if (columnsProvider != null) {
      IEnumerable columnsData = columnsProvider.Invoke(data);
      if (columnsData != null)
        return GetColumnInfoFromProvider(data, first, itemType, isTypeKnown, columnsData);
    }

    return GetColumns(data, first, itemType);
  }

  [RequiresUnreferencedCode("This method uses reflection to construct generic types or get members. Read the user manual or contact support if it has AOT compatibility issues at runtime.")]
  public static DataImportResult ImportDataTable(RangeImpl range, DataTable table, DataImportOptions options) {
    Func<object, IEnumerable> columnsProvider = options.ColumnsSelector;
    ImportPlan plan;
    if (columnsProvider != null) {
      plan = ImportPlan.FromColumns(GetColumnsInfoForTable(table, columnsProvider)
             ?? GetColumnsInfoForData(table.Columns, false));
    } else {
      plan = ImportPlan.FromColumns(GetColumnsInfoForData(table.Columns, false));
    }
    if (plan.FillType == ColumnFillType.Empty)
      return DataImportResult.Empty;

    var rows = table.Rows.Cast<DataRow>();
    return FillWith1DArrayOrCollection<DataRow>(range, rows, plan, options);
  }

  /// <summary>
  /// The runtime shape of the selector result decides the column source: ints and DataColumns work
  /// only with DataRow or DataRowView items, strings name keys or properties, and anything else
  /// must be a set of delegates. IEnumerable&lt;int&gt; is tested before the more general shapes so
  /// an int list is never taken as delegates.
  /// </summary>
  private static ImportPlan GetColumnInfoFromProvider(IEnumerable data, object first, Type itemType, bool isTypeKnown, IEnumerable columnsData) {
    if (columnsData is IEnumerable<int> int32s)
      return ImportPlan.FromColumns(GetColumnInfoForColumns(first, int32s));

    if (columnsData is IEnumerable<DataColumn> dataColumns)
      return ImportPlan.FromColumns(GetColumnInfoForColumns(first, dataColumns));

    if (columnsData is IEnumerable<string> strings)
      return ImportPlan.FromColumns(GetColumnInfoForColumns(data, first, itemType, isTypeKnown, strings));

    if (columnsData != null)
      return ImportPlan.FromColumns(GetColumnsInfoForColumns(columnsData));

    return GetColumns(data, first, itemType);
  }

  /// <summary>
  /// Table counterpart of GetColumnInfoFromProvider: ints, DataColumns and strings select table
  /// columns, other results must be delegates, and a null result selects every column.
  /// </summary>
  private static ColumnMapping[] GetColumnsInfoForTable(DataTable table, Func<object, IEnumerable> columnsProvider) {
    IEnumerable columns = columnsProvider.Invoke(table);
    if (columns is IEnumerable<int> int32s)
      return GetColumnsInfoForColumnIndices(table.Columns, int32s, false);

    if (columns is IEnumerable<DataColumn> dataColumns)
      return GetColumnsInfoForDataColumns(table.Columns, dataColumns, false);

    if (columns is IEnumerable<string> strings)
      return GetColumnsInfoForNames(table.Columns, strings, false);

    if (columns != null)
      return GetColumnsInfoForColumns(columns);

    return GetColumnsInfoForData(table.Columns, false);
  }

  /// <summary>
  /// Named columns must be exactly IEnumerable&lt;(string, Delegate)&gt;, since ValueTuple is a
  /// struct and gets no covariance; bare delegates match through IEnumerable covariance, so a
  /// List&lt;Func&lt;Person, int&gt;&gt; qualifies. Any other result throws.
  /// </summary>
  private static ColumnMapping[] GetColumnsInfoForColumns(IEnumerable data) {
    if (data is IEnumerable<ValueTuple<string, Delegate>> tupleColumns)
      return GetColumnsInfoForTupleDelegates(tupleColumns);

    if (data is IEnumerable<Delegate> delegates)
      return GetColumnsInfoForDelegates(delegates);

    throw NotSupportedColumnsSelectorResultException();
  }

  /// <summary>
  /// Columns built from bare delegates have no name; importing them with IncludeColumnsHeader makes
  /// EnsureColumnName throw.
  /// </summary>
  private static ColumnMapping[] GetColumnsInfoForDelegates(IEnumerable<Delegate> delegates) {
    List<ColumnMapping> columns = new List<ColumnMapping>();
    foreach (Delegate item in delegates) {
      Type resultType = CheckDelegate(item);
      columns.Add(new ColumnMapping { ColumnType = resultType, ValueAccessor = item, AllowNull = ColumnMapping.IsNullable(resultType), ValueKind = ToValueKind(resultType) });
    }

    return columns.ToArray();
  }

  private static ColumnMapping[] GetColumnsInfoForTupleDelegates(IEnumerable<ValueTuple<string, Delegate>> tupleColumns) {
    List<ColumnMapping> columns = new List<ColumnMapping>();

    // Each tuple's string becomes the header text and the delegate's return type picks the writer
    // in WriterCache.
    foreach ((string name, Delegate item) in tupleColumns) {
      Type resultType = CheckDelegate(item);
      columns.Add(new ColumnMapping { ColumnName = name, ColumnType = resultType, ValueAccessor = item, AllowNull = ColumnMapping.IsNullable(resultType), ValueKind = ToValueKind(resultType) });
    }

    return columns.ToArray();
  }

  /// <summary>
  /// Validates a selector delegate and returns its return type, which becomes the column type.
  /// Checks run in order: null, then a void return, then whether it is a one-argument Func; an
  /// Action&lt;Person&gt; therefore fails on the void check first. The Func's argument must be
  /// compatible with the item type, since PooledBuffer.ConvertTo casts the delegate to
  /// Func&lt;TItem, TValue&gt; and throws if that fails.
  /// </summary>
  private static Type CheckDelegate(Delegate item) {
    if (item == null) {
      throw ColumnsProviderEmptyFunc();
    }

    MethodInfo mi = item.Method;
    if (mi.ReturnType == typeof(void)) {
      throw ColumnsProviderFuncNoReturnType();
    }

    Type itemType = item.GetType();
    if (!itemType.IsGenericType || itemType.GetGenericTypeDefinition() != typeof(Func<,>)
    ) {
      throw ColumnsProviderNotFunc();
    }

    return mi.ReturnType;
  }

  /// <summary>
  /// Resolves selector strings as column names. DataRow and DataRowView items map names to table
  /// columns; 2-D arrays, primitive items and nested sequences cannot take names and throw. Note
  /// that IDictionary&lt;,&gt; is probed before IReadOnlyDictionary&lt;,&gt; here, the reverse of
  /// GetColumns, and anything left is treated as a property bag.
  /// </summary>
  private static ColumnMapping[] GetColumnInfoForColumns(IEnumerable data, object first, Type itemType, bool isTypeKnown, IEnumerable<string> columns) {
    if (first is DataRow row)
      return GetColumnsInfoForNames(row.Table.Columns, columns, false);

    if (first is DataRowView rowView)
      return GetColumnsInfoForNames(rowView.DataView.Table.Columns, columns, true);

    if (TryGetColumnsInfoFrom2DArray(data, itemType, out var info))
      throw NotSupportedColumnsSelectorGetStringException();

    if (TryGetColumnsInfoFromPrimitives(itemType, out info))
      throw NotSupportedColumnsSelectorGetStringForPrimitivesException();

    Type[] interfaces = GetAllInterfaces(itemType);
    if (TryGetColumnsInfoForNDictionaryType(first, interfaces, columns, out info))
      return info;

    if (TryGetColumnsInfoForReadOnlyDictionaryType(first, interfaces, columns, out info))
      return info;

    if (TryGetColumnsInfoForDictionaryType(first, itemType, columns, out info))
      return info;

    if (TryGetColumnsInfoFromNestedPrimitives(interfaces, itemType, out info))
      throw NotSupportedColumnsSelectorGetStringException();

    return GetColumnsInfoForPropertyBag(itemType, isTypeKnown, columns);
  }

  /// <summary>
  /// DataColumn selectors are accepted only for DataRow or DataRowView items, whose table supplies
  /// the column positions.
  /// </summary>
  private static ColumnMapping[] GetColumnInfoForColumns(object first, IEnumerable<DataColumn> columns) {
    if (first is DataRow row)
      return GetColumnsInfoForDataColumns(row.Table.Columns, columns, false);

    if (first is DataRowView rowView)
      return GetColumnsInfoForDataColumns(rowView.DataView.Table.Columns, columns, true);

    throw NotSupportedColumnsSelectorGetDataColumnException();
  }

  /// <summary>
  /// Integer selectors are table column positions and are accepted only for DataRow or DataRowView
  /// items.
  /// </summary>
  private static ColumnMapping[] GetColumnInfoForColumns(object first, IEnumerable<int> columns) {
    if (first is DataRow row)
      return GetColumnsInfoForColumnIndices(row.Table.Columns, columns, false);

    if (first is DataRowView rowView)
      return GetColumnsInfoForColumnIndices(rowView.DataView.Table.Columns, columns, true);

    throw NotSupportedColumnsSelectorGetInt32Exception();
  }

  [RequiresUnreferencedCode("Get bindable members is not AOT compatible.")]
  private static ColumnMapping[] GetColumnsInfoForPropertyBag(Type type, bool isTypeKnown, IEnumerable<string> names) {
    List<ColumnMapping> columns = new List<ColumnMapping>();

    if (isTypeKnown && type != typeof(object)) {
      Dictionary<string, PropertyInfo> propertyInfos = GetBindableMembers(type).ToDictionary(p => p.Name, p => p);
      foreach (string name in names) {
        if (propertyInfos.TryGetValue(name, out PropertyInfo info)) {
          columns.Add(ColumnMapping.FromProperty(type, info));
        }
      }
    } else {
      foreach (string name in names) {
        columns.Add(new ColumnMapping { ColumnName = name, ColumnType = typeof(object), ValueAccessor = new Func<object, object>(Getter) });

        // The runtime type is taken per item, so items of different classes can share a column
        // name. Null items never reach this getter because the mapping keeps the default AllowNull
        // of true and ConvertTo skips them.
        object Getter(object a) => ReflectionHelper.GetPropertyValue(a, a.GetType(), name, false);
      }
    }

    return columns.ToArray();
  }

  /// <summary>
  /// Positions come from IndexOf on the target table, so a DataColumn that does not belong to it
  /// gets -1 and the row read fails when the fill runs.
  /// </summary>
  private static ColumnMapping[] GetColumnsInfoForDataColumns(DataColumnCollection columns, IEnumerable<DataColumn> dataColumns, bool isDataView) {
    List<ColumnMapping> items = new List<ColumnMapping>(columns.Count);
    foreach (DataColumn dataColumn in dataColumns) {
      string name = dataColumn.ColumnName;
      var getter = RowValueReaderFactory.CreateGetter2D(dataColumn.DataType, dataColumn.AllowDBNull, columns.IndexOf(dataColumn), isDataView, out var resultType);
      items.Add(new ColumnMapping { ColumnName = name, ColumnType = resultType, ValueAccessor = getter, ValueKind = ToValueKind(resultType) });
    }

    return items.ToArray();
  }

  /// <summary>
  /// Names must exist in the table: the string indexer of DataColumnCollection returns null for an
  /// unknown name, and reading DataType from it then fails.
  /// </summary>
  private static ColumnMapping[] GetColumnsInfoForNames(DataColumnCollection columns, IEnumerable<string> names, bool isDataView) {
    List<ColumnMapping> items = new List<ColumnMapping>(columns.Count);
    foreach (string name in names) {
      DataColumn column = columns[name];
      var getter = RowValueReaderFactory.CreateGetter2D(column.DataType, column.AllowDBNull, columns.IndexOf(column), isDataView, out var resultType);
      items.Add(new ColumnMapping { ColumnName = name, ColumnType = resultType, ValueAccessor = getter, ValueKind = ToValueKind(resultType) });
    }

    return items.ToArray();
  }

  /// <summary>
  /// The given positions are used both to look up the column and as the reader index, so output
  /// order follows the selector, e.g. {2, 0} writes column 2 first.
  /// </summary>
  private static ColumnMapping[] GetColumnsInfoForColumnIndices(DataColumnCollection columns, IEnumerable<int> columnIndexList, bool isDataView) {
    List<ColumnMapping> items = new List<ColumnMapping>(columns.Count);
    foreach (int columnIdx in columnIndexList) {
      DataColumn column = columns[columnIdx];
      string name = column.ColumnName;
      var getter = RowValueReaderFactory.CreateGetter2D(column.DataType, column.AllowDBNull, columnIdx, isDataView, out var resultType);
      items.Add(new ColumnMapping { ColumnName = name, ColumnType = resultType, ValueAccessor = getter, ValueKind = ToValueKind(resultType) });
    }

    return items.ToArray();
  }

  /// <summary>
  /// Sets the segment size used by every later fill to 2. Five items written by FillObjectsAsRow
  /// then go out as segments of 2, 2 and 1 items.
  /// </summary>
  public static void ResetWorkerCount() {
    _insertPartSize = 2;
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static DataImportResult FillWithItemType(RangeImpl range, IEnumerable data, Type itemType, ImportPlan plan, DataImportOptions options) {
    if (plan.FillType == ColumnFillType.PrimitiveArray2D) {
      // Little hack to make AOT compiler see the following line.
      DelegateKeepAlive.Keep();
      // data is passed as object, so it must be an array of itemType[,]; that holds because the
      // 2-D plan exists only when data is a rank-2 Array and itemType is its element type.
      return ReflectionHelper.InvokeGeneric(new Func<RangeImpl, object[,], ImportPlan, DataImportOptions, DataImportResult>(FillWith2DArray<object>), new Type[] { itemType }, new object[] { range, data, plan, options }) as DataImportResult;
    }

    if (plan.FillType == ColumnFillType.NestedPrimitives) {
      // The inner element type is read from the plan's single column: the element type itself for
      // primitive elements, object otherwise.
      return FillWithPrimitiveNestedIEnumerableInternal(range, data, plan.Columns[0].ColumnType, plan, options);
    }

    // Data already implementing IEnumerable of the item type is passed through; otherwise it is
    // wrapped with Enumerable.Cast, which throws during enumeration at the first item that is not
    // of that type, for example an int in an ArrayList whose first item was a string.
    data = CastToItemType(data, itemType);
    return ReflectionHelper.InvokeGeneric(new Func<RangeImpl, IEnumerable<object>, ImportPlan, DataImportOptions, DataImportResult>(FillWith1DArrayOrCollection<object>), new Type[] { itemType }, new object[] { range, data, plan, options }) as DataImportResult;
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static DataImportResult FillWithPrimitiveNestedIEnumerableInternal(RangeImpl range, IEnumerable data, Type itemType, ImportPlan plan, DataImportOptions options) {
    data = CastToNestedItemType(data, itemType);

    // Little hack to make AOT compiler see the following line.
    DelegateKeepAlive.KeepInternal();
    return ReflectionHelper.InvokeGeneric(new Func<RangeImpl, IEnumerable<IEnumerable<object>>, ImportPlan, DataImportOptions, DataImportResult>(FillWithNestedIEnumerable<object>), new Type[] { itemType }, new object[] { range, data, plan, options }) as DataImportResult;
  }

  /// <summary>
  /// Writes a rectangle of rows by columns from dimensions 0 and 1, cut to the space limits. For a
  /// 3-by-4 array into a 2-by-2 range with InsertCells, SetColumnBottom inserts two columns two
  /// rows tall at column offset 2, shifting right, then SetRowBottom inserts one row four columns
  /// wide at row offset 2, shifting down, before anything is written.
  /// </summary>
  private static DataImportResult FillWith2DArray<T>(RangeImpl range, T[,] data, ImportPlan plan, DataImportOptions options) {

    if (!GetMaxNumber(range, options, out int maxRows, out int maxCols))
      return DataImportResult.Empty;

    int rows = Math.Min(maxRows, data.GetLength(0));
    int cols = Math.Min(maxCols, data.GetLength(1));
    if (rows < 1 || cols < 1)
      return DataImportResult.Empty;

    if (options.InsufficientSpaceHandling == InsufficientSpaceHandling.InsertCells) {
      int bottomRow = range.RowCount;
      SetColumnBottom(range, range.ColumnCount, cols, bottomRow);
      SetRowBottom(range, bottomRow, rows, cols);
    }

    // Each array column is written down the sheet as its own sequence; insertion is off because
    // space was made above.
    for (int i = 0; i < cols; i++) {
      var segmentEnumerable = new ArrayRowCollection<T>(data, rows, i);
      FillObjectsAsRow<T>((RangeImpl)range[0, i], segmentEnumerable, false, maxRows);
    }

    // The plan holds one shared mapping, which ApplyFormats applies to every written column.
    ApplyFormats(range, plan.Columns, rows, cols);

    return new DataImportResult(rows, cols);
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static DataImportResult FillWith1DArrayOrCollection<T>(RangeImpl range, IEnumerable<T> data, ImportPlan plan, DataImportOptions options) {
    ColumnMapping[] columns = plan.Columns;

    if (plan.FillType == ColumnFillType.NestedPrimitives) {
      return FillWithPrimitiveNestedIEnumerableInternal(range, data, columns[0].ColumnType, plan, options);
    }

    if (!GetMaxNumber(range, options, out int maxRows, out int maxCols))
      return DataImportResult.Empty;

    // An unknown count is signalled as -1, which makes later insertion happen segment by segment
    // instead of all at once.
    if (!data.TryGetNonEnumeratedCount(out int valueCount))
      valueCount = -1;

    var useInsertCells = options.InsufficientSpaceHandling == InsufficientSpaceHandling.InsertCells;
    var fillType = plan.FillType;
    switch (fillType) {
      // Primitive items fill across one sheet row when the range is no taller than wide, such as a
      // single cell or A1:E1, and down one column otherwise, such as A1:A10.
      case ColumnFillType.Primitives: {
          // Horizontal fill
          if (range.RowCount <= range.ColumnCount) {
            // The horizontal path returns only the number of values written; FillObjectsAsColumn
            // itself formats DateTime and TimeSpan values.
            int fillColumns = FillObjectsAsColumn<T>(range, data, columns, maxCols, useInsertCells, valueCount);
            return new DataImportResult(1, fillColumns);
          }

          // With a known count all needed rows are inserted at once and per-segment insertion is
          // switched off.
          if (useInsertCells && valueCount > 0) {
            SetRowBottom(range, range.RowCount, valueCount, 1);
            useInsertCells = false;
          }

          // Vertical fill
          int fillRows = FillObjectsAsRow<T>(range, data, useInsertCells, maxRows);
          // Formatting runs after writing and covers only the rows actually filled.
          ApplyFormats(range, columns, fillRows, 1);
          return new DataImportResult(fillRows, 1);
        }

      case ColumnFillType.Objects: {
          // The header takes one sheet row, so it is counted in the rows to insert.
          bool columnHeader = options.IncludeColumnsHeader;
          int maxColumns = Math.Min(maxCols, columns.Length);

          if (useInsertCells) {
            int rowBottom = range.RowCount;
            SetColumnBottom(range, range.ColumnCount, maxColumns, rowBottom);
            // Example: 100 items with a header into a 10-row range gives valueCount 101, and
            // SetRowBottom inserts 91 rows of maxColumns width before writing.
            if (valueCount > 0) {
              if (columnHeader) {
                valueCount++;
              }

              SetRowBottom(range, rowBottom, valueCount, maxColumns);
              useInsertCells = false;
            }
          }

          // When the count is unknown, insertCells is still true and FillObjectsAsBag inserts rows
          // as each segment arrives.
          int fillRows = FillObjectsAsBag<T>(range, data.GetEnumerator(), columns, useInsertCells, maxRows, maxColumns, columnHeader);
          ApplyFormats(range, columns, fillRows, maxColumns);
          return new DataImportResult(fillRows, maxColumns);
        }

      default:
        // Only Primitives and Objects plans are expected here; the other fill types are routed
        // elsewhere before this switch.
        throw new InvalidOperationException($"Internal error: Bad ColumnFillType {plan.FillType}");
    }
  }

  /// <summary>
  /// Writes one sheet row per inner sequence, with element i in column i. HasNestedSpace sizes the
  /// block and reports ragged rows. Ragged scalar rows are written row by row into a cleared block;
  /// indexable data is written one column at a time; other sequences are buffered in segments by
  /// FillRows. Outer data is enumerated again after sizing, so it must be repeatable.
  /// </summary>
  private static DataImportResult FillWithNestedIEnumerable<T>(RangeImpl range, IEnumerable<IEnumerable<T>> data, ImportPlan plan, DataImportOptions options) {

    if (!GetMaxNumber(range, options, out int maxRows, out int maxCols))
      return DataImportResult.Empty;

    // Both counts are cut to the space limits, e.g. rows of lengths 3, 5 and 2 in a 2-column range
    // give maxDepth 2.
    var hasSpace = HasNestedSpace(data, out int validRows, out int maxDepth);
    validRows = Math.Min(maxRows, validRows);
    maxDepth = Math.Min(maxCols, maxDepth);
    if (validRows < 1 || maxDepth < 1)
      return DataImportResult.Empty;

    if (options.InsufficientSpaceHandling == InsufficientSpaceHandling.InsertCells) {
      int bottomRow = range.RowCount;
      SetColumnBottom(range, range.ColumnCount, maxDepth, bottomRow);
      SetRowBottom(range, bottomRow, validRows, maxDepth);
    }

    ColumnMapping[] columns = plan.Columns;

    // Clearing first makes cells past the end of short rows and whole null rows blank instead of
    // keeping old contents; each row is then written across with insertion off, since space was
    // made above.
    if (hasSpace && IsScalarType<T>()) {
      range[0, 0, validRows, maxDepth].ClearContents();
      IEnumerator<IEnumerable<T>> rows = data.GetEnumerator();
      for (int r = 0; r < validRows; r++) {
        rows.MoveNext();
        IEnumerable<T> row = rows.Current;
        // A null row is skipped and stays blank from the clear.
        if (row != null)
          FillObjectsAsColumn<T>(range[r, 0, 1, 1], row, columns, maxDepth, false, -1);
      }
    } else if (data is IReadOnlyList<IEnumerable<T>> || data is T[][]) {
      // Jagged arrays and read-only lists are written one column at a time; NestedRowCollection
      // reads element c of every row by index, giving default(T) for null or short rows.
      for (int c = 0; c < maxDepth; c++) {
        var segment = new NestedRowCollection<T>(data, validRows, c);
        FillObjectsAsRow<T>((RangeImpl)range[0, c], segment, false, validRows);
      }

      ApplyFormats(range, columns, validRows, maxDepth);
    } else {
      // Other sequences are read in buffered segments so the outer data is enumerated only once
      // for writing.
      FillRows<T>(range, data.GetEnumerator(), validRows, maxDepth);
      ApplyFormats(range, columns, validRows, maxDepth);
    }

    return new DataImportResult(validRows, maxDepth);
  }

  /// <summary>
  /// Buffers up to _insertPartSize rows, then for each column copies element i of every buffered
  /// row into a pooled segment and writes it at the segment's row offset. size counts down the rows
  /// still allowed, so FillFrom stops once validRows rows are read. Returns the rows written.
  /// </summary>
  private static int FillRows<T>(RangeImpl range, IEnumerator<IEnumerable<T>> data, int size, int width) {
    BlockWriter<T> helper = PrimitiveReaderCache<T>.Get();
    int dataStart = 0;
    using (PooledBuffer<IEnumerable<T>> enumerators = PooledBuffer<IEnumerable<T>>.Rent(_insertPartSize)) {
      while (true) {
        int count = enumerators.FillFrom(data, size);
        if (count < 1)
          return dataStart;

        int offsetStart = dataStart;
        dataStart += count;
        size -= count;

        for (int i = 0; i < width; i++) {
          using (PooledBuffer<T> segment = PooledBuffer<T>.Rent(_insertPartSize)) {
            segment.FillColumnFrom(enumerators, count, i);
            helper((RangeImpl)range[0, i], segment, count, offsetStart);
          }
        }
      }
    }
  }

  /// <summary>
  /// Counts rows and the widest row, and reports whether row lengths vary. changeCount grows
  /// whenever a row's length differs from the largest seen so far: lengths 3, 3, 3 give 1 (false),
  /// while 3, 2 or 2, 3 give 2 (true). Null rows count as length 0. Empty data gives 0 rows and a
  /// depth of 0, which the caller turns into an empty result.
  /// </summary>
  private static bool HasNestedSpace<T>(IEnumerable<IEnumerable<T>> data, out int rows, out int maxDepth) {
    int rowIdx = 0;
    int colCount = -1;
    int changeCount = 0;
    foreach (IEnumerable<T> inner in data) {
      rowIdx++;
      int c = inner?.Count() ?? 0;
      if (c != colCount) {
        changeCount++;
        colCount = Math.Max(colCount, c);
      }

      // Counting stops one row past 1048576, so rows can be 1048577; the caller cuts it to
      // maxRows.
      if (rowIdx > 1048576)
        break;
    }

    rows = rowIdx;
    maxDepth = Math.Max(colCount, 0);
    return changeCount > 1;
  }

  /// <summary>
  /// Truncate limits output to the range's own size; the other modes allow the rows and columns
  /// between the range's start and the 1048576-row and 16384-column bounds. A false return, when
  /// either limit is below 1, makes callers return the empty result.
  /// </summary>
  private static bool GetMaxNumber(RangeImpl range, DataImportOptions options, out int maxRows, out int maxColumns) {
    if (options.InsufficientSpaceHandling == InsufficientSpaceHandling.Truncate) {
      maxRows = range.RowCount;
      maxColumns = range.ColumnCount;
    } else {
      maxRows = 1048576 - range.Row;
      maxColumns = 16384 - range.Column;
    }

    if (maxRows < 1 || maxColumns < 1)
      return false;

    return true;
  }

  /// <summary>
  /// Writes values across one sheet row from the range's first cell by assigning a 1-by-n array to
  /// Value, cut to maxValuesAllowed. An unknown count (negative) is found by enumerating the data.
  /// Only primitive T and object T are copied into the array; object values pass through
  /// EnsureExcelObject.
  /// </summary>
  private static int FillObjectsAsColumn<T>(RangeImpl range, IEnumerable<T> data, ColumnMapping[] columns, int maxValuesAllowed, bool useInsertCells, int countInData) {
    if (countInData < 0) {
      countInData = data.Count();
    }

    if (useInsertCells) {
      // The insert uses the full data count, not the capped one, and spans one row, shifting cells
      // to the right.
      SetColumnBottom(range, range.ColumnCount, countInData, 1);
    }

    int valuesAllowed = Math.Min(countInData, maxValuesAllowed);
    var column1x = range[0, 0, 1, valuesAllowed];
    var array = new T[1, valuesAllowed];
    int i = 0;

    if (IsPrimitiveType<T>()) {
      // DateTime and TimeSpan formats are set on the target cells before the values are written.
      if (columns[0].ValueKind == ValueKind3.TimeSpan || columns[0].ValueKind == ValueKind3.DateTime) {
        ApplyFormats(range, columns, 1, valuesAllowed);
      }

      foreach (var item in data.Take(valuesAllowed)) {
        array[0, i] = item;
        i++;
      }

      column1x.Value = array;
    } else if (typeof(T) == typeof(object)) {
      foreach (var item in data.Take(valuesAllowed)) {
        array[0, i] = (T)EnsureExcelObject(item);
        i++;
      }

      column1x.Value = array;
    }

    return valuesAllowed;
  }

  /// <summary>
  /// Gives DateTime columns standard format 21 and TimeSpan columns standard format 20 from the
  /// workbook's format context; other columns are skipped. Cells inside GetFormattedRanges are left
  /// out: the column's rectangle minus those ranges is formatted piece by piece, e.g. rows 0-9
  /// minus rows 3-4 gives parts 0-2 and 5-9.
  /// </summary>
  private static void ApplyFormats(RangeImpl range, ColumnMapping[] columns, int rows, int columnCount) {
    WorksheetImpl sheet = range.OwnerSheet;
    CalcOperand formattedRanges = GetFormattedRanges(sheet);
    bool noFormattedRanges = formattedRanges.Count == 0;
    FormatContext formats = sheet.ParentWorkbook.ModelCulture;
    for (int c = 0; c < columnCount; c++) {
      // A single mapping, as in primitive or 2-D imports, applies to every column.
      ColumnMapping column = columns.Length == 1 ? columns[0] : columns[c];
      string numberFormat;
      if (column.ValueKind == ValueKind3.DateTime) {
        numberFormat = formats.StandardFormats[21];
      } else {
        if (column.ValueKind != ValueKind3.TimeSpan) {
          continue;
        }

        numberFormat = formats.StandardFormats[20];
      }

      if (noFormattedRanges) {
        range[0, c, rows, 1].NumberFormat = numberFormat;
      } else {
        CalcOperand target = new CalcOperand();
        // The rectangle is in sheet coordinates so it can be subtracted from the sheet-level
        // ranges; parts are mapped back by subtracting range.Row, and c stays the column because
        // each part lies within it.
        target.Add(new CellRange5 { Row = range.Row, Column = range.Column + c, RowCount = rows, ColumnCount = 1 });
        target.Subtract(formattedRanges);
        foreach (CellRange5 part in target.GetRanges()) {
          range[part.Row - range.Row, c, part.RowCount, 1].NumberFormat = numberFormat;
        }
      }
    }
  }

  /// <summary>
  /// Combines the ranges stored under keys 3 and 2 by the sheet's GetRangesByKind. When both exist,
  /// secondary is unioned into primary and primary is returned; with one, it is returned alone;
  /// with none, the shared empty operand.
  /// </summary>
  private static CalcOperand GetFormattedRanges(WorksheetImpl sheet) {
    IDictionary<int, CalcOperand> rangesByKind = sheet.SheetDataAccess.Charts.GetRangesByKind();
    bool hasPrimary = rangesByKind.TryGetValue(3, out CalcOperand primary);
    bool hasSecondary = rangesByKind.TryGetValue(2, out CalcOperand secondary);
    if (hasPrimary & hasSecondary) {
      primary.Union(secondary);
      return primary;
    }

    if (hasPrimary)
      return primary;

    if (hasSecondary)
      return secondary;

    return s_emptyRanges;
  }

  /// <summary>
  /// Writes items down one column from the range's top cell and returns the count written, capped
  /// at maxCapacity. An array of a directly writable type is written in one call without copying;
  /// anything else is read in pooled segments, with rows inserted as needed before each segment is
  /// written at its offset.
  /// </summary>
  private static int FillObjectsAsRow<T>(RangeImpl range, IEnumerable<T> data, bool useInsertCells, int maxCapacity) {

    int dataStart = 0;
    // filled tracks the range's current height. With a 5-row range and 4-item segments, the first
    // segment (4 rows) inserts nothing; the second brings the total to 8, so 3 rows are inserted
    // and filled becomes 8.
    int filled = range.RowCount;
    var helper = PrimitiveReaderCache<T>.Get();
    if (data is T[] array && IsDirectWritable<T>()) {
      dataStart = Math.Min(maxCapacity, array.Length);
      if (useInsertCells) {
        SetRowBottom(range, filled, dataStart, 1);
      }

      // pooled is false because the array belongs to the caller; it must not go back to ArrayPool,
      // so no using block is needed.
      var whole = new PooledBuffer<T>(array, dataStart, false);
      helper(range, whole, dataStart, 0);
      return dataStart;
    }

    IEnumerator<T> enumerator = data.GetEnumerator();
    // Fill by segments, for better performance. Based on 1-D Enumeration.
    using (PooledBuffer<T> segments = PooledBuffer<T>.Rent(_insertPartSize)) {
      while (true) {
        // maxCapacity shrinks by each segment's count, so the loop ends at the cap or at the end
        // of data, whichever comes first.
        int count = segments.FillFrom(enumerator, maxCapacity);
        if (count < 1)
          return dataStart;

        int offsetStart = dataStart;
        dataStart += count;
        maxCapacity -= count;

        if (useInsertCells) {
          filled = SetRowBottom(range, filled, dataStart, 1);
        }

        helper(range, segments, count, offsetStart);
      }
    }
  }

  /// <summary>
  /// Writes one row per item and one column per mapping, with an optional header row of column
  /// names. Writers are chosen once per column from WriterCache by column type. Items are read in
  /// pooled segments; each column writer extracts its values for the segment through the mapping's
  /// accessor and writes them at the segment's row offset. The return value counts the header row.
  /// </summary>
  private static int FillObjectsAsBag<T>(RangeImpl range, IEnumerator<T> data, ColumnMapping[] columns,
    bool insertCells, int maxRows, int maxColumns, bool columnsHeader) {
    CellWriter<T>[] getters = new CellWriter<T>[maxColumns];
    for (int i = 0; i < maxColumns; i++) {
      // columns[i] relies on maxColumns being at most columns.Length, which the caller ensures
      // with Math.Min.
      getters[i] = WriterCache<T>.Get(columns[i]);
    }

    int dataStart;
    if (columnsHeader) {
      dataStart = 1;
      // A column without a name, as from bare delegates, makes EnsureColumnName throw before the
      // header is written.
      string[] propNames = columns.Take(maxColumns).Select(column => EnsureColumnName(column.ColumnName)).ToArray();
      FillObjectsAsColumn<string>(range[0, 0, 1, maxColumns], propNames, ColumnMapping.StringColumns, maxColumns, false, propNames.Length);
      // The header uses one row of the allowed capacity; with no rows left, no items are read.
      maxRows--;
      if (maxRows < 1)
        return 0;
    } else {
      dataStart = 0;
    }

    int dataFilled = dataStart;
    // dataFilled already includes the header row, so the first insertion accounts for it, e.g. a
    // 1-row range with header and 4 items grows to 5 rows.
    int filled = range.RowCount;
    using (PooledBuffer<T> segments = PooledBuffer<T>.Rent(_insertPartSize)) {
      while (true) {
        int count = segments.FillFrom(data, maxRows);
        if (count < 1)
          return dataFilled;

        int offsetStart = dataFilled;
        dataFilled += count;
        maxRows -= count;

        if (insertCells) {
          filled = SetRowBottom(range, filled, dataFilled, maxColumns);
        }

        for (int i = 0; i < maxColumns; i++) {
          ColumnMapping column = columns[i];
          getters[i](range, segments, count, offsetStart, i, column);
        }
      }
    }
  }

  /// <summary>
  /// Throws for a null name because header cells need text.
  /// </summary>
  private static string EnsureColumnName(string name) {
    if (name == null) {
      throw ColumnNameNotAllowNull();
    }

    return name;
  }

  /// <summary>
  /// Stores count error values as one run in a count-by-1 block at startRow and startColumn
  /// relative to the range, through the sheet's SetRuns instead of per-cell assignment.
  /// </summary>
  private static void WriteErrors(CalcError[] values, RangeImpl range, int count, int startRow, int startColumn) {
    CellValueStore store = new CellValueStore {
      ErrorValues = values,
      ErrorCount = count,
      Runs = new SegmentInfo[] { new SegmentInfo { Length = count, Flags = ValueFlags.Error } },
      RunCount = 1,
    };
    CellRange5 target = new CellRange5(range.Row + startRow, range.Column + startColumn, count, 1);
    range.OwnerSheet.SheetDataAccess.ChartObjects.SetRuns(target, new CellValueStore[] { store }, count);
  }

  /// <summary>
  /// Logicals are stored as a BitArray built from the whole array, which may be a rented one longer
  /// than count; LogicalCount and the run length limit what is used.
  /// </summary>
  private static void WriteLogicals(bool[] values, RangeImpl range, int count, int startRow, int startColumn) {
    CellValueStore store = new CellValueStore {
      LogicalValues = new BitArray(values),
      LogicalCount = count,
      Runs = new SegmentInfo[] { new SegmentInfo { Length = count, Flags = ValueFlags.Logical } },
      RunCount = 1,
    };
    CellRange5 target = new CellRange5(range.Row + startRow, range.Column + startColumn, count, 1);
    range.OwnerSheet.SheetDataAccess.ChartObjects.SetRuns(target, new CellValueStore[] { store }, count);
  }

  /// <summary>
  /// Numbers are stored as a single number run of count values; DateTime and TimeSpan arrive here
  /// already converted to doubles.
  /// </summary>
  private static void WriteNumbers(double[] values, RangeImpl range, int count, int startRow, int startColumn) {
    CellValueStore store = new CellValueStore {
      NumberValues = values,
      NumberCount = count,
      Runs = new SegmentInfo[] { new SegmentInfo { Length = count, Flags = ValueFlags.Number } },
      RunCount = 1,
    };
    CellRange5 target = new CellRange5(range.Row + startRow, range.Column + startColumn, count, 1);
    range.OwnerSheet.SheetDataAccess.ChartObjects.SetRuns(target, new CellValueStore[] { store }, count);
  }

  /// <summary>
  /// With AutoParse on, texts go through the object Value setter so the workbook can parse them;
  /// otherwise each string is added to the shared string table and the ids are stored as a text
  /// run.
  /// </summary>
  private static void WriteTexts(string[] values, RangeImpl range, int count, int startRow, int startColumn) {
    WorksheetImpl sheet = range.OwnerSheet;
    if (sheet.ParentWorkbook.AutoParse) {
      object[] objects = values;
      WriteObjectValues(objects, range, count, startRow, startColumn);
      return;
    }

    StringTable strings = sheet.SheetDataAccess.ChartObjects.Strings;
    // ArrayPool may return a larger array; only the first count ids are filled and used, and the
    // array is returned in finally even if SetRuns throws.
    int[] ids = ArrayPool<int>.Shared.Rent(values.Length);
    try {
      for (int i = 0; i < count; i++) {
        ids[i] = strings.GetOrAdd(values[i], false, false);
      }

      CellValueStore store = new CellValueStore {
        TextIds = ids,
        TextCount = count,
        Runs = new SegmentInfo[] { new SegmentInfo { Length = count, Flags = ValueFlags.Text } },
        RunCount = 1,
      };
      CellRange5 target = new CellRange5(range.Row + startRow, range.Column + startColumn, count, 1);
      range.OwnerSheet.SheetDataAccess.ChartObjects.SetRuns(target, new CellValueStore[] { store }, count);
    }
    finally {
      ArrayPool<int>.Shared.Return(ids, false);
    }
  }

  /// <summary>
  /// Slower general path for object values: builds a count-by-1 array of EnsureExcelObject results
  /// and assigns it to the Value of the target sub-range.
  /// </summary>
  private static void WriteObjectValues(object[] values, RangeImpl range, int count, int startRow, int startColumn) {
    object[,] array = new object[count, 1];
    for (int i = 0; i < count; i++) {
      array[i, 0] = EnsureExcelObject(values[i]);
    }

    range[startRow, startColumn, count, 1].Value = array;
  }

  /// <summary>
  /// Converts a buffered segment into a rented array of the column's value type through the
  /// mapping's accessor, writes it, then returns the array. Only the first size entries are
  /// meaningful, since the rented array may be longer.
  /// </summary>
  private static void FillValues<TItem, TValue>(PooledBuffer<TItem> segment, int size, ColumnMapping column, RangeImpl target, int startRow, int startColumn, ArrayWriter<TValue> actWithValueSegment) {
    TValue[] values = ArrayPool<TValue>.Shared.Rent(size);
    try {
      segment.ConvertTo(values, size, column);
      actWithValueSegment(values, target, size, startRow, startColumn);
    }
    finally {
      ArrayPool<TValue>.Shared.Return(values, false);
    }
  }

  /// <summary>
  /// Used when items already have the written type, such as double or bool; the buffer's own array
  /// is passed on, with the column offset fixed at 0.
  /// </summary>
  private static void FillValuesDirectly<TItem>(PooledBuffer<TItem> segment, int size, RangeImpl target, int startRow, ArrayWriter<TItem> actWithValueSegment) {
    TItem[] values = segment.Values();
    actWithValueSegment(values, target, size, startRow, 0);
  }

  /// <summary>
  /// Converts into a nullable array, then FillStructsCore writes only the runs that have values, so
  /// null entries become blank cells.
  /// </summary>
  private static void FillNullableValues<TItem, TValue>(PooledBuffer<TItem> segment, int size, ColumnMapping column, RangeImpl target, int startRow, int startColumn, ArrayWriter<TValue> actWithValueSegment) where TValue : struct {
    TValue?[] values = ArrayPool<TValue?>.Shared.Rent(size);
    TValue[] convertedValues = ArrayPool<TValue>.Shared.Rent(size);
    try {
      segment.ConvertTo(values, size, column);
      FillStructsCore(size, target, startRow, startColumn, actWithValueSegment, values, convertedValues);
    }
    finally {
      ArrayPool<TValue>.Shared.Return(convertedValues, false);
      ArrayPool<TValue?>.Shared.Return(values, false);
    }
  }

  /// <summary>
  /// Reference-type counterpart of FillNullableValues: null results, e.g. a null string property,
  /// become blank cells.
  /// </summary>
  private static void FillClassValues<TItem, TValue>(PooledBuffer<TItem> segment, int size, ColumnMapping column, RangeImpl target, int startRow, int startColumn, ArrayWriter<TValue> actWithValueSegment) where TValue : class {
    TValue[] values = ArrayPool<TValue>.Shared.Rent(size);
    TValue[] convertedValues = ArrayPool<TValue>.Shared.Rent(size);
    try {
      segment.ConvertTo(values, size, column);
      FillClassesCore(size, target, startRow, startColumn, actWithValueSegment, values, convertedValues);
    }
    finally {
      ArrayPool<TValue>.Shared.Return(convertedValues, false);
      ArrayPool<TValue>.Shared.Return(values, false);
    }
  }

  /// <summary>
  /// Clears the whole block first so entries without a value end up blank, then writes each run of
  /// entries with values as its own block. Example: [1, null, null, 4, 5] clears five cells, writes
  /// [1] at row 0, then [4, 5] at rows 3-4. Each run is copied to the start of convertedValues
  /// because writers read from index 0.
  /// </summary>
  private static void FillStructsCore<TItem>(int size, RangeImpl target, int startRow, int startColumn, ArrayWriter<TItem> actWithValueSegment, TItem?[] values, TItem[] convertedValues) where TItem : struct {
    target[startRow, startColumn, size, 1].ClearContents();

    // Traverse nullable array for non-empty segments.
    int offset = 0;
    while (offset < size) {
      offset = NextFilterItem(size, values, offset);
      if (offset >= size)
        break;

      int index = offset;
      int count = NextEmptyItem(size, values, offset);

      OptimizeStructs(count, values, convertedValues, index);
      actWithValueSegment(convertedValues, target, count, index + startRow, startColumn);
      offset += count;
    }
  }

  /// <summary>
  /// Same run splitting as FillStructsCore, with null references marking the gaps.
  /// </summary>
  private static void FillClassesCore<TItem>(int size, RangeImpl target, int startRow, int startColumn, ArrayWriter<TItem> actWithValueSegment, TItem[] values, TItem[] convertedValues) where TItem : class {
    target[startRow, startColumn, size, 1].ClearContents();

    // Traverse nullable array for non-empty segments.
    int offset = 0;
    while (offset < size) {
      offset = NextFilterItem(size, values, offset);
      if (offset >= size)
        break;

      int index = offset;
      int count = NextEmptyItem(size, values, offset);

      OptimizeClasses(count, values, convertedValues, index);
      actWithValueSegment(convertedValues, target, count, index + startRow, startColumn);
      offset += count;
    }
  }

  /// <summary>
  /// Primitive-path variant for buffers that already hold T? items, so no accessor is involved.
  /// </summary>
  private static void FillStructs<T>(PooledBuffer<T?> segment, int size, RangeImpl target, int startRow, ArrayWriter<T> act) where T : struct {
    T[] pool = ArrayPool<T>.Shared.Rent(size);
    try {
      T?[] v = segment.Values();
      FillStructsCore(size, target, startRow, 0, act, v, pool);
    }
    finally {
      ArrayPool<T>.Shared.Return(pool, false);
    }
  }

  /// <summary>
  /// Primitive-path variant for reference items such as strings; null items become blank cells.
  /// </summary>
  private static void FillClasses<T>(PooledBuffer<T> segment, int size, RangeImpl target, int startRow, ArrayWriter<T> act) where T : class {
    T[] pool = ArrayPool<T>.Shared.Rent(size);
    try {
      T[] v = segment.Values();
      FillClassesCore(size, target, startRow, 0, act, v, pool);
    }
    finally {
      ArrayPool<T>.Shared.Return(pool, false);
    }
  }

  /// <summary>
  /// Returns the first index at or after index that has a value, or size when none remains, which
  /// ends the caller's loop.
  /// </summary>
  private static int NextFilterItem<T>(int size, T?[] values, int index) where T : struct {
    for (; index < size; index++) {
      if (values[index].HasValue)
        break;
    }
    return index;
  }

  /// <summary>
  /// Unwraps count values starting at source[index] into target[0..count), relying on the run
  /// holding no nulls.
  /// </summary>
  private static void OptimizeStructs<T>(int count, T?[] source, T[] target, int index) where T : struct {
    for (int i = 0; i < count; i++) {
      target[i] = source[index + i].Value;
    }
  }

  /// <summary>
  /// Returns the length of the run with values that starts at index, counting index itself, so the
  /// result is at least 1; the scan stops at size or the first null.
  /// </summary>
  private static int NextEmptyItem<T>(int size, T?[] source, int index) where T : struct {
    int count = 1;
    while (true) {
      index++;
      if (index >= size || !source[index].HasValue) {
        break;
      }

      count++;
    }

    return count;
  }

  /// <summary>
  /// Reference-type counterpart: first non-null index at or after index, or size.
  /// </summary>
  private static int NextFilterItem<T>(int size, T[] values, int index) where T : class {
    for (; index < size; index++) {
      if (values[index] != null)
        break;
    }

    return index;
  }

  private static void OptimizeClasses<T>(int count, T[] source, T[] target, int index) where T : class {
    for (int i = 0; i < count; i++) {
      target[i] = source[index + i];
    }
  }

  /// <summary>
  /// Reference-type counterpart: length of the non-null run starting at index, at least 1.
  /// </summary>
  private static int NextEmptyItem<T>(int size, T[] source, int index) where T : class {
    int count = 1;

    while (true) {
      index++;
      if (index >= size || source[index] == null) {
        break;
      }

      count++;
    }

    return count;
  }

  /// <summary>
  /// For columns whose values need a numeric conversion: the accessor yields TSource, convert turns
  /// it into TValue, then the writer runs. Example: an int column with values [1, 2] becomes [1.0,
  /// 2.0] and is written by WriteNumbers.
  /// </summary>
  private static void FillConvertedValues<TItem, TSource, TValue>(PooledBuffer<TItem> segment, int size, ColumnMapping column, RangeImpl target, int startRow, int startColumn,
      ArrayWriter<TValue> actWithValueSegment, ArrayConverter<TSource, TValue> convert) {
    TSource[] source = ArrayPool<TSource>.Shared.Rent(size);
    TValue[] pool = ArrayPool<TValue>.Shared.Rent(size);
    try {
      segment.ConvertTo(source, size, column);
      convert(source, pool, size);
      actWithValueSegment(pool, target, size, startRow, startColumn);
    }
    finally {
      ArrayPool<TValue>.Shared.Return(pool, false);
      ArrayPool<TSource>.Shared.Return(source, false);
    }
  }

  /// <summary>
  /// Primitive-path counterpart of FillConvertedValues: the buffer's items are converted directly,
  /// without an accessor.
  /// </summary>
  private static void FillConvertedValuesDirectly<TItem, TValue>(PooledBuffer<TItem> segment, int size, RangeImpl target, int startRow,
      ArrayWriter<TValue> actWithValueSegment, Action<TItem[], TValue[], int> convert) {
    TValue[] pool = ArrayPool<TValue>.Shared.Rent(size);
    try {
      TItem[] source = segment.Values();
      convert(source, pool, size);
      actWithValueSegment(pool, target, size, startRow, 0);
    }
    finally {
      ArrayPool<TValue>.Shared.Return(pool, false);
    }
  }

  /// <summary>
  /// Nullable numeric columns: the accessor fills a TSource? array, then each run with values is
  /// unwrapped, converted and written, leaving nulls blank.
  /// </summary>
  private static void FillNullableConvertedValues<TItem, TSource, TValue>(PooledBuffer<TItem> segment, int size, ColumnMapping column, RangeImpl target, int startRow, int startColumn,
      ArrayWriter<TValue> actWithValueSegment, ArrayConverter<TSource, TValue> convert) where TSource : struct {
    TSource?[] values = ArrayPool<TSource?>.Shared.Rent(size);
    TSource[] converted = ArrayPool<TSource>.Shared.Rent(size);
    TValue[] pool = ArrayPool<TValue>.Shared.Rent(size);
    try {
      segment.ConvertTo(values, size, column);
      FillConvertedStructsCore(size, target, startRow, startColumn, actWithValueSegment, convert, values, converted, pool);
    }
    finally {
      ArrayPool<TValue>.Shared.Return(pool, false);
      ArrayPool<TSource>.Shared.Return(converted, false);
      ArrayPool<TSource?>.Shared.Return(values, false);
    }
  }

  /// <summary>
  /// Same run splitting as FillStructsCore with an extra conversion step per run; converted and
  /// pool are refilled from index 0 for each run, and the run is written at startRow + index.
  /// </summary>
  private static void FillConvertedStructsCore<TSource, TValue>(int size, RangeImpl target, int startRow, int startColumn, ArrayWriter<TValue> actWithValueSegment,
      ArrayConverter<TSource, TValue> convert, TSource?[] values, TSource[] converted, TValue[] pool) where TSource : struct {
    target[startRow, startColumn, size, 1].ClearContents();

    // Traverse nullable array for non-empty segments.
    int offset = 0;
    while (offset < size) {
      offset = NextFilterItem(size, values, offset);
      if (offset >= size)
        break;

      int index = offset;
      int count = NextEmptyItem(size, values, offset);

      OptimizeStructs(count, values, converted, index);
      convert(converted, pool, count);
      actWithValueSegment(pool, target, count, startRow + index, startColumn);
      offset += count;
    }
  }

  /// <summary>
  /// Primitive-path variant for buffers that already hold T? items, such as int? values.
  /// </summary>
  private static void FillConvertedStructs<T, TValue>(PooledBuffer<T?> segment, int size, RangeImpl target, int startRow,
      ArrayWriter<TValue> actWithValueSegment, ArrayConverter<T, TValue> convert) where T : struct {
    T[] converted = ArrayPool<T>.Shared.Rent(size);
    TValue[] pool = ArrayPool<TValue>.Shared.Rent(size);
    try {
      T?[] values = segment.Values();
      FillConvertedStructsCore(size, target, startRow, 0, actWithValueSegment, convert, values, converted, pool);
    }
    finally {
      ArrayPool<TValue>.Shared.Return(pool, false);
      ArrayPool<T>.Shared.Return(converted, false);
    }
  }

  /// <summary>
  /// Inserts columns to the right when required exceeds filled, and returns the new column extent.
  /// The width argument is used as the row count of the inserted block; for example filled 2,
  /// required 4, width 3 inserts range[0, 2, 3, 2] shifting right and returns 4.
  /// </summary>
  private static int SetColumnBottom(RangeImpl range, int filled, int required, int width) {
    if (required > filled) {
      range[0, filled, width, required - filled].Insert(InsertShiftDirection.Right);
      return required;
    } else {
      return filled;
    }
  }

  /// <summary>
  /// Inserts rows below when required exceeds filled and returns the new row extent; for example
  /// filled 10, required 15, height 3 inserts range[10, 0, 5, 3] shifting down and returns 15.
  /// </summary>
  private static int SetRowBottom(RangeImpl range, int filled, int required, int height) {
    if (required > filled) {
      range[filled, 0, required - filled, height].Insert(InsertShiftDirection.Down);
      return required;
    } else {
      return filled;
    }
  }

  /// <summary>
  /// Keeps only values a cell can hold: IConvertible values whose TypeCode is Boolean or higher
  /// (numbers, char, DateTime, string) and TimeSpan. DBNull.Value has TypeCode.DBNull, below
  /// Boolean, so it becomes null, as do non-IConvertible values such as Guid and nested objects;
  /// null becomes a blank cell.
  /// </summary>
  private static object EnsureExcelObject(object item) {
    if (item is IConvertible convert && convert.GetTypeCode() >= TypeCode.Boolean)
      return item;

    if (item is TimeSpan)
      return item;

    return null;
  }

  /// <summary>
  /// GetInterfaces on an interface type does not include the type itself, so it is prepended;
  /// otherwise an item type declared as IDictionary&lt;string, int&gt; would not match the
  /// dictionary checks.
  /// </summary>
  private static Type[] GetAllInterfaces([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.Interfaces)] Type type) {
    Type[] interfaces = type.GetInterfaces();
    if (!type.IsInterface)
      return interfaces;

    Type[] result = new Type[interfaces.Length + 1];
    result[0] = type;
    interfaces.CopyTo(result, 1);
    return result;
  }

  /// <summary>
  /// True when T has an entry in s_primitiveColumns, which includes string and nullable primitives.
  /// </summary>
  private static bool IsPrimitiveType<T>() => s_primitiveColumns.ContainsKey(typeof(T));

  private static bool IsScalarType<T>() => s_scalarTypes.Contains(typeof(T));

  /// <summary>
  /// A hit returns the shared one-column mapping array, which callers use without copying or
  /// changing it.
  /// </summary>
  private static bool TryGetColumnsInfoFromPrimitives(Type type, out ColumnMapping[] info) =>
    s_primitiveColumns.TryGetValue(type, out info);

  [RequiresUnreferencedCode("Get runtime properties is not AOT compatible.")]
  private static IReadOnlyList<PropertyInfo> GetBindableMembers(Type type) {
    if (type.IsCOMObject)
      return Array.Empty<PropertyInfo>();

    return type.GetRuntimeProperties()
      .Where(p => p.GetMethod != null
        && p.GetMethod.IsPublic
        && !p.GetMethod.IsStatic
        && !p.Attributes.HasFlag(PropertyAttributes.RTSpecialName)
        && !p.IsSpecialName
        && p.GetIndexParameters().Length == 0
        && s_primitiveColumns.ContainsKey(p.PropertyType))
      .ToArray();
  }

  /// <summary>
  /// Returns the item type and two flags. A provided type wins and is the default when it equals
  /// the data's element type. A non-generic sequence such as ArrayList uses its first item's
  /// runtime type, or object when that item is null, with isTypeKnown false. Example: an ArrayList
  /// starting with a string gives string, unknown and not default, so the fill goes through
  /// reflection.
  /// </summary>
  private static Type GetItemType(IEnumerable data, DataImportOptions options, object first, out bool isTypeKnown, out bool isItemTypeDefault) {
    bool isGeneric = TryGetElementType(data.GetType(), null, out Type elementType);
    if (options.ItemTypeProvider != null) {
      Type providedType = options.ItemTypeProvider.Invoke(data);
      if (providedType != null) {
        isTypeKnown = true;
        isItemTypeDefault = elementType == providedType;
        return providedType;
      }
    }

    // Arrays and generic sequences always report true, so an object[] keeps object as a known
    // type; only non-generic sequences take the first-item branch.
    if (elementType == typeof(object) && !isGeneric) {
      Type firstType = first?.GetType() ?? typeof(object);
      isTypeKnown = false;
      isItemTypeDefault = firstType == elementType;
      return firstType;
    }

    isTypeKnown = true;
    isItemTypeDefault = true;
    return elementType;
  }

  /// <summary>
  /// Arrays of any rank report their element type; other types report the argument of their first
  /// IEnumerable&lt;&gt; interface, e.g. KeyValuePair&lt;string, int&gt; for a
  /// Dictionary&lt;string, int&gt;. Types with neither report object and false.
  /// </summary>
  private static bool TryGetElementType([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.Interfaces)] Type type, Type[] interfaces, out Type elementType) {
    if (type.IsArray) {
      elementType = type.GetElementType();
      return true;
    }

    Type enumerableType = (interfaces ?? GetAllInterfaces(type)).FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == s_genericEnumerableType);
    if (enumerableType != null) {
      elementType = enumerableType.GetGenericArguments()[0];
      return true;
    }

    elementType = typeof(object);
    return false;
  }

  private static void ToDoubles(byte[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(sbyte[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(short[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(ushort[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(int[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(uint[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(long[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(ulong[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  private static void ToDoubles(float[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i];
    }
  }

  /// <summary>
  /// decimal needs an explicit cast to double, which can round values with many significant digits.
  /// </summary>
  private static void ToDoubles(decimal[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = (double)source[i];
    }
  }

  /// <summary>
  /// DateTime values become the serial number produced by OleDateConverter.ToOaDateAdjusted, which
  /// the date formats from ApplyFormats display.
  /// </summary>
  private static void ToDoubles(DateTime[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = OleDateConverter.ToOaDateAdjusted(source[i]);
    }
  }

  /// <summary>
  /// TimeSpan values become fractional days, e.g. 12 hours gives 0.5 and 36 hours gives 1.5.
  /// </summary>
  private static void ToDoubles(TimeSpan[] source, double[] target, int count) {
    for (int i = 0; i < count; i++) {
      target[i] = source[i].TotalDays;
    }
  }

  /// <summary>
  /// Types whose arrays writers accept as they are; these match the PrimitiveReaderCache entries
  /// built on FillValuesDirectly and FillClasses, so FillObjectsAsRow can write such arrays without
  /// copying.
  /// </summary>
  private static bool IsDirectWritable<T>() {
    Type type = typeof(T);
    return type == typeof(double) || type == typeof(string) || type == typeof(bool) || type == typeof(CalcError);
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static IEnumerable CastToItemType(IEnumerable data, Type itemType) {
    if (typeof(IEnumerable<>).MakeGenericType(itemType).IsInstanceOfType(data))
      return data;

    return (IEnumerable)ReflectionHelper.InvokeGeneric(new Func<IEnumerable, IEnumerable<object>>(Enumerable.Cast<object>), new Type[] { itemType }, new object[] { data });
  }

  [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
  private static IEnumerable CastToNestedItemType(IEnumerable data, Type itemType) {
    Type nested = typeof(IEnumerable<>).MakeGenericType(itemType);
    if (typeof(IEnumerable<>).MakeGenericType(nested).IsInstanceOfType(data))
      return data;

    return (IEnumerable)ReflectionHelper.InvokeGeneric(new Func<IEnumerable, IEnumerable<IEnumerable<object>>>(CastNested<object>), new Type[] { itemType }, new object[] { data });
  }

  /// <summary>
  /// Lazily re-types each row: typed rows pass through, untyped enumerables are cast item by item,
  /// and null or non-enumerable rows become empty rows, which write as blank.
  /// </summary>
  private static IEnumerable<IEnumerable<T>> CastNested<T>(IEnumerable data) {
    foreach (object item in data) {
      if (item is IEnumerable<T> typed)
        yield return typed;
      else if (item is IEnumerable untyped)
        yield return untyped.Cast<T>();
      else
        yield return Enumerable.Empty<T>();
    }
  }

  /// <summary>
  /// Only DateTime and TimeSpan, plain or nullable, get their own kind; every other type, including
  /// string and object, reports Double and gets no number format in ApplyFormats.
  /// </summary>
  private static ValueKind3 ToValueKind(Type type) {
    if (type.IsValueType) {
      if (type == typeof(DateTime) || type == typeof(DateTime?))
        return ValueKind3.DateTime;

      if (type == typeof(TimeSpan) || type == typeof(TimeSpan?))
        return ValueKind3.TimeSpan;
    }

    return ValueKind3.Double;
  }

  /// <summary>
  /// These factories build ArgumentException objects with localized messages; callers throw them,
  /// so stack traces start at the throw site.
  /// </summary>
  private static ArgumentException NotSupportedColumnsSelectorGetInt32Exception() => new ArgumentException(ExcelMessages.ColumnOrderMappingNotSupportedForCustomObjects);
  private static ArgumentException NotSupportedColumnsSelectorGetDataColumnException() => new ArgumentException(ExcelMessages.DataColumnMappingNotSupportedForCustomObjects);
  private static ArgumentException NotSupportedColumnsSelectorGetStringException() => new ArgumentException(ExcelMessages.ColumnNameMappingNotSupportedForNestedCollections);
  private static ArgumentException NotSupportedColumnsSelectorGetStringForPrimitivesException() => new ArgumentException(ExcelMessages.ColumnNameMappingNotSupportedForPrimitiveTypes);
  private static ArgumentException NotSupportedColumnsSelectorResultException() => new ArgumentException(ExcelMessages.ColumnSelectorUnsupportedType);
  private static ArgumentException NotSupported2DArray() => new ArgumentException(ExcelMessages.MultidimensionalArraysMoreThan2DNotSupported);
  private static ArgumentException NotSupportedNestedMultidimensionalArray() => new ArgumentException(ExcelMessages.NestedMtArrayNotSupported);
  private static ArgumentException ColumnsProviderNotFunc() => new ArgumentException(ExcelMessages.PropertyGetterShapeMismatch);
  private static ArgumentException ColumnsProviderFuncNoReturnType() => new ArgumentException(ExcelMessages.GetterDelegateMustReturnValue);
  private static ArgumentException ColumnsProviderEmptyFunc() => new ArgumentException(ExcelMessages.GetterDelegateMustNotBeNull);
  private static ArgumentException ColumnNameNotAllowNull() => new ArgumentException(ExcelMessages.ColumnNameCannotBeNull);
  /// <summary>
  /// Reports the delegate type ConvertTo expected and the one the mapping held, or "&lt;Null&gt;"
  /// when it had no accessor.
  /// </summary>
  private static ArgumentException BadColumnGetter(string expected, string actual) => new ArgumentException(string.Format(ExcelMessages.BadColumnGetter, expected, actual));

  //
  // support MakeGenericMethod AOT
  //

  // hold used generic types
  private class DelegateKeepAlive
  {
    /// <summary>
    /// Reading the array forces the class's static initializer, which creates one FillWith2DArray
    /// delegate per listed element type before InvokeGeneric constructs the same method.
    /// </summary>
    public static void Keep() {
      GC.KeepAlive(s_fillPrimitives2d);
    }
    /// <summary>
    /// Reading the array forces the static initializer that creates one FillWithNestedIEnumerable
    /// delegate per listed element type.
    /// </summary>
    public static void KeepInternal() {
      GC.KeepAlive(s_fillPrimitives);
    }

    /// <summary>
    /// One entry per element type that a 2-D fill can use: each primitive, its nullable form,
    /// string and object.
    /// </summary>
    private static readonly Delegate[] s_fillPrimitives2d = new Delegate[] {
      Array2DWriterHolder<sbyte>.Delegate, Array2DWriterHolder<byte>.Delegate,
      Array2DWriterHolder<short>.Delegate, Array2DWriterHolder<ushort>.Delegate,
      Array2DWriterHolder<int>.Delegate, Array2DWriterHolder<uint>.Delegate,
      Array2DWriterHolder<long>.Delegate, Array2DWriterHolder<ulong>.Delegate,
      Array2DWriterHolder<float>.Delegate, Array2DWriterHolder<double>.Delegate,
      Array2DWriterHolder<decimal>.Delegate, Array2DWriterHolder<DateTime>.Delegate,
      Array2DWriterHolder<TimeSpan>.Delegate, Array2DWriterHolder<CalcError>.Delegate,
      Array2DWriterHolder<sbyte?>.Delegate, Array2DWriterHolder<byte?>.Delegate,
      Array2DWriterHolder<short?>.Delegate, Array2DWriterHolder<ushort?>.Delegate,
      Array2DWriterHolder<int?>.Delegate, Array2DWriterHolder<uint?>.Delegate,
      Array2DWriterHolder<long?>.Delegate, Array2DWriterHolder<ulong?>.Delegate,
      Array2DWriterHolder<float?>.Delegate, Array2DWriterHolder<double?>.Delegate,
      Array2DWriterHolder<decimal?>.Delegate, Array2DWriterHolder<DateTime?>.Delegate,
      Array2DWriterHolder<TimeSpan?>.Delegate, Array2DWriterHolder<CalcError?>.Delegate,
      Array2DWriterHolder<string>.Delegate, Array2DWriterHolder<object>.Delegate,
    };

    /// <summary>
    /// One entry per inner element type a nested fill can use, the same list as for 2-D fills.
    /// </summary>
    private static readonly Delegate[] s_fillPrimitives = new Delegate[] {
      NestedWriterHolder<sbyte>.Delegate, NestedWriterHolder<byte>.Delegate,
      NestedWriterHolder<short>.Delegate, NestedWriterHolder<ushort>.Delegate,
      NestedWriterHolder<int>.Delegate, NestedWriterHolder<uint>.Delegate,
      NestedWriterHolder<long>.Delegate, NestedWriterHolder<ulong>.Delegate,
      NestedWriterHolder<float>.Delegate, NestedWriterHolder<double>.Delegate,
      NestedWriterHolder<decimal>.Delegate, NestedWriterHolder<DateTime>.Delegate,
      NestedWriterHolder<TimeSpan>.Delegate, NestedWriterHolder<CalcError>.Delegate,
      NestedWriterHolder<sbyte?>.Delegate, NestedWriterHolder<byte?>.Delegate,
      NestedWriterHolder<short?>.Delegate, NestedWriterHolder<ushort?>.Delegate,
      NestedWriterHolder<int?>.Delegate, NestedWriterHolder<uint?>.Delegate,
      NestedWriterHolder<long?>.Delegate, NestedWriterHolder<ulong?>.Delegate,
      NestedWriterHolder<float?>.Delegate, NestedWriterHolder<double?>.Delegate,
      NestedWriterHolder<decimal?>.Delegate, NestedWriterHolder<DateTime?>.Delegate,
      NestedWriterHolder<TimeSpan?>.Delegate, NestedWriterHolder<CalcError?>.Delegate,
      NestedWriterHolder<string>.Delegate, NestedWriterHolder<object>.Delegate,
    };
  }

  // Generic call for PrimitiveArray2D
  private class Array2DWriterHolder<T>
  {
    public static Delegate Delegate => s_delegate;

    /// <summary>
    /// Converting the method group to a typed Func creates the FillWith2DArray instantiation for T
    /// when this class is initialized.
    /// </summary>
    private static readonly Func<RangeImpl, T[,], ImportPlan, DataImportOptions, DataImportResult> s_delegate = FillWith2DArray<T>;
  }

  // Generic call for NestedPrimitives
  private class NestedWriterHolder<T>
  {
    public static Delegate Delegate => s_delegate;

    /// <summary>
    /// Same for FillWithNestedIEnumerable with T as the inner element type.
    /// </summary>
    private static readonly Func<RangeImpl, IEnumerable<IEnumerable<T>>, ImportPlan, DataImportOptions, DataImportResult> s_delegate = FillWithNestedIEnumerable<T>;
  }

  /// <summary>
  /// Picks the block writer used when items themselves are the cell values. The table is keyed by
  /// type, and lookup uses typeof(T), so each entry's cast of the segment to PooledBuffer of that
  /// type matches T. Types without an entry use the object writer.
  /// </summary>
  private class PrimitiveReaderCache<T>
  {
    public static IReadOnlyDictionary<Type, BlockWriter<T>> Helpers => s_helpers;

    public static BlockWriter<T> Helper2d => s_helper2d;

    /// <summary>
    /// Each closed T gets its own copy of the table, built on first use of that instantiation.
    /// </summary>
    public static BlockWriter<T> Get() {
      if (Helpers.TryGetValue(typeof(T), out BlockWriter<T> helper))
        return helper;

      return Helper2d;
    }

    /// <summary>
    /// double, string, bool and CalcError buffers are written as they are; other numeric types,
    /// DateTime and TimeSpan are converted to doubles first, and nullable forms are split into runs
    /// with values so nulls stay blank.
    /// </summary>
    private static readonly IReadOnlyDictionary<Type, BlockWriter<T>> s_helpers = new Dictionary<Type, BlockWriter<T>>() {
      { typeof(double), (range, segment, count, offset) => FillValuesDirectly<double>(segment as PooledBuffer<double>, count, range, offset, WriteNumbers) },
      { typeof(string), (range, segment, count, offset) => FillClasses<string>(segment as PooledBuffer<string>, count, range, offset, WriteTexts) },
      { typeof(bool), (range, segment, count, offset) => FillValuesDirectly<bool>(segment as PooledBuffer<bool>, count, range, offset, WriteLogicals) },
      { typeof(CalcError), (range, segment, count, offset) => FillValuesDirectly<CalcError>(segment as PooledBuffer<CalcError>, count, range, offset, WriteErrors) },
      { typeof(sbyte), (range, segment, count, offset) => FillConvertedValuesDirectly<sbyte, double>(segment as PooledBuffer<sbyte>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(byte), (range, segment, count, offset) => FillConvertedValuesDirectly<byte, double>(segment as PooledBuffer<byte>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(short), (range, segment, count, offset) => FillConvertedValuesDirectly<short, double>(segment as PooledBuffer<short>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(ushort), (range, segment, count, offset) => FillConvertedValuesDirectly<ushort, double>(segment as PooledBuffer<ushort>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(int), (range, segment, count, offset) => FillConvertedValuesDirectly<int, double>(segment as PooledBuffer<int>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(uint), (range, segment, count, offset) => FillConvertedValuesDirectly<uint, double>(segment as PooledBuffer<uint>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(long), (range, segment, count, offset) => FillConvertedValuesDirectly<long, double>(segment as PooledBuffer<long>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(ulong), (range, segment, count, offset) => FillConvertedValuesDirectly<ulong, double>(segment as PooledBuffer<ulong>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(float), (range, segment, count, offset) => FillConvertedValuesDirectly<float, double>(segment as PooledBuffer<float>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(decimal), (range, segment, count, offset) => FillConvertedValuesDirectly<decimal, double>(segment as PooledBuffer<decimal>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(DateTime), (range, segment, count, offset) => FillConvertedValuesDirectly<DateTime, double>(segment as PooledBuffer<DateTime>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(TimeSpan), (range, segment, count, offset) => FillConvertedValuesDirectly<TimeSpan, double>(segment as PooledBuffer<TimeSpan>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(double?), (range, segment, count, offset) => FillStructs<double>(segment as PooledBuffer<double?>, count, range, offset, WriteNumbers) },
      { typeof(bool?), (range, segment, count, offset) => FillStructs<bool>(segment as PooledBuffer<bool?>, count, range, offset, WriteLogicals) },
      { typeof(CalcError?), (range, segment, count, offset) => FillStructs<CalcError>(segment as PooledBuffer<CalcError?>, count, range, offset, WriteErrors) },
      { typeof(sbyte?), (range, segment, count, offset) => FillConvertedStructs<sbyte, double>(segment as PooledBuffer<sbyte?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(byte?), (range, segment, count, offset) => FillConvertedStructs<byte, double>(segment as PooledBuffer<byte?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(short?), (range, segment, count, offset) => FillConvertedStructs<short, double>(segment as PooledBuffer<short?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(ushort?), (range, segment, count, offset) => FillConvertedStructs<ushort, double>(segment as PooledBuffer<ushort?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(int?), (range, segment, count, offset) => FillConvertedStructs<int, double>(segment as PooledBuffer<int?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(uint?), (range, segment, count, offset) => FillConvertedStructs<uint, double>(segment as PooledBuffer<uint?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(long?), (range, segment, count, offset) => FillConvertedStructs<long, double>(segment as PooledBuffer<long?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(ulong?), (range, segment, count, offset) => FillConvertedStructs<ulong, double>(segment as PooledBuffer<ulong?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(float?), (range, segment, count, offset) => FillConvertedStructs<float, double>(segment as PooledBuffer<float?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(decimal?), (range, segment, count, offset) => FillConvertedStructs<decimal, double>(segment as PooledBuffer<decimal?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(DateTime?), (range, segment, count, offset) => FillConvertedStructs<DateTime, double>(segment as PooledBuffer<DateTime?>, count, range, offset, WriteNumbers, ToDoubles) },
      { typeof(TimeSpan?), (range, segment, count, offset) => FillConvertedStructs<TimeSpan, double>(segment as PooledBuffer<TimeSpan?>, count, range, offset, WriteNumbers, ToDoubles) },
    };

    private static readonly BlockWriter<T> s_helper2d = (range, segment, count, offset) => FillValuesDirectly<object>(segment as PooledBuffer<object>, count, range, offset, WriteObjectValues);
  }

  /// <summary>
  /// Picks the writer for one mapped column of items of type T. The key is the column's value type,
  /// not T, and the accessor must be a Func&lt;T, that type&gt;; columns of other types use the
  /// object writer, whose values pass through EnsureExcelObject.
  /// </summary>
  private class WriterCache<T>
  {
    public static IReadOnlyDictionary<Type, CellWriter<T>> Helpers => s_helpers;

    public static CellWriter<T> Helper2d => s_helper2d;

    public static CellWriter<T> Get(ColumnMapping column) {
      if (Helpers.TryGetValue(column.ColumnType, out CellWriter<T> helper))
        return helper;

      return Helper2d;
    }

    /// <summary>
    /// string columns use FillClassValues so null strings leave blanks; non-nullable double, bool
    /// and CalcError columns are written as returned, while nullable columns skip null values.
    /// </summary>
    private static readonly IReadOnlyDictionary<Type, CellWriter<T>> s_helpers = new Dictionary<Type, CellWriter<T>>() {
      { typeof(double), (range, segment, count, offset, columnIndex, column) => FillValues<T, double>(segment, count, column, range, offset, columnIndex, WriteNumbers) },
      { typeof(string), (range, segment, count, offset, columnIndex, column) => FillClassValues<T, string>(segment, count, column, range, offset, columnIndex, WriteTexts) },
      { typeof(bool), (range, segment, count, offset, columnIndex, column) => FillValues<T, bool>(segment, count, column, range, offset, columnIndex, WriteLogicals) },
      { typeof(CalcError), (range, segment, count, offset, columnIndex, column) => FillValues<T, CalcError>(segment, count, column, range, offset, columnIndex, WriteErrors) },
      { typeof(sbyte), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, sbyte, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(byte), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, byte, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(short), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, short, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(ushort), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, ushort, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(int), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, int, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(uint), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, uint, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(long), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, long, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(ulong), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, ulong, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(float), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, float, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(decimal), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, decimal, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(DateTime), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, DateTime, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(TimeSpan), (range, segment, count, offset, columnIndex, column) => FillConvertedValues<T, TimeSpan, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(double?), (range, segment, count, offset, columnIndex, column) => FillNullableValues<T, double>(segment, count, column, range, offset, columnIndex, WriteNumbers) },
      { typeof(bool?), (range, segment, count, offset, columnIndex, column) => FillNullableValues<T, bool>(segment, count, column, range, offset, columnIndex, WriteLogicals) },
      { typeof(CalcError?), (range, segment, count, offset, columnIndex, column) => FillNullableValues<T, CalcError>(segment, count, column, range, offset, columnIndex, WriteErrors) },
      { typeof(sbyte?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, sbyte, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(byte?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, byte, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(short?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, short, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(ushort?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, ushort, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(int?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, int, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(uint?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, uint, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(long?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, long, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(ulong?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, ulong, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(float?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, float, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(decimal?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, decimal, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(DateTime?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, DateTime, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
      { typeof(TimeSpan?), (range, segment, count, offset, columnIndex, column) => FillNullableConvertedValues<T, TimeSpan, double>(segment, count, column, range, offset, columnIndex, WriteNumbers, ToDoubles) },
    };

    private static readonly CellWriter<T> s_helper2d = (range, segment, count, offset, columnIndex, column) => FillValues<T, object>(segment, count, column, range, offset, columnIndex, WriteObjectValues);
  }

  /// <summary>
  /// Builds typed per-column readers for DataRow (s_typeMap) and DataRowView (s_typeMap2), each
  /// bound to a column position.
  /// </summary>
  private class RowValueReaderFactory
  {
    /// <summary>
    /// DataRowView cells are checked for both null and DBNull before a nullable read.
    /// </summary>
    private static bool IsNullOrDBNull(object value) => value == null || value == DBNull.Value;

    /// <summary>
    /// A value-type column that allows DBNull is read as Nullable&lt;T&gt;, so DBNull becomes null
    /// and a blank cell; generic value types are left as they are. Example: an int column with
    /// AllowDBNull becomes int? and is written by the nullable int-to-double writer. A type with no
    /// reader yields an object column whose reader always returns null.
    /// </summary>
    public static Delegate CreateGetter2D(Type type, bool nullable, int columnIdx, bool forDataView, out Type resultType) {
      if (nullable && type.IsValueType && !type.IsGenericType)
        type = typeof(Nullable<>).MakeGenericType(type);

      if ((forDataView ? s_typeMap2 : s_typeMap).TryGetValue(type, out var funcGen)) {
        resultType = type;
        return funcGen(columnIdx);
      }

      resultType = typeof(object);
      return forDataView ? (Delegate)(Func<DataRowView, object>)(row => null) : (Func<DataRow, object>)(row => null);
    }

    /// <summary>
    /// Non-nullable readers unbox directly and are chosen only for columns that disallow DBNull;
    /// string checks IsNull because reference-type columns are never wrapped in Nullable&lt;T&gt;.
    /// </summary>
    private static readonly Dictionary<Type, Func<int, Delegate>> s_typeMap = new Dictionary<Type, Func<int, Delegate>>() {
      { typeof(sbyte), columnIdx => (Func<DataRow, sbyte>)(row => (sbyte)row[columnIdx]) },
      { typeof(byte), columnIdx => (Func<DataRow, byte>)(row => (byte)row[columnIdx]) },
      { typeof(short), columnIdx => (Func<DataRow, short>)(row => (short)row[columnIdx]) },
      { typeof(ushort), columnIdx => (Func<DataRow, ushort>)(row => (ushort)row[columnIdx]) },
      { typeof(int), columnIdx => (Func<DataRow, int>)(row => (int)row[columnIdx]) },
      { typeof(uint), columnIdx => (Func<DataRow, uint>)(row => (uint)row[columnIdx]) },
      { typeof(long), columnIdx => (Func<DataRow, long>)(row => (long)row[columnIdx]) },
      { typeof(ulong), columnIdx => (Func<DataRow, ulong>)(row => (ulong)row[columnIdx]) },
      { typeof(float), columnIdx => (Func<DataRow, float>)(row => (float)row[columnIdx]) },
      { typeof(double), columnIdx => (Func<DataRow, double>)(row => (double)row[columnIdx]) },
      { typeof(decimal), columnIdx => (Func<DataRow, decimal>)(row => (decimal)row[columnIdx]) },
      { typeof(DateTime), columnIdx => (Func<DataRow, DateTime>)(row => (DateTime)row[columnIdx]) },
      { typeof(TimeSpan), columnIdx => (Func<DataRow, TimeSpan>)(row => (TimeSpan)row[columnIdx]) },
      { typeof(bool), columnIdx => (Func<DataRow, bool>)(row => (bool)row[columnIdx]) },
      { typeof(string), columnIdx => (Func<DataRow, string>)(row => row.IsNull(columnIdx) ? null : (string)row[columnIdx]) },
      { typeof(CalcError), columnIdx => (Func<DataRow, CalcError>)(row => (CalcError)row[columnIdx]) },
      { typeof(sbyte?), columnIdx => (Func<DataRow, sbyte?>)(row => row.IsNull(columnIdx) ? null : (sbyte)row[columnIdx]) },
      { typeof(byte?), columnIdx => (Func<DataRow, byte?>)(row => row.IsNull(columnIdx) ? null : (byte)row[columnIdx]) },
      { typeof(short?), columnIdx => (Func<DataRow, short?>)(row => row.IsNull(columnIdx) ? null : (short)row[columnIdx]) },
      { typeof(ushort?), columnIdx => (Func<DataRow, ushort?>)(row => row.IsNull(columnIdx) ? null : (ushort)row[columnIdx]) },
      { typeof(int?), columnIdx => (Func<DataRow, int?>)(row => row.IsNull(columnIdx) ? null : (int)row[columnIdx]) },
      { typeof(uint?), columnIdx => (Func<DataRow, uint?>)(row => row.IsNull(columnIdx) ? null : (uint)row[columnIdx]) },
      { typeof(long?), columnIdx => (Func<DataRow, long?>)(row => row.IsNull(columnIdx) ? null : (long)row[columnIdx]) },
      { typeof(ulong?), columnIdx => (Func<DataRow, ulong?>)(row => row.IsNull(columnIdx) ? null : (ulong)row[columnIdx]) },
      { typeof(float?), columnIdx => (Func<DataRow, float?>)(row => row.IsNull(columnIdx) ? null : (float)row[columnIdx]) },
      { typeof(double?), columnIdx => (Func<DataRow, double?>)(row => row.IsNull(columnIdx) ? null : (double)row[columnIdx]) },
      { typeof(decimal?), columnIdx => (Func<DataRow, decimal?>)(row => row.IsNull(columnIdx) ? null : (decimal)row[columnIdx]) },
      { typeof(DateTime?), columnIdx => (Func<DataRow, DateTime?>)(row => row.IsNull(columnIdx) ? null : (DateTime)row[columnIdx]) },
      { typeof(TimeSpan?), columnIdx => (Func<DataRow, TimeSpan?>)(row => row.IsNull(columnIdx) ? null : (TimeSpan)row[columnIdx]) },
      { typeof(bool?), columnIdx => (Func<DataRow, bool?>)(row => row.IsNull(columnIdx) ? null : (bool)row[columnIdx]) },
      { typeof(CalcError?), columnIdx => (Func<DataRow, CalcError?>)(row => row.IsNull(columnIdx) ? null : (CalcError)row[columnIdx]) }
    };

    /// <summary>
    /// DataRowView readers index the view row and read the cell twice, once for the null test and
    /// once for the value.
    /// </summary>
    private static readonly Dictionary<Type, Func<int, Delegate>> s_typeMap2 = new Dictionary<Type, Func<int, Delegate>>() {
      { typeof(sbyte), columnIdx => (Func<DataRowView, sbyte>)(row => (sbyte)row[columnIdx]) },
      { typeof(byte), columnIdx => (Func<DataRowView, byte>)(row => (byte)row[columnIdx]) },
      { typeof(short), columnIdx => (Func<DataRowView, short>)(row => (short)row[columnIdx]) },
      { typeof(ushort), columnIdx => (Func<DataRowView, ushort>)(row => (ushort)row[columnIdx]) },
      { typeof(int), columnIdx => (Func<DataRowView, int>)(row => (int)row[columnIdx]) },
      { typeof(uint), columnIdx => (Func<DataRowView, uint>)(row => (uint)row[columnIdx]) },
      { typeof(long), columnIdx => (Func<DataRowView, long>)(row => (long)row[columnIdx]) },
      { typeof(ulong), columnIdx => (Func<DataRowView, ulong>)(row => (ulong)row[columnIdx]) },
      { typeof(float), columnIdx => (Func<DataRowView, float>)(row => (float)row[columnIdx]) },
      { typeof(double), columnIdx => (Func<DataRowView, double>)(row => (double)row[columnIdx]) },
      { typeof(decimal), columnIdx => (Func<DataRowView, decimal>)(row => (decimal)row[columnIdx]) },
      { typeof(DateTime), columnIdx => (Func<DataRowView, DateTime>)(row => (DateTime)row[columnIdx]) },
      { typeof(TimeSpan), columnIdx => (Func<DataRowView, TimeSpan>)(row => (TimeSpan)row[columnIdx]) },
      { typeof(bool), columnIdx => (Func<DataRowView, bool>)(row => (bool)row[columnIdx]) },
      { typeof(string), columnIdx => (Func<DataRowView, string>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (string)row[columnIdx]) },
      { typeof(CalcError), columnIdx => (Func<DataRowView, CalcError>)(row => (CalcError)row[columnIdx]) },
      { typeof(sbyte?), columnIdx => (Func<DataRowView, sbyte?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (sbyte?)row[columnIdx]) },
      { typeof(byte?), columnIdx => (Func<DataRowView, byte?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (byte?)row[columnIdx]) },
      { typeof(short?), columnIdx => (Func<DataRowView, short?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (short?)row[columnIdx]) },
      { typeof(ushort?), columnIdx => (Func<DataRowView, ushort?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (ushort?)row[columnIdx]) },
      { typeof(int?), columnIdx => (Func<DataRowView, int?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (int?)row[columnIdx]) },
      { typeof(uint?), columnIdx => (Func<DataRowView, uint?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (uint?)row[columnIdx]) },
      { typeof(long?), columnIdx => (Func<DataRowView, long?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (long?)row[columnIdx]) },
      { typeof(ulong?), columnIdx => (Func<DataRowView, ulong?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (ulong?)row[columnIdx]) },
      { typeof(float?), columnIdx => (Func<DataRowView, float?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (float?)row[columnIdx]) },
      { typeof(double?), columnIdx => (Func<DataRowView, double?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (double?)row[columnIdx]) },
      { typeof(decimal?), columnIdx => (Func<DataRowView, decimal?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (decimal?)row[columnIdx]) },
      { typeof(DateTime?), columnIdx => (Func<DataRowView, DateTime?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (DateTime?)row[columnIdx]) },
      { typeof(TimeSpan?), columnIdx => (Func<DataRowView, TimeSpan?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (TimeSpan?)row[columnIdx]) },
      { typeof(bool?), columnIdx => (Func<DataRowView, bool?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (bool?)row[columnIdx]) },
      { typeof(CalcError?), columnIdx => (Func<DataRowView, CalcError?>)(row => IsNullOrDBNull(row[columnIdx]) ? null : (CalcError?)row[columnIdx]) }
    };
  }

  /// <summary>
  /// Describes one output column: header name, value type, accessor, value kind for formatting and
  /// whether null items are skipped. The accessor must be a Func&lt;TItem, ColumnType&gt; for the
  /// fill's item type, since ConvertTo casts it to exactly that.
  /// </summary>
  private sealed class ColumnMapping
  {
    /// <summary>
    /// One string mapping with no accessor, used when writing the header row.
    /// </summary>
    private static readonly ColumnMapping[] s_stringColumns = new ColumnMapping[] { new ColumnMapping { ColumnType = typeof(string) } };

    public string ColumnName { get; set; }

    public Type ColumnType { get; set; }

    public Delegate ValueAccessor { get; set; }

    public ValueKind3 ValueKind { get; set; }

    /// <summary>
    /// True by default, so mappings that do not set it skip null items in ConvertTo and write
    /// default values instead of calling the accessor.
    /// </summary>
    public bool AllowNull { get; set; } = true;

    public static ColumnMapping[] StringColumns => s_stringColumns;

    [RequiresUnreferencedCode("Generic parameters need to be constructed elsewhere. Otherwise, AOT compilation will break MakeGenericMethod.")]
    public static ColumnMapping FromProperty(Type type, PropertyInfo property) {
      Type propertyType = property.PropertyType;
      Delegate getter = (Delegate)ReflectionHelper.InvokeGeneric(new Func<MethodInfo, Func<object, object>>(ReflectionHelper.CreateGetter<object, object>), new Type[] { type, propertyType }, new object[] { property.GetMethod });
      return new ColumnMapping { ColumnName = property.Name, ColumnType = propertyType, ValueAccessor = getter, AllowNull = IsNullable(propertyType), ValueKind = ToValueKind(propertyType) };
    }

    /// <summary>
    /// True for reference types and Nullable&lt;T&gt;: string and int? give true, int gives false.
    /// </summary>
    public static bool IsNullable(Type type) =>
      !type.IsValueType || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
  }

  /// <summary>
  /// Immutable pair of column mappings and fill type, with one shared empty plan.
  /// </summary>
  private sealed class ImportPlan
  {
    private static readonly ImportPlan s_empty = new ImportPlan(null, ColumnFillType.Empty);

    private readonly ColumnMapping[] _columns;
    private readonly ColumnFillType _fillType;

    public ImportPlan(ColumnMapping[] columns, ColumnFillType fillType) {
      _columns = columns;
      _fillType = fillType;
    }

    public static ImportPlan Empty2 => s_empty;

    /// <summary>
    /// A null or empty column list gives the empty plan, which makes the import return an empty
    /// result; any other list is filled as Objects.
    /// </summary>
    public static ImportPlan FromColumns(ColumnMapping[] columns) {
      if (columns == null || columns.Length < 1)
        return Empty2;

      return new ImportPlan(columns, ColumnFillType.Objects);
    }

    public ColumnMapping[] Columns => _columns;

    public ColumnFillType FillType => _fillType;
  }

  /// <summary>
  /// Presents one column of a 2-D array as a sequence of its first count rows, so FillObjectsAsRow
  /// can write it down the sheet.
  /// </summary>
  private class ArrayRowCollection<T> : IReadOnlyCollection<T>
  {
    private readonly T[,] _values;
    private readonly int _column;
    private readonly int _count;

    public ArrayRowCollection(T[,] values, int count, int column) {
      _values = values;
      _count = count;
      _column = column;
    }

    public int Count => _count;

    public IEnumerator<T> GetEnumerator() {
      int count = Count;
      for (int i = 0; i < count; i++) {
        yield return _values[i, _column];
      }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>
  /// Presents column c of nested rows as a sequence of count values, with default(T) for null rows
  /// or rows too short to have that element.
  /// </summary>
  private class NestedRowCollection<T> : IReadOnlyCollection<T>
  {
    private readonly IEnumerable<IEnumerable<T>> _rows;
    private readonly int _column;
    private readonly int _count;

    public NestedRowCollection(IEnumerable<IEnumerable<T>> rows, int count, int column) {
      _rows = rows;
      _count = count;
      _column = column;
    }

    public int Count => _count;

    public IEnumerator<T> GetEnumerator() {
      // Jagged arrays and read-only lists of read-only lists are read by index; other shapes fall
      // back to enumerating every row.
      if (_rows is T[][] arrays)
        return EnumerateArrays(arrays);

      if (_rows is IReadOnlyList<IReadOnlyList<T>> lists)
        return EnumerateLists(lists);

      return EnumerateRows();
    }

    /// <summary>
    /// Enumerates the outer rows again for every column and uses ElementAtOrDefault, which may walk
    /// each row from its start.
    /// </summary>
    private IEnumerator<T> EnumerateRows() {
      IEnumerator<IEnumerable<T>> rows = _rows.GetEnumerator();
      int remaining = _count;
      while (remaining > 0 && rows.MoveNext()) {
        remaining--;
        IEnumerable<T> row = rows.Current;
        if (row != null)
          yield return row.ElementAtOrDefault(_column);
        else
          yield return default(T);
      }
    }

    private IEnumerator<T> EnumerateLists(IReadOnlyList<IReadOnlyList<T>> rows) {
      for (int i = 0; i < _count; i++) {
        IReadOnlyList<T> row = rows[i];
        if (row == null || row.Count <= _column)
          yield return default(T);
        else
          yield return row[_column];
      }
    }

    private IEnumerator<T> EnumerateArrays(T[][] rows) {
      for (int i = 0; i < _count; i++) {
        T[] row = rows[i];
        if (row == null || row.Length <= _column)
          yield return default(T);
        else
          yield return row[_column];
      }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>
  /// Wraps an array and the capacity to use from it. Rented buffers return the array to ArrayPool
  /// on Dispose; wrapped caller arrays are left alone. Rented arrays may be longer than requested,
  /// so _capacity, not the array length, limits how much FillFrom reads.
  /// </summary>
  private class PooledBuffer<T> : IDisposable
  {
    private readonly T[] _values;
    private readonly int _capacity;
    private readonly bool _pooled;

    public PooledBuffer(T[] values, int capacity, bool pooled) {
      _values = values;
      _capacity = capacity;
      _pooled = pooled;
    }

    public static PooledBuffer<T> Rent(int size) => new PooledBuffer<T>(ArrayPool<T>.Shared.Rent(size), size, true);

    /// <summary>
    /// Copies up to the smaller of maxCount and capacity items and returns how many. count &lt;
    /// limit is tested before MoveNext so no item is consumed and lost at a segment boundary; a 0
    /// result ends the callers' loops.
    /// </summary>
    public int FillFrom(IEnumerator<T> data, int maxCount) {
      int count = 0;
      for (int limit = Math.Min(maxCount, _capacity); count < limit && data.MoveNext(); count++) {
        _values[count] = data.Current;
      }

      return count;
    }

    /// <summary>
    /// Fills target through the column's accessor, which must be a Func&lt;T, TValue&gt;, or an
    /// ArgumentException names both types. With AllowNull, null items give default(TValue) without
    /// calling the accessor: 0 for a double column, but null, and so a blank cell, for a string or
    /// double? column.
    /// </summary>
    public void ConvertTo<TValue>(TValue[] target, int count, ColumnMapping column) {
      Func<T, TValue> getter = column.ValueAccessor as Func<T, TValue>;
      if (getter == null) {
        string expected = typeof(Func<T, TValue>).FullName;
        string actual = column.ValueAccessor?.GetType().FullName ?? "<Null>";
        throw BadColumnGetter(expected, actual);
      }

      if (column.AllowNull) {
        for (int i = 0; i < count; i++) {
          T item = _values[i];
          if (item != null)
            target[i] = getter(item);
          else
            target[i] = default(TValue);
        }

        return;
      }

      for (int i = 0; i < count; i++) {
        target[i] = getter(_values[i]);
      }
    }

    /// <summary>
    /// Returns the backing array itself; entries beyond the last FillFrom count hold stale or
    /// default data.
    /// </summary>
    public T[] Values() => _values;

    /// <summary>
    /// Takes element column of each of the first count buffered rows, using default(T) for null
    /// rows and for rows too short.
    /// </summary>
    public void FillColumnFrom(PooledBuffer<IEnumerable<T>> rows, int count, int column) {
      IEnumerable<T>[] source = rows._values;
      for (int i = 0; i < count; i++) {
        IEnumerable<T> row = source[i];
        if (row != null)
          _values[i] = row.ElementAtOrDefault(column);
        else
          _values[i] = default(T);
      }
    }

    /// <summary>
    /// Only rented arrays go back to the pool, without clearing.
    /// </summary>
    public void Dispose() {
      if (_pooled)
        ArrayPool<T>.Shared.Return(_values, false);
    }
  }

  private enum ColumnFillType
  {
    None = 0,
    /// <summary>
    /// Nothing to import; every Import method returns the empty result for this plan.
    /// </summary>
    Empty = 1,
    /// <summary>
    /// One value per item, written as a single row or column.
    /// </summary>
    Primitives = 2,
    /// <summary>
    /// One value per mapped column per item, written as a table.
    /// </summary>
    Objects = 3,
    /// <summary>
    /// A rank-2 array written cell for cell.
    /// </summary>
    PrimitiveArray2D = 4,
    /// <summary>
    /// Items that are sequences, each written as one sheet row.
    /// </summary>
    NestedPrimitives = 5,
  }

  /// <summary>
  /// Writes the value of column columnIndex for count buffered items, starting offset rows below
  /// the range's top.
  /// </summary>
  private delegate void CellWriter<T>(RangeImpl range, PooledBuffer<T> segment, int count, int offset, int columnIndex, ColumnMapping column);

  /// <summary>
  /// Writes count buffered items down the range's first column, starting offset rows below its top.
  /// </summary>
  private delegate void BlockWriter<T>(RangeImpl range, PooledBuffer<T> segment, int count, int offset);

  /// <summary>
  /// Writes the first count entries as a count-by-1 block at startRow and startColumn relative to
  /// the range.
  /// </summary>
  private delegate void ArrayWriter<T>(T[] values, RangeImpl range, int count, int startRow, int startColumn);

  /// <summary>
  /// Converts the first count entries of source into target.
  /// </summary>
  private delegate void ArrayConverter<TSource, TValue>(TSource[] source, TValue[] target, int count);
}

#endregion FromData fill
