/*
 * Gives every typed table and row one shared base. A table builds its schema from a flat list of
 * alternating column names and types, and it creates its rows through the factory it is given, so
 * NewRow always yields the table's row class. Rows read and write their cells through small
 * helpers that turn a stored NULL into a fixed default and turn null or NULL_Int back into NULL.
 */
using System;
using System.Data;
using BxLibCore;

namespace BxPPSDataSets
{
    public partial class BxPPSDataSet
    {
        /// <summary>
        /// Shared code of the typed tables: each table names its columns once, with their types,
        /// and the primary key of a stored table.
        /// </summary>
        public abstract class BxTable<TRow> : TypedTableBase<TRow> where TRow : BxRow
        {
            protected static readonly Type S = typeof(string), I = typeof(int), D = typeof(decimal), B = typeof(bool), T = typeof(DateTime);

            private readonly Func<DataRowBuilder, TRow> m_NewRow;

            protected BxTable(string tableName, Func<DataRowBuilder, TRow> newRow, string[] primaryKey, params object[] columns)
            {
                TableName = tableName;
                m_NewRow = newRow;
                // columns holds name, type pairs; for example "Code", S, "Name", S adds two string
                // columns. An odd length throws on columns[i + 1], and an element of the wrong
                // kind fails its cast.
                for (int i = 0; i < columns.Length; i += 2) Columns.Add((string)columns[i], (Type)columns[i + 1]);
                // This runs after the loop, so every key name must match a column added above. A
                // null array leaves the table keyless, which allows duplicate rows.
                if (primaryKey != null) PrimaryKey = Array.ConvertAll(primaryKey, c => Columns[c]);
            }

            public int Count
            {
                get { return Rows.Count; }
            }

            public TRow this[int index]
            {
                get { return (TRow)Rows[index]; }
            }

            protected DataColumn Column(string name)
            {
                return Columns[name];
            }

            protected TRow NewTypedRow()
            {
                return (TRow)NewRow();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                // DataTable.NewRow calls this, so the factory decides the runtime class of every
                // row, and that class may derive from TRow.
                return m_NewRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(TRow);
            }
        }

        /// <summary>
        /// Shared code of the typed rows: a stored NULL reads as null, NULL_Int, 0 or false, and
        /// null or NULL_Int is written as NULL.
        /// </summary>
        public abstract class BxRow : DataRow
        {
            protected BxRow(DataRowBuilder builder) : base(builder) { }

            protected string S(string column) { return IsNull(column) ? null : (string)this[column]; }
            protected int I(string column) { return IsNull(column) ? BxCoreUtility.NULL_Int : Convert.ToInt32(this[column]); }
            protected decimal D(string column) { return IsNull(column) ? 0.0M : Convert.ToDecimal(this[column]); }
            protected bool B(string column) { return !IsNull(column) && (bool)this[column]; }
            protected DateTime T(string column) { return IsNull(column) ? DateTime.MinValue : (DateTime)this[column]; }
            protected int E(string column) { return IsNull(column) ? 0 : Convert.ToInt32(this[column]); }
            protected BxTime Time(string column) { int t = I(column); return BxCoreUtility.IsNullInt(t) ? null : new BxTime(t / 100, t % 100); }

            protected void Set(string column, object value)
            {
                // An enum must be cast to int before it reaches here. Only null and int NULL_Int
                // become NULL: decimal 0, false and DateTime.MinValue are stored as values, even
                // though a NULL reads back as those same values.
                this[column] = value == null || value is int && (int)value == BxCoreUtility.NULL_Int ? DBNull.Value
                    : value is BxTime ? ((BxTime)value).ToInt() : value;
            }
        }
    }
}
