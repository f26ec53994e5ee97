/*
 * Runs the program's Main end to end in a fresh temporary folder per test. Prepare writes a log
 * header, one layout file and a database XML file, and each test then checks the run log named in
 * the header, the PDFs under Pdf and the ID list in Log/PlanoCodeRead.txt. The cases are a clean
 * run, each per-planogram skip or failure, a failing query and an empty header.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MultiDailyCreatePlanoTests
{
    // One class, since each test makes its own temporary folder the current directory.
    public class MultiDailyCreatePlanoTests
    {
        /// <summary>
        /// The new folder becomes the current directory, so the relative paths written here, and
        /// those the run uses, resolve inside it.
        /// </summary>
        static void Prepare(string header, string database)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "Log"));
            Directory.CreateDirectory(Path.Combine(folder, "Layouts"));
            Directory.SetCurrentDirectory(folder);
            File.WriteAllText("Log/LogHeader.txt", header);
            File.WriteAllText("Layouts/Standard.psa", "layout");
            // When the stub reads this file, each child element of Database becomes a row in a
            // table named after that element, so the Planogram rows and the DailyPlanograms query
            // rows sit in one file.
            File.WriteAllText("Database.xml", "<Database>" + database + "</Database>");
        }

        static string Planogram(int id, string name, string layout)
        {
            return "<Planogram><ID>" + id + "</ID><Name>" + name + "</Name><LayoutFileName>" + layout + "</LayoutFileName></Planogram>";
        }

        static string Query(params int[] ids)
        {
            return string.Concat(ids.Select(id => "<DailyPlanograms><ID>" + id + "</ID></DailyPlanograms>"));
        }

        [Fact]
        public void PrintsEachPlanogramAndAppendsItsId()
        {
            // The header names two files, and the log is expected in Run.log, the last of them.
            Prepare("Old.log\nRun.log\n", Planogram(101, "Cereal", "Layouts/Standard.psa") + Planogram(102, "Snacks", "Layouts/Standard.psa") + Query(101, 102));
            // This line stands for an earlier run; it must survive, with the new IDs appended as a
            // line after it.
            File.WriteAllText("Log/PlanoCodeRead.txt", "100,\n");

            MultiDailyCreatePlano.MultiDailyCreatePlano.Main();

            Assert.True(File.Exists("Pdf/Cereal.pdf") && File.Exists("Pdf/Snacks.pdf"));
            string[] log = File.ReadAllLines("Log/Run.log");
            // The four lines are the start line, the PDF directory line, the success line and the
            // end line.
            Assert.Equal(4, log.Length);
            Assert.StartsWith("Start Manual Process Script ", log[0]);
            Assert.Equal(new[] { "PDF directory - Pdf", "Successfully created PDF for :101,102," }, log.Skip(1).Take(2));
            Assert.StartsWith("End Manual Process Script ", log[3]);
            Assert.Equal(new[] { "100,", "101,102," }, File.ReadAllLines("Log/PlanoCodeRead.txt"));
        }

        [Fact]
        public void LogsEachSkipAndErrorAndRecordsEveryOpenedId()
        {
            // 102 has an empty layout, 103 an absolute path, 104 a file that does not exist, 105
            // no Planogram row and 106 a slash in its name, so only 101 yields a PDF.
            Prepare("Run.log", Planogram(101, "Cereal", "Layouts/Standard.psa") + Planogram(102, "Blank", "")
                + Planogram(103, "Drive", "C:\\Layouts\\Standard.psa") + Planogram(104, "Missing", "Layouts/Missing.psa")
                + Planogram(106, "Bad/Name", "Layouts/Standard.psa") + Query(101, 102, 103, 104, 105, 106));

            MultiDailyCreatePlano.MultiDailyCreatePlano.Main();

            string log = File.ReadAllText("Log/Run.log");
            Assert.Contains("Layout field not populated for Planogram 102", log);
            Assert.Contains("Invalid layout path defined for Planogram 103", log);
            Assert.Contains("Layout file not found for Planogram 104", log);
            Assert.Contains("Error opening planogram 105 from the database: ", log);
            Assert.Contains("Error printing Bad/Name.pdf: ", log);
            Assert.Contains("Successfully created PDF for :101," + Environment.NewLine, log);
            Assert.Equal(new[] { "Cereal.pdf" }, Directory.GetFiles("Pdf").Select(Path.GetFileName));
            // 105 is missing because it never opened, while IDs that were skipped or failed to
            // print are still recorded.
            Assert.Equal("101,102,103,104,106,", File.ReadAllText("Log/PlanoCodeRead.txt").Trim());
        }

        [Fact]
        public void LogsAFailedQueryAndStillEndsTheRun()
        {
            // With no DailyPlanograms table, the stub's ExecuteQuery throws.
            Prepare("Run.log", Planogram(101, "Cereal", "Layouts/Standard.psa") + "<OtherQuery><ID>101</ID></OtherQuery>");

            MultiDailyCreatePlano.MultiDailyCreatePlano.Main();

            string[] log = File.ReadAllLines("Log/Run.log");
            Assert.StartsWith("Could not retrieve planograms from the database: ", log[1]);
            Assert.DoesNotContain(log, line => line.StartsWith("PDF directory"));
            Assert.StartsWith("End Manual Process Script ", log.Last());
            // The record is still written, as one empty line with no IDs.
            Assert.Equal(new[] { "" }, File.ReadAllLines("Log/PlanoCodeRead.txt"));
        }

        [Fact]
        public void AnEmptyHeaderFileEndsTheRunBeforeAnyLog()
        {
            Prepare("", Planogram(101, "Cereal", "Layouts/Standard.psa") + Query(101));

            // An empty header names no log, so the run throws before writing one.
            Assert.Throws<InvalidOperationException>(() => MultiDailyCreatePlano.MultiDailyCreatePlano.Main());

            Assert.Equal(new[] { "LogHeader.txt" }, Directory.GetFiles("Log").Select(Path.GetFileName));
        }
    }
}
