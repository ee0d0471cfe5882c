/*
 * Builds and keeps up the application's SQLite configuration database on top of DBAccess. The
 * constructor opens the file named by App.config.dbFile, then creates missing tables, adds columns
 * that older MediaPlayers tables lack, and seeds default players when that table is empty, in that
 * order. Each step runs through the inherited ExecuteData, GetCount and SelectData helpers, which
 * share one connection and one reader held on the base class. The class also appends rows to the
 * Tulhuur table and reads back the one with the highest key.
 */
namespace KaraokeShell
{
    public class ConfigLibrary : DBAccess
    {
        /// <summary>
        /// The order matters: tables must exist before VerifyTables reads their schema and before
        /// InsertDefaults counts rows. Running this on an existing file keeps its data, because
        /// each step only adds what is absent.
        /// </summary>
        public ConfigLibrary()
        {
            OpenDB(App.config.dbFile);
            ReCreateTables();
            VerifyTables();
            InsertDefaults();
        }

        /// <summary>
        /// Every statement uses IF NOT EXISTS, so calling this on an existing database leaves
        /// tables and rows intact, and nothing is dropped. Each block is a separate ExecuteData
        /// call, so a failing block is logged and the blocks after it still run.
        /// </summary>
        public override void ReCreateTables()
        {
            string sqlString = string.Empty;
            App.logWriter.SetProcessID("ReCreate Tables");

            sqlString = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS Libraries (LibraryKey INTEGER PRIMARY KEY, Name TEXT, Description TEXT, Image TEXT, Path TEXT, Collation TEXT, IsIncluded NUMERIC, MediaCount INT, UseTransliterate NUMERIC, UseSortAs NUMERIC, SortAsPrefixes TEXT);
                         COMMIT;";
            ExecuteData(sqlString);
            
            // A MediaPlayers column added here only reaches newly created files; an existing table
            // keeps its old shape unless the column is also listed in VerifyTables. The INSERTs in
            // InsertDefaults name these columns too.
            sqlString = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS MediaPlayers (PlayerKey INTEGER PRIMARY KEY, Name TEXT, Path TEXT, MediaTypes TEXT, CommandLine TEXT, StartDelay INTEGER, StartMaximized INTEGER, UseBatch INTEGER, BatchCommands TEXT, UseTempFile INTEGER, UseAfterBatch INTEGER, AfterBatch TEXT, LogPath TEXT, LogFile TEXT);
                            CREATE UNIQUE INDEX IF NOT EXISTS iMediaPlayers ON MediaPlayers(PlayerKey ASC);
                        COMMIT;";
            ExecuteData(sqlString);

            sqlString = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS TransliterateOverride (GroupName TEXT, OrigLetter TEXT, TransLetter TEXT);
                        COMMIT;";
            ExecuteData(sqlString);

            sqlString = @"BEGIN TRANSACTION;
                            CREATE TABLE IF NOT EXISTS Tulhuur (TulhuurKey INTEGER PRIMARY KEY, Tulhuur TEXT, AddedDate TEXT);
                            CREATE UNIQUE INDEX IF NOT EXISTS iTulhuur ON Tulhuur(TulhuurKey ASC);
                        COMMIT;";
            ExecuteData(sqlString);


        }

        public override void VerifyTables()
        {
            App.logWriter.SetProcessID("Verify Table Fields");
            VerifyColumns("MediaPlayers", new string[,] {
                                                          {"UseTempFile", "INTEGER"},
                                                          {"UseAfterBatch", "INTEGER"},
                                                          {"AfterBatch", "TEXT"},
                                                          {"LogPath", "TEXT"},
                                                          {"LogFile", "TEXT"}
                                                        });
        }

        public override void InsertDefaults()
        {
            string sqlString = string.Empty;
            App.logWriter.SetProcessID("Insert Defaults");
            
            // Insert MediaPlayers
            if (GetCount("SELECT COUNT(*) FROM MediaPlayers") < 1)
            {
                // The doubled quotes inside the verbatim string produce -p"{File}" in SQL. Paths
                // are relative to the exe folder.
                sqlString = @"INSERT INTO MediaPlayers (Name, Path, MediaTypes, CommandLine, StartDelay, StartMaximized, UseBatch, BatchCommands, UseTempFile, UseAfterBatch, AfterBatch, LogPath, LogFile) SELECT 'KAR Player', 'Players\KARPlayer\KARPlayer.exe', 'kar,xml', '-p""{File}""', 0, 1, 0, '@echo off', 0, 0, '', 'Players\KARPlayer\Log', '*.log';
                            INSERT INTO MediaPlayers (Name, Path, MediaTypes, CommandLine, StartDelay, StartMaximized, UseBatch, BatchCommands, UseTempFile, UseAfterBatch, AfterBatch, LogPath, LogFile) SELECT 'CDG Player', 'Players\CDGPlayer\CDGPlayer.exe', 'cdg', '-p""{File}""', 0, 1, 0, '@echo off', 0, 0, '', 'Players\CDGPlayer\Log', '*.log';
                            INSERT INTO MediaPlayers (Name, Path, MediaTypes, CommandLine, StartDelay, StartMaximized, UseBatch, BatchCommands, UseTempFile, UseAfterBatch, AfterBatch, LogPath, LogFile) SELECT 'Media Player', 'Players\MediaPlayer\MediaPlayer.exe', 'mp4', '-p""{File}""', 0, 1, 0, '@echo off', 0, 0, '', 'Players\MediaPlayer\Log', '*.log';
                            INSERT INTO MediaPlayers (Name, Path, MediaTypes, CommandLine, StartDelay, StartMaximized, UseBatch, BatchCommands, UseTempFile, UseAfterBatch, AfterBatch, LogPath, LogFile) SELECT 'Video Player', 'Players\VideoPlayer\VideoPlayer.exe', 'avi,mpg,divx,vob', '-p""{File}""', 0, 1, 0, '@echo off', 0, 0, '', 'Players\VideoPlayer\Log', '*.log';
                            INSERT INTO MediaPlayers (Name, Path, MediaTypes, CommandLine, StartDelay, StartMaximized, UseBatch, BatchCommands, UseTempFile, UseAfterBatch, AfterBatch, LogPath, LogFile) SELECT 'Youtube Player', 'Players\Youtube\YTPlayer.exe', 'youtube', '-p""{File}""', 0, 1, 0, '@echo off', 0, 0, '', 'Players\Youtube\Log', '*.log';
                            INSERT INTO MediaPlayers (Name, Path, MediaTypes, CommandLine, StartDelay, StartMaximized, UseBatch, BatchCommands, UseTempFile, UseAfterBatch, AfterBatch, LogPath, LogFile) SELECT 'Flash Player', 'Players\WebPlayer\WebPlayer.exe', 'swf', '-p""{File}""', 0, 1, 0, '@echo off', 0, 0, '', 'Players\WebPlayer\Log', '*.log';";
                // All six INSERTs run as one command string. PlayerKey is left out, so SQLite
                // assigns each row's key as an INTEGER PRIMARY KEY rowid.
                ExecuteData(sqlString);
            }


        }

        /// <summary>
        /// Single quotes in the value are doubled by EscapeSQLData before it is spliced into the
        /// literal. AddedDate is stamped with SQLite's DATETIME('now'), which is UTC. The result is
        /// ExecuteData's success flag.
        /// </summary>
        public bool ShineTulhuur(string tulhuur)
        {
            return ExecuteData(string.Format("INSERT INTO Tulhuur (Tulhuur, AddedDate) VALUES('{0}', DATETIME('now'))", EscapeSQLData(tulhuur)));
        }

        /// <summary>
        /// Returns the Tulhuur column of the row with the highest TulhuurKey. It returns an empty
        /// string when the table is empty or the query fails.
        /// </summary>
        public string TulhuurAvah()
        {
            string tulhuur = string.Empty;
            if (SelectData(string.Format("SELECT * FROM Tulhuur ORDER BY TulhuurKey DESC LIMIT 1")))
            {
                // SelectData only reports whether rows exist. Read must still position the reader
                // on the first row before GetString can read from it.
                if (sqReader.Read())
                {
                    tulhuur = GetString("Tulhuur");
                }
            }

            return tulhuur;
        }
        
    }


}
