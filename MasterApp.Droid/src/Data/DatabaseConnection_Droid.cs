/*
 * Registers the Android IDatabaseConnection with the Xamarin.Forms dependency service. Each call
 * opens a new SQLite connection to one fixed file in the app's local data folder.
 */
using SQLite;
using System;
using System.IO;
using MasterApp.Data;

[assembly: Xamarin.Forms.Dependency(typeof(MasterApp.Droid.Data.DatabaseConnection_Droid))]

namespace MasterApp.Droid.Data
{
    public class DatabaseConnection_Droid : IDatabaseConnection
    {
        public SQLiteConnection DbConnection()
        {
            var dbName = "MasterApp.db3";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), dbName);
            return new SQLiteConnection(path, true);

        }
    }
}
