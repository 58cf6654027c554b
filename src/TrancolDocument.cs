/*
 * Holds one open report, a text file of tab-separated records. Read loads the tableau and the
 * viewer's state from these records. Calculate copies the tableau, replays each pair in Swaps
 * through XlsSensFunctions.Pivot, and rebuilds Results as a DataTable. Save writes the same
 * records back, so a saved file reads in again. AddSwap toggles one pair and recalculates, while
 * SetView and ShowOnlyNonzero only call FinishBuild on the current table. PivotThreshold and
 * DisplayFormat are static, so a file's TOLERANCE and FORMAT records change them for every
 * document and converter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using BelneLia.PIMS.AO.XslSensWrapper;
using Microsoft.Win32;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// Success is true when the recalculation after a swap returned no message.
    /// </summary>
    public class SuccessEventArg : EventArgs
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// An open TRANCOL report (.trc): the tableau as read from the file, the viewer's state (swaps,
    /// filters, view) and the results of replaying the swaps on the tableau.
    /// </summary>
    public class TrancolDocument : NotifiableObjectBase
    {
        /// <summary>
        /// Save writes the name of the chosen value, and Read parses that name back with
        /// Enum.Parse, so a renamed member no longer reads from saved files.
        /// </summary>
        public enum DisplayFormatType { G8, N4, N6, N8 }

        /// <summary>
        /// Swaps and pivots on a cell whose magnitude is below this are refused, and EpsConverter
        /// greys such values. A TOLERANCE record replaces it.
        /// </summary>
        public static double PivotThreshold = 1E-06;
        public static DisplayFormatType DisplayFormat = DisplayFormatType.G8;

        /// <summary>
        /// Raised at the end of each OpenDocument call, including after a failed read or a
        /// cancelled dialog; Opened is set only when the read succeeded.
        /// </summary>
        public event EventHandler FinishedOpen;
        /// <summary>
        /// Raised only when AddSwap recalculates at once, not when the calculation is deferred.
        /// </summary>
        public event EventHandler<SuccessEventArg> SwapCompleted;

        private readonly MainWindow owner;
        private string fileName;
        /// <summary>
        /// Has no public property: it is read from the CASE record, written back by Save and copied
        /// into each built table.
        /// </summary>
        private string caseNumber;
        private DataTable results;
        private bool showOnlyNonzero;

        // The tableau as read from the file: every row in the file's order with its cost and its
        // value under each column ("Cost" is the row of the columns' costs).
        private string[] columnNames = new string[0];
        /// <summary>
        /// The three lists stay index-aligned: entry k of each belongs to the same ROW record, and
        /// rowValues[k] has one slot per column name known when that row was read.
        /// </summary>
        private List<string> rowNames = new List<string>();
        private List<double?> rowCosts = new List<double?>();
        private List<double?[]> rowValues = new List<double?[]>();

        // The matrix as the last successful Calculate left it, with its row and column names.
        private double[,] currentMatrix;
        /// <summary>
        /// Holds only the rows other than Cost, so its index matches the first dimension of
        /// currentMatrix. These three stay null until a Calculate succeeds, and AddSwap refuses
        /// every new pair until then.
        /// </summary>
        private List<string> currentRows;
        private string[] currentColumns;

        public TrancolDocument(MainWindow owner)
        {
            this.owner = owner;
            this.Swaps = new ObservableCollection<Tuple<string, string>>();
            this.RowIncludeFilter = new List<string>();
            this.RowExcludeFilter = new List<string>();
            this.ColumnIncludeFilter = new List<string>();
            this.ColumnExcludeFilter = new List<string>();
        }

        public bool Opened { get; private set; }

        public bool IsDirty { get; set; }

        public bool EconomicView { get; private set; }

        public string ModelName { get; private set; }

        public string CaseDescription { get; internal set; }

        public string OriginalReportTimeString { get; private set; }

        public ObservableCollection<Tuple<string, string>> Swaps { get; private set; }

        public List<string> RowIncludeFilter { get; private set; }

        public List<string> RowExcludeFilter { get; private set; }

        public List<string> ColumnIncludeFilter { get; private set; }

        public List<string> ColumnExcludeFilter { get; private set; }

        public DataTable Results
        {
            get { return this.results; }
            private set { this.InternalUpdateProperty("Results", ref this.results, value); }
        }

        public bool ShowOnlyNonzero
        {
            get { return this.showOnlyNonzero; }
            // Marks nothing dirty and recalculates nothing; it only calls FinishBuild on the table
            // that already exists.
            set
            {
                this.showOnlyNonzero = value;
                if (this.Results != null)
                    this.Results.FinishBuild();
            }
        }

        /// <summary>
        /// True for the sensitivity view, false for the economic view.
        /// </summary>
        public void SetView(bool sensitivity)
        {
            // EconomicView is stored as the opposite of the argument: SetView(true) gives the
            // sensitivity view.
            this.EconomicView = !sensitivity;
            if (this.Results != null)
                this.Results.FinishBuild();
        }

        /// <summary>
        /// Reads the report at path, or asks for one when path is null, and calculates it.
        /// FinishedOpen is raised whether the open succeeded, failed or was cancelled.
        /// </summary>
        public void OpenDocument(string path)
        {
            if (path == null)
            {
                var dialog = new OpenFileDialog() { DefaultExt = "trc", Filter = Properties.Resources.ReportFileFilter };
                // ShowDialog returns a nullable bool, so a dialog that is cancelled or closed
                // leaves path null; the method then skips to raising FinishedOpen.
                if (dialog.ShowDialog(this.owner).GetValueOrDefault(false))
                    path = dialog.FileName;
            }

            if (path != null)
            {
                try
                {
                    // fileName is set only after Read returns. A message from Calculate, such as
                    // an unknown or refused swap, doesn't fail the open: it goes to the status
                    // line and Opened is still set.
                    this.Read(path);
                    this.fileName = path;
                    string message = this.Calculate();
                    if (message != null)
                        this.owner.CalculationStatus = message;
                    this.Opened = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this.owner, String.Format(Properties.Resources.CannotOpen, path, ex.Message), this.owner.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            if (this.FinishedOpen != null)
                this.FinishedOpen(this, EventArgs.Empty);
        }

        private void Read(string path)
        {
            // Each line is one record, whose first field names it. Any other name, including that
            // of an empty line, throws, and OpenDocument reports that as a failed open.
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] fields = line.Split('\t');
                string value = fields.Length > 1 ? fields[1] : "";
                switch (fields[0])
                {
                    case "MODEL": this.ModelName = value; break;
                    case "CASE": this.caseNumber = value; break;
                    case "DESCRIPTION": this.CaseDescription = value; break;
                    case "DATE": this.OriginalReportTimeString = value; break;
                    // COLUMNS must come before the ROW records, because each row's array is sized
                    // by the column count known at that point. A row with fewer values than
                    // columns leaves the remaining slots null.
                    case "COLUMNS": this.columnNames = fields.Skip(1).ToArray(); break;
                    case "ROW":
                        this.rowNames.Add(value);
                        // A ROW record needs at least its name and a cost field, which may be
                        // empty.
                        this.rowCosts.Add(ParseValue(fields[2]));
                        double?[] values = new double?[this.columnNames.Length];
                        for (int j = 3; j < fields.Length; j++)
                            values[j - 3] = ParseValue(fields[j]);
                        this.rowValues.Add(values);
                        break;
                    // A SWAP record needs the row name and then the column name, in that order.
                    case "SWAP": this.Swaps.Add(Tuple.Create(value, fields[2])); break;
                    case "ROWINCLUDE": this.RowIncludeFilter.Add(value); break;
                    case "ROWEXCLUDE": this.RowExcludeFilter.Add(value); break;
                    case "COLUMNINCLUDE": this.ColumnIncludeFilter.Add(value); break;
                    case "COLUMNEXCLUDE": this.ColumnExcludeFilter.Add(value); break;
                    // Boolean.Parse ignores case, so it reads the True and False that Save writes
                    // from bool.ToString.
                    case "NONZERO": this.showOnlyNonzero = Boolean.Parse(value); break;
                    case "ECONOMIC": this.EconomicView = Boolean.Parse(value); break;
                    case "FORMAT": DisplayFormat = (DisplayFormatType)Enum.Parse(typeof(DisplayFormatType), value); break;
                    // Parsed with the invariant culture, to match the "R" format that Save writes.
                    case "TOLERANCE": PivotThreshold = Double.Parse(value, CultureInfo.InvariantCulture); break;
                    default: throw new InvalidDataException(String.Format(Properties.Resources.UnknownRecord, fields[0]));
                }
            }
        }

        private static double? ParseValue(string field)
        {
            // An empty field is a missing value, not zero. Any other field must be an
            // invariant-culture number, so "1.5" reads but "1,5" throws.
            return field.Length == 0 ? (double?)null : Double.Parse(field, CultureInfo.InvariantCulture);
        }

        private static string FormatValue(double? value)
        {
            // "R" round-trips, so a saved value reads back as the same double.
            return value.HasValue ? value.Value.ToString("R", CultureInfo.InvariantCulture) : "";
        }

        /// <summary>
        /// Removes a pair that is in Swaps, or appends a new one unless its current value is missing
        /// or below PivotThreshold. Unless deferred, it then calculates and raises SwapCompleted.
        /// </summary>
        public bool AddSwap(string row, string column, bool deferCalculation)
        {
            var pair = Tuple.Create(row, column);
            // Tuples compare by value, so adding a pair that is already listed removes it and
            // undoes that swap. Removal is never checked against the matrix.
            if (!this.Swaps.Remove(pair))
            {
                // The names are looked up in the swapped state. Example: once row A has been
                // exchanged with column X, row A is named X. With currentMatrix[i, j] at 1E-07 and
                // the default threshold of 1E-06, the pair is refused.
                int i = this.currentRows == null ? -1 : this.currentRows.IndexOf(row);
                int j = this.currentColumns == null ? -1 : Array.IndexOf(this.currentColumns, column);
                if (i < 0 || j < 0 || this.currentMatrix[i, j] == 0 || Math.Abs(this.currentMatrix[i, j]) < PivotThreshold)
                    return false;
                this.Swaps.Add(pair);
            }
            this.IsDirty = true;

            // A deferred call changes only Swaps and IsDirty; Results and the current matrix stay
            // as they were until Calculate runs.
            if (!deferCalculation)
            {
                string message = this.Calculate();
                if (message != null)
                    this.owner.CalculationStatus = message;
                if (this.SwapCompleted != null)
                    this.SwapCompleted(this, new SuccessEventArg() { Success = message == null });
            }
            return true;
        }

        /// <summary>
        /// Replays Swaps on the tableau as read from the file and replaces Results. Returns null on
        /// success, otherwise the message. It may run on a worker thread: the table is built on the
        /// document's own thread.
        /// </summary>
        public string Calculate()
        {
            // These are positions in rowNames of every row but Cost. Example: rows A, Cost, B give
            // matrixRows [0, 2] and costRow 1, and the Cost row's values become the column costs
            // instead of a tableau row.
            List<int> matrixRows = Enumerable.Range(0, this.rowNames.Count).Where(k => this.rowNames[k] != "Cost").ToList();
            int costRow = this.rowNames.IndexOf("Cost");
            string[] rows = this.rowNames.ToArray();
            // Working on copies leaves the file's tableau untouched, so each Calculate starts from
            // it again and Save writes it unchanged.
            string[] columns = (string[])this.columnNames.Clone();
            string[] swappedWith = new string[rows.Length];
            double?[] costs = this.rowCosts.ToArray();
            // Without a Cost row, every column cost is missing.
            double?[] columnCosts = costRow < 0 ? new double?[columns.Length] : (double?[])this.rowValues[costRow].Clone();
            double[,] matrix = new double[matrixRows.Count, columns.Length];
            for (int i = 0; i < matrixRows.Count; i++)
            {
                for (int j = 0; j < columns.Length; j++)
                    matrix[i, j] = this.rowValues[matrixRows[i]][j].GetValueOrDefault();
            }

            foreach (var swap in this.Swaps.ToList())
            {
                // Rows are found by their current name, which earlier swaps in this loop may
                // already have changed, so a later pair must name a row as it is called at that
                // point.
                int i = matrixRows.FindIndex(k => rows[k] == swap.Item1);
                int j = Array.IndexOf(columns, swap.Item2);
                // Returning here keeps currentMatrix, currentRows and Results from the last
                // successful run and discards the partly pivoted copy.
                if (i < 0 || j < 0)
                    return String.Format(Properties.Resources.SwapNotFound, swap.Item1, swap.Item2);
                if (!XlsSensFunctions.Pivot(matrix, i, j, PivotThreshold))
                    return String.Format(Properties.Resources.PivotRefused, swap.Item1, swap.Item2);

                // The row takes the column's name and the column takes the row's name, and their
                // costs are exchanged as well. Example: row A with cost 2 and column X with cost 5
                // become row X with cost 5 and column A with cost 2.
                int row = matrixRows[i];
                rows[row] = swap.Item2;
                columns[j] = swap.Item1;
                // Records the name the row held before this swap, which SelectionBorderFormatter
                // compares with each column's name.
                swappedWith[row] = swap.Item1;
                double? cost = costs[row];
                costs[row] = columnCosts[j];
                columnCosts[j] = cost;
            }

            // Stored only after every swap has pivoted, so AddSwap checks new pairs against a
            // matrix in which all swaps succeeded.
            this.currentMatrix = matrix;
            this.currentRows = matrixRows.Select(k => rows[k]).ToList();
            this.currentColumns = columns;

            // Dispatcher.Invoke waits until the build has finished, so Results has been replaced
            // before Calculate returns null.
            this.Dispatcher.Invoke(new Action(() =>
            {
                var table = new DataTable(this);
                var fileColumns = new HashSet<string>(this.columnNames);
                foreach (string column in columns)
                    table.CreateColumn(column).Swapped = !fileColumns.Contains(column);
                for (int k = 0; k < rows.Length; k++)
                {
                    DataRow row = table.CreateRow(rows[k]);
                    row.Cost = costs[k];
                    // The Cost row has no matrix row (i is -1), so it shows the exchanged column
                    // costs.
                    int i = matrixRows.IndexOf(k);
                    for (int j = 0; j < columns.Length; j++)
                    {
                        double? value = i < 0 ? columnCosts[j] : matrix[i, j];
                        // Zero and missing values are both left out of the row.
                        if (value.GetValueOrDefault() != 0)
                            row.AddValue(columns[j], value);
                    }
                    // A row counts as swapped when it now carries one of the file's column names.
                    if (fileColumns.Contains(rows[k]))
                    {
                        row.Swapped = true;
                        row.SwappedWith = swappedWith[k];
                    }
                }
                table.ModelName = this.ModelName;
                table.CaseNumber = this.caseNumber;
                table.CaseName = this.CaseDescription;
                table.TimeStamp = this.OriginalReportTimeString;
                table.FinishBuild();
                this.Results = table;
            }));
            return null;
        }

        /// <summary>
        /// Asks to save a changed document unless forced. False when the document stays open.
        /// </summary>
        public bool Close(bool force)
        {
            if (force || !this.IsDirty)
                return true;

            switch (MessageBox.Show(this.owner, String.Format(Properties.Resources.SaveChanges, Path.GetFileName(this.fileName)), this.owner.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    // Save(null) writes to the document's own file. If the save fails, IsDirty
                    // stays true and the document stays open.
                    this.Save(null);
                    return !this.IsDirty;
                case MessageBoxResult.No:
                    return true;
                default:
                    return false;
            }
        }

        public void SaveAs()
        {
            var dialog = new SaveFileDialog() { DefaultExt = "trc", Filter = Properties.Resources.ReportFileFilter, FileName = Path.GetFileName(this.fileName) };
            if (dialog.ShowDialog(this.owner).GetValueOrDefault(false))
                this.Save(dialog.FileName);
        }

        /// <summary>
        /// Writes the report with the document's state to path, or to its own file when path is null.
        /// </summary>
        public void Save(string path)
        {
            path = path ?? this.fileName;
            try
            {
                // Writes UTF-8 without a byte-order mark, and Read decodes the file as UTF-8.
                using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
                {
                    writer.WriteLine("MODEL\t" + this.ModelName);
                    writer.WriteLine("CASE\t" + this.caseNumber);
                    // An edited description may hold line breaks, which would end the record.
                    writer.WriteLine("DESCRIPTION\t" + (this.CaseDescription ?? "").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' '));
                    writer.WriteLine("DATE\t" + this.OriginalReportTimeString);
                    // The file's own names and values are written, not the swapped ones, and the
                    // SWAP records below replay the swaps when the file is opened again.
                    writer.WriteLine("COLUMNS\t" + String.Join("\t", this.columnNames));
                    for (int k = 0; k < this.rowNames.Count; k++)
                        writer.WriteLine(String.Join("\t", new[] { "ROW", this.rowNames[k], FormatValue(this.rowCosts[k]) }.Concat(this.rowValues[k].Select(FormatValue))));
                    foreach (var swap in this.Swaps)
                        writer.WriteLine("SWAP\t" + swap.Item1 + "\t" + swap.Item2);
                    foreach (string filter in this.RowIncludeFilter)
                        writer.WriteLine("ROWINCLUDE\t" + filter);
                    foreach (string filter in this.RowExcludeFilter)
                        writer.WriteLine("ROWEXCLUDE\t" + filter);
                    foreach (string filter in this.ColumnIncludeFilter)
                        writer.WriteLine("COLUMNINCLUDE\t" + filter);
                    foreach (string filter in this.ColumnExcludeFilter)
                        writer.WriteLine("COLUMNEXCLUDE\t" + filter);
                    writer.WriteLine("NONZERO\t" + this.ShowOnlyNonzero);
                    writer.WriteLine("ECONOMIC\t" + this.EconomicView);
                    writer.WriteLine("FORMAT\t" + DisplayFormat);
                    writer.WriteLine("TOLERANCE\t" + PivotThreshold.ToString("R", CultureInfo.InvariantCulture));
                }
                // The file name and IsDirty change only once the writer has closed without
                // throwing.
                this.fileName = path;
                this.IsDirty = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this.owner, String.Format(Properties.Resources.CannotSave, path, ex.Message), this.owner.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void Export(bool full)
        {
            var dialog = new SaveFileDialog() { DefaultExt = "html", Filter = Properties.Resources.HtmlFileFilter };
            // A cancelled dialog skips the export. A false return from HtmlExport.Write shows the
            // failure message.
            if (dialog.ShowDialog(this.owner).GetValueOrDefault(false) && !HtmlExport.Write(this, dialog.FileName, full))
                MessageBox.Show(this.owner, String.Format(Properties.Resources.ExportFailed, dialog.FileName), this.owner.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
