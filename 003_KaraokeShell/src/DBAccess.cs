/*
 * Wraps one SQLite connection and one shared data reader for subclasses that manage a database
 * file. OpenDB creates the file if needed and opens the connection. Every query helper closes any
 * open reader before running its command, so a reader from SelectData or GetCount stays usable
 * only until the next helper call. The typed Get* accessors read named columns from the current
 * row of that reader and map NULL to a default value. ReCreateTables, VerifyTables and
 * InsertDefaults are overridable setup steps; their base versions only set the log process ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace KaraokeShell
{
    public class DBAccess
    {
        /// <summary>
        /// Holds the result of the latest SelectData, GetCount or InsertData call; callers read
        /// rows from it directly, and the next helper call closes and replaces it.
        /// </summary>
        public SQLiteDataReader   sqReader      = null;
        public SQLiteConnection   sqConnection  = null;
        public int                entityCount   = 0;
        /// <summary>
        /// Set only when OpenDB had to create the file, so callers can tell a fresh database from
        /// an existing one.
        /// </summary>
        public bool               isNewLibrary  = false;
        public string             libraryDB     = "config.db";
        public string             lastQuery     = String.Empty;

        public DBAccess() { }

        public void OpenDB(string dbPath)
        {
            libraryDB = dbPath;

            // A missing file is created empty and flagged in isNewLibrary; an existing file is
            // opened as it is.
            if (System.IO.File.Exists(libraryDB) == false)
            {
                App.logWriter.WriteLog(("Creating configuration library file : {0}").FormatWith(libraryDB));
                SQLiteConnection.CreateFile(libraryDB);
                isNewLibrary = true;
            }

            sqConnection = new SQLiteConnection(string.Format("Data Source={0}", libraryDB)); sqConnection.Open();
        }
        
        ~DBAccess()
        {
            if ((sqReader != null) && sqReader.IsClosed)
            {
                sqReader.Close();
            }
        }

        public virtual void ReCreateTables()    
        {
            App.logWriter.SetProcessID("Recreating tables");
        }

        public virtual void VerifyTables()
        {
            App.logWriter.SetProcessID("Verify Table Fields");
        }

        public virtual void InsertDefaults()    
        {
            App.logWriter.SetProcessID("Insert defaults into DB");
        }

        public void VerifyColumns(string tableName, string[,] fields)
        {
            List<string> actualTable = new List<string>();

            string sQry = "PRAGMA table_info('{0}');".FormatWith(tableName);
            if (SelectData(sQry))
            {
                int field = sqReader.GetOrdinal("name");
                while (sqReader.Read())
                {
                    string fieldName = sqReader.GetString(field);
                    actualTable.Add(fieldName);
                }

                // Length counts every cell, so dividing by two gives the row count: a 5x2 array
                // has Length 10 and runs five iterations.
                for (int i = 0; i < fields.Length / 2; i++)
                {
                    // The comparison ignores case, so an existing column named logpath counts as
                    // present for LogPath and is not added again.
                    if (!actualTable.Exists(x => x.Equals(fields[i, 0], StringComparison.OrdinalIgnoreCase)))
                    {
                        // add the missing columns!
                        if (ExecuteData(("ALTER TABLE {0} ADD COLUMN {1} {2}").FormatWith(tableName
                                                                                         , fields[i,0]
                                                                                         , fields[i,1])))
                        {
                            App.logWriter.WriteLog(("\tAdded field {0} in table {1}").FormatWith(fields[i,0], tableName));
                        }
                    }
                }
            }
        }
       
        // INT64 should be same as Int64
        public Int64 GetLong(string fieldName)
        {
            Int64 rVar = 0;

            // Reads from the current row of sqReader, so a successful Read must already have
            // positioned it. A NULL value leaves the default 0.
            int field = sqReader.GetOrdinal(fieldName);
            if (field > -1)
            {
                if (!sqReader.IsDBNull(field))
                {
                    rVar = sqReader.GetInt64(field);
                }
            }
            else
            {
                App.logWriter.WriteLog(String.Format("Field [{0}] does not exists!", fieldName));
            }

            return rVar;
        }
        
        public int GetInt(string fieldName)
        {
            int rVar = 0;

            // Same pattern as GetLong but reads a 32-bit value; NULL gives 0.
            int field = sqReader.GetOrdinal(fieldName);
            if (field > -1)
            {
                if (!sqReader.IsDBNull(field))
                {
                    rVar = sqReader.GetInt32(field);
                }
            }
            else
            {
                App.logWriter.WriteLog(String.Format("Field [{0}] does not exists!", fieldName));
            }

            return rVar;
        }

        public bool GetBool(string fieldName)
        {
            bool rVar = false;

            int field = sqReader.GetOrdinal(fieldName);
            if (field > -1)
            {
                if (!sqReader.IsDBNull(field))
                {
                    // Booleans are stored as integers, and only positive values count as true: 1
                    // gives true, while 0, -1 and NULL give false.
                    rVar = (sqReader.GetInt32(field) > 0);
                }
            }
            else
            {
                App.logWriter.WriteLog(String.Format("Field [{0}] does not exists!", fieldName));
            }

            return rVar;
        }

        public string GetString(string fieldName)
        {
            string rVar = "";

            int field = sqReader.GetOrdinal(fieldName);
            if (field > -1)
            {
                if (!sqReader.IsDBNull(field))
                {
                    // NULL comes back as an empty string, so callers cannot tell NULL apart from a
                    // stored empty string.
                    rVar = sqReader.GetString(field);
                }
            }
            else
            {
                App.logWriter.WriteLog(String.Format("Field [{0}] does not exists!", fieldName));
            }

            return rVar;
        }

        public DateTime GetDateTime(string fieldName)
        {
            // A NULL value leaves DateTime.MinValue, which callers can test for.
            DateTime rVar = new DateTime();
            int field = sqReader.GetOrdinal(fieldName);
            if (field > -1)
            {
                if (!sqReader.IsDBNull(field))
                {
                    rVar = sqReader.GetDateTime(field);
                }
            }
            else
            {
                App.logWriter.WriteLog(String.Format("Field [{0}] does not exists!", fieldName));
            }
            return rVar;
        }

        /// <summary>
        /// Expects the first column of the first row to be an integer, as with SELECT COUNT(*). An
        /// empty result makes GetInt32 throw; that error, like any other, is logged and gives 0.
        /// </summary>
        public int GetCount(string sqlQuery)
        {
            try
            {
                if (sqReader != null && (!sqReader.IsClosed))
                {
                    sqReader.Close();
                }

                SQLiteCommand myCommand = new SQLiteCommand(sqlQuery, sqConnection);
                sqReader = myCommand.ExecuteReader();
                sqReader.Read();
                return sqReader.GetInt32(0);
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(String.Format("Get count error : {0}\r\n{1}", ex.Message, sqlQuery));
            }

            return 0;
        }
               
        /// <summary>
        /// True only when the query produced at least one row; false covers both an empty result
        /// and a logged error. The reader is left before its first row, so callers call
        /// sqReader.Read themselves.
        /// </summary>
        public bool SelectData(string sqlQuery)
        {
            try
            {
                if (sqReader != null && (!sqReader.IsClosed))
                {
                    sqReader.Close();
                }

                SQLiteCommand myCommand = new SQLiteCommand(sqlQuery, sqConnection);
                sqReader = myCommand.ExecuteReader();
                return sqReader.HasRows;
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(String.Format("SQL select error : {0}\r\n{1}", ex.Message, sqlQuery));
            }

            
            return false;
        }

        /// <summary>
        /// Returns true when execution succeeds, whatever the number of rows affected.
        /// Multi-statement strings run together. Values given as parameters are bound by name.
        /// </summary>
        public bool ExecuteData(string sqlQuery, params SQLiteParameter[] parameters)
        {
            try
            {
                if (sqReader != null && (!sqReader.IsClosed))
                {
                    sqReader.Close();
                }

                SQLiteCommand myCommand = new SQLiteCommand(sqlQuery, sqConnection);
                // With no parameters passed, the params array is empty, AddRange adds nothing, and
                // the SQL runs exactly as written.
                myCommand.Parameters.AddRange(parameters);
                myCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(String.Format("SQL execute error : {0}\r\n{1}", ex.Message, sqlQuery));
            }
            return false;
        }

        /// <summary>
        /// Returns the rowid of the inserted row, or 0 when no row was affected or an error
        /// occurred. The rowid comes from a second query on the same connection, run straight after
        /// the insert.
        /// </summary>
        public Int64 InsertData(string sqlQuery)
        {
            try
            {
                if (sqReader != null && (!sqReader.IsClosed))
                {
                    sqReader.Close();
                }

                SQLiteCommand myCommand = new SQLiteCommand(sqlQuery, sqConnection);
                if (myCommand.ExecuteNonQuery() > 0)
                {
                    sqlQuery = "SELECT last_insert_rowid();";
                    myCommand = new SQLiteCommand(sqlQuery, sqConnection);
                    sqReader = myCommand.ExecuteReader();
                    if ((sqReader.HasRows) && (sqReader.Read()))
                    {
                        return sqReader.GetInt64(0);
                    }
                }
            }
            catch (Exception ex)
            {
                App.logWriter.WriteLog(String.Format("SQL insert error : {0}\r\n{1}", ex.Message, sqlQuery));
            }

            return 0;
        }
        
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's
        /// becomes it''s.
        /// </summary>
        public string EscapeSQLData(string rawName)
        {
            if (rawName.IsEmpty()) { return ""; }

            // replace all single quotes in filename unless it is already escaped
            return rawName.Replace("'", "''");
        }

        public string EscapeHTMLText(string rawText)
        {
            // The two-character pairs are replaced first, so \r\n becomes a single <br> rather
            // than two. Lone \n and \r are replaced next.
            string eStr = rawText.Replace("\r\n", "<br>");
            eStr = eStr.Replace("\n\r", "<br>");
            eStr = eStr.Replace("\n", "<br>");
            eStr = eStr.Replace("\r", "<br>");
            // Each tab becomes four non-breaking spaces, e.g. a\r\nb\tc turns into a<br>b followed
            // by four &nbsp; and c. Other HTML characters are left as they are.
            eStr = eStr.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
            return eStr;
        }

    }
}
