/*
 * Opens a file by path for reading and returns the stream, which the caller must dispose.
 */
using System.IO;
using TelviNix.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(TelviNix.Droid.Implementation.ReadFromFile))]

namespace TelviNix.Droid.Implementation
{
    class ReadFromFile : IReadFromFile
    {
        public Stream LoadFromfile(string fileName)
        {
            return File.OpenRead(fileName);
        }
    }
}
