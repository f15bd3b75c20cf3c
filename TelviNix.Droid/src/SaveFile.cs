/*
 * Writes bytes or text to a named file in the app's MyDocuments folder and returns the full path
 * written. It can also report that folder's path to shared code through the dependency service.
 */
using System;
using System.IO;

using Xamarin.Forms;


using TelviNix.Interfaces;

[assembly: Dependency(typeof(TelviNix.Droid.SaveFile))]

namespace TelviNix.Droid
{
    class SaveFile : ISaveFile
    {
        public string SaveByteArray(string filename, byte[] file)
        {
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);

            // An existing file is first opened exclusively and closed again; any IOException there
            // is swallowed, so the write below still runs.
            if (File.Exists(path))
            {
                Stream stream = null;
                try
                {

                    stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch (IOException)
                {
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            // Replaces any existing content; an exception from this write reaches the caller.
            File.WriteAllBytes(path, file);

            return path;
        }

        public string SaveText(string filename, string text)
        {
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);
            // Unlike SaveByteArray, this overwrites without the exclusive open first.
            File.WriteAllText(path, text);
            return path;
        }

        public string GetPersonalFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }
}
