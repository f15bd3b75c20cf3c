/*
 * Declares the interfaces that shared code uses for platform services: an async SQLite connection,
 * reading and setting the culture, saving and loading files, image resizing, hiding the keyboard,
 * closing the app, picking a picture as a stream and reading the current currency. Only signatures
 * appear here.
 */
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SQLite;

namespace TelviNix
{
    public interface IDataStore
    {
        SQLiteAsyncConnection GetAsyncConnection();
    }

    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}

namespace TelviNix.Interfaces
{
    public interface ISaveFile
    {
        string SaveByteArray(string filename, byte[] file);
        string SaveText(string filename, string text);
        string GetPersonalFolder();
    }

    public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, float scale);
    }

    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }

    public interface ICloseApplication
    {
        void closeApplication();
    }

    public interface IReadFromFile
    {
        Stream LoadFromfile(string fileName);
    }

    public interface IPicturePicker
    {
        Task<Stream> GetImageStreamAsync();
    }

    public interface IRegionInfoHelper
    {
        string GetCurrentCurrency();
    }
}
