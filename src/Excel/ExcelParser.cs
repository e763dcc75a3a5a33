/*
 * Collects what is needed to turn spreadsheet cell data into a DataTable: the raw cells in
 * SheetData, a RIC limit derived from a pager type name, and a result table whose columns are
 * created through AddColumn. AddColumn keeps a two-level map from main column name and sub-key to
 * column index, so later code can find a column without knowing its generated name. The
 * constructor seeds the six fixed columns, each under an empty sub-key, at indices 0 to 5.
 * Progress and log messages leave only through the optional delegate fields.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Fendemex.Tools.QuanoVan.Excel
{
    public class ExcelParser
    {
        public delegate void OnProgressText(string message);
        public OnProgressText ProgressText;
        /// <summary>
        /// Calls ProgressText only when a handler is attached; with none attached, the message is
        /// dropped.
        /// </summary>
        private void WriteProgress(string loggingMessage)
        {
            if (ProgressText != null)
            {
                ProgressText(loggingMessage);
            }
        }
        public delegate void OnLoggingText(string message);
        public OnLoggingText LoggingText;
        private void WriteLog(string loggingMessage)
        {
            if (LoggingText != null)
            {
                LoggingText(loggingMessage);
            }
        }

        #region object properties
        public string[,] SheetData { get; set; }
        public int MaxRicNr { get; set; }
        /// <summary>
        /// Write-only: a name containing "910" anywhere gives 12, any other name gives 32, so
        /// "DE900" gives 32.
        /// </summary>
        public string PagerType 
        {
            set
            {
                MaxRicNr = value.IndexOf("910") != -1 ? 12 : 32;
            }
        }

        readonly private DataTable _resultTable;
        public DataTable ResultTable { get { return _resultTable; } }

        private int _countProfiles;
        public int MaxProfiles { get { return _countProfiles; } }
        /// <summary>
        /// The first column of a main name keeps the bare name, and later ones become "main#sub".
        /// For example, AddColumn("Beep","1") followed by AddColumn("Beep","2") yields columns
        /// "Beep" and "Beep#2". Either way, the new last index is stored under [main][sub].
        /// </summary>
        private void AddColumn(string mainCol, string subCol = "")
        {
            if (_resultTable.Columns.Contains(mainCol))
            {
                _resultTable.Columns.Add(string.Format("{0}#{1}", mainCol, subCol));
            }
            else
            {
                _resultTable.Columns.Add(mainCol);
            }
            if (!_colNameToIndex.ContainsKey(mainCol))
            {
                _colNameToIndex[mainCol] = new Dictionary<string, int>();
            }
            _colNameToIndex[mainCol][subCol] = _resultTable.Columns.Count - 1;
        }
        private readonly Dictionary<string, Dictionary<string, int>> _colNameToIndex = new Dictionary<string, Dictionary<string, int>>();
        private readonly string[] _RIC_Attributes = new[] { "Beep", "Prio", "Ext", "LGM", "Header", "Type", "Fixtext_1" };
        #endregion

        /// <summary>
        /// Constructor of Excel-Parser
        /// </summary>
        public ExcelParser()
        {
            _resultTable = new DataTable();
            var strColNames = new[] { "DE900", "Melder_Id", "Starttext_1", "Starttext_2", "Starttext_3", "Starttext_4" };
            foreach (var colName in strColNames)
            {
                AddColumn(colName);
            }
        }
    }
}
