/*
 * Builds an INSERT statement for one table. Each Add call appends a column name and its value to
 * two parallel lists kept in the same order, and GetQuery joins them into INSERT INTO table
 * (columns) VALUES (values).
 */
using System.Linq;
using System.Text;

namespace KaraokeShell
{
	public class DBInsertBuilder : DBBuilder
	{
		string tableName = string.Empty;
		string insertQuery = string.Empty;

		StringBuilder columnList = new StringBuilder();
		StringBuilder valueList = new StringBuilder();

		string fieldDelimiter = string.Empty;

		public DBInsertBuilder(string tableName)
		{
			this.tableName = tableName;
		}

		public void AddRaw(string fieldName, string fieldData)
		{
			columnList.Append(fieldDelimiter);
			columnList.Append(fieldName);

			valueList.Append(fieldDelimiter);
			valueList.Append(fieldData);

			// The delimiter starts empty, so only the first pair gets no leading comma;
			// AddRaw("id","5") then AddText("name","x") gives columns "id, name".
			fieldDelimiter = ", ";
		}

		public void AddText(string fieldName, string fieldData)
		{
			columnList.Append(fieldDelimiter);
			columnList.Append(fieldName);

			valueList.Append(fieldDelimiter);
			// Unlike AddRaw, text is passed through the base class's EscapeSQLData and wrapped in
			// single quotes.
			valueList.AppendFormat("'{0}'", EscapeSQLData(fieldData));

			fieldDelimiter = ", ";
		}

		public string GetQuery()
		{
            insertQuery = "INSERT INTO {0} ({1}) VALUES ({2})".FormatWith(tableName, columnList, valueList);
            return insertQuery;
		}
	}
}
