// This is a plain stand-in for the ERP's DI API, so that the module's code runs against PostgreSQL;
// it posts no stock, prices nothing and checks none of the ERP's rules.

using System;
using System.Collections.Generic;
using Npgsql;

namespace SAPbobsCOM
{
    /// <summary>
    /// The lines of a document; the properties read and write the current line.
    /// </summary>
    public class Document_Lines
    {
        private readonly List<Line> lines = new List<Line>();
        private int current;

        internal Document_Lines()
        {
            lines.Add(new Line());
        }

        public string ItemCode
        {
            get { return lines[current].ItemCode; }
            set { lines[current].ItemCode = value; }
        }

        public double Quantity
        {
            get { return lines[current].Quantity ?? 0; }
            set { lines[current].Quantity = value; }
        }

        public string WarehouseCode
        {
            get { return lines[current].WarehouseCode; }
            set { lines[current].WarehouseCode = value; }
        }

        public string FromWarehouseCode
        {
            get { return lines[current].FromWarehouseCode; }
            set { lines[current].FromWarehouseCode = value; }
        }

        public string AccountCode
        {
            get { return lines[current].AccountCode; }
            set { lines[current].AccountCode = value; }
        }

        public double UnitPrice
        {
            get { return lines[current].UnitPrice ?? 0; }
            set { lines[current].UnitPrice = value; }
        }

        public string DistributionRule
        {
            get { return lines[current].DistributionRule; }
            set { lines[current].DistributionRule = value; }
        }

        public int BaseType
        {
            get { return lines[current].BaseType ?? 0; }
            set { lines[current].BaseType = value; }
        }

        public int BaseEntry
        {
            get { return lines[current].BaseEntry ?? 0; }
            set { lines[current].BaseEntry = value; }
        }

        public int BaseLine
        {
            get { return lines[current].BaseLine ?? 0; }
            set { lines[current].BaseLine = value; }
        }

        public void Add()
        {
            lines.Add(new Line());
            current = lines.Count - 1;
        }

        /// <summary>
        /// In the DI API, serial and batch numbers are set through the line's SerialNumbers and
        /// BatchNumbers objects, each with its own Add. This stub has these two methods instead,
        /// which attach a number to the current line.
        /// </summary>
        public void AddSerialNumber(string serialNumber, double quantity)
        {
            lines[current].Numbers.Add(new Number { IsSerial = true, Value = serialNumber, Quantity = quantity });
        }

        public void AddBatchNumber(string batchNumber, double quantity)
        {
            lines[current].Numbers.Add(new Number { IsSerial = false, Value = batchNumber, Quantity = quantity });
        }

        // Inserts the lines (LineNum 0, 1, 2.. in line order) and their serial/batch numbers.
        internal void Store(Company company, int docEntry)
        {
            for (int lineNum = 0; lineNum < lines.Count; lineNum++)
            {
                Line line = lines[lineNum];
                using (NpgsqlCommand command = company.CreateCommand(
                    "INSERT INTO \"SBODocumentLines\" (\"DocEntry\", \"LineNum\", \"ItemCode\", \"Quantity\", " +
                    "\"WarehouseCode\", \"FromWarehouseCode\", \"AccountCode\", \"UnitPrice\", \"DistributionRule\", " +
                    "\"BaseType\", \"BaseEntry\", \"BaseLine\") VALUES (@DocEntry, @LineNum, @ItemCode, @Quantity, " +
                    "@WarehouseCode, @FromWarehouseCode, @AccountCode, @UnitPrice, @DistributionRule, @BaseType, " +
                    "@BaseEntry, @BaseLine)"))
                {
                    Company.AddParameter(command, "DocEntry", docEntry);
                    Company.AddParameter(command, "LineNum", lineNum);
                    Company.AddParameter(command, "ItemCode", line.ItemCode);
                    Company.AddParameter(command, "Quantity", line.Quantity.HasValue ? (object)(decimal)line.Quantity.Value : null);
                    Company.AddParameter(command, "WarehouseCode", line.WarehouseCode);
                    Company.AddParameter(command, "FromWarehouseCode", line.FromWarehouseCode);
                    Company.AddParameter(command, "AccountCode", line.AccountCode);
                    Company.AddParameter(command, "UnitPrice", line.UnitPrice.HasValue ? (object)(decimal)line.UnitPrice.Value : null);
                    Company.AddParameter(command, "DistributionRule", line.DistributionRule);
                    Company.AddParameter(command, "BaseType", line.BaseType);
                    Company.AddParameter(command, "BaseEntry", line.BaseEntry);
                    Company.AddParameter(command, "BaseLine", line.BaseLine);
                    command.ExecuteNonQuery();
                }
                foreach (Number number in line.Numbers)
                {
                    using (NpgsqlCommand command = company.CreateCommand(
                        "INSERT INTO \"SBODocumentSerialBatch\" (\"DocEntry\", \"LineNum\", \"IsSerial\", \"Number\", " +
                        "\"Quantity\") VALUES (@DocEntry, @LineNum, @IsSerial, @Number, @Quantity)"))
                    {
                        Company.AddParameter(command, "DocEntry", docEntry);
                        Company.AddParameter(command, "LineNum", lineNum);
                        Company.AddParameter(command, "IsSerial", number.IsSerial);
                        Company.AddParameter(command, "Number", number.Value);
                        Company.AddParameter(command, "Quantity", (decimal)number.Quantity);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private sealed class Line
        {
            public string ItemCode;
            public double? Quantity;
            public string WarehouseCode;
            public string FromWarehouseCode;
            public string AccountCode;
            public double? UnitPrice;
            public string DistributionRule;
            public int? BaseType;
            public int? BaseEntry;
            public int? BaseLine;
            public readonly List<Number> Numbers = new List<Number>();
        }

        private sealed class Number
        {
            public bool IsSerial;
            public string Value;
            public double Quantity;
        }
    }
}
