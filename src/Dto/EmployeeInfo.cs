/*
 * Holds one employee's attendance row as mapped from the query columns and derives the pay figures
 * written to the CSV. Regular pay is the daily salary column chosen by the HourlyRateBy setting.
 * The hourly rate divides it by WorkHoures, and overtime pay multiplies overtime hours by that
 * rate. A row missing its clock-in or clock-out counts as a single punch, and its pay and hours
 * fields are reported as zero.
 */
using AldeFen.Helper;
using System;

namespace AldeFen.Dto
{
    public class EmployeeInfo
    {        
        //Employee ID
        public string SpecialID { get; set; }

        //First Name
        public string FirstName { get; set; }

        //Last Name
        public string LastName { get; set; }

        //Hire Date
        public DateTime HiringDate { get; set; }

        //Date
        public DateTime TimeAttendDate { get; set; }

        //Worked Department
        public string DepartmentCode { get; set; }

        //Worked Job/Position
        public string PositionCode { get; set; }

        /// <summary>
        /// Contract hours per day from Employees; this is the divisor of HourlyRate.
        /// </summary>
        public double WorkHoures { get; set; }
        /// <summary>
        /// Hours actually worked that day: attendance minutes divided by 60.
        /// </summary>
        public double AttendWorkHoures { get; set; }
        /// <summary>
        /// Scheduled shift length, which caps RegularHours.
        /// </summary>
        public double ShiftWorkingHour { get; set; }
        /// <summary>
        /// This field and the next two are daily pay figures, each salary divided by 30. RegularPay
        /// picks one of them.
        /// </summary>
        public double TotalRegularPay { get; set; }
        public double BasicRegularPay { get; set; }
        public double BandRegularPay { get; set; }


        //Overtime Hours
        public double OvertimeHours { get; set; }

        //Overtime Pay, at the hourly rate
        public double OvertimePay { get { return OvertimeHours * HourlyRate; } }
        public string AcTimeIn { get; set; }

        public string AcTimeOut { get; set; }
        public string ShiftTimeFrom { get; set; }
        public string ShiftTimeTo { get; set; }

        /// <summary>
        /// True when either punch time is null or empty. The pay getters and ToString then report
        /// zeros.
        /// </summary>
        public bool EmpHaveOneFingerPrint
        {
            get
            {
                if (string.IsNullOrEmpty(AcTimeIn) || string.IsNullOrEmpty(AcTimeOut))
                    return true;
                else
                    return false;
            }
        }
        //Total Hours
        public double TotalHours
        {
            get
            {
                return AttendWorkHoures;
            }
        }

        //Regular Hours
        public double RegularHours
        {
            get
            {

                if (EmpHaveOneFingerPrint)
                    return 0;


                // Regular hours are the smaller of shift length and hours worked. With an 8-hour
                // shift, 10 hours worked gives 8 and 6 hours worked gives 6.
                if (ShiftWorkingHour < AttendWorkHoures)
                    return ShiftWorkingHour;

                return AttendWorkHoures;
            }
        }

        //Hourly Rate
        public double HourlyRate
        {
            get
            {
                // Example: a daily pay of 300 over 8 contract hours gives 37.5 per hour, and
                // OvertimePay uses the same rate.
                return RegularPay / WorkHoures;
            }
        }

        //Regular Pay
        public double RegularPay
        {
            get {


                if (EmpHaveOneFingerPrint)
                    return 0;

                // Any setting other than 1 or 2 falls to band pay. Band pay is 0 unless the query
                // added the BandRegularPay column.
                if ( AppConfiguration.HourlyRateBy == (int)HourlyRateBy.TotalSalary)
                    return TotalRegularPay;
                else if (AppConfiguration.HourlyRateBy == (int)HourlyRateBy.BasicSalary)
                    return BasicRegularPay;
                else
                    return BandRegularPay;
            } }

        //Total Pay
        public double TotalPay
        {
            get
            {
                return OvertimePay + RegularPay;
            }
        }

        /// <summary>
        /// Builds one CSV line in the header's order. Text is joined as is, dates use dd/MM/yyyy
        /// and numbers are rounded to two places. For a single-punch row, hourly rate, overtime
        /// hours, overtime pay, total hours and total pay are forced to 0 here. Regular hours and
        /// regular pay are already 0 from their getters.
        /// </summary>
        public override string ToString()
        {

            string line =
                         AppConfiguration.PropertyID
                        + "," + SpecialID            //Employee ID
                        + "," + FirstName            //First Name
                        + "," + LastName             //Last Name
                        + "," + HiringDate.ToString("dd/MM/yyyy")             //Hire Date
                        + "," + TimeAttendDate.ToString("dd/MM/yyyy");       //Date


            line += string.Format(",{0},{1},{2},{3},{4},{5},{6}"
                      , DepartmentCode
                      , PositionCode
                      , EmpHaveOneFingerPrint ? 0 : Math.Round(HourlyRate, 2)       //HourlyRate,
                      , Math.Round(RegularHours, 2)     //Regular Hours
                      , Math.Round(RegularPay, 2)   //Regular Pay
                      , EmpHaveOneFingerPrint ? 0 : Math.Round(OvertimeHours, 2)   //OverTime Hours
                      , Math.Round(EmpHaveOneFingerPrint ? 0 : OvertimePay, 2));     //Pay OverTime


            line += string.Format(",{0},{1}", Math.Round(EmpHaveOneFingerPrint ? 0 : TotalHours, 2)      //Total Hours
                        , Math.Round(EmpHaveOneFingerPrint ? 0 : TotalPay, 2));     //Total Pay 

            return line;
        }
    }
}
