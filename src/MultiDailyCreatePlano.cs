/*
 * Turns planogram records into PDF files and keeps a text log of each run. Run reads directory,
 * file and query names from the configuration file and finds this run's log file from the last
 * line of a header file. It then opens a space-planning session and runs a named database query
 * for planogram ids. Each id is opened, its layout path is checked, and it is printed to a PDF.
 * Every id that opened is appended as one comma-separated line to a processed-ids file.
 */
using System;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Data;
using System.Threading;

using JDA.Intactix.Automation;

namespace MultiDailyCreatePlano
{
    [Serializable]
    public class MultiDailyCreatePlano : JDA.Intactix.Automation.Script
    {
        public static void Main()
        {
            // This is set before ConfigurationManager is first used, so every AppSettings lookup
            // below reads from this file.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", "PdfBatchExecutables.config");
            MultiDailyCreatePlano script = new MultiDailyCreatePlano();
            script.Run();
        }
        
        public override void Run(bool isSilentMode = true)
        {
            // A missing key makes the indexer return null, and ToString then throws before any
            // directory or log work.
            string MultiDailyCreatePlano_PdfDirectory = ConfigurationManager.AppSettings["MultiDailyCreatePlano_PdfDirectory"].ToString();
            string MultiDailyCreatePlano_LogDirectory = ConfigurationManager.AppSettings["MultiDailyCreatePlano_LogDirectory"].ToString();
            string MultiDailyCreatePlano_LogHeaderFileName = ConfigurationManager.AppSettings["MultiDailyCreatePlano_LogHeaderFileName"].ToString();

            // If these directories don't exist, create them
            if (!Directory.Exists(MultiDailyCreatePlano_PdfDirectory))
            {
                Directory.CreateDirectory(MultiDailyCreatePlano_PdfDirectory);
            }

            if (!Directory.Exists(MultiDailyCreatePlano_LogDirectory))
            {
                Directory.CreateDirectory(MultiDailyCreatePlano_LogDirectory);
            }

            string LastLogHeaderFile;
            try
            {
                // The header file's last line holds the name of the log file for this run. If the
                // file is missing or empty (Last throws on no lines), the exception escapes and
                // nothing is logged.
                LastLogHeaderFile = File.ReadLines(MultiDailyCreatePlano_LogDirectory + "\\" + MultiDailyCreatePlano_LogHeaderFileName).Last(); //Full path
            }
            catch
            {
                throw;
            }

            string logPath = MultiDailyCreatePlano_LogDirectory + "\\" + LastLogHeaderFile;
            string inlineQueryResult = "";
            string printedPlanogramIds = "";
            int counter = 0;
 
            File.AppendAllLines(logPath, new String[] { "Start Manual Process Script " + DateTime.Now.ToString("M/dd/yyyy h:mm:ss tt") }); 

            // Disposing the session at the end of the using block closes it even when an exception
            // leaves the loop.
            using (SpacePlanning spacePlanning = new SpacePlanning(cleanUntidySpaces: false, verifyAllocations: false, verifyChecks: false, silentMode: false))
            {
                spacePlanning.HideApplication();
                // Use the default of the configuration file
                spacePlanning.SelectDatabase();

                // If the query throws, the empty table stays in place, so the loop is skipped but
                // the end line and the processed-file append still run.
                DataTable planogramData = new DataTable();
                try
                {
                    string MultiDailyCreatePlano_QueryName = ConfigurationManager.AppSettings["MultiDailyCreatePlano_QueryName"].ToString();
                    planogramData = Database.ExecuteQuery(MultiDailyCreatePlano_QueryName);
                }
                catch (Exception dbLoadException)
                {
                    File.AppendAllLines(logPath, new string[] { "Could not retrieve planograms from the database: " + dbLoadException.ToString() });
                }

                spacePlanning.HideApplication();

                if (planogramData != null && planogramData.Rows.Count > 0)
                {

                    File.AppendAllLines(logPath, new string[] { "PDF directory - " + MultiDailyCreatePlano_PdfDirectory });
                    foreach (DataRow row in planogramData.Rows)
                    {
                        // Only the first column is used as the id. A value that is not an integer
                        // throws FormatException outside any catch, which ends the run without the
                        // end log line.
                        int planogramId = int.Parse(row.ItemArray.ElementAt(0).ToString());
                        // Open the planogram

                        try
                        {
                            spacePlanning.OpenPlanogramFromDatabase(planogramId);
                        }
                        catch (Exception planogramIdLoadException)
                        {
                            File.AppendAllLines(logPath, new string[] { "Error opening planogram " + planogramId + " from the database: " + planogramIdLoadException.ToString() });
                            // A failed open still closes the project file. Continue then skips the
                            // id, so it is not recorded in the processed line.
                            spacePlanning.CloseProjectFile();
                            continue;
                        }
                        spacePlanning.HideApplication();

                        // Get the layout data
                        string layoutPath = spacePlanning.ActivePlanogram.LayoutFileName;

                        // If the layout value is blank, then do not continue with process
                        if (String.IsNullOrWhiteSpace(layoutPath))
                        {
                            File.AppendAllLines(logPath, new string[] { "Layout field not populated for Planogram " + planogramId });
                        }
                        else if (layoutPath.Contains(":\\"))
                        {
                            File.AppendAllLines(logPath, new string[] { "Invalid layout path defined for Planogram " + planogramId });
                        }
                        else if (!File.Exists(layoutPath))
                        {
                            File.AppendAllLines(logPath, new string[] { "Layout file not found for Planogram " + planogramId });
                        }
                        else
                        {
                            string plnName = spacePlanning.ActivePlanogram.Name;
                            // The PDF is named after the planogram's name, not its id.
                            string pdfPath = MultiDailyCreatePlano_PdfDirectory + "\\" + plnName + ".pdf";

                            // The pause before each print comes from SleepTimeInMilliseconds. If
                            // that key is absent, Int32.Parse receives null and throws.
                            Thread.Sleep(Int32.Parse(ConfigurationManager.AppSettings["SleepTimeInMilliseconds"]));
                            try
                            {
                                spacePlanning.PrintUsingLayout(layoutPath, SpaceSelection.All, "JDA PDF Writer", pdfPath);
                                // Ids build up with a trailing comma, so printing ids 5 and 7
                                // gives "5,7,".
                                printedPlanogramIds = printedPlanogramIds + planogramId.ToString() + ",";
                                counter++;
                            }
                            catch (Exception printingException)
                            {
                                File.AppendAllLines(logPath, new string[] { "Error printing " + plnName + ".pdf: " + printingException.ToString() });
                            }
                        }

                        // This records every opened planogram, whether it was printed, failed
                        // validation, or failed to print.
                        inlineQueryResult = inlineQueryResult + planogramId.ToString() + ",";

                        spacePlanning.CloseProjectFile();
                    }

                    // The success line is written only when at least one print call returned
                    // without throwing.
                    if (counter > 0)
                    {
                        File.AppendAllLines(logPath, new string[] { "Successfully created PDF for :" + printedPlanogramIds});
                    }
                }
            }
            File.AppendAllLines(logPath, new String[] { "End Manual Process Script " + DateTime.Now.ToString("M/dd/yyyy h:mm:ss tt") });

            // Insert query result to the "Plano Code Read" file
            string MultiDailyCreatePlano_ProcessedFileName = ConfigurationManager.AppSettings["MultiDailyCreatePlano_ProcessedFileName"].ToString();
            string codeReadPath = MultiDailyCreatePlano_LogDirectory + "\\" + MultiDailyCreatePlano_ProcessedFileName;

            // Each run adds exactly one line. If no planogram opened, that line is empty.
            File.AppendAllLines(codeReadPath, new string[] { inlineQueryResult });
        }
    }
}
