/*
 * Serializes one sheet's table as indented JSON and writes it as UTF-8 to a .txt file in the json
 * directory, named after the sheet's XML file.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Data;
using System.IO;
using System.Text;

namespace exceltoxml
{
    class WriteJson
    {
        public void write(string xmlfilename, string path, DataTable dset)
        {
            // For example, out/hero.xml becomes hero.txt. path is concatenated directly, so it
            // needs a trailing separator.
            string filename = Path.GetFileNameWithoutExtension(xmlfilename);
            filename += ".txt";
            JsonSerializerSettings setting = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Formatting = Formatting.Indented,
            };
            string json = JsonConvert.SerializeObject(dset, setting);

            FileStream fs = new FileStream(path + filename, FileMode.Create);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
            fs.Write(data, 0, data.Length);
            fs.Flush();
            fs.Close();
        }
    }
}
