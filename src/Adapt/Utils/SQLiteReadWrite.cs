/*
 * Keeps gameplay events and saved game states in a local SQLite file until they are synced. Setup
 * opens the database and runs the create_tables resource script, and every other member uses that
 * one shared connection, so Setup must run first. Each WriteEvent overload inserts a row into
 * events and then a row in a type-specific table, linked to it through last_insert_rowid(). The
 * sync side reads unsynced rows as JSON or as game-state lists and later marks them synced by id
 * or by player. Values go into the SQL text as quoted literals with their single quotes doubled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Adapt.Events;

namespace Adapt.Utils
{
    /// <summary>
    /// This class is used as a wrapper for SQLite operations. And to keep all SQL code in once central location
    /// </summary>
    public class SQLiteReadWrite
    {
        private static SqliteDatabase sqlDB;
        public static SqliteDatabase SqlDB
        {
            get { return sqlDB; }
        }


        /// This function creates the AssessmentEngine.db database 
        /// and adds the table events to it.
        public static void Setup()
        {
            sqlDB = new SqliteDatabase("AssessmentEngine.db");
            string create_script = (Resources.Load("sql_query_templates/create_tables") as TextAsset).text;
            sqlDB.ExecuteScript(create_script);
        }

        public static void Reset()
        {
            // DropTables runs on the current connection, so Setup must have run before this; Setup
            // then opens the file again and recreates the tables from the create script.
            DropTables();
            Setup();
        }

        public static void DropTables()
        {
            string drop_script = (Resources.Load("sql_query_templates/drop_tables") as TextAsset).text;
            sqlDB.ExecuteScript(drop_script); 
        }

        public static void UpdateLastSynced()
        {
            // Changes only the row with id 1; CURRENT_TIMESTAMP is SQLite's UTC date-time text.
            sqlDB.ExecuteNonQuery("UPDATE last_synced SET timestamp = CURRENT_TIMESTAMP WHERE id = 1;");
        }

        public static string LastSynced()
        {
            string query = "SELECT * FROM last_synced;";
            DataTable results = SqlDB.ExecuteQuery(query);
            List<DataRow> rows = results.Rows;
            // Returns the first row's timestamp, cast to string, or "unsynced" when the table has
            // no rows.
            if (rows.Count >= 1)
            {
                return (string)rows[0]["timestamp"];
            }
            else
            {
                return "unsynced";
            }
        }

        public static void RollbackCheckpoint(string playerId, string checkpointId)
        {
            TextAsset template = Resources.Load("sql_query_templates/rollback_checkpoint") as TextAsset;
            string script = template.text;
            // The template marks where values go with %checkpointId% and %playerId%; every
            // occurrence of each is replaced with the escaped value.
            script = script.Replace("%checkpointId%", Escape(checkpointId));
            script = script.Replace("%playerId%", Escape(playerId));
            sqlDB.ExecuteScript(script);
        }

        private static string Escape(object value)
        {
            // Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. it's
            // becomes it''s; Convert.ToString lets enum or number fields pass through as well.
            return Convert.ToString(value).Replace("'", "''");
        }

        private static string BuildEventInsertQuery(Event e)
        {
            // Each event type starts with this row in events, and the second statement of each
            // WriteEvent reads its rowid with last_insert_rowid().
            return "INSERT INTO events (player, type, checkpoint) VALUES('" + e.PlayerId.Replace("'", "''") + "', '" + Escape(e.Type) + "', '" + Escape(e.Checkpoint) + "');";
        }

        public static void WriteEvent(ChoicesDisplayed e)
        {
            // With an empty list nothing is written, not even the events row.
            if (e.Choices.Length < 1)
            {
                Debug.LogError("Trying to write ChoicesDisplayed event when the event has no choices");
                return;
            }

            List<string> sqlStatements = new List<string>();
            sqlStatements.Add(BuildEventInsertQuery(e));

            for (int i = 0; i < e.Choices.Length; i++)
            {
                // The first choice links to the events row just inserted. After that,
                // last_insert_rowid() names the previous choicedisplayed row, so each later choice
                // copies that row's event_id: for event 7 with choices A, B and C, all three rows
                // get event_id 7. This relies on the statements running in order on one
                // connection.
                if (i == 0)
                {
                    sqlStatements.Add("INSERT INTO choicedisplayed (event_id, choice) VALUES ((SELECT last_insert_rowid()), '" + e.Choices[i].Replace("'", "''") + "')");
                }
                else
                {
                    sqlStatements.Add("INSERT INTO choicedisplayed (event_id, choice) SELECT event_id, '" + e.Choices[i].Replace("'", "''") + "' FROM choicedisplayed WHERE rowid = last_insert_rowid()");
                }
            }
            sqlDB.ExecuteScript(sqlStatements.ToArray());
        }

        public static void WriteEvent(ExploreModePanTo e)
        {
            // The statements must run in this order so that last_insert_rowid() in the second one
            // still refers to the events row; X goes in unquoted, as a number.
            string[] sqlStatements = new string[]
            {
                BuildEventInsertQuery(e),
                "INSERT INTO exploremodepanto (event_id, scene, x) " +
                "VALUES((select last_insert_rowid()), '" + Escape(e.Scene) + "', " + e.X + ");"
            };
            sqlDB.ExecuteScript(sqlStatements);
        }

        public static void WriteEvent(ModeChange e)
        {
            string[] sqlStatements = new string[]
            {
                BuildEventInsertQuery(e),
                "INSERT INTO modechange (event_id, mode) " +
                "VALUES((select last_insert_rowid()), '" + Escape(e.Mode) + "');"
            };
            sqlDB.ExecuteScript(sqlStatements);
        }

        public static void WriteEvent(ChoiceMade e)
        {
            string[] sqlStatements = new string[]
            {
                BuildEventInsertQuery(e),
                "INSERT INTO choicemade (event_id, choice) " +
                "VALUES((select last_insert_rowid()), '" + e.Choice.Replace("'", "''") + "');"
            };
            sqlDB.ExecuteScript(sqlStatements);
        }

        public static void WriteEvent(SessionChange e)
        {
            string[] sqlStatements = new string[]
            {
                BuildEventInsertQuery(e),
                "INSERT INTO sessionchange (event_id, session) " +
                "VALUES((select last_insert_rowid()), '" + Escape(e.Session) + "');"
            };
            sqlDB.ExecuteScript(sqlStatements);
        }

        public static void WriteEvent(TextDisplayed e)
        {
            string[] sqlStatements = new string[]
            {
                BuildEventInsertQuery(e),
                "INSERT INTO textdisplayed (event_id, textdisplayed, saidby) " +
                "VALUES((select last_insert_rowid()), '" + Escape(e.Text) + "', '" + Escape(e.SaidBy) + "');"
            };
            sqlDB.ExecuteScript(sqlStatements);
        }

        public static void FlagEventsAsSynced(int[] ids)
        {
            // Runs one UPDATE per id; an empty array logs 0 and changes nothing.
            Debug.Log("Synced " + ids.Length + " events");
            foreach (int id in ids)
            {
                SqlDB.ExecuteNonQuery("UPDATE events SET synced = 1 WHERE id = " + id + ";");
            }
        }

        public static string[] GetPlayerChoices(string playerId)
        {
            List<string> output = new List<string>();

            // The query text comes from a resource template with a %playerId% placeholder, and
            // each result row must hold a string in its choice column.
            string template = (Resources.Load("sql_query_templates/select_playerchoices") as TextAsset).text;
            template = template.Replace("%playerId%", Escape(playerId));
            DataTable results = SqlDB.ExecuteQuery(template);

            for (int i = 0; i < results.Rows.Count; i++)
            {
                output.Add((string)results[i]["choice"]);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Select * from events that havent been synced (and location table entries that correspond to them).
        /// Format them as a json and return them
        /// </summary>
        public static string DumpUnsyncedEventsIntoJSON(string playerId, string checkpointId)
        {
            // The result is one JSON object with one array per table, e.g.
            // {"events":[{"id":3,"player":"p1"}], "choicedisplayed":[] , ...}. The text is built
            // by hand, and separators are added only between items.
            string output = string.Empty;
            output += "{";
            string[] dirty_tables = new string[] { "events", "choicedisplayed", "textdisplayed", "modechange", "choicemade", "sessionchange", "exploremodepanto" };
            for (int i = 0; i < dirty_tables.Length; i++)
            {
                string table_name = dirty_tables[i];
                output += "\"" + table_name + "\":[";
                
                DataTable results;
                // Events of the given player at the given checkpoint are held back. The
                // child-table query applies the same filter through EXISTS on event_id, so each
                // child row is sent with its parent event.
                if (table_name == "events")
                {
                    results = SqlDB.ExecuteQuery("SELECT * FROM " + table_name + " WHERE synced = 0 AND NOT (player = '"+Escape(playerId)+"' AND checkpoint = '"+Escape(checkpointId)+"');");
                }
                else
                {
                    results = SqlDB.ExecuteQuery("SELECT * FROM " + table_name + " t1 WHERE EXISTS (SELECT 1 FROM events WHERE t1.event_id = events.id and events.synced = 0 AND NOT (player = '"+Escape(playerId)+"' AND checkpoint = '"+Escape(checkpointId)+"'));");
                }
                List<DataRow> rows = results.Rows;
                for (int j = 0; j < rows.Count; j++)
                {
                    output += "{";
                    for (int k = 0; k < results.Columns.Count; k++)
                    {
                        string col = results.Columns[k];
                        var obj = rows[j][col];
                        // Strings are quoted and escaped, backslash first, so that the backslashes
                        // added for quotes and control characters are not doubled again; any other
                        // value is written unquoted with its ToString.
                        if (obj.GetType().Equals(typeof(string)))
                        {
                            string val = (string)obj;
                            output += "\"" + col + "\":\"" + val.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
                        }
                        else
                        {
                            output += "\"" + col + "\":" + obj;
                        }

                        if (k < results.Columns.Count - 1)
                        {
                            output += ",";
                        }
                    }
                    output += "}";

                    if (j < rows.Count - 1)
                    {
                        output += ",";
                    }
                }

                // The last table's array gets no comma, so the closing brace follows it directly.
                if (i < dirty_tables.Length - 1)
                {
                    output += "], ";
                }
                else
                {
                    output += "] ";
                }
            }
            output += "}";
            return output;
        }

        public static int UnsyncedEventsCount(string playerId, string checkpointId)
        {
            // Uses the same filter as the events query in DumpUnsyncedEventsIntoJSON, so the count
            // equals the length of that events array.
            DataTable results = SqlDB.ExecuteQuery("SELECT * FROM events WHERE synced = 0 AND NOT (player = '"+Escape(playerId)+"' AND checkpoint = '"+Escape(checkpointId)+"');");
            List<DataRow> rows = results.Rows;
            return rows.Count;
        }

        public static void WriteGameState(string playerId, string gameState)
        {
            // INSERT OR REPLACE replaces any row that clashes on a unique or primary key, and the
            // new row always starts with synced 0.
            string[] sqlStatements = new string[]
            {
                "INSERT OR REPLACE INTO game_states (player, game_state, synced) VALUES('"+playerId.Replace("'", "''")+"', '"+gameState.Replace("'", "''")+"', 0);"
            };
            sqlDB.ExecuteScript(sqlStatements);
        }

        public static void UpdateGameState(string playerId)
        {
            // Marks every saved state of the player as synced; the next WriteGameState sets it
            // back to 0.
            sqlDB.ExecuteNonQuery("UPDATE game_states SET synced = 1 WHERE player = '" + playerId.Replace("'", "''") + "';");
        }

        public static Adapt.DataTypes.GameState ReadGameState(string playerId)
        {
            DataTable results = SqlDB.ExecuteQuery("SELECT game_state, synced FROM game_states WHERE player = '"+Escape(playerId)+"';");
            List<DataRow> rows = results.Rows;
            // There should be one and only one game state saved for a playerId at the same time
            if (rows.Count > 0)
            {
                string gameState = (string)rows[0]["game_state"];
                // synced is read as an int. When no row exists, the result has an empty state and
                // false.
                bool syncStatus = (int)rows[0]["synced"] == 1;
                return new Adapt.DataTypes.GameState(playerId, gameState, syncStatus);
            }
            else
            {
                return new Adapt.DataTypes.GameState(playerId, string.Empty, false);
            }
        }

        public static List<Adapt.DataTypes.GameState> ReadUnsyncedGameState()
        {
            // Returns the states of every player, each flagged unsynced because only rows with
            // synced = 0 are read.
            DataTable results = SqlDB.ExecuteQuery("SELECT player, game_state FROM game_states WHERE synced = 0;");
            List<DataRow> rows = results.Rows;
            List<Adapt.DataTypes.GameState> gameStates = new List<Adapt.DataTypes.GameState>();
            for (int i = 0; i < rows.Count; i++)
            {
                string playerId = (string)rows[i]["player"];
                string gameState = (string)rows[i]["game_state"];
                gameStates.Add(new Adapt.DataTypes.GameState(playerId, gameState, false));
            }
            return gameStates;
        }
    }
}
