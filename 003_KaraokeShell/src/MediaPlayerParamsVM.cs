/*
 * Stores background settings for one media entry in the PlayerParameters table, keyed by
 * EntityKey. Read fills the properties from the row for a given key. Update writes them back by
 * updating an existing row or inserting a new one, and Delete removes the row for the current key.
 */
namespace KaraokeShell
{
    public class MediaPlayerParamsVM : XmlConfigEdit.BindableClass
    {
        // Database fields
        public long EntityKey
        {
            get { return Get<long>("EntityKey"); }
            set { Set(value, "EntityKey"); }
        }

        public int BGMode
        {
            get { return Get<int>("BGMode"); }
            set { Set(value, "BGMode"); }
        }

        public string BGTheme
        {
            get { return Get<string>("BGTheme"); }
            set { Set(value, "BGTheme"); }
        }
        public string BGImage
        {
            get { return Get<string>("BGImage"); }
            set { Set(value, "BGImage"); }
        }
        public string BGVideo
        {
            get { return Get<string>("BGVideo"); }
            set { Set(value, "BGVideo"); }
        }
        public string BGColor
        {
            get { return Get<string>("BGColor"); }
            set { Set(value, "BGColor"); }
        }

        /// <summary>
        /// Sets the key first so the inserted row and this object agree, and returns whatever
        /// InsertData gives for the insert.
        /// </summary>
        public long Create(long entityKey)
        {
            this.EntityKey = entityKey;
            var ib = new DBInsertBuilder("PlayerParameters");
            // The key goes in raw as a number, while the other values, including BGMode, are added
            // as text.
            ib.AddRaw("EntityKey", this.EntityKey.ToString());
            ib.AddText("BGMode", this.BGMode.ToString());
            ib.AddText("BGTheme", this.BGTheme);
            ib.AddText("BGImage", this.BGImage);
            ib.AddText("BGVideo", this.BGVideo);
            ib.AddText("BGColor", this.BGColor);

            return App.mediaLibrary.InsertData(ib.GetQuery());

        }

        /// <summary>
        /// With no row for the key, the properties keep their previous values and only EntityKey
        /// changes.
        /// </summary>
        public void Read(long entityKey, MediaLibrary mediaLibrary)
        {
            this.EntityKey = entityKey;

            // Check for params
            if (mediaLibrary.SelectData("SELECT * FROM PlayerParameters WHERE EntityKey={0}".FormatWith(entityKey)))
            {
                if (mediaLibrary.sqReader.Read())
                {
                    // BGMode is stored as text, so it is read as a string and converted to int.
                    this.BGMode = mediaLibrary.GetString("BGMode").To<int>();
                    this.BGTheme = mediaLibrary.GetString("BGTheme");
                    this.BGImage = mediaLibrary.GetString("BGImage");
                    this.BGVideo = mediaLibrary.GetString("BGVideo");
                    this.BGColor = mediaLibrary.GetString("BGColor");
                }
            }
        }

        public void Update()
        {
            // Counting rows first picks the path: when one or more rows exist for this key an
            // update is run, otherwise Create inserts a new row.
            if (App.mediaLibrary.GetCount("SELECT COUNT(*) FROM PlayerParameters WHERE EntityKey = {0}".FormatWith(this.EntityKey)) > 0)
            {
                var ub = new DBUpdateBuilder("PlayerParameters");
                ub.AddKey("EntityKey", this.EntityKey.ToString());
                ub.AddText("BGMode", this.BGMode.ToString());
                ub.AddText("BGTheme", this.BGTheme);
                ub.AddText("BGImage", this.BGImage);
                ub.AddText("BGVideo", this.BGVideo);
                ub.AddText("BGColor", this.BGColor);

                App.mediaLibrary.ExecuteData(ub.GetQuery(false));
            }
            else
            {
                this.Create(this.EntityKey);
            }
        }

        public void Delete()
        {
            App.mediaLibrary.ExecuteData("DELETE FROM PlayerParameters WHERE EntityKey = {0}".FormatWith(this.EntityKey));
        }

    }
}
