/*
 * Keeps global string key/value pairs in memory as a dictionary and persists them to a JSV file
 * under the user root. Load merges the file into this instance and Save writes the whole
 * dictionary back.
 */
using ServiceStack.Text;
using System.IO;
using System.Collections.Generic;
using LiteDB;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Mobile.Models
{
    public class GlobalValues : Dictionary<string, string>
    {
        private readonly string JSVPath = Path.Combine(AppConfig.FileSystem.UserRoot, "globalvals.jsv");

        public void Load()
        {
            if (AppConfig.FileSystem.FileExists(JSVPath))
            {
                using (var fs = AppConfig.FileSystem.FileOpen(JSVPath, FileMode.Open))
                using (var sr = new StreamReader(fs))
                {
                    var v = TypeSerializer.DeserializeFromReader<GlobalValues>(sr);
                    foreach (var kvp in v)
                    {
                        // Add throws on a key that is already present, so Load expects an empty
                        // dictionary, such as one just constructed.
                        this.Add(kvp.Key, kvp.Value);
                    }
                    sr.Close();
                    fs.Close();
                }
            }
        }

        public void Save()
        {
            // FileMode.Create overwrites any earlier file, so keys removed in memory also
            // disappear from disk.
            using (FileStream fs = AppConfig.FileSystem.FileOpen(JSVPath, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(fs))
            {
                TypeSerializer.SerializeToWriter(this, writer);
                writer.Close();
                fs.Close();
            }
        }
    }
}
