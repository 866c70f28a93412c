/*
 * Runs the built importer as a separate process against a small generated content.rdf.u8 and a
 * fresh SQLite dmoz.db, then checks its exit code, its console text and the rows it left in
 * TmpTopic and TmpExternalPage. Run builds a clean folder per test name, creates the tables from
 * schema.sql, rewrites the program's .config with the chosen SQLBatch and starts dotnet with that
 * folder as working directory. Rows then reopens the same folder's database to read the results
 * back, so it must be called after Run with the same name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DMOZ_Content_Importer.Tests
{
    //Each test starts the built importer as a user does: dotnet DMOZ_Content_Importer.dll, from a folder holding content.rdf.u8 and dmoz.db.
    //The tests share the program's .config file, so they stay in this one class and run one after the other.
    public class ImporterTests
    {
        /// <summary>
        /// Returns stdout followed by stderr as one string, and gives the process exit code through
        /// exitCode.
        /// </summary>
        private static string Run(string name, int batch, string body, out int exitCode)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "runs", name);
            // Removing the old folder keeps rows from a previous run of the same test out of the
            // tables being checked.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            // The body goes between the RDF root's opening and closing tags, with the r: and d:
            // prefixes and the default namespace declared on the root.
            File.WriteAllText(Path.Combine(folder, "content.rdf.u8"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                + "<RDF xmlns:r=\"http://www.w3.org/TR/RDF/\" xmlns:d=\"http://purl.org/dc/elements/1.0/\" xmlns=\"http://dmoz.org/rdf/\">\n"
                + body + "</RDF>\n");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "dmoz.db")))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // schema.sql may hold several statements; SqliteCommand runs each statement in its
                // text in turn.
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
                command.ExecuteNonQuery();
            }

            string program = Path.Combine(AppContext.BaseDirectory, "DMOZ_Content_Importer.dll");
            // Both paths in the config are relative, so they resolve against the working directory
            // set below, which is the test's own folder.
            File.WriteAllText(program + ".config", "<configuration><appSettings>"
                + "<add key=\"DmozContentFilePath\" value=\"content.rdf.u8\" /><add key=\"SQLBatch\" value=\"" + batch + "\" />"
                + "</appSettings><connectionStrings><add name=\"dmozConnectionString\" connectionString=\"Data Source=dmoz.db\" />"
                + "</connectionStrings></configuration>");
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + program + "\"");
            start.WorkingDirectory = folder;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to its end, so a full stderr
                // pipe cannot stall the child while the test waits on stdout.
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output + error.Result;
            }
        }

        //Every row of a table in insertion order, its values joined by |, NULL written as NULL
        private static List<string> Rows(string name, string table)
        {
            List<string> rows = new List<string>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(AppContext.BaseDirectory, "runs", name, "dmoz.db")))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Ordering by rowid gives the order in which the importer inserted the rows.
                command.CommandText = "SELECT * FROM " + table + " ORDER BY rowid";
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string[] values = new string[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                            values[i] = reader.IsDBNull(i) ? "NULL" : reader.GetValue(i).ToString();
                        rows.Add(string.Join("|", values));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The topic with an empty r:id and its link are skipped, and Top/Arts has no links, so
        /// only three rows remain: two for Top/Arts/Movies with catid 3 and one for Top/Games with
        /// catid 4.
        /// </summary>
        [Fact]
        public void EveryLinkOfATopicBecomesATopicRow()
        {
            int exitCode;
            string output = Run("topics", 1000,
                "<Topic r:id=\"\"><catid>1</catid><link r:resource=\"http://skipped.example/\"></link></Topic>\n"
                + "<Topic r:id=\"Top/Arts\"><catid>2</catid></Topic>\n"
                + "<Topic r:id=\"Top/Arts/Movies\"><catid>3</catid>\n"
                + "<link r:resource=\"http://a.example/\"></link>\n<link r:resource=\"http://b.example/\"></link>\n</Topic>\n"
                + "<Topic r:id=\"Top/Games\"><catid>4</catid><link r:resource=\"http://c.example/\"></link></Topic>\n", out exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("Topics so far: 3", output);
            Assert.Equal(new[] { "Top/Arts/Movies|3|http://a.example/", "Top/Arts/Movies|3|http://b.example/", "Top/Games|4|http://c.example/" },
                Rows("topics", "TmpTopic"));
        }

        /// <summary>
        /// The catid comes from the preceding Topic (10, then 20). The second page shows defaults:
        /// an empty description gives NULL, a missing priority or uksite gives 0, and missing ages,
        /// mediadate and type give NULL. The page with an empty about is not stored, so the count
        /// is 2.
        /// </summary>
        [Fact]
        public void EveryExternalPageBecomesARowWithTheCatidOfTheTopicBeforeIt()
        {
            int exitCode;
            string output = Run("pages", 1000,
                "<Topic r:id=\"Top/Arts\"><catid>10</catid><link r:resource=\"http://a.example/\"></link></Topic>\n"
                + "<ExternalPage about=\"http://a.example/\"><d:Title>A</d:Title><d:Description>About A</d:Description>"
                + "<topic>Top/Arts</topic><priority>1</priority><uksite>1</uksite><ages>kid</ages><mediadate>2001</mediadate><type>pdf</type></ExternalPage>\n"
                + "<Topic r:id=\"Top/Games\"><catid>20</catid><link r:resource=\"http://b.example/\"></link></Topic>\n"
                + "<ExternalPage about=\"http://b.example/\"><d:Title>B</d:Title><d:Description></d:Description><topic>Top/Games</topic></ExternalPage>\n"
                + "<ExternalPage about=\"\"><d:Title>Skipped</d:Title><topic>Top/Games</topic></ExternalPage>\n", out exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("ExternalPages so far: 2", output);
            Assert.Equal(new[] { "http://a.example/|A|About A|1|Top/Arts|10|1|kid|2001|pdf", "http://b.example/|B|NULL|0|Top/Games|20|0|NULL|NULL|NULL" },
                Rows("pages", "TmpExternalPage"));
        }

        /// <summary>
        /// With SQLBatch 2, five links and three pages: topics are sent at 2 and 4 while the Topic
        /// is read; pages at 2; at the end the last page is sent (3) before the held fifth topic
        /// (5).
        /// </summary>
        [Fact]
        public void RowsAreSentEverySQLBatchRowsAndOnceMoreAtTheEnd()
        {
            string body = "<Topic r:id=\"Top/Arts\"><catid>2</catid>\n";
            List<string> topics = new List<string>();
            List<string> externalPages = new List<string>();
            for (int i = 1; i <= 5; i++)
            {
                body += "<link r:resource=\"http://" + i + ".example/\"></link>\n";
                topics.Add("Top/Arts|2|http://" + i + ".example/");
            }
            body += "</Topic>\n";
            for (int i = 1; i <= 3; i++)
            {
                body += "<ExternalPage about=\"http://" + i + ".example/\"><topic>Top/Arts</topic></ExternalPage>\n";
                externalPages.Add("http://" + i + ".example/|NULL|NULL|0|Top/Arts|2|0|NULL|NULL|NULL");
            }
            int exitCode;
            string output = Run("batches", 2, body, out exitCode);

            Assert.Equal(0, exitCode);
            // Checked as the whole output, so nothing else may be printed and each line ends with
            // a bare newline.
            Assert.Equal("Topics so far: 2\nTopics so far: 4\nExternalPages so far: 2\nExternalPages so far: 3\nTopics so far: 5\n", output);
            Assert.Equal(topics, Rows("batches", "TmpTopic"));
            Assert.Equal(externalPages, Rows("batches", "TmpExternalPage"));
        }

        /// <summary>
        /// A link where the catid should come first makes the importer fail with a non-zero exit
        /// code and name the element it found instead.
        /// </summary>
        [Fact]
        public void ATopicWithoutCatidFirstStopsTheRun()
        {
            int exitCode;
            string output = Run("nocatid", 1000, "<Topic r:id=\"Top/Arts\"><link r:resource=\"http://a.example/\"></link></Topic>\n", out exitCode);

            Assert.NotEqual(0, exitCode);
            Assert.Contains("there should be a <catid> element, I found a <link> !", output);
        }
    }
}
