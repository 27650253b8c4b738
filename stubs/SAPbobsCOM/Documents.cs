// This is a plain stand-in for the ERP's DI API, so that the module's code runs against PostgreSQL;
// it posts no stock, prices nothing and checks none of the ERP's rules.

using System;
using System.Collections.Generic;
using System.Globalization;
using Npgsql;

namespace SAPbobsCOM
{
    /// <summary>
    /// A stock document (header, lines, serial/batch numbers, user fields, text lines).
    /// </summary>
    public class Documents
    {
        private readonly Company company;
        private readonly List<KeyValuePair<string, string>> userFields = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<int, string>> textLines = new List<KeyValuePair<int, string>>();

        internal Documents(Company company, BoObjectTypes type)
        {
            this.company = company;
            ObjectType = type;
            Lines = new Document_Lines();
        }

        private int DocEntry { get; set; }

        private BoObjectTypes ObjectType { get; set; }

        public int Series { get; set; }

        public DateTime DocDate { get; set; }

        public DateTime TaxDate { get; set; }

        public string CardCode { get; set; }

        public string NumAtCard { get; set; }

        public string FromWarehouse { get; set; }

        public string Reference2 { get; set; }

        public string Comments { get; set; }

        public string JournalMemo { get; set; }

        public Document_Lines Lines { get; private set; }

        public void SetUserField(string fieldName, object value)
        {
            string text = value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            userFields.RemoveAll(field => field.Key == fieldName);
            userFields.Add(new KeyValuePair<string, string>(fieldName, text));
        }

        public void AddTextLine(int lineNum, string text)
        {
            textLines.Add(new KeyValuePair<int, string>(lineNum, text));
        }

        public int Add()
        {
            int docEntry = 0;
            int result = company.Execute(() =>
            {
                using (NpgsqlCommand command = company.CreateCommand(
                    "INSERT INTO \"SBODocuments\" (\"ObjType\", \"Series\", \"DocDate\", \"TaxDate\", \"CardCode\", " +
                    "\"NumAtCard\", \"FromWarehouse\", \"Reference2\", \"Comments\", \"JournalMemo\") VALUES (@ObjType, " +
                    "@Series, @DocDate, @TaxDate, @CardCode, @NumAtCard, @FromWarehouse, @Reference2, @Comments, " +
                    "@JournalMemo) RETURNING \"DocEntry\""))
                {
                    Company.AddParameter(command, "ObjType", (int)ObjectType);
                    Company.AddParameter(command, "Series", Series == 0 ? null : (object)Series);
                    Company.AddParameter(command, "DocDate", DateValue(DocDate));
                    Company.AddParameter(command, "TaxDate", DateValue(TaxDate));
                    Company.AddParameter(command, "CardCode", CardCode);
                    Company.AddParameter(command, "NumAtCard", NumAtCard);
                    Company.AddParameter(command, "FromWarehouse", FromWarehouse);
                    Company.AddParameter(command, "Reference2", Reference2);
                    Company.AddParameter(command, "Comments", Comments);
                    Company.AddParameter(command, "JournalMemo", JournalMemo);
                    docEntry = (int)command.ExecuteScalar();
                }
                Lines.Store(company, docEntry);
                StoreUserFields(docEntry, false);
                StoreTextLines(docEntry);
            });
            if (result == 0)
            {
                DocEntry = docEntry;
                userFields.Clear();
                textLines.Clear();
                company.SetNewObjectKey(docEntry);
            }
            return result;
        }

        /// <summary>
        /// Loads only the header fields and leaves the Lines object as it was. Afterwards it does
        /// not hold the stored lines, unlike the DI API's GetByKey, which also reads the document's
        /// lines.
        /// </summary>
        public bool GetByKey(int docEntry)
        {
            try
            {
                using (NpgsqlCommand command = company.CreateCommand(
                    "SELECT \"Series\", \"DocDate\", \"TaxDate\", \"CardCode\", \"NumAtCard\", \"FromWarehouse\", " +
                    "\"Reference2\", \"Comments\", \"JournalMemo\" FROM \"SBODocuments\" " +
                    "WHERE \"DocEntry\" = @DocEntry AND \"ObjType\" = @ObjType"))
                {
                    Company.AddParameter(command, "DocEntry", docEntry);
                    Company.AddParameter(command, "ObjType", (int)ObjectType);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            company.SetError(-1, "Document " + docEntry + " of type " + (int)ObjectType + " not found.");
                            return false;
                        }
                        Series = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
                        DocDate = reader.IsDBNull(1) ? default(DateTime) : reader.GetDateTime(1);
                        TaxDate = reader.IsDBNull(2) ? default(DateTime) : reader.GetDateTime(2);
                        CardCode = reader.IsDBNull(3) ? null : reader.GetString(3);
                        NumAtCard = reader.IsDBNull(4) ? null : reader.GetString(4);
                        FromWarehouse = reader.IsDBNull(5) ? null : reader.GetString(5);
                        Reference2 = reader.IsDBNull(6) ? null : reader.GetString(6);
                        Comments = reader.IsDBNull(7) ? null : reader.GetString(7);
                        JournalMemo = reader.IsDBNull(8) ? null : reader.GetString(8);
                    }
                }
                DocEntry = docEntry;
                userFields.Clear();
                textLines.Clear();
                return true;
            }
            catch (Exception ex)
            {
                company.SetError(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes only the user fields and text lines set since the load. Header properties changed
        /// after GetByKey, such as Comments, are not saved, while the DI API's Update saves them.
        /// </summary>
        public int Update()
        {
            if (DocEntry == 0)
            {
                return company.SetError(-1, "No document loaded; call GetByKey first.");
            }
            int result = company.Execute(() =>
            {
                StoreUserFields(DocEntry, true);
                StoreTextLines(DocEntry);
            });
            if (result == 0)
            {
                userFields.Clear();
                textLines.Clear();
            }
            return result;
        }

        private void StoreUserFields(int docEntry, bool replace)
        {
            foreach (KeyValuePair<string, string> field in userFields)
            {
                if (replace)
                {
                    using (NpgsqlCommand command = company.CreateCommand(
                        "DELETE FROM \"SBODocumentUserFields\" WHERE \"DocEntry\" = @DocEntry AND \"FieldName\" = @FieldName"))
                    {
                        Company.AddParameter(command, "DocEntry", docEntry);
                        Company.AddParameter(command, "FieldName", field.Key);
                        command.ExecuteNonQuery();
                    }
                }
                using (NpgsqlCommand command = company.CreateCommand(
                    "INSERT INTO \"SBODocumentUserFields\" (\"DocEntry\", \"FieldName\", \"Value\") VALUES (@DocEntry, @FieldName, @Value)"))
                {
                    Company.AddParameter(command, "DocEntry", docEntry);
                    Company.AddParameter(command, "FieldName", field.Key);
                    Company.AddParameter(command, "Value", field.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        private void StoreTextLines(int docEntry)
        {
            foreach (KeyValuePair<int, string> line in textLines)
            {
                using (NpgsqlCommand command = company.CreateCommand(
                    "INSERT INTO \"SBODocumentTextLines\" (\"DocEntry\", \"LineNum\", \"LineText\") VALUES (@DocEntry, @LineNum, @LineText)"))
                {
                    Company.AddParameter(command, "DocEntry", docEntry);
                    Company.AddParameter(command, "LineNum", line.Key);
                    Company.AddParameter(command, "LineText", line.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        private static object DateValue(DateTime value)
        {
            // an unset date is NULL; the kind is dropped so that the value goes to a timestamp column as written
            return value == default(DateTime) ? null : (object)DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
        }
    }
}
