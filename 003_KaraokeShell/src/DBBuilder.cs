/*
 * Escapes text for SQL literals by doubling each single quote, returning an empty string for empty
 * input.
 */
using System;
using System.Data.SQLite;
using MahApps.Metro.Controls;

namespace KaraokeShell
{
    public class DBBuilder
    {
        public string EscapeSQLData(string rawName)
        {
            if (rawName.IsEmpty()) return "";

            return rawName.Replace("'", "''");
        }
    }
}
