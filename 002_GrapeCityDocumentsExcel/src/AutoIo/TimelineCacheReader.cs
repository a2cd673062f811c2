/*
 * Builds a timeline cache object tree from JSON in a single forward pass over a Newtonsoft
 * JsonReader, starting at ReadTimelineCacheRoot, the only public method. Each JSON object type has
 * a pair of methods: a Read method checks for StartObject, creates the result, steps inside and
 * compares depths afterwards, and a Properties method loops over property names and either stores
 * a scalar, recurses into a child Read method, or passes unknown names to the context. Arrays use
 * the same pairing with an Items loop. The reader position and the ReaderContext are the only
 * shared state, so every method must return with the reader on the last token of its own value.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo
{
	/// <summary>
	/// Holds no fields and only static methods, so separate readers can be parsed at the same time
	/// as long as each has its own JsonReader and context.
	/// </summary>
	internal class TimelineCacheReader
	{
		/// <summary>
		/// Accepts either a reader that has not been read yet or one already placed on the opening
		/// brace, and returns null when the current value is not a JSON object.
		/// </summary>
		public static TimelineCache.TimelineCacheRoot ReadTimelineCacheRoot(JsonReader reader, ReaderContext __asChecker)
		{
			// A fresh reader has TokenType None, so it reads the first token here. The result of
			// Read is ignored: an empty input keeps None and ends up in the non-object branch
			// below.
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				// Input such as `[1]` or `"x"` reaches this call with the root type label, and the
				// method returns null without creating an object.
				__asChecker.azj("SjsCtTimelineCacheRoot", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.TimelineCacheRoot();

			// Depth is taken while the reader is on the opening brace. For a top-level object this
			// is 0, its property names sit at 1, and the matching EndObject is back at 0, which is
			// what the check below expects.
			int __nestDepth = reader.Depth;
			// Moves from `{` to the first property name or to `}`. A false result means the input
			// stopped right after the brace.
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			// On normal return the reader is on the EndObject that matches the brace recorded
			// above.
			ReadTimelineCacheRootProperties(reader, __x, __asChecker);
			// A different depth means the property loop ended somewhere other than the matching
			// closing brace, for example because Read returned false partway through. That case is
			// thrown instead of returning a partly filled object.
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// Expects the reader on a property name or on the closing brace. Each pass handles one
		/// property and then lets the while condition move to the next token. If Read returns
		/// false, the loop just stops, and the caller's depth comparison decides the outcome.
		/// </summary>
		private static void ReadTimelineCacheRootProperties(JsonReader reader, TimelineCache.TimelineCacheRoot __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						// For a PropertyName token, Value holds the name as a string.
						string __PropertyName = (string)reader.Value;
						// The comparison is exact and case-sensitive, so a key spelled
						// "TimelineCacheDefinition" goes to the unknown-name branch.
						if (__PropertyName == "timelineCacheDefinition")
						{
							// Moves from the property name to its value token. Reaching the end of
							// input here means a key with no value.
							if (!reader.Read())
							{
								throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
							}

							// An explicit JSON null clears the field. If the key appears twice,
							// the later value wins because each occurrence assigns again.
							if (reader.TokenType == JsonToken.Null)
							{
								__x.TimelineCacheDefinition = null;
							}
							else
							{
								// The child reader returns with the reader on the child's closing
								// token, so the loop's Read then lands on the next key of this
								// object.
								__x.TimelineCacheDefinition = ReadTimelineCacheDefinition(reader, __asChecker);
							}
						}
						else
						{
							// Any other key is passed to the context's azl with this type's label,
							// and the loop continues with the next Read.
							__asChecker.azl("SjsCtTimelineCacheRoot", __PropertyName, reader);
						}

						break;
					// The closing brace ends the loop with the reader still on it, which the
					// caller's depth check relies on.
					case JsonToken.EndObject:
						return;
					// Any token other than a key or the closing brace is thrown. For example, a
					// bare value where a property name should be.
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Follows the same pattern as the root reader. Its caller has already moved onto the value
		/// token, so the None branch only matters when it is called on a fresh reader.
		/// </summary>
		private static TimelineCache.TimelineCacheDefinition ReadTimelineCacheDefinition(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheDefinition", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.TimelineCacheDefinition();

			// Depth of this object's own opening brace. For `{"timelineCacheDefinition":{...}}` it
			// is 1, and its closing brace also reports 1.
			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadTimelineCacheDefinitionProperties(reader, __x, __asChecker);
			// Makes sure the reader stopped on this object's own closing brace and not on one
			// belonging to a nested or parent object.
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// Fills the definition from up to five known keys. name and sourceName are scalars kept as
		/// text, while pivotTables, state and timelinePivotFilter are nested objects read
		/// recursively.
		/// </summary>
		private static void ReadTimelineCacheDefinitionProperties(JsonReader reader, TimelineCache.TimelineCacheDefinition __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "name":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								// For a text field, null clears it, an object or array is passed
								// to azj and leaves the field unchanged, and any other scalar is
								// stored through Convert.ToString.
								if (reader.TokenType == JsonToken.Null)
								{
									__x.Name = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheDefinition", __PropertyName, reader);
								}
								else
								{
									// Non-string scalars become text here. For example, 42 is
									// stored as "42" and true as "True".
									__x.Name = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							// Uses the same scalar rules as name.
							case "sourceName":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.SourceName = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheDefinition", __PropertyName, reader);
								}
								else
								{
									__x.SourceName = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							// pivotTables is an object that wraps the array under its own key, not
							// the array itself.
							case "pivotTables":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.PivotTables = null;
								}
								else
								{
									// If the value is not an object, the list reader returns null
									// and the field gets null.
									__x.PivotTables = ReadPivotTableList(reader, __asChecker);
								}

								break;
							case "state":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.State = null;
								}
								else
								{
									// State holds refresh versions, filter settings and two time
									// periods.
									__x.State = ReadTimelineCacheState(reader, __asChecker);
								}

								break;
							case "timelinePivotFilter":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.TimelinePivotFilter = null;
								}
								else
								{
									// The filter object is read in full, including its nested
									// autoFilter and filter column.
									__x.TimelinePivotFilter = ReadPivotFilter(reader, __asChecker);
								}

								break;
							default:
								// Keys other than the five above, or any difference in letter
								// case, end up here.
								__asChecker.azl("SjsCtTimelineCacheDefinition", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads the wrapper object around the pivot table array, using the same brace and depth
		/// steps as the other object readers.
		/// </summary>
		private static TimelineCache.PivotTableList ReadPivotTableList(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCachePivotTables", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.PivotTableList();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadPivotTableListProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// Only the "pivotTable" key is recognised here. Its array is stored in the result's b
		/// field.
		/// </summary>
		private static void ReadPivotTableListProperties(JsonReader reader, TimelineCache.PivotTableList __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						if (__PropertyName == "pivotTable")
						{
							if (!reader.Read())
							{
								throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
							}

							if (reader.TokenType == JsonToken.Null)
							{
								__x.b = null;
							}
							else
							{
								// If the value is an object instead of an array, for example
								// `"pivotTable":{}`, the list reader returns null and b becomes
								// null.
								__x.b = ReadPivotTableRefList(reader, __asChecker);
							}
						}
						else
						{
							__asChecker.azl("SjsCtTimelineCachePivotTables", __PropertyName, reader);
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads one pivot table entry from the array. The items loop calls it with the reader
		/// already on StartObject.
		/// </summary>
		private static TimelineCache.PivotTableRef ReadPivotTableRef(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCachePivotTable", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.PivotTableRef();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadPivotTableRefProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// Maps tabId into c and name into d. Keys missing from the input leave those fields at
		/// their defaults.
		/// </summary>
		private static void ReadPivotTableRefProperties(JsonReader reader, TimelineCache.PivotTableRef __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "tabId":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.c = null;
								}
								else
								{
									// tabId goes through ReadInteger, so both 3 and "3" are
									// accepted, though they land in different fields of the
									// returned value.
									__x.c = ReadInteger(reader, __asChecker);
								}

								break;
							case "name":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.d = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCachePivotTable", __PropertyName, reader);
								}
								else
								{
									// A numeric name such as 7 is stored as the text "7".
									__x.d = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCachePivotTable", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads the state object with the same brace and depth pattern as the other object
		/// readers.
		/// </summary>
		private static TimelineCache.TimelineCacheState ReadTimelineCacheState(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheState", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.TimelineCacheState();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadTimelineCacheStateProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// Three counters go through ReadInteger, two filter settings are kept as text, and two
		/// time periods are read as nested objects.
		/// </summary>
		private static void ReadTimelineCacheStateProperties(JsonReader reader, TimelineCache.TimelineCacheState __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "minimalRefreshVersion":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.MinimalRefreshVersion = null;
								}
								else
								{
									// An integer token such as 5 fills the integer part of the
									// result, while a quoted "5" fills its text part.
									__x.MinimalRefreshVersion = ReadInteger(reader, __asChecker);
								}

								break;
							case "lastRefreshVersion":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.LastRefreshVersion = null;
								}
								else
								{
									// Uses the same ReadInteger rules as minimalRefreshVersion.
									__x.LastRefreshVersion = ReadInteger(reader, __asChecker);
								}

								break;
							case "pivotCacheId":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.PivotCacheId = null;
								}
								else
								{
									// Uses the same ReadInteger rules, applied to the pivot cache
									// id.
									__x.PivotCacheId = ReadInteger(reader, __asChecker);
								}

								break;
							case "singleRangeFilterState":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.SingleRangeFilterState = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheState", __PropertyName, reader);
								}
								else
								{
									// A boolean false here would be stored as the text "False",
									// not as a bool.
									__x.SingleRangeFilterState = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							case "filterType":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.FilterType = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheState", __PropertyName, reader);
								}
								else
								{
									// filterType is kept as text. This reader does not check it
									// against any set of allowed values.
									__x.FilterType = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							case "selection":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.Selection = null;
								}
								else
								{
									// selection and bounds call the same reader, and each call
									// returns its own TimePeriod2 instance.
									__x.Selection = ReadTimePeriod(reader, __asChecker);
								}

								break;
							case "bounds":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.Bounds = null;
								}
								else
								{
									// A JSON null clears bounds, while an array value is passed to
									// azj by ReadTimePeriod and gives null.
									__x.Bounds = ReadTimePeriod(reader, __asChecker);
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCacheState", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads a start and end pair. Both dates stay as text and are not parsed.
		/// </summary>
		private static TimelineCache.TimePeriod2 ReadTimePeriod(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheTimePeriod", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.TimePeriod2();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadTimePeriodProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// startDate is stored in c and endDate in d. The two are not compared or validated against
		/// each other.
		/// </summary>
		private static void ReadTimePeriodProperties(JsonReader reader, TimelineCache.TimePeriod2 __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "startDate":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.c = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheTimePeriod", __PropertyName, reader);
								}
								else
								{
									// A numeric date value such as 45000 is stored as the text
									// "45000".
									__x.c = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							case "endDate":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.d = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheTimePeriod", __PropertyName, reader);
								}
								else
								{
									__x.d = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCacheTimePeriod", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads the pivot filter object with the same brace and depth pattern as the other object
		/// readers.
		/// </summary>
		private static TimelineCache.PivotFilter ReadPivotFilter(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelinePivotFilter", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.PivotFilter();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadPivotFilterProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// useWholeDay is kept as text, fld and id go through ReadInteger, and autoFilter is a
		/// nested object.
		/// </summary>
		private static void ReadPivotFilterProperties(JsonReader reader, TimelineCache.PivotFilter __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "useWholeDay":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.UseWholeDay = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelinePivotFilter", __PropertyName, reader);
								}
								else
								{
									// A JSON true is stored as "True" through Convert.ToString.
									__x.UseWholeDay = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							case "fld":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.Fld = null;
								}
								else
								{
									// fld accepts an integer or a numeric string. A fractional
									// value like 1.5 is a Float token and goes to ReadInteger's
									// default branch.
									__x.Fld = ReadInteger(reader, __asChecker);
								}

								break;
							case "id":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.Id = null;
								}
								else
								{
									// Uses the same ReadInteger rules as fld.
									__x.Id = ReadInteger(reader, __asChecker);
								}

								break;
							case "autoFilter":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.AutoFilter = null;
								}
								else
								{
									// The nested reader returns null when autoFilter is not an
									// object.
									__x.AutoFilter = ReadAutoFilter(reader, __asChecker);
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelinePivotFilter", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads the auto filter object with the same brace and depth pattern as the other object
		/// readers.
		/// </summary>
		private static TimelineCache.AutoFilter ReadAutoFilter(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheAutoFilter", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.AutoFilter();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadAutoFilterProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// ref is stored as text in c, and filterColumn is stored in d as a single object, not as
		/// an array.
		/// </summary>
		private static void ReadAutoFilterProperties(JsonReader reader, TimelineCache.AutoFilter __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "ref":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.c = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheAutoFilter", __PropertyName, reader);
								}
								else
								{
									__x.c = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							case "filterColumn":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.d = null;
								}
								else
								{
									// An array given for filterColumn gives null, because
									// ReadFilterColumn requires StartObject.
									__x.d = ReadFilterColumn(reader, __asChecker);
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCacheAutoFilter", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads one filter column object with the same brace and depth pattern as the other object
		/// readers.
		/// </summary>
		private static TimelineCache.FilterColumn ReadFilterColumn(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheFilterColumn", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.FilterColumn();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadFilterColumnProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// colId goes into d, dynamicFilter into e and customFilters into f. Both filter kinds are
		/// read if both are present, and neither one clears the other.
		/// </summary>
		private static void ReadFilterColumnProperties(JsonReader reader, TimelineCache.FilterColumn __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "colId":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.d = null;
								}
								else
								{
									__x.d = ReadInteger(reader, __asChecker);
								}

								break;
							case "dynamicFilter":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.e = null;
								}
								else
								{
									__x.e = ReadDynamicFilter(reader, __asChecker);
								}

								break;
							case "customFilters":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.f = null;
								}
								else
								{
									__x.f = ReadCustomFilters(reader, __asChecker);
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCacheFilterColumn", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads a dynamic filter with the same brace and depth pattern as the other object
		/// readers.
		/// </summary>
		private static TimelineCache.DynamicFilter ReadDynamicFilter(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheDynamicFilter", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.DynamicFilter();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadDynamicFilterProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// type is kept as text in d, while val and maxVal go through ReadInteger into e and f.
		/// </summary>
		private static void ReadDynamicFilterProperties(JsonReader reader, TimelineCache.DynamicFilter __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "type":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.d = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheDynamicFilter", __PropertyName, reader);
								}
								else
								{
									__x.d = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							case "val":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.e = null;
								}
								else
								{
									// Unlike type, val is not converted to text, so a string here
									// such as "10" fills ReadInteger's text part.
									__x.e = ReadInteger(reader, __asChecker);
								}

								break;
							case "maxVal":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.f = null;
								}
								else
								{
									__x.f = ReadInteger(reader, __asChecker);
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCacheDynamicFilter", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads the custom filter group object with the same brace and depth pattern as the other
		/// object readers.
		/// </summary>
		private static TimelineCache.CustomFilters ReadCustomFilters(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheCustomFilters", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.CustomFilters();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadCustomFiltersProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// and is kept as text. customFilter is an array of filter objects read by
		/// ReadCustomFilterList.
		/// </summary>
		private static void ReadCustomFiltersProperties(JsonReader reader, TimelineCache.CustomFilters __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "and":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.And = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheCustomFilters", __PropertyName, reader);
								}
								else
								{
									// A boolean and, such as true, becomes "True".
									__x.And = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							case "customFilter":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.CustomFilter = null;
								}
								else
								{
									// A non-array value gives null here instead of an empty list.
									__x.CustomFilter = ReadCustomFilterList(reader, __asChecker);
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCacheCustomFilters", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Reads a single comparison from the customFilter array. The items loop calls it with the
		/// reader on StartObject.
		/// </summary>
		private static TimelineCache.CustomFilter ReadCustomFilter(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			if (reader.TokenType != JsonToken.StartObject)
			{
				__asChecker.azj("SjsCtTimelineCacheCustomFilter", ReaderContext.ExpectedToken.a, reader);
				return null;
			}

			var __x = new TimelineCache.CustomFilter();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadCustomFilterProperties(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// val goes through ReadInteger into c, and operator is kept as text in d.
		/// </summary>
		private static void ReadCustomFilterProperties(JsonReader reader, TimelineCache.CustomFilter __x, ReaderContext __asChecker)
		{
			do
			{
				switch (reader.TokenType)
				{
					case JsonToken.PropertyName:
						string __PropertyName = (string)reader.Value;
						switch (__PropertyName)
						{
							case "val":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.c = null;
								}
								else
								{
									// The comparison value is limited to what ReadInteger accepts,
									// so a decimal val such as 2.5 goes to its default branch.
									__x.c = ReadInteger(reader, __asChecker);
								}

								break;
							case "operator":
								if (!reader.Read())
								{
									throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
								}

								if (reader.TokenType == JsonToken.Null)
								{
									__x.d = null;
								}
								else if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
								{
									__asChecker.azj("SjsCtTimelineCacheCustomFilter", __PropertyName, reader);
								}
								else
								{
									__x.d = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
								}

								break;
							default:
								__asChecker.azl("SjsCtTimelineCacheCustomFilter", __PropertyName, reader);
								break;
						}

						break;
					case JsonToken.EndObject:
						return;
					default:
						throw __asChecker.azk("Unexpected token while loading JObject. The reader is at unexpected position.");
				}
			} while (reader.Read());
		}

		/// <summary>
		/// Unlike the object readers, a fresh reader that cannot read even one token throws here
		/// instead of returning null.
		/// </summary>
		private static IReadOnlyList<TimelineCache.PivotTableRef> ReadPivotTableRefList(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None && !reader.Read())
			{
				throw __asChecker.azk("Error reading JArray from JsonReader. File was truncated.");
			}

			if (reader.TokenType != JsonToken.StartArray)
			{
				// A non-array value, such as an object, is passed to azj and the list result is
				// null.
				__asChecker.azj("IReadOnlyListOfSjsCtTimelineCachePivotTable", ReaderContext.ExpectedToken.b, reader);
				return null;
			}

			// The list is returned as IReadOnlyList. An empty JSON array gives an empty list, not
			// null.
			List<TimelineCache.PivotTableRef> __x = new List<TimelineCache.PivotTableRef>();

			// Depth is taken while on `[`. The matching `]` reports the same depth, and elements
			// report one deeper.
			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadPivotTableRefListItems(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// Adds one entry per array element. For example, `[{"tabId":1}, null, 5]` gives three
		/// entries, and the last two are null.
		/// </summary>
		private static void ReadPivotTableRefListItems(JsonReader reader, List<TimelineCache.PivotTableRef> __x, ReaderContext __asChecker)
		{
			do
			{
				TimelineCache.PivotTableRef __xCurrent;
				switch (reader.TokenType)
				{
					case JsonToken.StartObject:
						// The child reader returns with the reader on the element's closing brace,
						// so the loop's Read moves to the next element or to `]`.
						__xCurrent = ReadPivotTableRef(reader, __asChecker);
						break;
					case JsonToken.Null:
						// A JSON null element is kept as a null entry, so positions in the list
						// match positions in the array.
						__xCurrent = null;
						break;
					case JsonToken.EndArray:
						return;
					default:
						// Any non-object element is passed to azj and still takes a slot as null.
						__asChecker.azj("IReadOnlyListOfSjsCtTimelineCachePivotTable", ReaderContext.ExpectedToken.c, reader);
						__xCurrent = null;
						break;
				}

				// Runs for every element except the closing bracket, which returns before anything
				// is added.
				__x.Add(__xCurrent);
			} while (reader.Read());
		}

		/// <summary>
		/// Reads the customFilter array with the same rules as the pivot table list, including
		/// throwing on an empty fresh reader.
		/// </summary>
		private static IReadOnlyList<TimelineCache.CustomFilter> ReadCustomFilterList(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None && !reader.Read())
			{
				throw __asChecker.azk("Error reading JArray from JsonReader. File was truncated.");
			}

			if (reader.TokenType != JsonToken.StartArray)
			{
				__asChecker.azj("IReadOnlyListOfSjsCtTimelineCacheCustomFilter", ReaderContext.ExpectedToken.b, reader);
				return null;
			}

			List<TimelineCache.CustomFilter> __x = new List<TimelineCache.CustomFilter>();

			int __nestDepth = reader.Depth;
			if (!reader.Read())
			{
				throw __asChecker.azk("Error reading from JsonReader. File was truncated.");
			}

			ReadCustomFilterListItems(reader, __x, __asChecker);
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __x;
		}

		/// <summary>
		/// For example, `[{"val":1,"operator":"x"}, null]` gives two entries, and the second is
		/// null.
		/// </summary>
		private static void ReadCustomFilterListItems(JsonReader reader, List<TimelineCache.CustomFilter> __x, ReaderContext __asChecker)
		{
			do
			{
				TimelineCache.CustomFilter __xCurrent;
				switch (reader.TokenType)
				{
					case JsonToken.StartObject:
						__xCurrent = ReadCustomFilter(reader, __asChecker);
						break;
					case JsonToken.Null:
						__xCurrent = null;
						break;
					case JsonToken.EndArray:
						return;
					default:
						__asChecker.azj("IReadOnlyListOfSjsCtTimelineCacheCustomFilter", ReaderContext.ExpectedToken.c, reader);
						__xCurrent = null;
						break;
				}

				__x.Add(__xCurrent);
			} while (reader.Read());
		}

		/// <summary>
		/// Returns a ColorValue2 built from the current scalar token. It fills c from an integer
		/// token, fills d from a string token, and otherwise leaves both at their defaults.
		/// </summary>
		private static ColorValue2 ReadInteger(JsonReader reader, ReaderContext __asChecker)
		{
			if (reader.TokenType == JsonToken.None)
			{
				reader.Read();
			}

			// After this point, the only call that could move the reader is azj in the default
			// branch.
			int __nestDepth = reader.Depth;
			ColorValue2 __result = new ColorValue2();
			switch (reader.TokenType)
			{
				case JsonToken.Integer:
					// Newtonsoft reports integer tokens as boxed numbers, and Convert.ToInt64
					// turns them into a long. For example, 42 gives c = 42.
					__result.c = Convert.ToInt64(reader.Value);
					break;
				case JsonToken.String:
					// A quoted number is not parsed. "42" is stored in d as text and c stays at
					// its default.
					__result.d = StringInterner<string, string, ConverterContext>.b.azp(Convert.ToString(reader.Value));
					break;
				case JsonToken.Null:
					// Reached only when called directly on a null token, because every caller
					// handles null before calling. The result is an empty ColorValue2, not null.
					break;
				default:
					// Float, Boolean and other tokens are passed to azj, and a ColorValue2 with
					// default fields is still returned.
					__asChecker.azj("SjsInteger", ReaderContext.ExpectedToken.d, reader);
					break;
			}

			// Confirms the token handling above left the reader at the same depth, so the calling
			// property loop can continue from there.
			if (reader.Depth != __nestDepth)
			{
				throw __asChecker.azk("Error reading from JsonReader. The reader is at unexpected position.");
			}

			return __result;
		}
	}
}
