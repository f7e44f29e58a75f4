/*
 * Holds one result table: field names, field types and a DataTable of values, with lookups from a
 * field name to its position. ParseQuery fills it from a binary query reply read through a
 * PacketParser. GetField decodes one header field spec for the report parser in ReportResult,
 * which then builds the columns itself. FieldNames, FieldTypes and the DataTable's columns are
 * kept index for index, and the lookups rely on this. Failures are logged or stored in
 * ErrorMessage and reported through return values rather than thrown.
 */
using System;
using System.Collections;
using System.Data;

namespace CpNetApi
{
	public class CP_RESULT
	{
		public string TableName;		// Name of table - not used for single query, used in reporting
		public string[] FieldNames;		// Array of field names
		public FieldType[] FieldTypes;	// Array of field types
		public int FieldCount;			// Number of fields in table
		/// <summary>
		/// ParseQuery sets this to the count the reply announces, even if the data ends early;
		/// ReportResult counts rows as it adds them.
		/// </summary>
		public int RowCount;			// Number of rows in table
		public int CurrentRow;			// Current row (table position)
		public DataTable FieldValues;	// Holds all of the returned data from the query or table
		public string ErrorMessage;

		public CP_RESULT(string errormsg = "")
		{
			TableName = "";
			FieldNames = null;
			FieldValues = null;
			FieldTypes = null;
			CurrentRow = 0;
			FieldCount = 0;
			ErrorMessage = errormsg;
		}

		/// <summary>
		/// Takes the first exact, case-sensitive match. A missing name gives index -1, which the
		/// column indexer rejects; that case, or a null FieldNames or FieldValues, is logged and
		/// returns null.
		/// </summary>
		public DataColumn ColumnByFieldname(string fieldname)
		{
			try
			{
				int inx = Array.FindIndex(FieldNames, w => (w == fieldname));
				return (FieldValues.Columns[inx]);
			}
			catch (Exception ex)
			{
				cputilities.Log("ColumnByFieldname: Exception thrown getting column " + fieldname + ": " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// If the field name is not found, this returns -1 (as a column index);
		/// </summary>
		public int ColIndexByFieldName(string fieldname)
		{
			try
			{
				return Array.FindIndex(FieldNames, w => (w == fieldname));
			}
			catch (Exception ex)
			{
				cputilities.Log("ColIndexByFieldName: Exception thrown: " + ex.Message);
				return -1;
			}
		}

		/// <summary>
		/// Returns ErrorMessage. The row loop stops as soon as ErrorMessage is non-empty, so it
		/// should be empty on entry.
		/// </summary>
		public string ParseQuery(PacketParser parser)
		{
			ArrayList arList;
			FieldInfo fldinfo;
			short[] fsize = null;
			short[] ftype = null;
			string[][] rows = null;

			int version = -1;

			try
			{
				// Only format version 1 is understood; any other value sets a message and changes
				// nothing else.
				version = Convert.ToInt16(parser.get_char());
			}
			catch (Exception ex)
			{
				ErrorMessage = "ParseQuery: Exception thrown attempting to read version number: " + ex.Message;
				return ErrorMessage;
			}
			if (version == 1)
			{
				CurrentRow = 0;
				FieldCount = 0;
				try
				{
					// A flag of 1 means column data follows. Any other value carries only a row
					// count and leaves the field arrays and table as they were.
					int use_columns = Convert.ToInt16(parser.get_char());
					if (use_columns == 1)		// Use columns, otherwise header columns
					{
						// Layout after the flag: field count, row count, then all sizes, all type
						// codes, all names, then RowCount rows of FieldCount strings each. The
						// reads must keep this order.
						FieldCount = parser.get_short();
						RowCount = parser.get_int();

						fsize = new short[FieldCount];
						ftype = new short[FieldCount];
						FieldNames = new string[FieldCount];
						FieldTypes = new FieldType[FieldCount];
						rows = new string[RowCount][];

						for (int x = 0; x < FieldCount; x++)
						{
							fsize[x] = parser.get_short();
						}
						for (int x = 0; x < FieldCount; x++)
						{
							ftype[x] = parser.get_byte();
						}
						for (int x = 0; x < FieldCount; x++)
						{
							FieldNames[x] = parser.get_string();
						}

						arList = new ArrayList();
						FieldValues = new DataTable("ReportOutput");
						for (int x = 0; x < FieldCount; x++)
						{
							fldinfo = new FieldInfo();
							fldinfo.fieldname = FieldNames[x];
							// Codes map as 2 to bool, 3 and 4 to int, 5 and 6 to double, and 7 and
							// 8 to DateTime. Code 0 and any unknown code become a string column,
							// the only kind that records the size.
							switch (ftype[x])
							{
								case 2:		// Bool
									fldinfo.fieldtype = FieldType.ftBoolean;
									FieldValues.Columns.Add(fldinfo.fieldname, typeof(bool));
									break;
								case 3:		// Integer
								case 4:		// Short
									fldinfo.fieldtype = FieldType.ftInteger;
									FieldValues.Columns.Add(fldinfo.fieldname, typeof(int));
									break;
								case 5:		// Float
								case 6:		// Decimal
									fldinfo.fieldtype = FieldType.ftFloat;
									FieldValues.Columns.Add(fldinfo.fieldname, typeof(double));
									break;
								case 7:		// Date
									fldinfo.fieldtype = FieldType.ftDate;
									FieldValues.Columns.Add(fldinfo.fieldname, typeof(DateTime));
									break;
								case 8:		// Time
									fldinfo.fieldtype = FieldType.ftTime;
									FieldValues.Columns.Add(fldinfo.fieldname, typeof(DateTime));
									break;
								case 0:		// String
								default:
									fldinfo.fieldtype = FieldType.ftString;
									fldinfo.size = fsize[x];
									FieldValues.Columns.Add(fldinfo.fieldname, typeof(string));
									break;
							}
							FieldTypes[x] = fldinfo.fieldtype;
							arList.Add(fldinfo);
						}

						// Cells arrive as strings and the DataRow converts them to the column
						// type, so "12" in an int column is stored as 12.
						for (int x1 = 0; x1 < RowCount; x1++)
						{
							rows[x1] = new string[FieldCount];
							DataRow row = FieldValues.NewRow();
							for (int x = 0; x < FieldCount; x++)
							{
								string val = parser.get_string();
								// A null string means the data ran out: the partly filled row is
								// still added, and then the outer loop stops.
								if (val == null)
								{
									ErrorMessage = "ParseQuery: Unexpected end of file found";
									break;
								}
								try
								{
									rows[x1][x] = val;
								}
								catch (ArgumentException argEx)
								{
									cputilities.Log("ParseQuery: Exception thrown while parsing(1): " + argEx.Message);
								}
								string tableFieldName = FieldNames[x];

								try
								{
									// A value the column type can't take throws ArgumentException,
									// which is only logged and leaves that cell unset.
									row[tableFieldName] = val;
								}
								catch (ArgumentException argEx)
								{
									cputilities.Log("ParseQuery: Exception thrown while parsing(2): " + argEx.Message);
								}
							}
							FieldValues.Rows.Add(row);
							if (ErrorMessage.Length > 0)
							{
								break;
							}
						}
					}
					else
					{
						RowCount = parser.get_int();
					}
				}
				catch (Exception ex)
				{
					ErrorMessage = "ParseQuery: Exception thrown while parsing: " + ex.Message;
					cputilities.Log(ErrorMessage);
					return ErrorMessage;
				}
			}
			else
			{
				ErrorMessage = "Invalid query result version, please update your software";
				return ErrorMessage;
			}
			return ErrorMessage;
		}

		/// <summary>
		/// Decodes a spec of the form name&lt;type, size, label&gt;, where everything after the
		/// name is optional. "Name&lt;STRING, 30, Customer&gt;" gives a 30-wide string labelled
		/// Customer, "Total&lt;MONEY, Grand total&gt;" gives a currency field labelled Grand total,
		/// and "Code" gives a plain string. A missing '&gt;' or an unknown type returns an empty
		/// fieldname, which callers test for.
		/// </summary>
		public FieldInfo GetField(string text)
		{
			FieldInfo fldinfo = new FieldInfo();

			try
			{
				bool error = false;
				fldinfo.fieldtype = FieldType.ftString;
				fldinfo.fieldname = "";

				int x = 0;
				while (x < text.Length)
				{
					char ch = text[x];
					if (ch == '<')
					{
						break;
					}
					fldinfo.fieldname = fldinfo.fieldname + ch;
					x++;
				}
				fldinfo.displaylabel = "";

				string type_name = "";
				string size = "";
				string disp_lbl = "";
				if (x < text.Length)
				{
					if (text[x] == '<')
					{
						x++;
						// Blanks are skipped only after '<' and after each ','. Blanks before ','
						// or '>' are kept, so "INT ,5" yields type "INT ", which matches nothing.
						while (x < text.Length && (text[x] == ' ' || text[x] == '\t'))
						{
							x++;
						}
						while (true)
						{
							if (x == text.Length)
							{
								ErrorMessage = "Error occurred parsing '" + text + "' while looking for '>'";
								fldinfo.fieldname = "";
								error = true;
								break;
							}
							char ch = text[x];
							if (ch == '>')
							{
								break;
							}
							if (ch == ',')
							{
								x++;
								while (x < text.Length && (text[x] == ' ' || text[x] == '\t'))
								{
									x++;
								}
								while (true)
								{
									if (x == text.Length)
									{
										ErrorMessage = "Error occurred parsing '" + text + "' while looking for '>'";
										fldinfo.fieldname = "";
										error = true;
										break;
									}
									ch = text[x];
									if (ch == '>')
									{
										break;
									}
									if (ch == ',')
									{
										x++;
										while (x < text.Length && (text[x] == ' ' || text[x] == '\t'))
										{
											x++;
										}
										while (true)
										{
											if (x == text.Length)
											{
												ErrorMessage = "Error occurred parsing '" + text + "' while looking for '>'";
												fldinfo.fieldname = "";
												error = true;
												break;
											}
											ch = text[x];
											if (ch == '>')
											{
												break;
											}
											disp_lbl = disp_lbl + ch;
											x++;
										}
										break;
									}
									size = size + ch;
									x++;
								}
							}
							else
							{
								type_name = type_name + ch;
								x++;
								continue;
							}
							break;
						}
					}
				}

				if (!error)
				{
					// An empty type means string. The size applies only to strings, and the label
					// is used only when a size is also given.
					if ((type_name == "") || (string.Compare(type_name, "STRING", true) == 0))		// String type
					{
						if (size.Length != 0)
						{
							// A non-numeric size throws here; the catch records the message, but
							// the field keeps its name.
							fldinfo.size = Int16.Parse(size);
							if (disp_lbl.Length > 0)
							{
								fldinfo.displaylabel = disp_lbl;
							}
						}
					}
					else
					{
						if ((string.Compare(type_name, "INT", true) == 0) || (string.Compare(type_name, "INTEGER", true) == 0))
						{
							fldinfo.fieldtype = FieldType.ftInteger;
						}
						else if ((string.Compare(type_name, "BOOL", true) == 0) || (string.Compare(type_name, "BOOLEAN", true) == 0))
						{
							fldinfo.fieldtype = FieldType.ftBoolean;
						}
						else if (string.Compare(type_name, "REAL", true) == 0)
						{
							fldinfo.fieldtype = FieldType.ftFloat;
						}
						else if (string.Compare(type_name, "MONEY", true) == 0)
						{
							fldinfo.fieldtype = FieldType.ftCurrency;
						}
						else if (string.Compare(type_name, "DATE", true) == 0)
						{
							fldinfo.fieldtype = FieldType.ftDate;
						}
						else if (string.Compare(type_name, "TIME", true) == 0)
						{
							fldinfo.fieldtype = FieldType.ftTime;
						}
						else
						{
							ErrorMessage = "Invalid field type specified '" + type_name + "'. Valid types are: STRING, INT, BOOL, REAL, MONEY, DATE, TIME";
							fldinfo.fieldname = "";
							return fldinfo;
						}
						// For other types the second part becomes the display label, and any third
						// part is ignored.
						if (size.Length > 0)
						{
							fldinfo.displaylabel = size;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorMessage = "GetField: Exception thrown while parsing: " + ex.Message;
				cputilities.Log(ErrorMessage);
			}
			return fldinfo;
		}
	}
}
