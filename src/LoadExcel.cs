/*
 * Turns each sheet of a workbook into an XML file, plus a JSON file when a json path was
 * configured. loadfile opens the workbook and calls procresult once per sheet. procresult reads
 * the sheet twice: first raw, taking row 0 as column names and row 1 as column types, then with
 * the header flag on to get the data rows. It hands all three to WriteXml and WriteJson. The
 * header flag is reader state shared across sheets, so it is reset after each one.
 */
using Excel;
using System;
using System.Data;
using System.IO;

namespace exceltoxml
{
    class LoadExcel
    {
        string _xmlpath;
        string _jsonpath;

        public LoadExcel(string xmlpath, string jsonpath)
        {
            _xmlpath = xmlpath;
            _jsonpath = jsonpath;
        }

        public void loadfile(string file)
        {
            FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            IExcelDataReader excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
            // The data set is built here only to count the sheets; procresult reads it again for
            // each sheet.
            int tableCount = excelReader.AsDataSet().Tables.Count;
            for (int i = 0; i < tableCount; ++i)
            {
                procresult(excelReader, file, i);
            }
            excelReader.Close();
        }

        /// <summary>
        /// Cuts a sheet name at its first '(' unless that is the first character, so sheet
        /// hero(main) with xmlpath out/ gives out/hero.xml. xmlpath needs a trailing separator
        /// because it is joined by plain concatenation.
        /// </summary>
        string genxmlfilepath(string tablename, string file)
        {
            // strip suffix 
            int idx = tablename.IndexOf('(');
            if (idx > 0)
            {
                tablename = tablename.Substring(0, idx);
            }
            return _xmlpath + tablename + ".xml";
        }
        
        DataRow clonecolname(DataTable tbl)
        {
            DataRow newrow = tbl.NewRow();
            // The values are copied into a new detached row, so the names stay available after the
            // data set is re-read with headers.
            newrow.ItemArray = (object[])tbl.Rows[0].ItemArray.Clone();
            return newrow;
        }

        DataRow clonecoltype(DataTable tbl)
        {
            DataRow newrow = tbl.NewRow();
            newrow.ItemArray = (object[])tbl.Rows[1].ItemArray.Clone();
            return newrow;
        }

        void procresult(IExcelDataReader excel, string file, int tableidx)
        {
            DataSet result = excel.AsDataSet();
            // A sheet without its name and type rows has nothing to write.
            if (result.Tables[tableidx].Rows.Count < 2)
            {
                return;
            }
            DataRow colname = clonecolname(result.Tables[tableidx]);
            DataRow coltype = clonecoltype(result.Tables[tableidx]);
            // With this flag on, the first row becomes column headers, so rows 0 and 1 of the
            // re-read table are the type row and the first data row; RemoveAt(0) below drops the
            // type row alone.
            excel.IsFirstRowAsColumnNames = true;
            result = excel.AsDataSet();
            result.Tables[tableidx].Rows.RemoveAt(0);
            string tablename = result.Tables[tableidx].TableName;

            WriteXml xml = new WriteXml();

            string filename = genxmlfilepath(tablename, file);
            xml.write(filename, result.Tables[tableidx], colname, coltype);

            if (_jsonpath != null)
            {
                WriteJson json = new WriteJson();
                json.write(filename, _jsonpath, result.Tables[tableidx]);
            }

            excel.IsFirstRowAsColumnNames = false;
        }
    }
}
