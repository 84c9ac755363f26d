/*
 * Runs GetEmployeeInfo on rows put in by Seed and checks the dated overtime CSV it writes: its
 * header and values, how HourlyRateBy picks the hourly rate, and which month's TimeAttend table is
 * read as Start Period Transaction changes. It also checks that connection failures give an empty
 * result, no CSV and entries in the day's error file.
 */
using System;
using System.IO;
using System.Linq;
using AldeFen.BLL;
using AldeFen.Helper;
using Xunit;

namespace AldeFen.Tests
{
    public class OvertimeCsvTests : ServiceTest
    {
        [Fact]
        public void GetEmployeeInfo_WritesTheDaysAttendanceToTheCsv()
        {
            var today = DateTime.Today;
            Seed(null, today, today);

            var results = new EmployeeInfoRepository().GetEmployeeInfo();

            Assert.Equal(3, results.Count);
            // The rows are sorted before comparing, so the order in which the CSV lists employees
            // is not checked.
            var lines = File.ReadAllLines(OvertimeCsv(today));
            Assert.Equal("Property ID,Employee ID,First Name,Last Name,Hire Date,Date,Worked Department,Worked Job/Position,Hourly Rate,Regular Hours,Regular Pay,Overtime Hours,Overtime Pay,Total Hours,Total Pay", lines[0]);
            // 101's regular hours are capped at the 8-hour shift and overtime is paid at the hourly
            // rate; 103's single punch zeroes the row.
            Assert.Equal(new[]
            {
                $"1904,101,Sami,Haddad,01/03/2019,{today:dd/MM/yyyy},FO,Clerk,37.5,8,300,1.5,56.25,9.5,356.25",
                $"1904,102,Lina,Khoury,15/07/2020,{today:dd/MM/yyyy},HK,Attendant,30,7,240,0,0,7,240",
                $"1904,103,Omar,Nasser,10/01/2021,{today:dd/MM/yyyy},FB,Waiter,0,0,0,0,0,0,0",
            }, lines.Skip(1).OrderBy(line => line));
        }

        [Theory]
        [InlineData("1", "37.5,8,300")]
        [InlineData("2", "25,8,200")]
        [InlineData("3", "31.25,8,250")]
        [InlineData("4", "0,8,0")]
        public void RegularPay_ComesFromTheHourlyRateBySource(string hourlyRateBy, string rateHoursAndPay)
        {
            // Total 9000, basic 6000, bands B01 and B02 of BandCodes 7500 (B03 left out); other
            // values take band pay, but the band subquery runs only for 3.
            Set("HourlyRateBy", hourlyRateBy);
            Seed(null, DateTime.Today, DateTime.Today);

            new EmployeeInfoRepository().GetEmployeeInfo();

            // Only employee 101 is a Clerk, so this matches his row. The expected rates are 9000,
            // 6000 and 7500 each divided by 240, and pay is the rate times the 8 capped hours,
            // e.g. 37.5 × 8 = 300.
            Assert.Contains($",Clerk,{rateHoursAndPay},", File.ReadAllText(OvertimeCsv(DateTime.Today)));
        }

        [Theory]
        [InlineData("15", 1)]
        [InlineData("16", 0)]
        [InlineData("1", 0)]
        public void TableMonth_FollowsStartPeriodTransaction(string startPeriod, int monthsAhead)
        {
            // BackDayCount moves the attendance day to the 15th of this month.
            var day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 15);
            // The count is negative when today is past the 15th, e.g. -5 on the 20th.
            Set("BackDayCount", (day - DateTime.Today).Days.ToString());
            // With start period 15, the 15th's rows sit in next month's table; with 16 or 1 they
            // sit in this month's. Seed drops both months' tables first, so only that one exists.
            Seed(startPeriod, day, day.AddMonths(monthsAhead));

            Assert.Equal(3, new EmployeeInfoRepository().GetEmployeeInfo().Count);
            Assert.Equal(4, File.ReadAllLines(OvertimeCsv(day)).Length);
        }

        [Theory]
        [InlineData("DatabaseName", "no_such_database", "\"no_such_database\" does not exist")]
        [InlineData("Password", "wrong", "password authentication failed for user \"app_user\"")]
        public void Failures_AreAppendedToTheDaysErrorFile(string key, string value, string message)
        {
            Set(key, value);

            // PostgreSQL's reason, carried in the login-failed error, sits two exceptions deep.
            var error = Assert.Throws<Exception>(() => AppConfiguration.SetConnectionString());
            Assert.Contains(message, error.InnerException.InnerException.Message);
            Assert.Empty(new EmployeeInfoRepository().GetEmployeeInfo());
            new EmployeeInfoRepository().GetEmployeeInfo();

            Assert.False(File.Exists(OvertimeCsv(DateTime.Today)));
            var log = File.ReadAllText($"out/Error{DateTime.Now:yyyy-MM-dd}.txt");
            // Splitting gives one more piece than there are occurrences, hence the minus one;
            // exactly two entries are expected.
            Assert.Equal(2, log.Split(new[] { "System.Data.SqlClient.SqlException" }, StringSplitOptions.None).Length - 1);
        }
    }
}
