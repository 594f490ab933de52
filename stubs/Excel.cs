// Stand-in for the Excel namespace of ExcelDataReader 2.x, which NuGet does not serve here: only the
// members that src/LoadExcel.cs calls, handing the reading on to ExcelDataReader 3.6.0.
using System;
using System.Data;
using System.IO;
using System.Text;

namespace Excel
{
    public interface IExcelDataReader
    {
        bool IsFirstRowAsColumnNames { get; set; }

        DataSet AsDataSet();

        void Close();
    }

    public static class ExcelReaderFactory
    {
        static ExcelReaderFactory()
        {
            // ExcelDataReader 3.6.0 asks for code page 1252, which .NET only has through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static IExcelDataReader CreateOpenXmlReader(Stream stream)
        {
            return new OpenXmlReader(ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(stream));
        }
    }

    class OpenXmlReader : IExcelDataReader
    {
        ExcelDataReader.IExcelDataReader _reader;

        public OpenXmlReader(ExcelDataReader.IExcelDataReader reader)
        {
            _reader = reader;
        }

        public bool IsFirstRowAsColumnNames { get; set; }

        /// <summary>
        /// Reads the whole workbook from its start: one table per sheet, named as the sheet, with
        /// each cell as the reader gives it and DBNull for an empty one.
        /// </summary>
        public DataSet AsDataSet()
        {
            DataSet result = new DataSet();
            _reader.Reset();
            do
            {
                DataTable table = new DataTable(_reader.Name);
                for (int i = 0; i < _reader.FieldCount; ++i)
                {
                    table.Columns.Add(null, typeof(object));
                }
                bool header = IsFirstRowAsColumnNames;
                while (_reader.Read())
                {
                    // GetValues is not supported by 3.6.0, so the cells are read one at a time.
                    object[] values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length; ++i)
                    {
                        values[i] = _reader.GetValue(i) ?? DBNull.Value;
                    }
                    if (header)
                    {
                        // An empty or repeated name keeps the table's default column name.
                        for (int i = 0; i < values.Length; ++i)
                        {
                            string name = values[i].ToString();
                            if (name.Length > 0 && !table.Columns.Contains(name))
                            {
                                table.Columns[i].ColumnName = name;
                            }
                        }
                        header = false;
                        continue;
                    }
                    table.Rows.Add(values);
                }
                result.Tables.Add(table);
            } while (_reader.NextResult());
            return result;
        }

        /// <summary>
        /// Closes the reader and the stream it reads.
        /// </summary>
        public void Close()
        {
            _reader.Close();
        }
    }
}
