using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace BxLibCore
{
    /// <summary>
    /// Shared helpers of the module libraries: SQL clauses on typed columns, empty-value rules and
    /// conversions.
    /// </summary>
    public static class BxCoreUtility
    {
        public const int NULL_Int = int.MinValue;

        #region SQL

        public static string DBColumnName(this DataColumn column)
        {
            return column.ColumnName;
        }

        public static string QDBColumnName(this DataColumn column)
        {
            return QuoteIdentifier(column.DBColumnName());
        }

        public static string QDBTableName(DataTable table)
        {
            return QuoteIdentifier(table.TableName);
        }

        public static string QuoteIdentifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The one literal-quoting helper: a value becomes a SQL string literal with ' doubled.
        /// </summary>
        public static string QuoteLiteral(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        public static string ClauseEQ(this DataColumn column, string value)
        {
            if (value == null) return column.QDBColumnName() + " IS NULL";
            return column.QDBColumnName() + " = " + QuoteLiteral(value);
        }

        public static string ClauseEQ(this DataColumn column, int value)
        {
            return column.QDBColumnName() + " = " + IntToString(value);
        }

        public static string ClauseIN(this DataColumn column, List<string> values)
        {
            return column.QDBColumnName() + " IN (" + string.Join(", ", values.ConvertAll(QuoteLiteral)) + ")";
        }

        /// <summary>
        /// SELECT of the stored columns of a typed table; without an ORDER BY the rows come in
        /// primary key order.
        /// </summary>
        public static string SelectSQL(DataTable table, string whereClause, string orderBy, int maxRows)
        {
            string sql = "SELECT * FROM " + QDBTableName(table);
            if (!whereClause.IsEmpty()) sql += " WHERE " + whereClause;
            if (orderBy.IsEmpty() && table.PrimaryKey.Length > 0)
                orderBy = string.Join(", ", Array.ConvertAll(table.PrimaryKey, c => c.QDBColumnName()));
            if (!orderBy.IsEmpty()) sql += " ORDER BY " + orderBy;
            if (maxRows > 0) sql += " LIMIT " + IntToString(maxRows);
            return sql;
        }

        /// <summary>
        /// Columns whose name ends in "Trans" live only in memory and are never stored.
        /// </summary>
        public static bool IsStoredColumn(DataColumn column)
        {
            return !column.ColumnName.EndsWith("Trans", StringComparison.Ordinal);
        }

        /// <summary>
        /// Adds one row read from the database, taking the fields that the table has.
        /// </summary>
        public static void AddLoadedRow(DataTable table, string[] fieldNames, object[] values)
        {
            DataRow row = table.NewRow();
            for (int i = 0; i < fieldNames.Length; i++)
            {
                if (table.Columns.Contains(fieldNames[i]) && values[i] != DBNull.Value)
                    row[fieldNames[i]] = values[i];
            }
            table.Rows.Add(row);
        }

        #endregion

        #region Empty values and conversions

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsEmpty(this int value)
        {
            return value == 0 || value == NULL_Int;
        }

        public static bool IsEmpty(this decimal value)
        {
            return value == 0.0M;
        }

        public static bool IsNullInt(int value)
        {
            return value == NULL_Int;
        }

        public static string IntToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string DecimalToString(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string DateToString(DateTime value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        public static double DecimalToDouble(this decimal value)
        {
            return (double)value;
        }

        public static int IntParse(this string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static DateTime JoinDateTimeComposite(DateTime date, BxTime time)
        {
            return date.Date.AddHours(time.Hour).AddMinutes(time.Minute);
        }

        public static BxTime SplitDateTimeIntoTimePart(DateTime dateTime)
        {
            return new BxTime(dateTime.Hour, dateTime.Minute);
        }

        #endregion

        #region Rows

        /// <summary>
        /// Sets Code and Name to the number; a temporary code is marked with a leading "-", as an
        /// unsaved row's code is.
        /// </summary>
        public static void SetCodeAndName(DataRow row, int number, bool temporary = false)
        {
            row["Code"] = row["Name"] = (temporary ? "-" : "") + IntToString(number);
        }

        /// <summary>
        /// Marks the row to be written as a new row (false) or as a change of a stored row (true).
        /// </summary>
        public static void SetRowStateAddedOrModified(DataRow row, bool modified)
        {
            if (row.RowState != DataRowState.Unchanged) row.AcceptChanges();
            if (modified) row.SetModified(); else row.SetAdded();
        }

        public static void CloneRowTyped<TRow>(TRow source, TRow target) where TRow : DataRow
        {
            target.ItemArray = source.ItemArray;
        }

        public static void DebugWriteLine(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }

        #endregion
    }

    public class BxDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    /// <summary>
    /// A time of day in hours and minutes, stored as the number HHMM.
    /// </summary>
    public class BxTime
    {
        public BxTime(int hour, int minute)
        {
            Hour = hour;
            Minute = minute;
        }

        public int Hour { get; private set; }
        public int Minute { get; private set; }

        public int ToInt()
        {
            return Hour * 100 + Minute;
        }

        public string SBOInternalFormat
        {
            get { return BxCoreUtility.IntToString(ToInt()); }
        }
    }
}
