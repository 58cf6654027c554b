/*
 * Main viewer window for TRANCOL documents: it opens a document from the command line or the Open
 * command, shows the document's Results table in a DataGrid, and routes menu commands (save,
 * export, options, find, filter, view toggle) to the active TrancolDocument. Swaps are started
 * either by double-clicking a non-zero cell, which waits for the document's SwapCompleted event,
 * or from the swap chooser, which recalculates on a BackgroundWorker. While work is pending, the
 * grid and chooser are disabled and Running or the wait cursor are set, and each completion
 * handler undoes this. RefreshResultsGrid rebuilds every generated column from the current Results
 * after any change of view, filter, options or swap. Window placement, HTML export options and the
 * font chosen by the static constructor are kept in static fields and application settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Text;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BelneLia.PIMS.AO.XslSensWrapper;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Routed commands owned by this window; CommandCanExecute and CommandExecuted compare
        /// e.Command against these shared instances, except EditDescriptionCommand, which has its
        /// own handlers.
        /// </summary>
        public static RoutedUICommand ExportCommand = new RoutedUICommand("Export", "Export", typeof(MainWindow)) { Text = "Export the Current TRANCOL Report" };
        public static RoutedUICommand ViewOptionsCommand = new RoutedUICommand("Options", "Options", typeof(MainWindow));
        public static RoutedUICommand ToggleViewCommand = new RoutedUICommand("Toggle View", "Toggle View", typeof(MainWindow));
        public static RoutedUICommand FilterViewCommand = new RoutedUICommand("Filter", "Filter", typeof(MainWindow));
        public static RoutedUICommand ClearFiltersCommand = new RoutedUICommand("Clear Filters", "Clear Filters", typeof(MainWindow));
        public static RoutedUICommand EditDescriptionCommand = new RoutedUICommand("Edit Description", "Edit Description", typeof(MainWindow));
        /// <summary>
        /// Shared brushes exposed to the rest of the assembly; the flash effect below uses
        /// HighlightBrush and HighlightForegroundBrush.
        /// </summary>
        internal static Brush SwappedBrush = Brushes.LightGoldenrodYellow;
        internal static Brush IntersectBrush = Brushes.Gold;
        internal static Brush PivotWarningBrush = Brushes.LightGray;
        internal static Brush HighlightBrush = Brushes.OrangeRed;
        internal static Brush HighlightForegroundBrush = Brushes.White;
        /// <summary>
        /// Converters created once in the constructor and reused by every MultiBinding that
        /// RefreshResultsGrid builds, so rebuilding the columns does not create new converter
        /// instances.
        /// </summary>
        private IMultiValueConverter cellBorderConverter;
        private IMultiValueConverter cellBackgroundConverter;
        private IMultiValueConverter pivotWarning;
        private IMultiValueConverter pivotFormatter;

        /// <summary>
        /// HTML export options, static so the options dialog and other classes read one copy; the
        /// constructor overwrites these defaults with the saved settings, and the options dialog
        /// writes them back.
        /// </summary>
        internal static int HtmlColumns = 10;
        internal static int HtmlRows = 30;
        internal static bool HtmlSort = false;
        internal static int HtmlFontSize = 8;

        private string calculationStatus;
        /// <summary>
        /// Names of the row and column of the cell whose swap is pending, stored before AddSwap and
        /// read by ActiveDocument_SwapCompleted to scroll back to the result.
        /// </summary>
        private string swappedRowName;
        private string swappedColName;
        private static string _selectedFont = null;
        private bool fullExport = false;

        /// <summary>
        /// State of the find highlight: the header control being flashed, the lazily created timer,
        /// and the number of ticks since the last FlashCell call.
        /// </summary>
        private Control currentHighlightedCell;
        private DispatcherTimer flasher;
        private int flashCount;

        public MainWindow()
        {
            InitializeComponent();
            // SelectedFont and SelectedFontSize are already set here because the static
            // constructor runs before the first instance is created.
            FontFamily = new FontFamily(SelectedFont);
            FontSize = SelectedFontSize;

            // Each saved placement value is nullable and applied only when it has been stored, so
            // a first run keeps the XAML defaults.
            if (XLPTCViewer.Properties.Settings.Default.SavedWindowState.HasValue)
            {
                WindowState = XLPTCViewer.Properties.Settings.Default.SavedWindowState.Value;
            }


            if (XLPTCViewer.Properties.Settings.Default.SavedWindowPosition.HasValue)
            {
                // Manual startup location is required, otherwise WPF ignores Left and Top when the
                // window is first shown.
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = XLPTCViewer.Properties.Settings.Default.SavedWindowPosition.Value.X;
                Top = XLPTCViewer.Properties.Settings.Default.SavedWindowPosition.Value.Y;
            }

            if (XLPTCViewer.Properties.Settings.Default.SavedWindowSize.HasValue)
            {
                Width = XLPTCViewer.Properties.Settings.Default.SavedWindowSize.Value.Width;
                Height = XLPTCViewer.Properties.Settings.Default.SavedWindowSize.Value.Height;
            }

            HtmlColumns = XLPTCViewer.Properties.Settings.Default.HtmlColumns;
            HtmlRows = XLPTCViewer.Properties.Settings.Default.HtmlRows;
            HtmlSort = XLPTCViewer.Properties.Settings.Default.HtmlSort;
            HtmlFontSize = XLPTCViewer.Properties.Settings.Default.HtmlFontSize;

            cellBorderConverter = new SelectionBorderFormatter();
            cellBackgroundConverter = new SelectionFormatter();
            pivotWarning = new EpsConverter();
            pivotFormatter = new PivotFormatter();
            // Document opening waits for Loaded so that DataContext and the grid exist before
            // doc_FinishedOpen fills them.
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closing += MainWindow_Closing;
        }

        /// <summary>
        /// Closing is cancelled when the active document refuses to close, so the window settings
        /// are saved and the message callback is detached only when the window really closes.
        /// </summary>
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // we MIGHT not close, we only want to save some settings if we actually do close the document
            if ((this.ActiveDocument != null) && (!this.ActiveDocument.Close(false)))
            {
                e.Cancel = true;
                return;
            }

            XLPTCViewer.Properties.Settings.Default.SavedWindowSize = new Size(this.Width, this.Height);
            XLPTCViewer.Properties.Settings.Default.SavedWindowPosition = new Point(this.Left, this.Top);
            XLPTCViewer.Properties.Settings.Default.SavedWindowState = WindowState;
            XLPTCViewer.Properties.Settings.Default.Save();
            ActiveDocument = null;

            // Done with callback
            XlsSensFunctions.SetMessageCallback(null);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is its own binding source, so XAML bindings to CalculationStatus and
            // ActiveDocument resolve against these properties.
            DataContext = this;
            string[] args = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the program path at index 0, so a document path is present
            // only when there are two or more entries; only args[1] is used.
            if (args.Length > 1)
            {
                // The wait cursor set here is cleared in doc_FinishedOpen, whatever the result of
                // the open.
                Mouse.OverrideCursor = Cursors.Wait;
                XlsSensFunctions.SetMessageCallback(this.OnSensitivityMessage);
                TrancolDocument doc = new TrancolDocument(this);
                doc.FinishedOpen += doc_FinishedOpen;
                doc.OpenDocument(args[1]);
            }
            else
                this.RefreshResultsGrid();
        }

        /// <summary>
        /// Raises PropertyChanged only when the text actually changes, so setting the same status
        /// repeatedly does not refresh the bound status display.
        /// </summary>
        public string CalculationStatus
        {
            get { return calculationStatus; }
            set
            {
                if (calculationStatus != value)
                {
                    calculationStatus = value;
                    OnPropertyChanged("CalculationStatus");
                }
            }
        }

        /// <summary>
        /// Set only while the swap-chooser recalculation runs; CommandCanExecute reads it to
        /// disable Open, Save, Options, Export, Find and the filter commands during that time.
        /// </summary>
        public bool Running { get; set; }

        private void doc_FinishedOpen(object sender, System.EventArgs e)
        {
            // The handler is removed first, so a document that raises FinishedOpen again cannot be
            // handled twice.
            TrancolDocument doc = sender as TrancolDocument;
            if (doc != null)
            {
                doc.FinishedOpen -= doc_FinishedOpen;
            }

            // real open
            if (doc != null && doc.Opened)
            {
                ActiveDocument = doc;
                //  Reset toggles
                if (doc.EconomicView)
                {
                    this.economicViewMenu.IsChecked = true;
                    this.sensitivityViewMenu.IsChecked = false;
                }
                else
                {
                    this.economicViewMenu.IsChecked = false;
                    this.sensitivityViewMenu.IsChecked = true;
                }
                OnPropertyChanged("ActiveDocument");
                this.RefreshResultsGrid();
            }
            else
            {
                // When the open failed or was cancelled, only the status line is cleared;
                // ActiveDocument and the grid are not touched here.
                CalculationStatus = "";
            }
            Mouse.OverrideCursor = null;
        }
        #region Menu interaction

        #region Commands
        private void Exit(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Document commands need an open document and no running calculation; Export, Find and the
        /// filter commands also need a Results table; Open needs only that nothing is running; any
        /// other command, such as ToggleView, is enabled when no document is open or nothing is
        /// running.
        /// </summary>
        private void CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command.Equals(ApplicationCommands.Close)
                    || e.Command.Equals(ApplicationCommands.Save)
                    || e.Command.Equals(ApplicationCommands.SaveAs)
                    || e.Command.Equals(MainWindow.ViewOptionsCommand))
                e.CanExecute = this.ActiveDocument != null && !Running;
            else if (e.Command.Equals(MainWindow.ExportCommand)
                     || e.Command.Equals(ApplicationCommands.Find)
                     || e.Command.Equals(MainWindow.FilterViewCommand)
                     || e.Command.Equals(MainWindow.ClearFiltersCommand))
                e.CanExecute = this.ActiveDocument != null && !Running && this.ActiveDocument.Results != null;
            else if (e.Command.Equals(ApplicationCommands.Open))
                e.CanExecute = !Running;
            else
                e.CanExecute = this.ActiveDocument == null || !Running;
        }

        private void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command.Equals(ApplicationCommands.Open))
            {
                // need to close old first
                if ((this.ActiveDocument != null) && (!this.ActiveDocument.Close(false)))
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // The sensitivity callback is attached before opening so progress messages from
                // the open reach CalculationStatus.
                XlsSensFunctions.SetMessageCallback(this.OnSensitivityMessage);
                TrancolDocument doc = new TrancolDocument(this);
                doc.FinishedOpen += doc_FinishedOpen;
                doc.OpenDocument(null);
            }
            else if (e.Command.Equals(ApplicationCommands.Close))
            {
                // The status is cleared even if the document refused to close, while the grid
                // columns are removed only after a successful close.
                if (this.ActiveDocument != null && (this.ActiveDocument.Close(false)))
                {
                    this.ActiveDocument = null;
                    // Columns are removed from index 2 onward; the first two grid columns are
                    // fixed and are never removed here or in RefreshResultsGrid.
                    while (this.resultGrid.Columns.Count > 2)
                        this.resultGrid.Columns.RemoveAt(2);
                    OnPropertyChanged("ActiveDocument");
                }
                CalculationStatus = "";
            }
            else if (e.Command.Equals(ApplicationCommands.Save))
            {
                if (this.ActiveDocument != null)
                    this.ActiveDocument.Save(null);
            }
            else if (e.Command.Equals(ApplicationCommands.SaveAs))
            {
                if (this.ActiveDocument != null)
                    this.ActiveDocument.SaveAs();
            }
            else if (e.Command.Equals(MainWindow.ExportCommand))
            {
                if (this.ActiveDocument != null)
                    this.ActiveDocument.Export(this.fullExport);
            }
            else if (e.Command.Equals(MainWindow.ViewOptionsCommand))
            {
                if (this.ActiveDocument != null)
                {
                    // The dialog is seeded from the document, the static TrancolDocument display
                    // settings and the static HTML options; the changes below are applied only
                    // when the dialog returns true.
                    ViewOptionsDialog dialog = new ViewOptionsDialog() { Owner = this, ShowOnlyNonZeros = this.ActiveDocument.ShowOnlyNonzero, PivotTolerance = TrancolDocument.PivotThreshold.ToString(), Format = TrancolDocument.DisplayFormat, HtmlColumns = MainWindow.HtmlColumns, HtmlFontSize = MainWindow.HtmlFontSize, HtmlRows = MainWindow.HtmlRows, HtmlSort = MainWindow.HtmlSort };
                    if (dialog.ShowDialog().GetValueOrDefault(false))
                    {
                        bool dirty = false;
                        bool formatChanged = false;
                        if (this.ActiveDocument.ShowOnlyNonzero != dialog.ShowOnlyNonZeros)
                        {
                            this.ActiveDocument.ShowOnlyNonzero = dialog.ShowOnlyNonZeros;
                            dirty = true;
                        }

                        double tolerance = 0;
                        // A new pivot tolerance is accepted only if it parses, differs from the
                        // current value and is below 1; for example "0.001" is taken, while "2" or
                        // "abc" is ignored without a message.
                        if (Double.TryParse(dialog.PivotTolerance, out tolerance))
                        {
                            if ((tolerance != TrancolDocument.PivotThreshold) && tolerance < 1)
                            {
                                TrancolDocument.PivotThreshold = tolerance;
                                dirty = true;
                            }
                        }



                        if (dialog.Format != TrancolDocument.DisplayFormat)
                        {

                            TrancolDocument.DisplayFormat = dialog.Format;
                            dirty = true;
                            formatChanged = true;
                        }

                        // Any accepted change marks the document dirty and rebuilds the grid, so
                        // the new threshold and the nonzero filter take effect at once.
                        if (dirty)
                        {
                            this.ActiveDocument.IsDirty = true;
                            this.RefreshResultsGrid();
                        }

                        if (formatChanged)
                        {
                            // update any numbers if needed
                            foreach (DataRow row in this.resultGrid.ItemsSource)
                            {
                                // Each non-null Cost is set to null and back to the same value so
                                // it is assigned again after the display format changed; rows
                                // without a cost are skipped.
                                double? cost = row.Cost;
                                if (cost.HasValue)
                                {
                                    row.Cost = null;
                                    row.Cost = cost;
                                }
                            }
                        }

                        // The HTML options are copied and saved on every OK, whether or not they
                        // differ from the current values.
                        MainWindow.HtmlFontSize = dialog.HtmlFontSize;
                        XLPTCViewer.Properties.Settings.Default.HtmlFontSize = MainWindow.HtmlFontSize;
                        MainWindow.HtmlColumns = dialog.HtmlColumns;
                        XLPTCViewer.Properties.Settings.Default.HtmlColumns = MainWindow.HtmlColumns;
                        MainWindow.HtmlRows = dialog.HtmlRows;
                        XLPTCViewer.Properties.Settings.Default.HtmlRows = MainWindow.HtmlRows;
                        MainWindow.HtmlSort = dialog.HtmlSort;
                        XLPTCViewer.Properties.Settings.Default.HtmlSort = MainWindow.HtmlSort;
                        XLPTCViewer.Properties.Settings.Default.Save();
                    }
                }
            }
            else if (e.Command.Equals(MainWindow.ToggleViewCommand))
            {
                // Both menu checks are flipped together so exactly one stays checked; the document
                // is told whether the sensitivity view is now selected.
                this.sensitivityViewMenu.IsChecked = !this.sensitivityViewMenu.IsChecked;
                this.economicViewMenu.IsChecked = !this.economicViewMenu.IsChecked;
                if (this.ActiveDocument != null)
                {
                    this.ActiveDocument.SetView(this.sensitivityViewMenu.IsChecked);
                    this.RefreshResultsGrid();
                }
            }
            else if (e.Command.Equals(ApplicationCommands.Find))
            {
                if (this.ActiveDocument != null)
                {
                    FindDialog dialog = new FindDialog() { Owner = this };
                    dialog.SetSource(this.ActiveDocument.Results, false);
                    if (dialog.ShowDialog().GetValueOrDefault(false) && !String.IsNullOrEmpty(dialog.SelectedVariable))
                    {
                        // The chosen name is looked up first as a row name and, if no row matches,
                        // as a column header.
                        DataRow row = this.ActiveDocument.Results.Rows.FirstOrDefault(r => r.Name == dialog.SelectedVariable);
                        if (row != null)
                        {
                            resultGrid.ScrollIntoView(row);
                            // The header lookup is posted at Input priority so it runs after the
                            // layout pass that ScrollIntoView triggers, when the target row has
                            // been generated and FindRowHeader can find it.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action<DataRow>((r) =>
                            {
                                Control rowHeader = resultGrid.FindRowHeader(r);
                                FlashCell(rowHeader);
                            }), row );
                        }
                        else
                        {
                            foreach (DataGridColumn gridColumn in this.resultGrid.Columns)
                            {
                                if (gridColumn.Header.ToString() == dialog.SelectedVariable)
                                {
                                    resultGrid.ScrollIntoView(null, gridColumn);
                                    // Same deferral as for rows, so that the column header
                                    // scrolled into view exists before FindColumnHeader looks for
                                    // it; the loop stops at the first header that matches.
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action<string>((string col) =>
                                    {
                                        Control colHeader = resultGrid.FindColumnHeader(col);
                                        FlashCell(colHeader);
                                    }), dialog.SelectedVariable);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (e.Command.Equals(MainWindow.FilterViewCommand))
            {
                if (this.ActiveDocument != null)
                {
                    FilterVariables dialog = new FilterVariables() { Owner = this };
                    dialog.SetCurrentFilter(this.ActiveDocument.RowIncludeFilter, this.ActiveDocument.RowExcludeFilter, this.ActiveDocument.ColumnIncludeFilter, this.ActiveDocument.ColumnExcludeFilter);
                    if (dialog.ShowDialog().GetValueOrDefault(false))
                    {
                        //Check to see if the lists have really changed.
                        bool dirty = false;
                        // The new filters count as changed when any list differs in length from
                        // the document's list, with a null document list counted as 0, or when any
                        // entry differs at the same position, so reordering alone also counts as a
                        // change.
                        if (dialog.RowInclude.Count != (this.ActiveDocument.RowIncludeFilter == null ? 0 : this.ActiveDocument.RowIncludeFilter.Count))
                            dirty = true;
                        else if (dialog.RowExclude.Count != (this.ActiveDocument.RowExcludeFilter == null ? 0 : this.ActiveDocument.RowExcludeFilter.Count))
                            dirty = true;
                        else if (dialog.ColumnInclude.Count != (this.ActiveDocument.ColumnIncludeFilter == null ? 0 : this.ActiveDocument.ColumnIncludeFilter.Count))
                            dirty = true;
                        else if (dialog.ColumnExclude.Count != (this.ActiveDocument.ColumnExcludeFilter == null ? 0 : this.ActiveDocument.ColumnExcludeFilter.Count))
                            dirty = true;
                        else if (dialog.RowExclude.Count > 0 || dialog.RowInclude.Count > 0 || dialog.ColumnExclude.Count > 0 || dialog.ColumnInclude.Count > 0)
                        {
                            for (int i = 0; i < dialog.RowInclude.Count; i++)
                                if (dialog.RowInclude[i] != this.ActiveDocument.RowIncludeFilter[i])
                                {
                                    dirty = true;
                                    break;
                                }
                            if (!dirty)
                            {
                                for (int i = 0; i < dialog.RowExclude.Count; i++)
                                    if (dialog.RowExclude[i] != this.ActiveDocument.RowExcludeFilter[i])
                                    {
                                        dirty = true;
                                        break;
                                    }
                            }
                            if (!dirty)
                            {
                                for (int i = 0; i < dialog.ColumnInclude.Count; i++)
                                    if (dialog.ColumnInclude[i] != this.ActiveDocument.ColumnIncludeFilter[i])
                                    {
                                        dirty = true;
                                        break;
                                    }
                            }
                            if (!dirty)
                            {
                                for (int i = 0; i < dialog.ColumnExclude.Count; i++)
                                    if (dialog.ColumnExclude[i] != this.ActiveDocument.ColumnExcludeFilter[i])
                                    {
                                        dirty = true;
                                        break;
                                    }
                            }
                        }
                        // The document's lists are cleared and refilled in place rather than
                        // replaced, then FinishBuild rebuilds Results from the new filters before
                        // the grid is regenerated.
                        if (dirty)
                        {
                            this.ActiveDocument.IsDirty = true;
                            this.ActiveDocument.RowIncludeFilter.Clear();
                            foreach (var filter in dialog.RowInclude)
                            {
                                this.ActiveDocument.RowIncludeFilter.Add(filter);
                            }
                            this.ActiveDocument.RowExcludeFilter.Clear();
                            foreach (var filter in dialog.RowExclude)
                            {
                                this.ActiveDocument.RowExcludeFilter.Add(filter);
                            }
                            this.ActiveDocument.ColumnIncludeFilter.Clear();
                            foreach (var filter in dialog.ColumnInclude)
                            {
                                this.ActiveDocument.ColumnIncludeFilter.Add(filter);
                            }
                            this.ActiveDocument.ColumnExcludeFilter.Clear();
                            foreach (var filter in dialog.ColumnExclude)
                            {
                                this.ActiveDocument.ColumnExcludeFilter.Add(filter);
                            }
                            this.ActiveDocument.Results.FinishBuild();
                            this.RefreshResultsGrid();
                        }
                    }
                }
            }
            else if (e.Command.Equals(MainWindow.ClearFiltersCommand))
            {
                if (this.ActiveDocument != null)
                {
                    // Nothing is rebuilt when all four filter lists are already empty.
                    if (this.ActiveDocument.RowIncludeFilter.Count > 0 || this.ActiveDocument.RowExcludeFilter.Count > 0 || this.ActiveDocument.ColumnIncludeFilter.Count > 0 || this.ActiveDocument.ColumnExcludeFilter.Count > 0)
                    {
                        this.ActiveDocument.RowIncludeFilter.Clear();
                        this.ActiveDocument.RowExcludeFilter.Clear();
                        this.ActiveDocument.ColumnIncludeFilter.Clear();
                        this.ActiveDocument.ColumnExcludeFilter.Clear();
                        this.ActiveDocument.Results.FinishBuild();
                        this.RefreshResultsGrid();
                    }
                }
            }
        }

        /// <summary>
        /// Delete in the swap chooser is enabled only while at least one swap is selected.
        /// </summary>
        private void CanChooserDeleteExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SwapChooser.SelectedItems.Count > 0;
        }

        private void CanChooserPasteExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }

        /// <summary>
        /// Delete reuses the double-click handler, which removes all selected swaps; the null mouse
        /// argument is never read there.
        /// </summary>
        private void ChooserDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.swapChooser_OnDoubleClick(sender, null);
        }

        private void ChooserPasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {

        }
        #endregion


        /// <summary>
        /// Only the first selected cell is used; the grid's selection mode decides whether more
        /// than one can exist.
        /// </summary>
        private void dataGrid_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // let's find out what item was clicked on, and then change that item if they switch that one item
            DataGridCellInfo cell = this.resultGrid.SelectedCells.FirstOrDefault();
            if (this.ActiveDocument != null)
            {
                DataRow row = cell.Item as DataRow;
                if (row != null)
                {
                    string rowName = row.Name;
                    // The DJ, OBJFN and Cost rows and the Cost column are not swappable, so
                    // double-clicks on them do nothing.
                    if (rowName == "DJ" || rowName == "OBJFN" || rowName == "Cost")
                        return;
                    string column = cell.Column.Header as string;
                    if (String.IsNullOrEmpty(column) || column == "Cost")
                        return;
                    // A swap is requested only for a cell that has a value other than 0; null and
                    // zero cells are ignored.
                    if (row[column].HasValue)
                    {
                        if (row[column].Value != 0)
                        {
                            // The grid and chooser stay disabled until SwapCompleted fires; if
                            // AddSwap returns false no event will follow, so the handler is
                            // detached and both controls are enabled again at once.
                            this.resultGrid.IsEnabled = false;
                            this.SwapChooser.IsEnabled = false;
                            this.ActiveDocument.SwapCompleted += ActiveDocument_SwapCompleted;
                            swappedRowName = rowName;
                            swappedColName = column;
                            if (!this.ActiveDocument.AddSwap(rowName, column, false))
                            {
                                this.ActiveDocument.SwapCompleted -= ActiveDocument_SwapCompleted;
                                this.resultGrid.IsEnabled = true;
                                this.SwapChooser.IsEnabled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completion handler for DeleteSwap_Click; it detaches itself so the next swap request can
        /// subscribe again, re-enables the controls whether or not the swap succeeded, and rebuilds
        /// the grid only on success.
        /// </summary>
        void ActiveDocument_DeleteSwapCompleted(object sender, SuccessEventArg e)
        {
            (sender as TrancolDocument).SwapCompleted -= ActiveDocument_DeleteSwapCompleted;
            this.resultGrid.IsEnabled = true;
            this.SwapChooser.IsEnabled = true;
            if (!e.Success)
                return;

            // need to remove all the rows & columns
            this.RefreshResultsGrid();
        }

        /// <summary>
        /// Completion handler for a cell double-click; after the grid is rebuilt it scrolls to the
        /// first row and the first column whose name matches either remembered name, and scrolls
        /// only when both are found.
        /// </summary>
        void ActiveDocument_SwapCompleted(object sender, SuccessEventArg e)
        {
            (sender as TrancolDocument).SwapCompleted -= ActiveDocument_SwapCompleted;
            this.resultGrid.IsEnabled = true;
            this.SwapChooser.IsEnabled = true;
            if (!e.Success)
                return;

            // need to remove all the rows & columns
            this.RefreshResultsGrid();

            //  make sure the cell is visible
            object rowItem = null;
            DataGridColumn colItem = null;

            foreach (object item in resultGrid.Items)
            {
                var drow = item as DataRow;
                if (drow != null)
                {
                    if (drow.Name == swappedRowName || drow.Name == swappedColName)
                    {
                        rowItem = item;
                        break;
                    }
                }
            }

            foreach (DataGridColumn col in resultGrid.Columns)
            {
                if (col.Header.ToString() == swappedRowName || col.Header.ToString() == swappedColName)
                {
                    colItem = col;
                    break;
                }
            }

            if ((rowItem != null) && (colItem != null))
            {
                resultGrid.ScrollIntoView(rowItem, colItem);
            }
        }

        /// <summary>
        /// The selected tuples are copied to a separate list so the loop over SelectedItems ends
        /// before AddSwap changes the document.
        /// </summary>
        private void swapChooser_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            List<Tuple<string, string>> removedSwaps = new List<Tuple<string, string>>();
            foreach (object item in this.SwapChooser.SelectedItems)
            {
                // we just have a tuple
                var tupleItem = item as Tuple<string, string>;
                if (tupleItem != null)
                {
                    removedSwaps.Add(new Tuple<string, string>(tupleItem.Item1, tupleItem.Item2));
                }
            }

            foreach (var tupleItem in removedSwaps)
            {
                // Each selected swap is passed to AddSwap with true; the recalculation below runs
                // once for all of them.
                this.ActiveDocument.AddSwap(tupleItem.Item1, tupleItem.Item2, true);
            }

            if (removedSwaps.Count > 0)
            {
                // From here until calculateWorker_RunWorkerCompletedSwap, Running blocks the
                // document commands and the grid and chooser are disabled.
                this.CalculationStatus = XLPTCViewer.Properties.Resources.CalculatingSensitivity;
                Mouse.OverrideCursor = Cursors.Wait;
                this.Running = true;
                this.resultGrid.IsEnabled = false;
                this.SwapChooser.IsEnabled = false;

                var calculateWorker = new BackgroundWorker();
                calculateWorker.DoWork += new DoWorkEventHandler(calculateWorker_DoWork);
                calculateWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(calculateWorker_RunWorkerCompletedSwap);
                calculateWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The worker's result is a status string: null or empty means success, otherwise the
        /// string itself is shown as the status; the controls are released and the grid is rebuilt
        /// in either case.
        /// </summary>
        private void calculateWorker_RunWorkerCompletedSwap(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).DoWork -= this.calculateWorker_DoWork;
            (sender as BackgroundWorker).RunWorkerCompleted -= this.calculateWorker_RunWorkerCompletedSwap;
            if (String.IsNullOrEmpty(e.Result as string))
            {
                CalculationStatus = XLPTCViewer.Properties.Resources.Succeeded;
            }
            else
            {
                CalculationStatus = e.Result as string;
            }
            Running = false;
            Mouse.OverrideCursor = null;
            this.resultGrid.IsEnabled = true;
            this.SwapChooser.IsEnabled = true;
            this.RefreshResultsGrid();
        }

        /// <summary>
        /// Runs on a background thread; Calculate's return value becomes e.Result for the
        /// completion handler.
        /// </summary>
        private void calculateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = this.ActiveDocument.Calculate();
        }
        #endregion

        public TrancolDocument ActiveDocument { get; set; }

        /// <summary>
        /// Rebuilds every generated result column from ActiveDocument.Results, keeping the first
        /// two columns; it saves the caller's override cursor and restores it on every exit, so a
        /// wait cursor set by the caller survives.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void RefreshResultsGrid()
        {
            var oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            // Columns are removed from the end, and each one's Binding is cleared before it is
            // taken out of the grid.
            while (this.resultGrid.Columns.Count > 2)
            {
                var textCol = this.resultGrid.Columns[resultGrid.Columns.Count-1] as DataGridBoundColumn;
                if (textCol != null)
                    textCol.Binding = null;
                this.resultGrid.Columns.RemoveAt(resultGrid.Columns.Count - 1);
            }
            if (this.ActiveDocument != null && this.ActiveDocument.Results != null)
            {
                Style cellNumberFormatter = this.costColumn.ElementStyle;
                DataTable resultData = this.ActiveDocument.Results;
                if (resultData == null)
                {
                    Mouse.OverrideCursor = oldCursor;
                    return;
                }

                // add all the BACKGROUND for the cost column
                MultiBinding backgroundbind = new MultiBinding()
                {
                    FallbackValue = Brushes.Transparent,
                    Converter = cellBackgroundConverter,
                    Bindings = { new Binding() }
                };

                // The cost column's cell style is created only once, so later refreshes keep the
                // first one; it is based on the grid's implicit DataGridCell style so the default
                // look is kept.
                if (this.costColumn.CellStyle == null)
                {
                    this.costColumn.CellStyle = new Style(typeof(DataGridCell), this.resultGrid.FindResource(typeof(DataGridCell)) as Style);
                    this.costColumn.CellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, backgroundbind));
                }

                // Each Results column gets a new style whose background, border and foreground
                // converters receive the row item together with that column's Swapped and Name
                // values, so every cell can be coloured by both its row and its column.
                foreach (DataColumn idColumn in resultData.Columns)
                {
                    backgroundbind = new MultiBinding()
                    {
                        FallbackValue = Brushes.Transparent,
                        Converter = cellBackgroundConverter,
                        Bindings = { new Binding(), new Binding("Swapped") { Source = idColumn }, new Binding("Name") { Source = idColumn } }
                    };
                    MultiBinding borderbind = new MultiBinding()
                    {
                        FallbackValue = Brushes.Transparent,
                        Converter = cellBorderConverter,
                        Bindings = { new Binding(), new Binding("Swapped") { Source = idColumn }, new Binding("Name") { Source = idColumn } }
                    };
                    MultiBinding fontcolorbind = new MultiBinding()
                    {
                        FallbackValue = Brushes.Black,
                        Converter = pivotWarning,
                        Bindings = { new Binding(), new Binding("Name") { Source = idColumn } }
                    };

                    Style bindingStyle = new Style(typeof(DataGridCell), this.resultGrid.FindResource(typeof(DataGridCell)) as Style);
                    bindingStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, backgroundbind));
                    bindingStyle.Setters.Add(new Setter(DataGridCell.ForegroundProperty, fontcolorbind));
                    bindingStyle.Setters.Add(new Setter(DataGridCell.BorderBrushProperty, borderbind));
                    // Escapes the square brackets in the column name by putting ^ in front of each
                    // one, because the name is used inside an indexer path "[...]" and a bare
                    // bracket would end that indexer; for example "A[1]" becomes "A^[1^]".
                    string column = idColumn.Name;
                    int len = column.Length;
                    string colValue = "";
                    string processString = column;
                    int index = -1;
                    // Closing brackets are handled first; the loop limit of the name's length is
                    // never reached because each pass consumes at least one character.
                    for (int i = 0; i < len; i++)
                    {
                        index = processString.IndexOf(']');
                        if (index > -1)
                        {
                            colValue = colValue + processString.Substring(0, index) + "^]";
                            processString = processString.Substring(index + 1);
                        }
                        else
                            break;
                    }
                    column = colValue + processString;
                    len = column.Length;
                    colValue = "";
                    processString = column;
                    // Opening brackets are escaped in a second pass over the result of the first
                    // pass, so "^]" sequences already inserted are carried along unchanged.
                    for (int i = 0; i < len; i++)
                    {
                        index = processString.IndexOf('[');
                        if (index > -1)
                        {
                            colValue = colValue + processString.Substring(0, index) + "^[";
                            processString = processString.Substring(index + 1);
                        }
                        else
                            break;
                    }
                    column = colValue + processString;
                    // The cell value is a one-way MultiBinding of the row's indexer for this
                    // column and the row's Name, formatted by pivotFormatter; ElementStyle is
                    // shared with the cost column so numbers look the same.
                    DataGridTextColumn col = new DataGridTextColumn()
                    {
                        Header = idColumn.Header,
                        Binding = new MultiBinding() { Bindings = { new Binding("[" + column + "]"), new Binding("Name") }, Mode = BindingMode.OneWay, Converter = pivotFormatter },
                        ElementStyle = cellNumberFormatter,
                        CanUserReorder = false,
                        CanUserSort = true,
                        CellStyle = bindingStyle
                    };
                    this.resultGrid.Columns.Add(col);
                }
            }
            Mouse.OverrideCursor = oldCursor;
        }

        /// <summary>
        /// Callback registered with XlsSensFunctions; each message replaces the current status
        /// text.
        /// </summary>
        private void OnSensitivityMessage(int severity, String message)
        {
            this.CalculationStatus = message;
        }

        public static string SelectedFont {
            get { return _selectedFont; }
            private set { _selectedFont = value; }
        }

        public static int SelectedFontSize { get; private set;  }

        /// <summary>
        /// Runs once before the first MainWindow is created: Segoe UI at size 12 is used when that
        /// font is installed, otherwise Tahoma at size 11.
        /// </summary>
        static MainWindow()
        {
            InstalledFontCollection fonts = new InstalledFontCollection();
            if (fonts.Families.FirstOrDefault(family => family.Name == "Segoe UI") != null)
            {
                MainWindow.SelectedFont = "Segoe UI";
                MainWindow.SelectedFontSize = 12;
            }
            else
            {
                MainWindow.SelectedFont = "Tahoma";
                MainWindow.SelectedFontSize = 11;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        private void AboutBoxMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var aboutBox = new Belnelia.SupplyChain.DotNet.Util.AtAboutBox(Assembly.GetExecutingAssembly());
            aboutBox.Show("XLP TRANCOL Viewer", "1985", "");
        }

        /// <summary>
        /// Keeps the two view items mutually exclusive: unchecking Sensitivity checks Economic, and
        /// the document view then follows the Sensitivity check.
        /// </summary>
        private void Sensitivity_Click(object sender, RoutedEventArgs e)
        {
            if (this.sensitivityViewMenu.IsChecked)
                this.economicViewMenu.IsChecked = false;
            else
                this.economicViewMenu.IsChecked = true;
            if (this.ActiveDocument != null)
            {
                this.ActiveDocument.SetView(this.sensitivityViewMenu.IsChecked);
                this.RefreshResultsGrid();
            }
        }

        /// <summary>
        /// Mirror of Sensitivity_Click: the Sensitivity check is set to the opposite of Economic,
        /// and SetView still receives the Sensitivity state.
        /// </summary>
        private void Economic_Click(object sender, RoutedEventArgs e)
        {
            if (this.economicViewMenu.IsChecked)
                this.sensitivityViewMenu.IsChecked = false;
            else
                this.sensitivityViewMenu.IsChecked = true;
            if (this.ActiveDocument != null)
                this.ActiveDocument.SetView(this.sensitivityViewMenu.IsChecked);
            if (this.ActiveDocument != null)
                this.RefreshResultsGrid();
        }

        /// <summary>
        /// Copies the menu check into fullExport, which the Export command passes to
        /// ActiveDocument.Export.
        /// </summary>
        private void FullExport_Click(object sender, RoutedEventArgs e)
        {
            if (this.fullExportMenu.IsChecked)
                fullExport = true;
            else
                fullExport = false;
        }

        /// <summary>
        /// Editing the description needs only an open document; it is not blocked while Running is
        /// set.
        /// </summary>
        public void CanExecuteEditDescription(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ActiveDocument != null;
        }

        /// <summary>
        /// UpdateTarget reloads the editor from its source, so text left from an earlier cancelled
        /// edit is discarded before the editor is shown; losing focus later commits the text.
        /// </summary>
        public void EditDescriptionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.CaseNameValueEditor.Visibility = System.Windows.Visibility.Visible;
            CaseNameValueEditor.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.CaseNameValueEditor.Focus();
            CaseNameValueEditor.LostFocus += CaseNameValueEditor_LostFocus;
        }

        /// <summary>
        /// Commits the edited text to its source, then detaches itself so that one edit is
        /// committed only once.
        /// </summary>
        void CaseNameValueEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            CaseNameValueEditor.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            CaseNameValueEditor.LostFocus -= CaseNameValueEditor_LostFocus;
            this.CaseNameValueEditor.Visibility = System.Windows.Visibility.Hidden; 

        }

        /// <summary>
        /// Escape and Enter close the editor only when no text is selected; Escape hides it without
        /// committing and Enter commits first. LostFocus is detached before hiding so a focus
        /// change caused by hiding cannot commit the text again.
        /// </summary>
        private void CaseNameValueEditor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (String.IsNullOrEmpty(CaseNameValueEditor.SelectedText))
                {
                    e.Handled = true;
                    CaseNameValueEditor.LostFocus -= CaseNameValueEditor_LostFocus;
                    this.CaseNameValueEditor.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else if (e.Key == Key.Enter)
            {
                if (String.IsNullOrEmpty(CaseNameValueEditor.SelectedText))
                {
                    CaseNameValueEditor.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    e.Handled = true;
                    CaseNameValueEditor.LostFocus -= CaseNameValueEditor_LostFocus;
                    this.CaseNameValueEditor.Visibility = System.Windows.Visibility.Hidden; 
                }
            }
        }

        /// <summary>
        /// The clicked button's DataContext is the swap tuple of its chooser item; the swap is sent
        /// through AddSwap with false, and the grid and chooser stay disabled until
        /// ActiveDocument_DeleteSwapCompleted runs, or are re-enabled at once when AddSwap returns
        /// false.
        /// </summary>
        private void DeleteSwap_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var item = (sender as Button).DataContext as Tuple<string, string>;
                if (item != null)
                {
                    this.resultGrid.IsEnabled = false;
                    this.SwapChooser.IsEnabled = false;
                    this.ActiveDocument.SwapCompleted += ActiveDocument_DeleteSwapCompleted;
                    if (!this.ActiveDocument.AddSwap(item.Item1, item.Item2, false))
                    {
                        this.ActiveDocument.SwapCompleted -= ActiveDocument_DeleteSwapCompleted;
                        this.resultGrid.IsEnabled = true;
                        this.SwapChooser.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any header still highlighted from an earlier call is restored by clearing its local
        /// values, so only one header flashes at a time; a null argument just stops that highlight.
        /// The count is reset, so a new call restarts the full sequence.
        /// </summary>
        private void FlashCell(Control flashMe)
        {
            // flash of course must be for only display, thus we shouldn't really use the Background or Foreground of the control because we'd have to bind back to the core object for that right now.
            if (this.currentHighlightedCell != null)
            {
                this.currentHighlightedCell.SetValue(DataGridRow.BackgroundProperty, DependencyProperty.UnsetValue);
                this.currentHighlightedCell.SetValue(DataGridRow.ForegroundProperty, DependencyProperty.UnsetValue);
                this.currentHighlightedCell = null;
            }
            if (flashMe != null)
                this.currentHighlightedCell = flashMe;

            this.flashCount = 0;
            if (this.flasher == null)
            {
                this.flasher = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Input);
                // 2,500,000 ticks of 100 ns each is 250 ms; the timer is created once and reused
                // by later calls.
                this.flasher.Interval = new TimeSpan(2500000);  // 250 ms per tick, 5 flashes
                this.flasher.Tick += flasher_Tick;
            }
            this.flasher.Start();
        }

        /// <summary>
        /// Odd ticks set the highlight brushes and even ticks clear them, so ticks 1 to 10 give
        /// five flashes; the timer stops after tick 10, which is an even tick, so the header ends
        /// in its normal colours.
        /// </summary>
        void flasher_Tick(object sender, EventArgs e)
        {
            flashCount++;
            if (this.currentHighlightedCell != null)
            {
                if (flashCount % 2 == 0)
                {
                    this.currentHighlightedCell.SetValue(DataGridRow.BackgroundProperty, DependencyProperty.UnsetValue);
                    this.currentHighlightedCell.SetValue(DataGridRow.ForegroundProperty, DependencyProperty.UnsetValue);
                    
                }
                else
                {
                    this.currentHighlightedCell.SetValue(DataGridRow.BackgroundProperty, MainWindow.HighlightBrush);
                    this.currentHighlightedCell.SetValue(DataGridRow.ForegroundProperty, MainWindow.HighlightForegroundBrush);
                }
            }
            if (flashCount > 9)
            {
                this.flasher.Stop();
            }
        }
    }
}
