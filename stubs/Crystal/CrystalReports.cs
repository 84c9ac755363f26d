// Stand-in for the Crystal Reports runtime, a Windows-only report renderer that is not rebuilt.
// It renders nothing: a report file is, for it, the rows that the report's character-separated
// export prints. Load reads them, ExportToDisk writes them; it has no tables or subreports of its
// own, and keeps the logon and selection formula as given without evaluating them.
using System;
using System.Collections.Generic;
using System.IO;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType { CharacterSeparatedValues }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public bool AllowCustomConnection { get; set; }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; }
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class Table
    {
        public TableLogOnInfo LogOnInfo { get; private set; } = new TableLogOnInfo();

        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo) => LogOnInfo = logOnInfo;
    }

    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    public class ReportDocument : IDisposable
    {
        private string _rows;

        public Database Database { get; } = new Database();
        public List<ReportDocument> Subreports { get; } = new List<ReportDocument>();
        public string RecordSelectionFormula { get; set; }

        public void Load(string filename) => _rows = File.ReadAllText(filename);

        public void ExportToDisk(ExportFormatType formatType, string fileName) => File.WriteAllText(fileName, _rows);

        public void Close() => _rows = null;

        public void Dispose() => Close();
    }
}
