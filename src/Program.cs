/*
 * Takes the config file path as the first argument and loads it, then converts each workbook
 * listed there in turn; with no argument it prints usage and exits.
 */
using System;

namespace exceltoxml
{
    class Program
    {
        static void Main(string[] args)
        {
            CFileName cfilename = new CFileName();
            if (args.Length > 0)
            {
                cfilename.loadconfig(args[0]);
            }
            else
            {
                Console.WriteLine("miss input argument!");
                Console.WriteLine("usage: ./bin/exceltoxml.exe ./config.xml");
                return;
            }

            LoadExcel loadexcel = new LoadExcel(cfilename.xmlpath, cfilename.jsonpath);

            foreach (string file in cfilename.files)
            {
                loadexcel.loadfile(file);
            }
        }
    }
}
