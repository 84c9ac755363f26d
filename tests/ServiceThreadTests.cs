/*
 * Checks ServiceThread and ExportReportHelper: the report export and its rewrite into a six-column
 * CSV, which lines that rewrite keeps by field count, how WorkingInHour gates the current hour,
 * and that OnStart leaves both CSVs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AldeFen.Helper;
using Xunit;

namespace AldeFen.Tests
{
    public class ServiceThreadTests : ServiceTest
    {
        private const string ReportHeader = "Employee Code,Employee Name,Department,Date,Time In,Time Out";

        private class StartedService : ServiceThread
        {
            /// <summary>
            /// Creating one calls OnStart from the subclass constructor.
            /// </summary>
            public StartedService() => OnStart(null);
        }

        private static string ReportCsv => $"out/{DateTime.Today:yyyy-MM-dd}.csv";

        [Fact]
        public void ExportReport_LeavesTheSixColumnCsv()
        {
            ExportReportHelper.ExportReport(ReportCsv);
            ExportReportHelper.RegenerateExportedFile(ReportCsv);

            // No Seed runs here, so these rows and their fixed date do not come from seeded
            // attendance.
            Assert.Equal(new[] { ReportHeader, "101,Sami Haddad,FO,13/12/2026,07:55,17:30", "102,Lina Khoury,HK,13/12/2026,08:00,16:00" }, File.ReadAllLines(ReportCsv));
        }

        [Theory]
        [InlineData(32, "a10,a11,a12,a13,a14,a15|a16,a17,a18,a19,a20,a21|c16,c17,c18,c19,c20,c21")]
        [InlineData(31, "c16,c17,c18,c19,c20,c21")]
        public void RegenerateExportedFile_KeepsRowsOf32FieldsWithTheFirstLinesHeader(int firstLineFields, string expected)
        {
            // The second line is one field short; the third has one more than needed.
            string Line(string name, int fields) => string.Join(",", Enumerable.Range(0, fields).Select(i => $"\"{name}{i}\""));
            File.WriteAllLines(ReportCsv, new[] { Line("a", firstLineFields), Line("b", 31), Line("c", 33) });

            // With 32 fields, the first line gives its fields 10–15 and 16–21 as two unquoted
            // lines. The 31-field line is dropped and the 33-field one gives fields 16–21. With 31
            // fields, the first line gives nothing.
            ExportReportHelper.RegenerateExportedFile(ReportCsv);

            Assert.Equal(expected.Split('|'), File.ReadAllLines(ReportCsv));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("{0}", true)]
        [InlineData("{1}", false)]
        [InlineData("x,{0}", false)]
        public void ValidWorkingHour_AllowsOnlyTheListedHours(string workingInHour, bool expected)
        {
            // {1} is the next hour, wrapping 23 to 0. "x,{0}" lists the current hour yet must
            // fail, and null removes the key, which must allow it.
            Set("WorkingInHour", workingInHour == null ? null : string.Format(workingInHour, DateTime.Now.Hour, (DateTime.Now.Hour + 1) % 24));

            Assert.Equal(expected, new ServiceThread().ValidWorkingHour);
        }

        [Fact]
        public void OnStart_RunsBothExports()
        {
            Seed(null, DateTime.Today, DateTime.Today);

            new StartedService();

            // Polls every 100 ms for up to 30 seconds until both files exist and the report starts
            // with its header.
            for (int i = 0; i < 300 && !(File.Exists(OvertimeCsv(DateTime.Today)) && File.Exists(ReportCsv) && File.ReadLines(ReportCsv).First() == ReportHeader); i++)
                Thread.Sleep(100);
            Assert.Equal(4, File.ReadAllLines(OvertimeCsv(DateTime.Today)).Length);
            Assert.Equal(3, File.ReadAllLines(ReportCsv).Length);
        }
    }
}
