/*
 * Holds the Wiki row attached to one entity, keyed by EntityKey, with artist, album, URL, tag,
 * text, track and lyric fields. Read loads the row for a key. Update writes it back, inserting
 * through Create when no row exists yet, and then sets the entity's HasLyrics flag from Lyrics;
 * MediaEntityVM.Read turns that flag into the lyrics badge. Delete removes the Wiki rows for the
 * key.
 */
using System.Data.Common;
using System.Text;

namespace KaraokeShell
{
    public class WikiVM : XmlConfigEdit.BindableClass
    {

        #region Properties

        public long EntityKey
        {
            get { return Get<long>(); }
            set { Set(value); }
        }

        public string Artist
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string Album
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string URL
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string Tags
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string Wiki
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string Tracks
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string Lyrics
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        #endregion

        //
        // Create a new database entry for the artist
        //
        public long Create(long entityKey)
        {
            // Create adopts the given key, so a later Update or Delete on this object targets the
            // same entity.
            this.EntityKey = entityKey;

            DBInsertBuilder dbInsert = new DBInsertBuilder("Wiki");
            dbInsert.AddRaw("EntityKey", this.EntityKey.ToString());
            dbInsert.AddText("Artist", this.Artist);
            dbInsert.AddText("Album", this.Album);
            dbInsert.AddText("URL", this.URL);
            dbInsert.AddText("Tags", this.Tags);
            dbInsert.AddText("Wiki", this.Wiki);
            dbInsert.AddText("Lyrics", this.Lyrics);
            dbInsert.AddText("Tracks", this.Tracks);
            return App.mediaLibrary.InsertData(dbInsert.GetQuery());
        }

        public void Read(long entityKey)
        {
            this.EntityKey = entityKey;
            // With no matching row, only EntityKey changes and the other properties keep their
            // current values.
            if (App.mediaLibrary.SelectData(string.Format("SELECT * FROM Wiki WHERE EntityKey={0}", entityKey)))
            {
                if (App.mediaLibrary.sqReader.Read()) //should return 0 or 1
                {
                    this.Artist = App.mediaLibrary.GetString("Artist");
                    this.Album = App.mediaLibrary.GetString("Album");
                    this.URL = App.mediaLibrary.GetString("URL");
                    this.Tags = App.mediaLibrary.GetString("Tags");
                    this.Wiki = App.mediaLibrary.GetString("Wiki");
                    this.Lyrics = App.mediaLibrary.GetString("Lyrics");
                    this.Tracks = App.mediaLibrary.GetString("Tracks");
                }
            }
        }

        public void Update()
        {
            // This makes Update an upsert: a count above 0 updates the existing row, otherwise
            // Create inserts one with the current values.
            if (App.mediaLibrary.GetCount(string.Format("SELECT COUNT(*) FROM Wiki WHERE EntityKey = {0}", this.EntityKey)) > 0)
            {
                DBUpdateBuilder dbUpdate = new DBUpdateBuilder("Wiki");
                dbUpdate.AddKey("EntityKey", this.EntityKey.ToString());
                dbUpdate.AddText("Artist", this.Artist);
                dbUpdate.AddText("Album", this.Album);
                dbUpdate.AddText("URL", this.URL);
                dbUpdate.AddText("Tags", this.Tags);
                dbUpdate.AddText("Wiki", this.Wiki);
                dbUpdate.AddText("Lyrics", this.Lyrics);
                dbUpdate.AddText("Tracks", this.Tracks);
                App.mediaLibrary.ExecuteData(dbUpdate.GetQuery(false));
            }
            else
            {
                this.Create(this.EntityKey);
            }
            // Runs after either branch. A non-empty Lyrics sets Entity.HasLyrics to 1 and an empty
            // one sets it to 0, so clearing the lyrics and saving removes the badge the next time
            // the entity is read.
            App.mediaLibrary.ExecuteData("UPDATE Entity SET HasLyrics={1} WHERE EntityKey = {0}".FormatWith(this.EntityKey, this.Lyrics.IsEmpty() ? 0 : 1));
        }

        public void Delete()
        {
            // Removes every Wiki row for this key; the Entity row and its HasLyrics flag are left
            // as they are.
            App.mediaLibrary.ExecuteData("DELETE FROM Wiki WHERE EntityKey = {0}".FormatWith(this.EntityKey));
        }
    }
}
