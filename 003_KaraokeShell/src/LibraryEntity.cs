/*
 * Mutable data record for one library item: its own key, a parent key, a type code, text fields
 * that default to empty, and a childLoaded flag.
 */
using System;

namespace KaraokeShell
{
    public class LibraryEntity
    {
        public long entityKey = 0;
        public long parentKey = 0;
        public int entityType = 0;
        public String Name = String.Empty;
        public String NameTL = String.Empty;
        public String Description = String.Empty;
        public String DescriptionTL = String.Empty;
        public String Address = String.Empty;
        public String mediaType = String.Empty;
        public String LibraryPath = String.Empty;
        public bool childLoaded = false;
    }
}
