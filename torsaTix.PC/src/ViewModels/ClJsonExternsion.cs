/*
 * Writes a ClJson object to a JSON file with Newtonsoft.Json and supplies a fixed file path in the
 * user's Documents folder. Serialize is an extension method, so its output can go to the path that
 * GetFilePath returns.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using torsaTix.Model.Solrario;

namespace torsaTix.PC.ViewModels
{
    public static class ClJsonExternsion
    {
        public static void Serialize(this ClJson cjJson, string filePath)
        {
            JsonSerializer serializer = new JsonSerializer();
            // Properties that hold null are left out of the JSON instead of being written as null.
            serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;

            // StreamWriter creates the file or overwrites an existing one. Disposing both writers
            // at the end of the using blocks flushes the JSON to disk.
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, cjJson);
                }
            }
        }


        /// <summary>
        /// Makes sure the Documents\torsaTix folder exists and always returns the same fixed file
        /// name inside it.
        /// </summary>
        public static string GetFilePath()
        {
            var dirPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "torsaTix");
            if (!System.IO.Directory.Exists(dirPath))
            {
                System.IO.Directory.CreateDirectory(dirPath);
            }

            return System.IO.Path.Combine(dirPath, "CLFile.json");
        }
    }
}
