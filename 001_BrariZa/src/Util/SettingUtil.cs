/*
 * Saves and loads a map of Setting objects keyed by int as a JSON file. Save overwrites the whole
 * file and returns false on any exception. LoadSettings returns null when the file is missing or
 * cannot be parsed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BrariZa.Ptcl;

namespace BrariZa.Util
{
    public class SettingUtil
    {
        public static bool Save(IDictionary<int, Setting> settings, String file)
        {
            try
            {
                // Int keys become JSON property names; ToObject in LoadSettings turns them back
                // into ints.
                String json = JsonConvert.SerializeObject(settings);
                if (!string.IsNullOrEmpty(json))
                {
                    using (FileStream fs = new FileStream(file,
                       FileMode.Create,
                       FileAccess.Write))
                    {
                        StreamWriter sw = new StreamWriter(fs);
                        sw.Write(json);
                        sw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }

            return true;
        }

        public static IDictionary<int, Setting> LoadSettings(String file)
        {
            IDictionary<int, Setting> settings = null;
            try
            {
                if (file != null && File.Exists(file))
                {

                    string json = File.ReadAllText(file);
                    object obj = JsonConvert.DeserializeObject(json);
                    if (obj != null)
                    {
                        JObject jObject = JObject.Parse(obj.ToString());
                        // A JSON root that is not an object makes JObject.Parse throw, and the
                        // catch turns that into null.
                        settings = jObject.ToObject<IDictionary<int, Setting>>();
                    }
                }
            }
            catch
            {
                return null;
            }
            return settings;
        }
    }
}
