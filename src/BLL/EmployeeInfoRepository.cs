/*
 * Builds one day's attendance and pay rows from the database and writes them to a dated CSV.
 * GetEmployeeInfo reads the period start day from MainParameters and shifts today by the
 * configured back-day count. GetTableDate then picks the monthly TimeAttend table that holds that
 * day. The query joins employees, attendance and shift types for that date, EmployeeInfo derives
 * the pay columns, and SaveToCsv writes the list. Any failure is logged and the list is returned
 * as it stood.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AldeFen.Dto;
using AldeFen.Helper;


namespace AldeFen.BLL
{
    public   class EmployeeInfoRepository
    {
        public EmployeeInfoRepository()
        {
        }
        /// <summary>
        /// Maps a day to the month whose attendance table holds it. When periods start on a day
        /// other than the 1st, days on or after that start day belong to the next month's table.
        /// Example: with start 26, day 27 of a month moves to the next month and day 25 stays. A
        /// start of 1 never shifts.
        /// </summary>
        private DateTime GetTableDate(DateTime attendanceDate,  int startPeriod)
        {
            DateTime tableDate = attendanceDate;
            if (tableDate.Day >= startPeriod && startPeriod != 1)
                tableDate = tableDate.AddMonths(1);

            return tableDate;
        }


        public List<EmployeeInfo> GetEmployeeInfo()
        {
            List<EmployeeInfo> results = new List<EmployeeInfo>();
            try
            {
                // A missing or empty parameter leaves the start day at 1, meaning calendar months.
                // A non-numeric value throws and is logged by the catch below.
                var startPeriod = SST.Dapper.DapperDataLayer.Query<string>(AppConfiguration.AppConnection, "select ParameterValue from MainParameters where ParameterName='Start Period Transaction'", null).FirstOrDefault();
                int value = 1;

                if(!string.IsNullOrEmpty(startPeriod))
                    value =   Convert.ToInt32(startPeriod);

                // BackDayCount is added, so a setting of -1 reports yesterday and the default 0
                // reports today.
                DateTime attendanceDate = DateTime.Now.AddDays(AppConfiguration.BackDayCount);

                DateTime tableDate = GetTableDate(attendanceDate,  value);
                // The table name is TimeAttend followed by the four-digit year and the zero-padded
                // month, so month 4 becomes 04.
                var attendTable = "TimeAttend" + tableDate.Year.ToString() + tableDate.Month.ToString("00");
                var parameters = new Dictionary<string, object>();
                StringBuilder query = new StringBuilder();
                // Columns are aliased to EmployeeInfo property names so the mapper fills them by
                // name. Daily pay is salary divided by 30, and hours are minutes divided by 60.
                query.AppendLine("select Employees.SpecialID ,IFWDEmployees.FirstName , IFWDEmployees.LastName,Employees.HiringDate");
                query.AppendLine(",TimeAttend.Date as TimeAttendDate,Employees.DepartmentCode,Employees.PositionCode");
                query.AppendLine(", Employees.WorkHoures,(TimeAttend.WorkMinutes/60) as AttendWorkHoures,(Employees.TotalSalary /30 ) as TotalRegularPay");
                query.AppendLine(" ,(Employees.BasicSalary /30 ) as  BasicRegularPay,(TimeAttend.OverMinutes /60) as OvertimeHours");
                query.AppendLine(" ,ShiftsTypes.WorkingHours as ShiftWorkingHour"); 
                // The band pay column and its parameter are added only when rating by band codes
                // and codes are configured. Otherwise BandRegularPay stays 0 in every row.
                if (AppConfiguration.HourlyRateBy == (int)HourlyRateBy.BandCodes && !string.IsNullOrEmpty(AppConfiguration.BandCodes))
                {
                    query.AppendLine(" ,((select sum(Amount) from Salary_Details WHERE  BandCode in (SELECT val FROM dbo.f_split(@BandCodes, ',')) AND EmployeeCode =Employees.EmployeeCode)/30) as BandRegularPay");
                    // Leading and trailing single quotes are stripped from the setting, so 'A,B'
                    // is passed as A,B to dbo.f_split with a comma separator.
                    parameters.Add("BandCodes", AppConfiguration.BandCodes.Trim('\''));
                }
                query.AppendLine(" ,AcTimeIn,AcTimeOut ,ShiftsTypes.ShiftTimeFrom,ShiftsTypes.ShiftTimeTo");
                query.AppendLine("from Employees inner join IFWDEmployees on  IFWDEmployees.EmpID=Employees.SpecialID");
                query.AppendLine("  inner join " + attendTable + " as TimeAttend on  TimeAttend.EmployeeCode=Employees.EmployeeCode");
                query.AppendLine("   inner join ShiftsTypes  on  ShiftsTypes.ShiftCode=TimeAttend.ShiftCode");
                query.AppendLine(" where Employees.SpecialID  not like '[^0-9]' and  VacationCode =0");

                // Compares only the date part of TimeAttend.Date with the chosen day, written as
                // yyyy-MM-dd.
                query.AppendLine(" and CONVERT(DATE,  TimeAttend.Date) ='" + attendanceDate.ToString("yyyy-MM-dd") + "'");

                results = SST.Dapper.DapperDataLayer.Query<EmployeeInfo>(AppConfiguration.AppConnection, query.ToString(), parameters).ToList();
                // The CSV is written only after the query succeeds. If writing fails, the catch
                // logs it and the queried rows are still returned.
                SaveToCsv(results, attendanceDate);
            }
            catch (Exception ex)
            {

                // Errors are not rethrown. The list is empty when the query failed.
                AppConfiguration.CreateErrorFileAndWriteError(ex);
            }           
            return results;
        }
        /// <summary>
        /// Writes a header, then one ToString line per row, to EmpOverTime_yyyyMMdd.csv under
        /// FilePath, creating the folder when needed. An existing file for that day is overwritten,
        /// and an empty list gives a header-only file.
        /// </summary>
        public static void SaveToCsv(List<EmployeeInfo> results, DateTime attendDate)
        {
            string filePath = AppConfiguration.FilePath + "/EmpOverTime_" + attendDate.Date.ToString("yyyyMMdd") + ".csv";
            string folderPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // The header's fifteen names must stay in the same order as the fifteen fields
            // EmployeeInfo.ToString emits.
            string headerText = "Property ID,Employee ID,First Name,Last Name,Hire Date,Date,Worked Department,Worked Job/Position,Hourly Rate,Regular Hours,Regular Pay,Overtime Hours,Overtime Pay,Total Hours,Total Pay";

            // Writing file CSV  
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                // Adding headers  
                sw.WriteLine(headerText);

                foreach (EmployeeInfo info in results)
                {
                    sw.WriteLine(info.ToString());
                }
            }
        }
    }
}
