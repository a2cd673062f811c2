/*
 * Wraps a PDF form dictionary. ParseForm adopts a parsed dictionary, builds a Field for each entry
 * of its Fields array and reads the CO array into each field's CalculationOrderIndex.
 * SyncFieldArrays works the other way: it writes SigFlags, Fields and CO back from the in-memory
 * _fields, rewriting an array only when its contents or order differ. CollectCalculatedFields and
 * CalculationOrderEntry give CalculationOrder and SyncFieldArrays the same ordering. m_PdfObject
 * and _fields are the state all methods share, and Reset empties both.
 */
#nullable disable
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GrapeCity.Documents.Pdf.Log;

namespace GrapeCity.Documents.Pdf.AcroForms
{
	/// <summary>
	/// Pdf AcroForm contains information about form objects, that is fields, annotations, etc.
	/// </summary>
	[EditorBrowsable]
	public partial class AcroForm : PdfDictWrapper
	{
		private readonly DocumentCatalog _catalog;
		private readonly FieldCollection _fields;

		#region .ctor

		internal AcroForm(DocumentCatalog catalog) : base(new PdfDict())
		{
			_catalog = catalog;
			_fields = new FieldCollection(this);
		}

		internal void ParseForm(IPdfDict acroForm)
		{
			EldeRaDocument.ParserLog?.BeginParseValue(GetType(), acroForm);

			// A stream in place of the form dictionary is only logged: m_PdfObject and IsParsed
			// keep their previous values.
			if (acroForm is PdfStreamObjectBase)
			{
				EldeRaDocument.ParserLog?.AddItem(
					new LogEntryParser(LogEntrySeverity.Error, string.Format(Strings.AcroformIsStream, acroForm.ObjID)));
			}
			else
			{
				m_PdfObject = acroForm;

				// The XFA and NeedAppearances entries are dropped from the loaded dictionary, so
				// they are not written back on save.
				IPdfDictExt.Remove(m_PdfObject, PdfName.Std.XFA);

				IPdfDictExt.Remove(m_PdfObject, PdfName.Std.NeedAppearances);

				if (IPdfDictExt.TryGetRefArray(acroForm, PdfName.Std.Fields, out var fieldRefs, false))
				{
					for (var iField = 0; iField < fieldRefs.Length; iField++)
					{
						var fieldRef = fieldRefs[iField];

						// A reference whose object is already parsed as a Field is skipped, so a
						// field listed twice is not wrapped again. A null result from Field.Create
						// is also skipped.
						if (!(Doc.GetParsedObject(fieldRef.Ref.ObjID) is Field) &&
						    fieldRef.TryResolve<IPdfDict>(out var fieldDict, true))
						{
							var field = Field.Create(Doc, fieldDict, null);
							if (field != null)
								_fields.InternalAdd(field);
						}
					}
				}

				// This must run before CO is read. It sets every field with a C action, at any
				// depth, to -1, so only fields listed in CO end up with an index.
				UpdateFieldParents(_fields);

				if (IPdfDictExt.TryGetRefArray(acroForm, PdfName.Std.CO, out var coFields, false))
				{
					for (var iCo = 0; iCo < coFields.Length; iCo++)
					{
						if (coFields[iCo] != null && coFields[iCo].Ref != null)
						{
							// The field's position in CO becomes its index. For example, CO [A, B]
							// gives A 0 and B 1. Null entries and references to unparsed objects
							// are ignored.
							if (Doc.GetParsedObject(coFields[iCo].Ref.ObjID) is Field field)
								field.CalculationOrderIndex = iCo;
						}
					}
				}

				IsParsed = true;
				Doc.AddParsedObject(acroForm, this);
			}

			EldeRaDocument.ParserLog?.EndOperation();
		}

		#endregion
		
		#region PdfWrapperBase

		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData mergeData)
		{
			throw new InvalidOperationException();
		}

		private protected override void MergeInto(PdfWrapperBase prepared, MergeDocumentsData mergeData)
		{
			throw new InvalidOperationException();
		}
		
		#endregion

		/// <summary>
		/// Matches either the same object or a reference with the same ObjID, and returns -1 when
		/// nothing matches. The scan is linear, so the order checks in SyncFieldArrays cost count
		/// squared.
		/// </summary>
		private int GetCOIndex(PdfDictWrapper wrapper, IPdfArray refs)
		{
			int count = refs.Count();
			for (int i = 0; i < count; ++i)
			{
				var item = refs.GetItem(i);
				if ((object)item == wrapper ||
				    (item is IPdfRef pdfRef && pdfRef.Ref.ObjID == wrapper.ObjID))
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Walks the fields depth-first with parents before children. A field is collected only if
		/// it has a C action and a nonnegative CalculationIndex. position records the order in
		/// which fields are found.
		/// </summary>
		private void CollectCalculatedFields(FieldCollection fields, List<CalculationOrderEntry> list)
		{
			foreach (var field in fields)
			{
				if (field.HasAdditionalAction(PdfName.Std.C) && field.CalculationIndex >= 0)
				{
					list.Add(new CalculationOrderEntry { field = field, position = list.Count });
				}

				CollectCalculatedFields(field.Children, list);
			}
		}

		private class CalculationOrderEntry : IComparable<CalculationOrderEntry>
		{
			public int CompareTo(CalculationOrderEntry other)
			{
				// Ties are broken by discovery position. For example, indices 2, 0, 2 at positions
				// 0, 1, 2 sort as 0(p1), 2(p0), 2(p2).
				var result = field.CalculationIndex - other.field.CalculationIndex;
				if (result == 0)
					return Math.Sign(position - other.position);

				return Math.Sign(result);
			}
			
			public Field field;
			public int position;
		}

		private void UpdateFieldParents(FieldCollection fields)
		{
			foreach (var field in fields)
			{
				if (field.HasAdditionalAction(PdfName.Std.C))
					field.CalculationOrderIndex = -1;

				UpdateFieldParents(field.Children);
			}
		}

		internal void SyncFieldArrays()
		{
			// Bit 1 is set whenever any signature exists, and bit 2 follows AppendOnlySignature.
			// With no signatures both bits are cleared.
			if (_fields.HasSignatures())
			{
				SignatureFlags |= 1;
				if (_fields.AppendOnlySignature())
				{
					SignatureFlags |= 2;
				}
				else
					SignatureFlags &= ~2;
			}
			else
				SignatureFlags &= ~(1 | 2);

			bool updateFields = false;

			if (m_PdfObject.TryGet(PdfName.Std.Fields, out IPdfArray refs, true))
			{
				// The array is kept only if the counts match and _fields appear in refs at
				// strictly increasing positions. For refs [A, B, C] and fields [A, C, B], the
				// positions are 0, 2, 1, so 1 <= 2 forces a rewrite.
				updateFields = refs.Count() != _fields.Count;

				if (!updateFields)
				{
					int oldPos = -1;
					for (int i = 0; i < _fields.Count; ++i)
					{
						int newPos = GetCOIndex(_fields[i], refs);
						if (newPos == -1 || newPos <= oldPos)
						{
							updateFields = true;
							break;
						}

						oldPos = newPos;
					}
				}
			}
			else
				updateFields = _fields.Count > 0;

			if (updateFields)
			{
				if (_fields.Count > 0)
				{
					// refs is null when Fields was absent, so a new array is created and attached
					// before it is refilled.
					if (refs == null)
					{
						refs = new PdfArray();
						m_PdfObject.Set(PdfName.Std.Fields, refs);
					}

					refs.Clear();
					foreach (var field in _fields)
					{
						refs.Add(field);
					}
				}
				else
				{
					// An empty collection removes the key rather than writing an empty array.
					m_PdfObject.Remove(PdfName.Std.Fields);
				}
			}

			// order of calculations:

			List<CalculationOrderEntry> calculatedFields = new List<CalculationOrderEntry>();
			CollectCalculatedFields(_fields, calculatedFields);
			calculatedFields.Sort();

			bool updateCO = false;
			if (m_PdfObject.TryGet(PdfName.Std.CO, out IPdfArray coFields, true))
			{
				updateCO = coFields.Count() != calculatedFields.Count;

				if (!updateCO)
				{
					int oldPos = -1;
					for (int i = 0; i < calculatedFields.Count; ++i)
					{
						// Applies the same in-order check to CO, using the sorted calculated
						// fields.
						int newPos = GetCOIndex(calculatedFields[i].field, coFields);
						if (newPos == -1 || newPos <= oldPos)
						{
							updateCO = true;
							break;
						}

						oldPos = newPos;
					}
				}
			}
			else
				updateCO = calculatedFields.Count > 0;

			if (updateCO)
			{
				if (calculatedFields.Count > 0)
				{
					if (coFields == null)
					{
						coFields = new PdfArray();
						m_PdfObject.Set(PdfName.Std.CO, coFields);
					}

					coFields.Clear();
					foreach (var item in calculatedFields)
					{
						coFields.Add(item.field);
					}
				}
				else
				{
					m_PdfObject.Remove(PdfName.Std.CO);
				}
			}

			// end of calculations.

			foreach (var field in _fields)
			{
				// Only top-level fields are visited here. Whether children are updated is left to
				// Field.UpdateValue.
				field.UpdateValue();
			}
		}

		internal void RefreshFields()
		{
			foreach (var field in _fields)
			{
				field.Validate();
			}
		}

		internal void Reset()
		{
			m_PdfObject = new PdfDictObject();
			IsParsed = false;

			_fields.Clear();
			// Changed is cleared so that emptying the collection is not reported as an edit.
			_fields.Changed = false;
		}

		internal int SignatureFlags
		{
			get { return m_PdfObject.GetInt(PdfName.Std.SigFlags, 0); }
			set
			{
				// An equal value is not written, so the dictionary is left untouched.
				if (SignatureFlags == value)
					return;
				m_PdfObject.SetInt(PdfName.Std.SigFlags, value, 0);
			}
		}

		internal PageResources DefaultResources
		{
			get
			{
				return PdfObjectHelper.Get<PageResources, IPdfDict>(m_PdfObject, PdfName.Std.DR, Doc, PageResources.Wrap);
			}
			set
			{
				IPdfDictExt.Set(m_PdfObject, PdfName.Std.DR, value);
			}
		}

		/// <summary>
		/// Gets the document which contains this AcroForm.
		/// </summary>
		public EldeRaDocument Doc => _catalog.Doc;
		
		/// <summary>
		/// Gets the collection of fields in acroform.
		/// </summary>
		public FieldCollection Fields => _fields;

		/// <summary>
		/// Gets or sets the calculation order of fields.
		/// </summary>
		public Field[] CalculationOrder
		{
			get
			{
				List<CalculationOrderEntry> list = new List<CalculationOrderEntry>();
				CollectCalculatedFields(_fields, list);
				list.Sort();

				Field[] result = new Field[list.Count];
				for (int i = 0; i < list.Count; ++i)
					result[i] = list[i].field;

				return result;
			}
			set
			{
				// Every field is checked before any index changes, so a field from another
				// document leaves the order unchanged.
				if (value != null)
				{
					foreach (var @field in value)
					{
						if (@field.Doc != Doc)
							throw new ArgumentException(string.Format(Strings.FieldFromDifferentDoc, @field.Name), nameof(value));
					}
				}

				// Clears the indices first, so a null value leaves no field ordered and an array
				// assigns indices 0..n-1.
				UpdateFieldParents(_fields);

				if (value != null)
				{
					for (int i = 0; i < value.Length; ++i)
					{
						value[i].CalculationOrderIndex = i;
					}
				}
			}
		}
	}
}
