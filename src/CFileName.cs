/*
 * Reads an XML config whose root holds xmlpath, excelpath and an optional jsonpath, and collects
 * the .xlsx workbooks found directly in the excel directory. loadconfig must run before any
 * property is read: until then every property returns null, and xmlfiles throws because
 * Directory.GetFiles rejects a null path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace exceltoxml
{
    class CFileName
    {
        string[] _excelfile;
        string _xmlpath;
        string _jsonpath;

        public void loadconfig(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);

            XmlElement root = doc["root"];
            _xmlpath = root["xmlpath"].InnerText;
            string path = root["excelpath"].InnerText;
            string[] excelfile = Directory.GetFiles(path, "*.xlsx");
            List<string> listfile = new List<string>();
            foreach (string f in excelfile)
            {
                // Drops paths containing ~$, the prefix Office gives to lock files of open
                // workbooks.
                if (!f.Contains("~$"))
                {
                    listfile.Add(f);
                }
            }
            _excelfile = listfile.ToArray();

            // jsonpath is optional; when it is absent, _jsonpath stays null, which later turns off
            // JSON output.
            if (root.GetElementsByTagName("jsonpath").Count > 0)
            {
                _jsonpath = root["jsonpath"].InnerText;
            }
        }

        public string[] xmlfiles
        {
            get { return Directory.GetFiles(_xmlpath, "*.xml"); }
        }

        public string[] files
        {
            get { return _excelfile; }
        }

        public string xmlpath
        {
            get { return _xmlpath; }
        }

        public string jsonpath
        {
            get { return _jsonpath; }
        }

    }
}
