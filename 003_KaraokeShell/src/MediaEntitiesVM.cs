/*
 * Fills a bindable list with one page of media entities. BuildCollection takes the node's base
 * SELECT and narrows it by the node's filter if there is one. It counts the matches once per node,
 * then appends a LIMIT for the current page and turns each reader row into a MediaEntityVM.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;

namespace KaraokeShell
{
    public class MediaEntitiesVM : ObservableCollection<MediaEntityVM>
    {
        public MediaEntityVM SelectedEntity = new MediaEntityVM();
        public MediaEntitiesVM()
        {
        }

        public void BuildCollection(NodeData nodeData, string lastQuery)
        {
            try
            {
                this.Clear();
                string query = lastQuery;
                // inject filter to the query, both name and description fields
                if (!nodeData.Filter.IsEmpty())
                {
                    // Every "WHERE" gets the filter put in front of it, and single quotes are
                    // doubled, so the filter O'Neil becomes Name like '%O''Neil%'.
                    query = query.Replace("WHERE", " WHERE (Name like '%{0}%' OR Description like '%{0}%') AND ".FormatWith(nodeData.Filter.Replace("'", "''")));
                }

                if (nodeData.EntitiesLoaded == false)
                {
                    // Save entity count for future browsing and do not expire cache, no need to take another count until entities are fetched
                    nodeData.LastQuery = lastQuery;
                    nodeData.EntitiesLoaded = true;
                    nodeData.CurrentPos = 0;
                    // Every '*' is replaced, so the count runs over the same filtered rows as the
                    // page query.
                    string entityCountQuery = query.Replace("*", "COUNT(*)");
                    nodeData.TotalCount = App.mediaLibrary.GetCount(entityCountQuery);
                }
                
                // limit next command to the display count
                query += " LIMIT {0}, {1}".FormatWith(nodeData.CurrentPos, nodeData.DisplayCount);

                if (App.mediaLibrary.SelectData(query))
                {
                    while (App.mediaLibrary.sqReader.Read())
                    {
                        MediaEntityVM mediaEntity = new MediaEntityVM();
                        mediaEntity.Read();
                        this.Add(mediaEntity);
                    }
                }
            }
            catch (Exception ex)
            {
                App.logWriter.LogException("Build media list failed!", ex);
            }
        }

    }
}
