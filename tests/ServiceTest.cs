using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using AldeFen.Helper;
using Dapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AldeFen.Tests
{
    /// <summary>
    /// Each test starts from App.config's settings (database attendance_test on the SQL Server
    /// stand-in) and an empty "out" folder, and puts in the rows it needs.
    /// </summary>
    public abstract class ServiceTest
    {
        // Mono's ConfigurationManager keeps the configuration it read first, and RefreshSection
        // does nothing: settings are changed in that copy, and dropping it rereads App.config.
        private static readonly object ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private static readonly FieldInfo Cached = ConfigSystem.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance);

        protected ServiceTest()
        {
            Cached.SetValue(ConfigSystem, null);
            if (Directory.Exists("out"))
                Directory.Delete("out", true);
            Directory.CreateDirectory("out");
        }

        protected static void Set(string key, string value)
        {
            _ = ConfigurationManager.AppSettings;
            var settings = ((Configuration)Cached.GetValue(ConfigSystem)).AppSettings.Settings;
            settings.Remove(key);
            if (value != null)
                settings.Add(key, value);
        }

        protected static string OvertimeCsv(DateTime day) => $"out/EmpOverTime_{day:yyyyMMdd}.csv";

        /// <summary>
        /// Three employees on an 8-hour shift attended on day, in the TimeAttend table of
        /// tableMonth: 101 for 9.5 hours with 1.5 overtime, 102 for 7 hours, 103 with one punch.
        /// Only 101 has salary bands.
        /// </summary>
        protected static void Seed(string startPeriod, DateTime day, DateTime tableMonth)
        {
            var date = day.ToString("yyyy-MM-dd");
            var employees = new[]
            {
                new { Code = 1, Id = "101", First = "Sami", Last = "Haddad", Hired = "2019-03-01", Dept = "FO", Job = "Clerk", Total = 9000.0, Basic = 6000.0, Minutes = 570.0, Over = 90.0, Out = "17:30", Day = date },
                new { Code = 2, Id = "102", First = "Lina", Last = "Khoury", Hired = "2020-07-15", Dept = "HK", Job = "Attendant", Total = 7200.0, Basic = 4800.0, Minutes = 420.0, Over = 0.0, Out = "15:00", Day = date },
                new { Code = 3, Id = "103", First = "Omar", Last = "Nasser", Hired = "2021-01-10", Dept = "FB", Job = "Waiter", Total = 6000.0, Basic = 4500.0, Minutes = 240.0, Over = 0.0, Out = (string)null, Day = date },
            };
            AppConfiguration.SetConnectionString();
            using (var connection = new SqlConnection(AppConfiguration.AppConnection))
            {
                connection.Execute($"DELETE FROM MainParameters; DELETE FROM Employees; DELETE FROM IFWDEmployees; DELETE FROM ShiftsTypes; DELETE FROM Salary_Details;"
                    + $" DROP TABLE IF EXISTS TimeAttend{day:yyyyMM}, TimeAttend{day.AddMonths(1):yyyyMM}; CREATE TABLE TimeAttend{tableMonth:yyyyMM} (LIKE TimeAttend)");
                if (startPeriod != null)
                    connection.Execute("INSERT INTO MainParameters VALUES ('Start Period Transaction', @startPeriod)", new { startPeriod });
                connection.Execute("INSERT INTO Employees VALUES (@Code, @Id, @Hired, @Dept, @Job, 8, @Total, @Basic)", employees);
                connection.Execute("INSERT INTO IFWDEmployees VALUES (@Id, @First, @Last)", employees);
                connection.Execute($"INSERT INTO TimeAttend{tableMonth:yyyyMM} VALUES (@Code, @Day, 1, @Minutes, @Over, '08:00', @Out, 0)", employees);
                connection.Execute("INSERT INTO ShiftsTypes VALUES (1, 8, '08:00', '16:00')");
                connection.Execute("INSERT INTO Salary_Details VALUES (1, @Band, @Amount)", new[] { new { Band = "B01", Amount = 6000.0 }, new { Band = "B02", Amount = 1500.0 }, new { Band = "B03", Amount = 900.0 } });
            }
        }
    }
}
