/*
 * Buffers Topic and ExternalPage records in memory and bulk-loads them into SQL Server. Each Add
 * method appends to its own list, and once that list reaches the configured batch count the
 * matching flush copies it into a DataTable, writes it to TmpTopic or TmpExternalPage, updates a
 * running total and starts a new list. FlushData must run once after the last Add, or the final
 * partial batches never reach the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace DMOZ_Content_Importer
{
    public class ContentHelper
    {

        //This class is just an in-memory class to with 2 main roles: Keep the list of items to be sent to the server, Send these list when the list reaches a size than do 1 batchcopy of the rows found.
        private List<Topic> Topics;
        private List<ExternalPage> ExternalPages;
        private string connString;
        /// <summary>
        /// Flush threshold shared by both lists, read once in the constructor.
        /// </summary>
        private int batch;
        private int TopicsFlushed;
        private int ExternalPagesFlushed;

        public ContentHelper()
        {
            this.Topics = new List<Topic>();
            this.ExternalPages = new List<ExternalPage>();
            // Convert.ToInt32 turns a missing setting into 0, and with a threshold of 0 or below
            // the Count check is true after every Add, so each item is flushed alone.
            this.batch = Convert.ToInt32(ConfigurationManager.AppSettings["SQLBatch"]);
            this.connString = ConfigurationManager.ConnectionStrings["dmozConnectionString"].ConnectionString;
            TopicsFlushed = 0;
            ExternalPagesFlushed = 0;
        }


        public void AddTopic(Topic t)
        {
            this.Topics.Add(t);
            // Example: with SQLBatch set to 500, the 500th AddTopic flushes 500 rows and leaves an
            // empty list, so the next flush comes at the 1000th.
            if (this.Topics.Count >= this.batch)
                this.FlushTopics();
        }

        private void FlushTopics()
        {
            // Columns get the default string type; their names only matter for filling rows,
            // because the copy below maps by position.
            DataTable data = new DataTable();
            data.Columns.Add(new DataColumn("id"));
            data.Columns.Add(new DataColumn("catid"));
            data.Columns.Add(new DataColumn("resource"));

            DataRow row;

            foreach (Topic item in this.Topics)
            {
                row = data.NewRow();
                row["id"] = item.id;
                row["catid"] = item.catid;
                row["resource"] = item.resource;
                data.Rows.Add(row);
            }

            using (SqlConnection connection = new SqlConnection(this.connString))
            {
                connection.Open();
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                {
                    // Ordinal mappings pair source column i with destination column i, so
                    // TmpTopic's columns must follow the order the DataTable columns were added
                    // in.
                    bulkCopy.ColumnMappings.Add(0, 0);
                    bulkCopy.ColumnMappings.Add(1, 1);
                    bulkCopy.ColumnMappings.Add(2, 2);
                    bulkCopy.DestinationTableName = "TmpTopic";
                    // The timeout is in seconds, so one batch may run up to ten minutes before the
                    // copy fails.
                    bulkCopy.BulkCopyTimeout = 600;
                    bulkCopy.WriteToServer(data);
                }
            }
            // Counting and resetting happen only after WriteToServer returns; if the copy throws,
            // the buffered items and the total stay as they were.
            TopicsFlushed += this.Topics.Count;
            Console.WriteLine("Topics so far: " + TopicsFlushed);
            this.Topics = new List<Topic>();
        }

        public void AddExternalPage(ExternalPage e)
        {
            this.ExternalPages.Add(e);
            if (this.ExternalPages.Count >= this.batch)
                this.FlushExternalPages();
        }

        private void FlushExternalPages()
        {
            DataTable data = new DataTable();
            data.Columns.Add(new DataColumn("about"));
            data.Columns.Add(new DataColumn("title"));
            data.Columns.Add(new DataColumn("description"));
            data.Columns.Add(new DataColumn("priority"));
            data.Columns.Add(new DataColumn("topic"));
            data.Columns.Add(new DataColumn("catId"));
            data.Columns.Add(new DataColumn("uksite"));
            data.Columns.Add(new DataColumn("ages"));
            data.Columns.Add(new DataColumn("mediadate"));
            data.Columns.Add(new DataColumn("type"));

            DataRow row;

            foreach (ExternalPage item in this.ExternalPages)
            {
                row = data.NewRow();
                row["about"] = item.about;
                row["title"] = item.Title;
                row["description"] = item.Description;
                row["priority"] = item.priority;
                row["topic"] = item.topic;
                row["catId"] = item.catId;
                row["uksite"] = item.uksite;
                row["ages"] = item.ages;
                row["mediadate"] = item.mediadate;
                row["type"] = item.type;
                data.Rows.Add(row);
            }

            using (SqlConnection connection = new SqlConnection(this.connString))
            {
                connection.Open();
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                {
                    bulkCopy.ColumnMappings.Add(0, 0);
                    bulkCopy.ColumnMappings.Add(1, 1);
                    bulkCopy.ColumnMappings.Add(2, 2);
                    bulkCopy.ColumnMappings.Add(3, 3);
                    bulkCopy.ColumnMappings.Add(4, 4);
                    bulkCopy.ColumnMappings.Add(5, 5);
                    bulkCopy.ColumnMappings.Add(6, 6);
                    bulkCopy.ColumnMappings.Add(7, 7);
                    bulkCopy.ColumnMappings.Add(8, 8);
                    bulkCopy.ColumnMappings.Add(9, 9);
                    bulkCopy.DestinationTableName = "TmpExternalPage";
                    bulkCopy.BulkCopyTimeout = 600;
                    bulkCopy.WriteToServer(data);
                }
            }
            ExternalPagesFlushed += this.ExternalPages.Count;
            Console.WriteLine("ExternalPages so far: " + ExternalPagesFlushed);
            this.ExternalPages = new List<ExternalPage>();
        }

        /// <summary>
        /// Flushes both lists whatever their size; an empty list still opens a connection, copies
        /// zero rows and prints an unchanged total.
        /// </summary>
        public void FlushData()
        {
            this.FlushExternalPages();
            this.FlushTopics();
        }

    }
}
