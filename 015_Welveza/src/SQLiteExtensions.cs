/*
 * sqlite-net helpers: one mirrors an enum as a lookup table, the other opens a private in-memory
 * database.
 */
using SQLite;


namespace Welveza;


public static class SQLiteExtensions
{
    public static void CreateEnumTable<T>(this SQLiteConnection conn)
    {
        Type type = typeof(T);

        conn.Execute("create table if not exists " + type.Name + " (Id int PRIMARY KEY, Name text NOT NULL)");

        var values = Enum.GetValues(type);

        foreach (T? value in values)
        {
            // Stores each member's integer value and name; a second call on the same table hits
            // duplicate Id keys.
            conn.Execute($"insert into {type.Name} values (?, ?);", Convert.ToInt32(value), value?.ToString());
        }
    }


    public static SQLiteConnection InMemoryDatabase()
    {
        return new SQLiteConnection(":memory:");
    }
}
