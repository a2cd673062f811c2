/*
 * Loads a person list from a JSON stream into the document's defined-name scope. Read parses the
 * root object and hands its person array to ReadPersons. ReadPersons gathers displayName, id,
 * userId and providerId from each object, plus an email nested under lossless. It then adds one
 * DefinedName2 per new id, with the email as its Formula.
 */
using System;
using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel
{
	internal class PersonListReader2 : JsonConverterBase
	{
		private readonly SpreadsheetDocument document;

		public PersonListReader2(SpreadsheetDocument document, LoadOptions options)
		{
			this.document = document;
			this.a = options;
		}

		public override void Read(System.IO.Stream stream)
		{
			using (JsonReader2 reader = JsonReaderFactory.a(stream))
			{
				reader.nj = true;
				reader.aab();
				// A root that is not a JSON object, or a person value that is not an array, leaves
				// the scope unchanged.
				JsonObject root = reader.aag() as JsonObject;
				if (root != null)
				{
					JsonArray persons = root.Entries["person"] as JsonArray;
					if (persons != null)
					{
						this.ReadPersons(persons);
					}
				}
			}
		}

		private void ReadPersons(JsonArray persons)
		{
			DefinedNameScope scope = this.document.ObjectModel;
			foreach (object item in persons)
			{
				JsonObject personObject = item as JsonObject;
				if (personObject != null)
				{
					string displayName = null;
					string id = null;
					string userId = null;
					string providerId = null;
					string email = null;
					foreach (PropertyEntry entry in personObject.Entries)
					{
						string name = entry.Name;
						// Names match case-insensitively; if a key repeats, the later value
						// overwrites the earlier one.
						if (name.Equals("displayName", StringComparison.OrdinalIgnoreCase))
						{
							displayName = entry.AsString;
						}
						else if (name.Equals("id", StringComparison.OrdinalIgnoreCase))
						{
							id = entry.AsString;
						}
						else if (name.Equals("userId", StringComparison.OrdinalIgnoreCase))
						{
							userId = entry.AsString;
						}
						else if (name.Equals("providerId", StringComparison.OrdinalIgnoreCase))
						{
							providerId = entry.AsString;
						}
						else if (name.Equals("lossless", StringComparison.OrdinalIgnoreCase))
						{
							// Email is taken only from inside the lossless object; a lossless
							// value that is not an object leaves email null.
							JsonObject lossless = entry.Value as JsonObject;
							if (lossless != null)
							{
								foreach (PropertyEntry losslessEntry in lossless.Entries)
								{
									if (losslessEntry.Name.Equals("email", StringComparison.OrdinalIgnoreCase))
									{
										email = losslessEntry.AsString;
									}
								}
							}
						}
					}
					// Persons with a null or empty id are skipped, and so are ids that FindName
					// already resolves, so the first entry of a duplicated id is kept.
					if (!(string.IsNullOrEmpty(id) || scope.FindName(id) != null))
					{
						DefinedName2 person = new DefinedName2(displayName, id, userId, providerId)
						{
							Formula = email
						};
						scope.Names.Items.Add(person);
					}
				}
			}
		}
	}
}
