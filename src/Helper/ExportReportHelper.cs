/*
 * Exports a Crystal Reports report of today's attendance to a CSV file, then rewrites that file in
 * place. ExportReport tests the database login and loads the report through ConfigureReport and
 * SetDatabaseLogon. It then exports the report as character-separated values.
 * RegenerateExportedFile keeps only a slice of fields from each line.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AldeFen.Helper
{
    public static class ExportReportHelper
    {
        public static void ExportReport(string fileName)
        {
            // Tests the configured database login before the report is loaded, and throws if the
            // test fails.
            AppConfiguration.SetConnectionString();

            var reportDocument = ConfigureReport();
            try
            {
                reportDocument.ExportToDisk(ExportFormatType.CharacterSeparatedValues, fileName);
            }
            finally
            {
                // Close and Dispose run even when the export throws, releasing the loaded report.
                reportDocument.Close();
                reportDocument.Dispose();
            }
        }

        /// <summary>
        /// All lines are read into memory and the reader is closed first, because the same file is
        /// then overwritten.
        /// </summary>
        public static void RegenerateExportedFile(string fileName)
        {
            var fileContent = new StreamReader(fileName, Encoding.UTF8);

            var exportedLines = new List<string>();

            while (!fileContent.EndOfStream)
            {
                exportedLines.Add(fileContent.ReadLine());
            }
            
            fileContent.Close();
            fileContent.Dispose();

            var writer = new StreamWriter(fileName, false, Encoding.UTF8);

            for (int i = 0; i < exportedLines.Count; i++)
            {
                // Fields are counted by a plain comma split that ignores quoting.
                var splittedLine = exportedLines[i].Split(new[] {','});

                // Lines with fewer than 32 fields are dropped from the output.
                if (splittedLine.Length < 32) continue;

                // If the first line is kept, its fields 10 to 15 are written as a header row. Its
                // fields 16 to 21 then follow as data, as on every kept line, with double quotes
                // removed.
                if (i == 0)
                    writer.WriteLine(string.Join(",", splittedLine.Skip(10).Take(6).Select(x => x.Replace("\"", ""))));

                writer.WriteLine(string.Join(",", splittedLine.Skip(16).Take(6).Select(x => x.Replace("\"", ""))));
            }

            writer.Close();
            writer.Dispose();
        }

        /// <summary>
        /// Loads the report from Report1904FilePath and points every table at the configured
        /// database. The filter keeps today's attendance for active employees with a code above 0
        /// and type 0 who are not flagged OutofattendanceMachine.
        /// </summary>
        public static ReportDocument ConfigureReport()
        {
            ReportDocument reportDocument = new ReportDocument();
            var year = DateTime.Today.Year;
            var month = DateTime.Today.Month;
            var day = DateTime.Today.Day;

            reportDocument.Load(AppConfiguration.Report1904FilePath);
            
            var connectionInfo = new ConnectionInfo
            {
                ServerName = AppConfiguration.ServerName,
                DatabaseName = AppConfiguration.DatabaseName,
                UserID = AppConfiguration.UserId,
                Password = AppConfiguration.Password,
                AllowCustomConnection = true
            };
            SetDatabaseLogon(connectionInfo, reportDocument);

            // Doubled braces in the interpolated string produce Crystal field braces. The date
            // range starts and ends on the day the report is configured.
            reportDocument.RecordSelectionFormula = $" (   (   (   (  {{Employees.EmployeeCode}} > 0  AND  {{TimeAttend.Date}} in Date({year}, {month}, {day}) to Date({year}, {month}, {day})  )   AND  {{Employees.Active}} = 1  )   AND  not ({{Employees.OutofattendanceMachine}})  )   AND  {{Employees.EmployeeType}} = 0  ) ";
          
            return reportDocument;
        }

        /// <summary>
        /// Applies the same login to each table of the main report and of each direct subreport.
        /// </summary>
        public static void SetDatabaseLogon(ConnectionInfo connectionInfo, ReportDocument reportDocument)
        {
            foreach (Table table in reportDocument.Database.Tables)
            {
                TableLogOnInfo logOnInfo = table.LogOnInfo;
                logOnInfo.ConnectionInfo = connectionInfo;
                table.ApplyLogOnInfo(logOnInfo);
            }

            foreach (ReportDocument rd in reportDocument.Subreports)
            {
                foreach (Table table in rd.Database.Tables)
                {
                    TableLogOnInfo logonInfo = table.LogOnInfo;
                    logonInfo.ConnectionInfo = connectionInfo;
                    table.ApplyLogOnInfo(logonInfo);
                }
            }
        }
    }
}
