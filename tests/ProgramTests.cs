/*
 * Runs the program end to end by invoking its private static Main through reflection and capturing
 * everything it prints. Each test gets its own temporary folder with excel, xml and json
 * subfolders. Tests write a config.xml that points at those folders, run Main, and then check the
 * printed text and the XML or JSON files it wrote. The constructor must finish before config or
 * run is called, and Dispose deletes the whole folder afterwards.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

namespace exceltoxml.Tests
{
    /// <summary>
    /// Starts the program through Program.Main, as a user does, on a copy of excel/example.xlsx that
    /// lies beside a junk lock file in a temporary folder.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The trailing slash lets every path below be built by plain concatenation.
        /// </summary>
        string _dir = Directory.CreateTempSubdirectory().FullName + "/";

        public ProgramTests()
        {
            Directory.CreateDirectory(_dir + "excel");
            Directory.CreateDirectory(_dir + "xml");
            Directory.CreateDirectory(_dir + "json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "example.xlsx"), _dir + "excel/example.xlsx");
            File.WriteAllText(_dir + "excel/~$example.xlsx", "not a workbook");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        string config(string jsonpath)
        {
            string file = _dir + "config.xml";
            // jsonpath is spliced in as raw markup, so passing an empty string leaves the jsonpath
            // element out entirely. Note that excelpath gets no trailing slash, while xmlpath
            // does.
            File.WriteAllText(file, "<root><excelpath>" + _dir + "excel</excelpath><xmlpath>" + _dir
                + "xml/</xmlpath>" + jsonpath + "</root>");
            return file;
        }

        string run(params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            // The original writer is restored in finally even if Main throws, so later output in
            // the test process still reaches the console.
            Console.SetOut(output);
            try
            {
                // args is wrapped in an object array so that Invoke passes it as Main's single
                // string[] parameter instead of spreading it as the argument list.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        static string[] texts(XmlNodeList nodes)
        {
            return nodes.Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void NoArgumentPrintsUsage()
        {
            Assert.Contains("usage: ./bin/exceltoxml.exe ./config.xml", run());
        }

        [Fact]
        public void EverySheetBecomesXml()
        {
            string output = run(config(""));

            Assert.Contains("create file " + _dir + "xml/item.xml!", output);
            XmlDocument doc = new XmlDocument();
            doc.Load(_dir + "xml/item.xml");
            // The row with an empty id is left out; the first data row stays.
            Assert.Equal(new[] { "1", "2", "3" }, texts(doc.SelectNodes("/root/item/@id")));
            // The blank-named column is not written; the repeated reward columns are children.
            Assert.Equal(new[] { "id", "name", "start" },
                doc.SelectNodes("/root/item[1]/@*").Cast<XmlNode>().Select(a => a.Name));
            Assert.Equal(new[] { "101", "102" }, texts(doc.SelectNodes("/root/item[1]/reward")));
            Assert.Equal(new[] { "201" }, texts(doc.SelectNodes("/root/item[2]/reward")));
            // Times count from 1970-01-01 as the machine's zone shifts it (2017-01-01 10:00 is
            // 1483264800 in UTC); a start that is no time gives 0.
            long zone = (long)(TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))
                - new DateTime(1970, 1, 1)).TotalSeconds;
            // zone is the local offset from UTC in seconds. For example, at UTC+8 it is 28800, so
            // the first expected start is 1483264800 - 28800 = 1483236000.
            Assert.Equal(new[] { (1483264800 - zone).ToString(), (1483401600 - zone).ToString(), "0" },
                texts(doc.SelectNodes("/root/item/@start")));

            doc.Load(_dir + "xml/monster.xml");
            Assert.Equal(new[] { "100", "200" }, texts(doc.SelectNodes("/root/item/@hp")));
        }

        [Fact]
        public void JsonIsWrittenOnlyWithJsonpath()
        {
            run(config(""));
            // The first run has no jsonpath, so no .txt file may appear anywhere under the folder.
            Assert.Empty(Directory.GetFiles(_dir, "*.txt", SearchOption.AllDirectories));

            // This overwrites the same config.xml, now with a jsonpath element, and runs again
            // against the same folders.
            run(config("<jsonpath>" + _dir + "json/</jsonpath>"));

            JArray rows = JArray.Parse(File.ReadAllText(_dir + "json/item.txt"));
            Assert.Equal(new[] { "sword", "shield", "ghost", "potion" }, rows.Select(r => (string)r["name"]));
            Assert.True(File.Exists(_dir + "json/monster.txt"));
        }
    }
}
