/*
 * Exposes appSettings values as static properties; integer settings fall back to defaults when
 * missing or not numeric. SetConnectionString builds the SQL Server connection string from the
 * server, database and login settings, stores it in AppConnection and opens a test connection, so
 * it must run before any query that uses AppConnection. CreateErrorFileAndWriteError appends
 * exception text to a daily error file under FilePath.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;

namespace AldeFen.Helper
{
    public static class AppConfiguration
    {
        public static string ServerName => ConfigurationManager.AppSettings["ServerName"];
        public static string DatabaseName => ConfigurationManager.AppSettings["DatabaseName"];
        public static string Password => ConfigurationManager.AppSettings["Password"];
        public static string UserId => ConfigurationManager.AppSettings["UserId"];
        public static string PropertyID => ConfigurationManager.AppSettings["PropertyID"];
        public static string BandCodes => ConfigurationManager.AppSettings["BandCodes"];
        /// <summary>
        /// A missing or non-numeric value gives 1 hour.
        /// </summary>
        public static int HourDelay 
        { 
            get {
                if (!int.TryParse(ConfigurationManager.AppSettings["HourDelay"], out int hourDelay))
                    hourDelay = 1;
                return hourDelay;
            } 
        }
        public static string WorkingInHour => ConfigurationManager.AppSettings["WorkingInHour"];
        public static string FilePath => ConfigurationManager.AppSettings["FilePath"];
        public static string ExportPath => ConfigurationManager.AppSettings["ExportPath"];
        public static string LogPath => ConfigurationManager.AppSettings["LogPath"];

        public static string Report1904FilePath => ConfigurationManager.AppSettings["Report1904FilePath"];

        /// <summary>
        /// Null until SetConnectionString runs, and set only there.
        /// </summary>
        public static string AppConnection { get; private set; }

        /// <summary>
        /// Defaults to TotalSalary (1) when missing or not numeric. Other numbers are returned
        /// unchanged.
        /// </summary>
        public static int HourlyRateBy
        {
            get
            {
                if (!int.TryParse(ConfigurationManager.AppSettings["HourlyRateBy"], out int hourlyRateBy))
                    hourlyRateBy = (int)Helper.HourlyRateBy.TotalSalary;
                return hourlyRateBy;
            }
        }

        /// <summary>
        /// A missing or non-numeric value gives 0, meaning today.
        /// </summary>
        public static int BackDayCount
        {
            get
            {
                if (!int.TryParse(ConfigurationManager.AppSettings["BackDayCount"], out int count))
                    count = 0;
                return count;
            }
        }

        /// <summary>
        /// The string is stored before it is tested, so AppConnection keeps the new value even when
        /// the test fails. The failure is rethrown wrapped as "Invalid Set Connection".
        /// </summary>
        public static void SetConnectionString()
        {
            try
            {
                var connectionString = "data source=" + ServerName + ";initial catalog=" + DatabaseName + ";persist security info=True;Connection Timeout=5600;user id=" + UserId + ";password=" + Password + "; MultipleActiveResultSets=True;App=EntityFramework;";
                AppConnection = connectionString;
                CheckConnectionStringValid();
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid Set Connection", ex);
            }
        }

        /// <summary>
        /// Opens and closes one connection to check that the server is reachable and the login
        /// works. Any failure is rethrown wrapped as "Invalid Connection".
        /// </summary>
        public static void CheckConnectionStringValid()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(AppConnection))
                {
                    conn.Open();

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid Connection", ex);
            }
        }
        public static void CreateErrorFileAndWriteError(Exception ex)
        {
            StreamWriter Wr;
            // One file per day, named Error plus yyyy-MM-dd, joined to FilePath with the platform
            // separator.
            string fileName = Path.DirectorySeparatorChar + "Error" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            // The first error of the day creates the file; later errors append to it. Each entry
            // is the exception text followed by the current time.
            if (!File.Exists(FilePath + fileName))
            {
                Wr = File.CreateText(FilePath + fileName);
                Wr.Write("\r\n" + ex?.ToString() + DateTime.Now.ToString() + "\r\n");
                Wr.Close();
            }
            else
            {
                Wr = new StreamWriter(FilePath + fileName, true); Wr.Write("\r\n" + ex?.ToString() + DateTime.Now.ToString() + "\r\n"); Wr.Close();
            }
        }
    }
}
