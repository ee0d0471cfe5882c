/*
 * Builds UPDATE statements from SET pairs and WHERE key conditions, and reads configuration flags
 * that decide whether scoring, announcing, picture and name requests and remote admin are enabled.
 * Add calls build up in call order, and GetQuery formats whatever has been gathered so far without
 * clearing it, so it can be called more than once.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace KaraokeShell
{
	public class DBUpdateBuilder : DBBuilder
	{
		string tableName = string.Empty;
		string updateQuery = string.Empty;

		StringBuilder valuePair = new StringBuilder();
		StringBuilder wherePart = new StringBuilder();

		string fieldDelimiter = string.Empty;
		string whereDelimiter = string.Empty;

		public DBUpdateBuilder(string tableName)
		{
			this.tableName = tableName;
		}

		public void AddRaw(string fieldName, string fieldData)
		{
			// Each pair is prefixed by the delimiter and a space, so the first reads " a=1" and
			// later ones ",  b=2".
			valuePair.AppendFormat("{0} {1}={2}", fieldDelimiter, fieldName, fieldData);
			fieldDelimiter = ", ";
		}

		public void AddText(string fieldName, string fieldData)
		{
			valuePair.AppendFormat("{0} {1}='{2}'", fieldDelimiter, fieldName, EscapeSQLData(fieldData));
			fieldDelimiter = ", ";
		}

		public void AddKey(string fieldName, string fieldData)
		{
			// Key values are inserted without quotes or escaping, and conditions are joined with
			// AND, e.g. " id=3 AND  seq=1".
			wherePart.AppendFormat("{0} {1}={2}", whereDelimiter, fieldName, fieldData);
			whereDelimiter = " AND ";
		}

		public string GetQuery(bool updateAll = false)
		{
			// With updateAll the WHERE clause becomes 1=1 and any added keys are ignored. Without
			// it and with no keys, nothing follows WHERE.
			updateQuery = "UPDATE {0} SET {1} WHERE {2} ".FormatWith(tableName, valuePair, updateAll ? "1=1" : wherePart.ToString());
			return updateQuery;
		}
	}

	public static class IsCheck
	{
		//설정 로드
		public static bool ScoringAllowed()
		{
			// The value is upper-cased, so matching ignores case. Any value other than RANDOM or
			// VOTE, including the default None, gives false.
			string scoringMethod = App.config.GetConfig("/Configuration/Scoring/ScoringMethod", "None");
			scoringMethod = scoringMethod.ToUpper();

			switch (scoringMethod)
			{
				case "NONE": break;
				case "RANDOM": return true;
				case "VOTE": return App.config.voteAllowed; //인터넷 투표 사용에 설정된 경우만
			}
			return false;
		}

		public static bool AnnounceAllowed()
		{
			// Each of these checks needs both the cached flag and a positive integer setting at
			// its path.
			return App.config.queueAnounceAllowed && App.config.GetConfigInt("/Configuration/Announcing/Announce") > 0;
		}

		public static bool PictureRequestAllowed()
		{
			return App.config.queueRequestPictureAllowed && App.config.GetConfigInt("Configuration/Queue/RequestPicture") > 0;
		}

		public static bool NameRequestAllowed()
		{
			return App.config.queueRequestNameAllowed && App.config.GetConfigInt("Configuration/Queue/RequestName") > 0;
		}

		public static bool AdminRemoteAllowed()
		{
			return App.config.adminRemote;
		}
	}
}
