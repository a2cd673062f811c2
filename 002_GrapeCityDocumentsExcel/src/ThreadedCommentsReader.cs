/*
 * Parses a threaded-comments XML part into ThreadedComment objects and attaches them to a
 * worksheet. ReadThreadedComments opens the part and puts an XmlReader on the root element.
 * ReadComments then walks the root's children and calls ReadComment for each threadedComment
 * element. ReadComment reads the attributes, then the text, mentions and extLst children through
 * ReadMentions and ReadExtensionList. Comments without a parentId go straight into the sheet's
 * collection, while replies are added to the y collection of what sheet.Validations.cv returns for
 * their parentId. Each reader stops once the reader climbs back to the depth of the element it
 * started on, so the caller's loop can continue from there.
 */
namespace GrapeCity.Documents.Excel
{
	class ThreadedCommentsReader
	{
		public static void ReadThreadedComments(PackagePart part, Worksheet sheet, OutputPackage package)
        {
			using (var stream = System.Xml.XmlReader.Create(part.b()))
			{
				// MoveToContent skips the XML declaration, whitespace and comments, so
				// ReadComments starts on the root element.
				stream.MoveToContent();
				ThreadedCommentsReader.ReadComments(stream, sheet);
			}
			return;
		}

		private static void ReadComments(System.Xml.XmlReader reader, Worksheet sheet)
		{
			// An empty root element has no children, so there is nothing to read whatever
			// attributes it carries.
			if (reader.IsEmptyElement && !reader.HasAttributes)
			{
				return;
			}
			if (reader.IsEmptyElement)
			{
				return;
			}
			// Depth of the root; after a Read, any node at this depth or shallower is the root's
			// end tag and ends the walk.
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName.Equals("threadedComment"))
                {
					// ReadComment consumes the whole threadedComment element, so the next Read
					// here moves past its end tag.
					ThreadedComment comment = ThreadedCommentsReader.ReadComment(reader);
					// u stays null when the parentId attribute is absent, which marks a top-level
					// comment.
					if (comment.u == null)
					{
						((IThreadedCommentCollection)sheet.Validations).Add(comment);
					}
					else
					{
						sheet.Validations.cv(comment.u).y.Add(comment);
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			reader.MoveToElement();
			return;
		}

		/// <summary>
		/// Builds one ThreadedComment from the element under the reader, which must be a
		/// threadedComment start tag.
		/// </summary>
		private static ThreadedComment ReadComment(System.Xml.XmlReader reader)
		{
			ThreadedComment comment = new ThreadedComment();
			// A bare <threadedComment/> with no attributes gives a comment with every field left
			// at its default.
			if (!(!reader.IsEmptyElement || reader.HasAttributes))
			{
				return comment;
			}
			// Attributes are matched by local name only, so their prefixes do not matter; unknown
			// attributes are ignored.
			while (reader.MoveToNextAttribute())
			{
				string local = reader.LocalName;
				if (local != null)
				{
					switch (local)
					{
					case "ref":
						comment.o = CellRange.i(reader.ReadContentAsString());
						break;
					case "dT":
						// Convert.ToDateTime parses the text with the current culture's rules.
						comment.p = System.Convert.ToDateTime(reader.ReadContentAsString());
						break;
					case "personId":
						{
							string text = reader.ReadContentAsString();
							// The id values drop their first and last character, so "{x1}" becomes
							// "x1"; a value shorter than two characters makes Substring throw
							// ArgumentOutOfRangeException.
							comment.z = text.Substring(1, text.Length - 2);
							break;
						}
					case "id":
						{
							string text2 = reader.ReadContentAsString();
							comment.t = text2.Substring(1, text2.Length - 2);
							break;
						}
					case "parentId":
						{
							string text3 = reader.ReadContentAsString();
							comment.u = text3.Substring(1, text3.Length - 2);
							break;
						}
					case "done":
						// Only the exact text "1" marks the comment done; "true" or "0" leave v
						// false.
						comment.v = reader.ReadContentAsString().Equals("1");
						break;
					}
				}
			}
			// Returns from the attributes to the element, so IsEmptyElement and Depth describe the
			// element itself.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
			{
				return comment;
			}
			string text4 = null;
			System.Collections.Generic.List<Mention> list = new System.Collections.Generic.List<Mention>();
			System.Collections.Generic.List<Hyperlink2> list2 = new System.Collections.Generic.List<Hyperlink2>();
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					string localName = reader.LocalName;
					if (localName != null)
					{
						if (localName == "text")
						{
							// Read steps from the text start tag onto its content, which
							// ReadContentAsString then collects.
							reader.Read();
							text4 = reader.ReadContentAsString();
						}
						else if (localName == "mentions")
						{
							ThreadedCommentsReader.ReadMentions(reader, list);
						}
						else if (localName == "extLst")
						{
							comment.w = ThreadedCommentsReader.ReadExtensionList(reader, list2);
						}
					}
				}
				if (reader.Depth <= depth)
				{
					break;
				}
			}
			if (text4 != null)
			{
				comment.bq = text4;
				// Hyperlinks from extLst that have no text of their own take it from the comment
				// body. For example, with body "see docs here", startIndex 4 and length 4 give
				// "docs". Ranges outside the body are left as read.
				foreach (Hyperlink2 hyperlink in list2)
				{
					if (string.IsNullOrEmpty(hyperlink.f) && hyperlink.g >= 0 && hyperlink.h > 0 && hyperlink.g + hyperlink.h <= text4.Length)
					{
						hyperlink.f = text4.Substring(hyperlink.g, hyperlink.h);
					}
				}
			}
			// m and n stay unset when there were no mentions or hyperlinks, rather than holding
			// empty lists.
			if (list.Count > 0)
			{
				comment.m = list;
			}
			if (list2.Count > 0)
			{
				comment.n = list2;
			}
			reader.MoveToElement();
			return comment;
		}

		/// <summary>
		/// Adds one Mention for each mention child, at any depth, of the mentions element. The two
		/// id attributes lose their first and last character like the comment ids. startIndex and
		/// length are read as integers and throw if the text is not numeric.
		/// </summary>
		private static void ReadMentions(System.Xml.XmlReader reader, System.Collections.Generic.List<Mention> mentions)
		{
			if (reader.IsEmptyElement)
			{
				return;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName.Equals("mention"))
				{
					Mention mention = new Mention();
					while (reader.MoveToNextAttribute())
					{
						string localName = reader.LocalName;
						if (localName != null)
						{
							if (!(localName == "mentionpersonId"))
							{
								if (!(localName == "mentionId"))
								{
									if (!(localName == "startIndex"))
									{
										if (localName == "length")
										{
											mention.h = reader.ReadContentAsInt();
										}
									}
									else
                                    {
										mention.g = reader.ReadContentAsInt();
									}
								}
								else
								{
									string text = reader.ReadContentAsString();
									mention.f = text.Substring(1, text.Length - 2);
								}
							}
							else
							{
								string text2 = reader.ReadContentAsString();
								mention.e = text2.Substring(1, text2.Length - 2);
							}
						}
					}
					mentions.Add(mention);
					reader.MoveToElement();
				}
			}
			reader.MoveToElement();
			return;
		}

		/// <summary>
		/// Collects hyperlink entries into the caller's list and returns the text of a checkSum
		/// element, or null if there is none. If there are several checkSum elements, the last one
		/// wins.
		/// </summary>
		private static string ReadExtensionList(System.Xml.XmlReader reader, System.Collections.Generic.List<Hyperlink2> hyperlinks)
		{
			string text = null;
			if (reader.IsEmptyElement)
			{
				return text;
			}
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.Depth <= depth)
				{
					break;
				}
				if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName.Equals("hyperlink"))
				{
					Hyperlink2 hyperlink = new Hyperlink2();
					while (reader.MoveToNextAttribute())
					{
						string localName = reader.LocalName;
						if (localName != null)
						{
							if (!(localName == "url"))
							{
								if (!(localName == "startIndex"))
								{
									if (localName == "length")
									{
										hyperlink.h = reader.ReadContentAsInt();
									}
								}
								else
								{
									hyperlink.g = reader.ReadContentAsInt();
								}
							}
							else
							{
								hyperlink.e = reader.ReadContentAsString();
							}
						}
					}
					hyperlinks.Add(hyperlink);
					reader.MoveToElement();
				}
				else
				{
					if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName.Equals("checkSum"))
					{
						reader.Read();
						text = reader.ReadContentAsString();
					}
				}
			}
			reader.MoveToElement();
			return text;
		}
	}
}
