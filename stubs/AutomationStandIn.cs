// A plain stand-in for the host application's automation library: only the members that
// src/MultiDailyCreatePlano.cs calls. Its database is one DataSet XML file named by the
// DatabaseFile setting; its printer writes a one-page PDF naming the planogram and the layout.
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace JDA.Intactix.Automation
{
    public abstract class Script
    {
        public abstract void Run(bool isSilentMode = true);
    }

    public enum SpaceSelection { All }

    public class Planogram
    {
        public string Name { get; set; }
        public string LayoutFileName { get; set; }
    }

    public static class Database
    {
        internal static DataSet Selected;

        // Every table but Planogram is a named query; its rows are the query's result.
        public static DataTable ExecuteQuery(string queryName)
        {
            if (Selected == null) throw new InvalidOperationException("No database is selected");
            if (queryName == "Planogram" || !Selected.Tables.Contains(queryName))
                throw new ArgumentException("The database holds no query named " + queryName);
            return Selected.Tables[queryName].Copy();
        }
    }

    public class SpacePlanning : IDisposable
    {
        public SpacePlanning(bool cleanUntidySpaces, bool verifyAllocations, bool verifyChecks, bool silentMode) { }

        public Planogram ActivePlanogram { get; private set; }

        // The stand-in has no window, so there is nothing to hide.
        public void HideApplication() { }

        public void SelectDatabase()
        {
            DataSet database = new DataSet();
            database.ReadXml(ConfigurationManager.AppSettings["DatabaseFile"]);
            Database.Selected = database;
        }

        public void OpenPlanogramFromDatabase(int id)
        {
            DataRow row = Database.Selected.Tables["Planogram"].Rows.Cast<DataRow>()
                .FirstOrDefault(r => r["ID"].ToString() == id.ToString());
            if (row == null) throw new ArgumentException("No planogram with ID " + id);
            ActivePlanogram = new Planogram { Name = row["Name"].ToString(), LayoutFileName = row["LayoutFileName"].ToString() };
        }

        public void CloseProjectFile()
        {
            ActivePlanogram = null;
        }

        public void PrintUsingLayout(string layoutFile, SpaceSelection selection, string printerName, string outputFile)
        {
            string text = ("Planogram " + ActivePlanogram.Name + " printed using layout " + layoutFile)
                .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string content = "BT /F1 12 Tf 50 780 Td (" + text + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xrefOffset = pdf.Length;
            pdf.Append(xref).Append("trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n" + xrefOffset + "\n%%EOF\n");
            File.WriteAllBytes(outputFile, Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString()));
        }

        // Closes the database.
        public void Dispose()
        {
            Database.Selected = null;
        }
    }
}
