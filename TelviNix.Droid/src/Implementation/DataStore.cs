/*
 * Gives shared code an async SQLite connection to TelviNix.db3 in the app's personal folder,
 * creating a new connection object on each call.
 */
using System;
using System.IO;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelviNix.Droid.Implementation.DataStore))]
namespace TelviNix.Droid.Implementation
{
    public class DataStore : IDataStore
    {
        public SQLiteAsyncConnection GetAsyncConnection()
        {
            return new SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TelviNix.db3"));
        }
    }
}
