/*
 * Prepares an SQLite database file according to a FileMode, then hands out loaders bound to that
 * file. The constructor either creates the database and writes the entry assembly's name and
 * version as metadata, or checks that an existing file is present. CreateLoader can then be called
 * any number of times, and each call opens its own connection with a transaction already begun.
 */
using System;
using System.IO;
using System.Reflection;

namespace Welveza.I2MS.Database.I2MS
{
    public class SQLiteI2MSLoaderFactory
    {
        private readonly string _databasePath;

        public SQLiteI2MSLoaderFactory(string databasePath, FileMode fileMode)
        {
            _databasePath = databasePath;

            // Open and Append only check that the file exists; nothing is opened or appended here.
            // Any mode not listed, such as Truncate, throws NotImplementedException.
            switch (fileMode)
            {
                case FileMode.Create:
                    CreateDmt(_databasePath, overWrite: true);
                    return;

                case FileMode.CreateNew:
                    CreateDmt(_databasePath, overWrite: false);
                    return;

                case FileMode.Open:
                case FileMode.Append:
                    if (!File.Exists(_databasePath))
                    {
                        throw new TopDownException(_databasePath + " does not exist.");
                    }
                    break;
                case FileMode.OpenOrCreate:
                    if (!File.Exists(_databasePath))
                    {
                        CreateDmt(_databasePath, overWrite: true);
                        return;
                    }
                    break;

                default:
                    throw new NotImplementedException($"FileMode: {fileMode} is not supported.");
            }
        }

        private static void CreateDmt(string databasePath, bool overWrite)
        {
            var admin = new SQLiteI2msDatabaseAdmin(databasePath);
            admin.CreateDatabase(overWrite);

            // Metadata comes from the entry assembly. When GetEntryAssembly returns null, or a
            // name or version is missing, creation throws after CreateDatabase has already run.
            var name = Assembly.GetEntryAssembly()?.GetName();

            if (name == null || name.Name == null || name.Version == null)
            {
                throw new Exception("Could not get assembly name");
            }

            admin.WriteMetadata(name.Name, name.Version.ToString());
        }

        public SQLiteI2msLoader CreateLoader()
        {
            // NEVER pool the database since the transaction doesn't travel. 
            var conn = new SQLite.SQLiteConnection(_databasePath);
            // SQLiteI2msLoader receives the connection with its transaction already open.
            conn.BeginTransaction();

            return new SQLiteI2msLoader(conn);
        }
    }
}
