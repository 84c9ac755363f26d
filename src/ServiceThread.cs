using AldeFen.BLL;
using AldeFen.Helper;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace AldeFen
{
    /// <summary>
    /// Windows service that runs two loops until it stops: the hourly overtime CSV export and the
    /// attendance report export on its own interval.
    /// </summary>
    class ServiceThread : System.ServiceProcess.ServiceBase
    {
        private TaskFactory _taskFactory;
        private Task _processGenerateOvertimeData;
        private Task _processExportCrystalReportToCommaSeparatedValues;
        #region private member variable


        /// <summary>
        /// Shared by both loops so the overtime query and the report export never overlap; both
        /// call SetConnectionString, which rewrites the shared AppConnection.
        /// </summary>
        private readonly Object _lockObject = new object();

        /// <summary>
        /// Cancelled by OnStop: neither loop starts another run after it.
        /// </summary>
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();

        #endregion
        public ServiceThread()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {           
            _taskFactory = new TaskFactory();
            _processGenerateOvertimeData = _taskFactory.StartNew(ProcessGenerateOvertimeData);
            _processExportCrystalReportToCommaSeparatedValues = _taskFactory.StartNew(ProcessExportCrystalReportToCommaSeparatedValues);
        }

        protected override void OnStop()
        {           
            // A run in progress gets up to 30 seconds to finish, so that its CSV is not left half
            // written.
            _stopping.Cancel();
            if (Monitor.TryEnter(_lockObject, TimeSpan.FromSeconds(30)))
                Monitor.Exit(_lockObject);
            DisposeTask(ref _processGenerateOvertimeData);
            DisposeTask(ref _processExportCrystalReportToCommaSeparatedValues);
        }

        /// <summary>
        /// Any failure is logged so that OnStop still reaches the second task.
        /// </summary>
        private void DisposeTask(ref Task task)
        {
            try
            {
                if (task != null) { task.Dispose(); }
            }
            catch (Exception ex)
            {
                AppConfiguration.CreateErrorFileAndWriteError(ex);
            }
        }

        #region method
        /// <summary>
        /// Wakes every hour, but the work only runs when the current hour is allowed by
        /// ValidWorkingHour. Errors are logged and the loop continues.
        /// </summary>
        async void ProcessGenerateOvertimeData()
        {
            while (true)
            {
                lock (_lockObject)
                {
                    if (_stopping.IsCancellationRequested)
                        return;
                    try
                    {
                        if (ValidWorkingHour)
                        {

                            AppConfiguration.SetConnectionString();
                            EmployeeInfoRepository employeeInfoRepository = new EmployeeInfoRepository();
                            employeeInfoRepository.GetEmployeeInfo();
                        }
                    }
                    catch (Exception ex)
                    {
                        AppConfiguration.CreateErrorFileAndWriteError(ex);
                    }
                }
                // The wait is outside the lock, so the other loop can run meanwhile. The hour
                // counts from the end of a run, so start times drift by the run's length.
                await Task.Delay(new TimeSpan(1, 0, 0));
            }
        }


        async void ProcessExportCrystalReportToCommaSeparatedValues()
        {
            while (true)
            {
                lock (_lockObject)
                {
                    if (_stopping.IsCancellationRequested)
                        return;
                    try
                    {
                        // One file per day; later runs on the same day overwrite it.
                        var fileName = $@"{AppConfiguration.ExportPath}\{DateTime.Today:yyyy-MM-dd}.csv";
                        ExportReportHelper.ExportReport(fileName);
                        // Must follow ExportReport, since it reads back and rewrites the file just
                        // exported.
                        ExportReportHelper.RegenerateExportedFile(fileName);

                    }
                    catch (Exception ex)
                    {
                        AppConfiguration.CreateErrorFileAndWriteError(ex);
                    }
                }
                // HourDelay is 1 when the setting is missing or not a number.
                await Task.Delay(new TimeSpan(AppConfiguration.HourDelay, 0, 0));
            }
        }


        /// <summary>
        /// True when WorkingInHour is not set. Otherwise true only when the current hour (0–23) is
        /// in its comma-separated list, e.g. "8,14,20". An entry that is not a number makes it
        /// false unless an earlier entry already matched.
        /// </summary>
        public bool ValidWorkingHour
        {
            get
            {
                try
                {
                    string filters = AppConfiguration.WorkingInHour;

                    if (filters == null) { return true; }
                    string[] hours = filters.Split(',');

                    foreach (var item in hours)
                    {
                        if (DateTime.Now.Hour == Convert.ToInt32(item))
                            return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        #endregion
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;



        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "ServiceThread";
        }

        #endregion
    }
}
