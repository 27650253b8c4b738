// This is a plain stand-in for the ERP's DI API, so that the module's code runs against PostgreSQL;
// it posts no stock, prices nothing and checks none of the ERP's rules.

using System;
using System.Collections.Generic;
using Npgsql;

namespace SAPbobsCOM
{
    /// <summary>
    /// The rows of one query, held in memory and read forward.
    /// </summary>
    public class Recordset
    {
        private readonly Company company;
        private readonly List<string> names = new List<string>();
        private readonly List<object[]> rows = new List<object[]>();
        private int position;

        internal Recordset(Company company)
        {
            this.company = company;
        }

        public bool EoF
        {
            get { return position >= rows.Count; }
        }

        public int FieldCount
        {
            get { return names.Count; }
        }

        public void DoQuery(string sql)
        {
            names.Clear();
            rows.Clear();
            position = 0;
            try
            {
                using (NpgsqlCommand command = company.CreateCommand(sql))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    bool loaded = false;
                    do
                    {
                        // the first result that has columns is the one kept
                        if (!loaded && reader.FieldCount > 0)
                        {
                            loaded = true;
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                names.Add(reader.GetName(i));
                            }
                            while (reader.Read())
                            {
                                var values = new object[reader.FieldCount];
                                reader.GetValues(values);
                                rows.Add(values);
                            }
                        }
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception ex)
            {
                company.SetError(ex);
                throw;
            }
        }

        public void MoveNext()
        {
            if (position < rows.Count)
            {
                position++;
            }
        }

        public string FieldName(int index)
        {
            return names[index];
        }

        public object GetValue(int index)
        {
            if (EoF)
            {
                throw new InvalidOperationException("The recordset is at its end.");
            }
            return rows[position][index];
        }

    }
}
