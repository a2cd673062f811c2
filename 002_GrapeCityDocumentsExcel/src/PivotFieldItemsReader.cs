/*
 * Reads a pivot field's items array into FilterItem objects and appends them to Field.Items in
 * document order. ReadArray hands off to ReadItemList, which maps the short keys c, d, e, h, m, n,
 * s, sd, t and x onto item members and skips any other key.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class PivotFieldItemsReader : PivotTableElementBase
	{
		public PivotField Field;

		public PivotFieldItemsReader(LoadOptions options)
		{
			this.a = options;
			this.b = "items"; this.c = 6;
		}

		public override void ReadArray(JsonReader2 reader)
		{
			reader.nj = this.e;
			this.ReadItemList(reader);
		}

		private void ReadItemList(JsonReader2 reader)
		{
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.StartObject)
				{
					// Each item is bound to the current Field; item.f stays true while its keys
					// are read and is cleared just before the item is added.
					FilterItem item = new FilterItem(this.Field);
					bool hasShowDetails = false;
					item.f = true;
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						if (reader.aaj() == JsonToken2.PropertyName)
						{
							string propertyName = reader.aai();
							if (propertyName != null)
							{
								if (!(propertyName == "c"))
								{
									if (!(propertyName == "d"))
									{
										if (!(propertyName == "e"))
										{
											if (!(propertyName == "h"))
											{
												if (!(propertyName == "m"))
												{
													if (!(propertyName == "n"))
													{
														if (!(propertyName == "s"))
														{
															if (!(propertyName == "sd"))
															{
																if (!(propertyName == "t"))
																{
																	if (!(propertyName == "x"))
																	{
																		continue;
																	}
																	item.x = reader.aad();
																}
																else
																{
																	// Enum.Parse ignores case but throws for text that
																	// names no PivotSummaryFunction member.
																	item.n = (PivotSummaryFunction)Enum.Parse(typeof(PivotSummaryFunction), reader.aaf(), true);
																}
															}
															else
															{
																item.s = reader.aac();
																// Key s feeds item.m while sd feeds item.s;
																// hasShowDetails records that sd was present.
																hasShowDetails = true;
															}
														}
														else
														{
															item.m = reader.aac();
														}
													}
													else
													{
														item.l = reader.aaf();
													}
												}
												else
												{
													item.k = reader.aac();
												}
											}
											else
											{
												item.r = reader.aac();
											}
										}
										else
										{
											item.j = reader.aac();
										}
									}
									else
									{
										item.i = reader.aac();
									}
								}
								else
								{
									item.h = reader.aac();
								}
							}
						}
					}
					// An item without sd gets item.s true, but an explicit sd false stays false:
					// {x: 3} ends with s true and {x: 3, sd: false} with s false.
					if (!hasShowDetails)
					{
						item.s = true;
					}
					item.f = false;
					this.Field.Items.Add(item);
				}
			}
		}
	}
}
