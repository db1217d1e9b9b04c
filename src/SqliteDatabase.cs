using System;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

/// <summary>
/// A SQLite database file in Application.persistentDataPath, opened (or created) once and kept on one
/// connection, so statements run in turn can read each other's last_insert_rowid(). Failures throw
/// SqliteException.
/// </summary>
public class SqliteDatabase
{
    private SqliteConnection connection;

    public SqliteDatabase(string dbName)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        string path = Path.Combine(Application.persistentDataPath, dbName);
        try
        {
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
            connection.Open();
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new SqliteException("Could not open database " + path + ": " + e.Message);
        }
    }

    public void ExecuteNonQuery(string query)
    {
        Run(query, command => { command.ExecuteNonQuery(); });
    }

    /// <summary>
    /// Columns in the order the query gives them; INTEGER as a boxed int, TEXT as string, REAL as
    /// double and NULL as null.
    /// </summary>
    public DataTable ExecuteQuery(string query)
    {
        DataTable table = new DataTable();
        Run(query, command =>
        {
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        values[i] = value is long ? (object)Convert.ToInt32(value) : value is DBNull ? null : value;
                    }
                    table.AddRow(values);
                }
            }
        });
        return table;
    }

    /// <summary>
    /// Runs every statement of a script.
    /// </summary>
    public void ExecuteScript(string script)
    {
        ExecuteNonQuery(script);
    }

    /// <summary>
    /// Runs the statements in order on this one connection.
    /// </summary>
    public void ExecuteScript(string[] statements)
    {
        foreach (string statement in statements)
        {
            ExecuteNonQuery(statement);
        }
    }

    private void Run(string query, Action<SqliteCommand> execute)
    {
        try
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = query;
                execute(command);
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new SqliteException(e.Message + " (" + query + ")");
        }
    }
}
