/*
 * Writes one sheet as an XML document whose root holds one item element per kept data row. gendict
 * first indexes the column-name row, and the count of each name decides the output shape. A name
 * used by one column becomes an attribute of item; a name shared by several columns becomes
 * repeated child elements. Cells whose type-row entry is time are stored as epoch seconds via
 * totime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace exceltoxml
{
    class WriteXml
    {
        // NOTE:
        // key: column index, value: column name
        Dictionary<int, string> _colname;

        // NOTE:
        // key: column name, value: column count
        Dictionary<string, int> _namecount;

        /// <summary>
        /// Column index k in dset rows lines up with index k in colname and coltype. For example,
        /// names id, reward, reward and an empty name give id as an attribute, up to two reward
        /// children, and a skipped fourth column.
        /// </summary>
        public void write(string filename, DataTable dset, DataRow colname, DataRow coltype)
        {
            gendict(colname);

            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", "yes");
            XmlElement rootnode = doc.CreateElement("root");

            doc.AppendChild(xmldecl);
            foreach (DataRow row in dset.Rows)
            {
                // Rows whose first cell is empty are left out entirely, which also drops blank
                // rows.
                if (row.ItemArray[0].ToString().Length == 0)
                {
                    continue;
                }

                XmlElement element = doc.CreateElement("item");
                for (int k = 0; k < row.ItemArray.Length; ++k)
                {
                    string name = getname(k);
                    string data = row.ItemArray[k].ToString();
                    if (name.Length <= 0)
                    {
                        continue;
                    }

                    if (getcount(name) > 1)
                    {
                        // An empty cell in a repeated column adds no child, whereas a
                        // single-column cell always gets an attribute, even when empty.
                        if (data.Length > 0)
                        {
                            XmlElement child = doc.CreateElement(name);
                            if (coltype.ItemArray[k].ToString() == "time")
                            {
                                child.InnerText = totime(data).ToString();
                            }
                            else
                            {
                                child.InnerText = data;
                            }
                            element.AppendChild(child);
                        }
                    }
                    else
                    {
                        if (coltype.ItemArray[k].ToString() == "time")
                        {
                            element.SetAttribute(name, totime(data).ToString());
                        }
                        else
                        {
                            element.SetAttribute(name, data);
                        }
                    }
                }
                rootnode.AppendChild(element);
            }
            doc.AppendChild(rootnode);
            doc.Save(filename);
            Console.WriteLine("create file {0}!", filename);
        }

        string getname(int idx)
        {
            if (_colname.ContainsKey(idx))
            {
                return _colname[idx];
            }
            return "";
        }

        int getcount(string name)
        {
            if (_namecount.ContainsKey(name))
            {
                return _namecount[name];
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds both maps on each write call, so one instance can handle several sheets. An
        /// empty header cell is counted under the empty string, and write skips that column.
        /// </summary>
        void gendict(DataRow colname)
        {
            _colname = new Dictionary<int, string>();
            _namecount = new Dictionary<string, int>();

            for (int i = 0; i < colname.ItemArray.Length; ++i)
            {
                string name = colname.ItemArray[i].ToString();
                _colname.Add(i, name);
                if (_namecount.ContainsKey(name))
                {
                    _namecount[name] += 1;
                }
                else
                {
                    _namecount.Add(name, 1);
                }
            }
        }

        /// <summary>
        /// Parses str against the listed patterns in the current culture and returns whole seconds
        /// since the Unix epoch, rounded by Convert.ToInt64. On any parse failure it prints the
        /// input and the message and returns 0, so an empty time cell becomes 0.
        /// </summary>
        long totime(string str)
        {
            try
            {
                var formats = new[] { "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm", 
                                     "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm",
                                     "yyyy/m/d H:mm", "yyyy/m/d H:mm",
                                     "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm"
                                     , "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm"
                };

                var culture = System.Globalization.CultureInfo.CurrentCulture;
                var dateTime = DateTime.ParseExact(str, formats, culture , System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                // The epoch is treated as UTC and shifted into local time, so subtracting it from
                // a parsed local time gives seconds since the Unix epoch.
                DateTime dateStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 01, 01));  //当地时区  
                TimeSpan toNow = dateTime.Subtract(dateStart);
                return Convert.ToInt64(toNow.TotalSeconds);
            }
            catch (Exception e)
            {
                Console.WriteLine(str);
                Console.WriteLine(e.Message);
                return 0;
            }
        }
    }
}
