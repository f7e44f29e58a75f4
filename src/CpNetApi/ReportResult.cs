/*
 * Parses a text report holding several tables into a list of CP_RESULT objects. ParseReport first
 * reads header lines, one per table, each giving a table name and '^'-separated field specs that
 * CP_RESULT.GetField decodes into typed DataTable columns. The header phase ends when no header
 * line is left or at a line naming a table already in the list, and the parser is backed up over
 * that line. Data lines follow, each starting with its table's name, so rows of different tables
 * may be interleaved. GetTable finds a parsed table by exact name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace CpNetApi
{
	public class ReportResult
	{
		public List<CP_RESULT> TableList;
		public string ErrorMessage;

		public ReportResult(string errormsg = "")
		{
			TableList = new List<CP_RESULT>();
			ErrorMessage = errormsg;
		}

		/// <summary>
		/// Returns the first table with that exact, case-sensitive name, or null when there is
		/// none.
		/// </summary>
		public CP_RESULT GetTable(string table_name)
		{
			try 
			{
				return(TableList.Find(t => t.TableName == table_name));
			}
			catch (Exception ex)
			{
				ErrorMessage = "GetTable: Exception thrown: " + ex.Message;
				cputilities.Log(ErrorMessage);
				return null;
			}
		}

		public string ParseReport(PacketParser parser)
		{
			ErrorMessage = String.Empty;

			CP_RESULT rslt = null;
			string headerline = "";

			try
			{
				parser.cleanup_carriagereturns();
				headerline = parser.get_headerline();
				if (headerline.Length == 0)
				{
					ErrorMessage = "ParseReport: Error! No header returned.";
					cputilities.Log(ErrorMessage);
					return ErrorMessage;
				}
			}
			catch (Exception ex)
			{
				ErrorMessage = "ParseReport: Exception thrown calling get_headerline: " + ex.Message;
				cputilities.Log(ErrorMessage);
				return ErrorMessage;
			}

			// A header beginning with ERROR, in any letter case, is treated as an error message
			// and returned unchanged.
			if (String.Compare(headerline, 0, "ERROR", 0, 5, true) == 0)
			{
				ErrorMessage = headerline;
				return headerline;
			}

			try
			{
				while (headerline.Length > 0)
				{
					string table_name = "";
					int x = 0;
					// The table name runs up to the first '^' and may be at most 16 characters
					// long; for example, "ORDERS^Id<INT>^Name" names the table ORDERS.
					while (x != headerline.Length)
					{
						char c = headerline[x];
						if (c == '^')
						{
							x += 1;
							break;
						}
						table_name = table_name + c;
						x++;
					}
					if ((x == headerline.Length) && (table_name.Length == 0))
					{
						ErrorMessage = "ParseReport: No table name found in header.";
						cputilities.Log(ErrorMessage);
						return ErrorMessage;
					}
					if (table_name.Length > 16)
					{
						ErrorMessage = "ParseReport: Invalid table name: " + table_name + " in header.";
						cputilities.Log(ErrorMessage);
						return ErrorMessage;
					}
					// A name that is already in the list means the header section is over. The
					// parser backs up by the line's length plus one so that the data loop rereads
					// this line.
					rslt = TableList.Find(t => t.TableName == table_name);
					if (rslt == null)
					{
						rslt = new CP_RESULT("");
						rslt.TableName = table_name;
						TableList.Add(rslt);
					}
					else
					{
						parser.BackUp(headerline.Length + 1);
						break;
					}
					ArrayList arList = new ArrayList();
					string fieldstr;
					while (true)
					{
						fieldstr = "";
						// Fields are split on '^'. A '\n' at the start of a field becomes a lone
						// "\n", which marks the end of the header. An empty field between two '^'
						// is an error, while a trailing '^' just ends the line.
						while (x < headerline.Length)
						{
							char c = headerline[x];
							if (c == '^')
							{
								x += 1;
								break;
							}
							if (c == '\n')
							{
								if (fieldstr.Length == 0)
								{
									fieldstr = fieldstr + c;
								}
								x += 1;
								break;
							}
							fieldstr = fieldstr + c;
							x++;
						}
						if ((x == headerline.Length) && (fieldstr.Length == 0))
						{
							break;
						}
						if (fieldstr.Length == 0)
						{
							ErrorMessage = "ParseReport: Blank fieldname found.";
							cputilities.Log(ErrorMessage);
							return ErrorMessage;
						}
						if (fieldstr == "\n")
						{
							break;
						}
						FieldInfo fldinfo = rslt.GetField(fieldstr);
						if (fldinfo.fieldname.Length == 0)
						{
							// GetField signals failure with an empty name; its message is copied
							// here and returned once the arrays are set up.
							ErrorMessage = rslt.ErrorMessage;
							break;
						}
						arList.Add(fldinfo);
					}
					rslt.FieldCount = arList.Count;
					rslt.FieldTypes = new FieldType[rslt.FieldCount];
					rslt.FieldNames = new string[rslt.FieldCount];
					rslt.FieldValues = new DataTable("ReportOutput");

					if (!string.IsNullOrEmpty(ErrorMessage))
					{
						cputilities.Log(ErrorMessage);
						return ErrorMessage;
					}
					IEnumerator enumerator = arList.GetEnumerator();
					int col = 0;
					while (enumerator.MoveNext())
					{
						FieldInfo fieldInfo = (FieldInfo)enumerator.Current;
						// FieldTypes and FieldNames are filled in the same order as the columns,
						// which keeps all three aligned by index.
						rslt.FieldTypes[col] = fieldInfo.fieldtype;
						switch (fieldInfo.fieldtype)
						{
							case FieldType.ftString:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(string));
								break;
							case FieldType.ftCharacter:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(string));
								break;
							case FieldType.ftBoolean:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(bool));
								break;
							case FieldType.ftInteger:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(int));
								break;
							case FieldType.ftShort:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(short));
								break;
							case FieldType.ftFloat:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(double));
								break;
							case FieldType.ftCurrency:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(double));
								break;
							case FieldType.ftDate:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(DateTime));
								break;
							case FieldType.ftTime:
								rslt.FieldValues.Columns.Add(fieldInfo.fieldname, typeof(DateTime));
								break;
						}
						rslt.FieldNames[col] = fieldInfo.fieldname;
						col++;
					}
					headerline = parser.get_headerline();
				}
			}
			catch (Exception e)
			{
				ErrorMessage = "ParseReport: Exception thrown parsing headerline: " + e.Message;
				cputilities.Log(ErrorMessage);
				return ErrorMessage;
			}
			try
			{
				// Each data row is a table name, then exactly FieldCount values, then an empty
				// field. A null or empty table name ends the data, and an unknown table name is an
				// error.
				while (!parser.Eof())
				{
					string tableName = parser.get_field();
					if (tableName == null)
					{
						break;
					}
					if (tableName.Length == 0)
					{
						break;
					}
					rslt = TableList.Find(t => t.TableName == tableName);
					if (rslt == null)
					{
						ErrorMessage = "ParseReport: Invalid table name found: " + tableName + " while processing data lines.";
						cputilities.Log(ErrorMessage);
						break;
					}
					DataRow row = rslt.FieldValues.NewRow();
					for (int x = 0; x < rslt.FieldCount; x++)
					{
						if (parser.Eof())
						{
							break;
						}
						string val = parser.get_field();
						if (val == null)
						{
							ErrorMessage = "ParseReport: Unexpected end of file found while loading rows.";
							cputilities.Log(ErrorMessage);
							break;
						}
						string columnName = rslt.FieldNames[x];
						try
						{
							// Empty values get defaults that the typed column can hold:
							// DateTime.MinValue for dates and times, false for booleans, 0 for
							// numbers, and the empty string otherwise.
							if (val.Length == 0)
							{
								switch (rslt.FieldTypes[x])
								{
									case FieldType.ftDate:
										row[columnName] = DateTime.MinValue;
										break;
									case FieldType.ftBoolean:
										row[columnName] = false;
										break;
									case FieldType.ftInteger:
									case FieldType.ftShort:
									case FieldType.ftFloat:
									case FieldType.ftCurrency:
										row[columnName] = 0;
										break;
									case FieldType.ftTime:
										row[columnName] = DateTime.MinValue;
										break;
									default:
										row[columnName] = val;
										break;
								}
							}
							else
							{
								row[columnName] = val;
							}
						}
						catch (Exception ex)
						{
							// A value the column cannot convert stops parsing, and the half-built
							// row is not added.
							ErrorMessage = "Exception caught while parsing table: " + ex.Message;
							cputilities.Log(ErrorMessage);
							break;
						}
					}
					if (ErrorMessage.Length > 0)
					{
						break;
					}
					// After the expected fields the next field must be empty, marking the row's
					// end, or the data must end; anything else means the row has too many fields.
					if (!string.IsNullOrEmpty(parser.get_field()))
					{
						ErrorMessage = "ParseReport: Additional data found on the end of a row.";
						cputilities.Log(ErrorMessage);
						break;
					}
					// RowCount counts only the rows actually added, starting from the
					// constructor's 0.
					rslt.FieldValues.Rows.Add(row);
					rslt.RowCount++;
				}
			}
			catch (Exception e)
			{
				ErrorMessage = "ParseReport: Exception thrown parsing row data: " + e.Message;
				cputilities.Log(ErrorMessage);
			}
			// Returns an empty string on success; otherwise it returns the message that stopped
			// parsing.
			return ErrorMessage;
		}
	}
}
