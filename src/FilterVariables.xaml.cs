namespace BelneLia.PIMS.AO.XLPTCViewer {
    using System.Windows;
    
    
    /// <summary>
    /// DataColumn
    /// </summary>
    public class DataColumn : NotifiableObjectBase {

        /// <summary>
        /// CreateColumn sets Name to the header. Rows look up their values by this name, so it must
        /// not change once the column is in a table.
        /// </summary>
        private static readonly System.Windows.DependencyPropertyKey NamePropertyKey =
          DependencyProperty.RegisterReadOnly("Name", typeof(string), typeof(DataColumn), new PropertyMetadata());
        public static readonly DependencyProperty NameProperty =
          NamePropertyKey.DependencyProperty;
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            internal set { SetValue(NamePropertyKey, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
          DependencyProperty.Register("Header", typeof(string), typeof(DataColumn));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Calculate sets this for a column whose name is not among the file's columns, that is, a
        /// name that came in through a swap.
        /// </summary>
        private static readonly System.Windows.DependencyPropertyKey SwappedPropertyKey =
          DependencyProperty.RegisterReadOnly("Swapped", typeof(bool), typeof(DataColumn), new PropertyMetadata(false));
        public static readonly DependencyProperty SwappedProperty =
          SwappedPropertyKey.DependencyProperty;
        public bool Swapped
        {
            get { return (bool)GetValue(SwappedProperty); }
            internal set { SetValue(SwappedPropertyKey, value); }
        }

        public static readonly DependencyProperty HeaderTextVerticalAlignmentProperty =
          DependencyProperty.Register("HeaderTextVerticalAlignment", typeof(VerticalAlignment), typeof(DataColumn),
          new PropertyMetadata(VerticalAlignment.Center));
        public VerticalAlignment HeaderTextVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(HeaderTextVerticalAlignmentProperty); }
            set { SetValue(HeaderTextVerticalAlignmentProperty, value); }
        }

        public DataColumn()
           : base()
        {
        }

        public DataColumn(string header)
           : this()
        {
            Header = header;
        }

        /// <summary>
        /// A plain property with no change notice. AddValue sets it when any row stores a nonzero
        /// value under this column.
        /// </summary>
        public bool HasNonzero
        {
            get;
            internal set;
        }
    }
}


namespace BelneLia.PIMS.AO.XLPTCViewer {
    using System.Windows;
    using System;
    using System.Collections.Generic;
    
    
    /// <summary>
    /// DataRow
    /// </summary>
    public class DataRow : NotifiableObjectBase {

        private static readonly System.Windows.DependencyPropertyKey CostPropertyKey =
            DependencyProperty.RegisterReadOnly("Cost", typeof(Nullable<double>), typeof(DataRow), new PropertyMetadata());
        public static readonly DependencyProperty CostProperty =
            CostPropertyKey.DependencyProperty;
        public Nullable<double> Cost
        {
            get { return (Nullable<double>)GetValue(CostProperty); }
            internal set { SetValue(CostPropertyKey, value); }
        }

        private static readonly System.Windows.DependencyPropertyKey SwappedPropertyKey =
          DependencyProperty.RegisterReadOnly("Swapped", typeof(bool), typeof(DataRow), new PropertyMetadata(false));
        public static readonly DependencyProperty SwappedProperty =
          SwappedPropertyKey.DependencyProperty;
        public bool Swapped
        {
            get { return (bool)GetValue(SwappedProperty); }
            internal set { SetValue(SwappedPropertyKey, value); }
        }

        public string SwappedWith
        {
            get;
            internal set;
        }

        /// <summary>
        /// Calculate stores only nonzero values here, keyed by column name.
        /// </summary>
        private Dictionary<string, Nullable<double>> values;

        private static readonly System.Windows.DependencyPropertyKey NamePropertyKey =
          DependencyProperty.RegisterReadOnly("Name", typeof(string), typeof(DataRow), new PropertyMetadata());
        public static readonly DependencyProperty NameProperty =
          NamePropertyKey.DependencyProperty;
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            internal set { SetValue(NamePropertyKey, value); }
        }
        public bool HasNonzero
        {
            get;
            internal set;
        }

        public DataTable DataTable
        {
            get;
            private set;
        }

        /// <summary>
        /// True when the constructor got the table. InternalSetDataTable then leaves it alone, so
        /// only a row made without a table can take one later.
        /// </summary>
        private readonly bool _setParentTableInCtor;
        internal void InternalSetDataTable(DataTable parentTable)
        {
            if (!_setParentTableInCtor)
                this.DataTable = parentTable;
        }

        public DataRow()
        {
            _setParentTableInCtor = false;
            values = new Dictionary<string, Nullable<double>>();
        }

        public DataRow(DataTable parentDataTable)
        {
            if(parentDataTable == null) throw new ArgumentNullException("parentDataTable");
            values = new Dictionary<string, Nullable<double>>();

            this.DataTable = parentDataTable;

            _setParentTableInCtor = true;
        }

        private DataColumn GetColumn(string fieldName)
        {
            if (this.DataTable == null || !this.DataTable._columnFinder.ContainsKey(fieldName)) return null;
            return this.DataTable._columnFinder[fieldName];
        }

        /// <summary>
        /// A later value under the same column replaces the earlier one. The nonzero flags on the
        /// row and the column are only set here, never cleared: replacing 5 with 0 leaves
        /// HasNonzero true. Null counts as zero.
        /// </summary>
        internal void AddValue(string columnName, Nullable<double> value)
        {
            if(values != null) {
                values[columnName] = value;
                if (value.GetValueOrDefault(0) != 0) {
                    HasNonzero = true;
                    var column = GetColumn(columnName);
                    if (column != null) column.HasNonzero = true;
                }
            }
        }

        /// <summary>
        /// Needs DataTable set, since it reads the owner's view. In the economic view with a cost,
        /// the value is scaled by it: 2.5 under a cost of 4 reads 10. A name with no stored value
        /// reads null, not 0.
        /// </summary>
        public Nullable<double> this[string index]
        {
            get
            {
                if (this.DataTable.Owner.EconomicView && Cost != null) {
                    if (!values.ContainsKey(index))
                    {
                        return null;
                    }
                    else
                    {
                        var val = values[index];
                        var cost = this.Cost;
                        if(val == null || cost == null)
                        {
                            return null;
                        }
                        else
                        {
                            return val.GetValueOrDefault() * cost.GetValueOrDefault();
                        }
                    }
                }
                else {
                    if (!values.ContainsKey(index)) return null;
                    return values[index];
                }
            }
        }

        /// <summary>
        /// The position counts over every created column, including those FinishBuild hid, not over
        /// Columns. A position out of range, or a row with no table, reads as null.
        /// </summary>
        public Nullable<double> this[int index]
        {
            get
            {
                if(this.DataTable != null && index < this.DataTable._columns.Count && index > -1) {
                    var columnName = this.DataTable._columns[index].Name;
                    return this[columnName];
                }

                return null;
            }
        }
    }
}


namespace BelneLia.PIMS.AO.XLPTCViewer {
    using System.Windows;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    
    
    /// <summary>
    /// DataTable
    /// </summary>
    public class DataTable : NotifiableObjectBase {

        private static readonly System.Windows.DependencyPropertyKey ColumnsPropertyKey =
          DependencyProperty.RegisterReadOnly("Columns", typeof(ObservableCollection<DataColumn>), typeof(DataTable), new PropertyMetadata());
        public static readonly DependencyProperty ColumnsProperty =
          ColumnsPropertyKey.DependencyProperty;
        public ObservableCollection<DataColumn> Columns
        {
            get { return (ObservableCollection<DataColumn>)GetValue(ColumnsProperty); }
            protected set { SetValue(ColumnsPropertyKey, value); }
        }

        private static readonly System.Windows.DependencyPropertyKey RowsPropertyKey =
          DependencyProperty.RegisterReadOnly("Rows", typeof(ObservableCollection<DataRow>), typeof(DataTable), new PropertyMetadata());
        public static readonly DependencyProperty RowsProperty =
          RowsPropertyKey.DependencyProperty;
        public ObservableCollection<DataRow> Rows
        {
            get { return (ObservableCollection<DataRow>)GetValue(RowsProperty); }
            private set { SetValue(RowsPropertyKey, value); }
        }

        private static readonly System.Windows.DependencyPropertyKey ModelNamePropertyKey =
          DependencyProperty.RegisterReadOnly("ModelName", typeof(string), typeof(DataTable), new PropertyMetadata());
        public static readonly DependencyProperty ModelNameProperty =
          ModelNamePropertyKey.DependencyProperty;
        public string ModelName
        {
            get { return (string)GetValue(ModelNameProperty); }
            internal set { SetValue(ModelNamePropertyKey, value); }
        }

        private static readonly System.Windows.DependencyPropertyKey CaseNumberPropertyKey =
          DependencyProperty.RegisterReadOnly("CaseNumber", typeof(string), typeof(DataTable), new PropertyMetadata());
        public static readonly DependencyProperty CaseNumberProperty =
          CaseNumberPropertyKey.DependencyProperty;
        public string CaseNumber
        {
            get { return (string)GetValue(CaseNumberProperty); }
            internal set { SetValue(CaseNumberPropertyKey, value); }
        }

        // The description is edited in place; an edit goes to the document and makes it dirty.
        public static readonly DependencyProperty CaseNameProperty =
          DependencyProperty.Register("CaseName", typeof(string), typeof(DataTable), new PropertyMetadata(OnCaseNameChanged));
        public string CaseName
        {
            get { return (string)GetValue(CaseNameProperty); }
            set { SetValue(CaseNameProperty, value); }
        }

        /// <summary>
        /// Calculate copies the description into each new table. The comparison keeps that copy
        /// from marking the document dirty, so only a real edit does.
        /// </summary>
        private static void OnCaseNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = ((DataTable)d).Owner;
            if (owner.CaseDescription != (string)e.NewValue)
            {
                owner.CaseDescription = (string)e.NewValue;
                owner.IsDirty = true;
            }
        }

        private static readonly System.Windows.DependencyPropertyKey TimeStampPropertyKey =
          DependencyProperty.RegisterReadOnly("TimeStamp", typeof(string), typeof(DataTable), new PropertyMetadata());
        public static readonly DependencyProperty TimeStampProperty =
          TimeStampPropertyKey.DependencyProperty;
        public string TimeStamp
        {
            get { return (string)GetValue(TimeStampProperty); }
            internal set { SetValue(TimeStampPropertyKey, value); }
        }

        /// <summary>
        /// _rows and _columns keep everything in creation order. Rows and Columns are the filtered
        /// copies FinishBuild makes from them.
        /// </summary>
        private List<DataRow> _rows;
        internal List<DataColumn> _columns;
        internal Dictionary<string, DataColumn> _columnFinder;
        public DataTable(TrancolDocument owner) {
            _rows = new List<DataRow>();
            _columns = new List<DataColumn>();
            _columnFinder = new Dictionary<string, DataColumn>();
            this.Owner = owner;
        }

        public TrancolDocument Owner
        {
            get;
            internal set;
        }

        /// <summary>
        /// The header is also the column's Name and its key in _columnFinder. A second column with
        /// the same header therefore throws ArgumentException, and lookup is case-sensitive.
        /// </summary>
        public DataColumn CreateColumn(string header)
        {
            var col = new DataColumn(header);
            col.Name = header;
            _columns.Add(col);
            _columnFinder.Add(header, col);
            return col;
        }

        public DataRow CreateRow(string header)
        {
            var row = new DataRow(this);
            row.Name = header;
            _rows.Add(row);
            return row;
        }

        /// <summary>
        /// A filter matches a name that starts with it, letter by letter and ignoring case, where
        /// '*' stands for any one character. "A*C" matches "ABC", "abcd" and "AXC9" but not "ABD"
        /// or the shorter "AB". An empty filter matches every name.
        /// </summary>
        private bool MatchesFilter(string varName, string filter)
        {
            if (varName.Length < filter.Length) return false;
            for (int i = 0; i < filter.Length; i++)
            {
                if (filter[i] != '*' && char.ToLower(filter[i]) != char.ToLower(varName[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// DJ, OBJFN and Cost pass whatever the filters say. Otherwise a non-empty include list
        /// needs at least one match, and any exclude match then rejects, so exclude wins over
        /// include. With both lists empty every name passes.
        /// </summary>
        private bool FilterAccept(string varName, bool row)
        {
            if (string.Compare(varName, "DJ", true) == 0) return true;
            if (string.Compare(varName, "OBJFN", true) == 0) return true;
            if (string.Compare(varName, "Cost", true) == 0) return true; //do not filter out cost column

            var include = row ? Owner.RowIncludeFilter : Owner.ColumnIncludeFilter;
            var exclude = row ? Owner.RowExcludeFilter : this.Owner.ColumnExcludeFilter;

            if (include != null && include.Count > 0)
            {
                bool hit = false;
                foreach (var filter in include)
                {
                    if (MatchesFilter(varName, filter))
                    {
                        hit = true;
                        break;
                    }
                }

                if (!hit) return false;
            }

            if (exclude != null)
            {
                foreach (var filter in exclude)
                {
                    if (MatchesFilter(varName, filter)) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the visible Rows and Columns from every row and column created, as new
        /// collections each time, so it can run again after any filter or view change. In the
        /// economic view a row whose cost is 0 is dropped, while a missing cost counts as 1 and
        /// keeps the row.
        /// </summary>
        public void FinishBuild()
        {
            if (Owner.EconomicView) {
                this.Rows = new ObservableCollection<DataRow>(_rows.Where(r => (r.Cost.GetValueOrDefault(1) != 0 && (!Owner.ShowOnlyNonzero || r.HasNonzero) && FilterAccept(r.Name, true))));
            }
            else {
                if(Owner.ShowOnlyNonzero) this.Rows = new ObservableCollection<DataRow>(_rows.Where(r => (r.HasNonzero && FilterAccept(r.Name, true))));
                else this.Rows = new ObservableCollection<DataRow>(_rows.Where(r => (FilterAccept(r.Name, true))));
            }

            if (Owner.ShowOnlyNonzero) this.Columns = new ObservableCollection<DataColumn>(_columns.Where(col => (col.HasNonzero && FilterAccept(col.Name, false))));
            else this.Columns = new ObservableCollection<DataColumn>(_columns.Where(col => (FilterAccept(col.Name, false))));
        }

        /// <summary>
        /// A fresh unfiltered copy on each read; changing it does not touch the table.
        /// </summary>
        internal ObservableCollection<DataRow> AllRows { get { return new ObservableCollection<DataRow>(_rows); } }
        internal ObservableCollection<DataColumn> AllColumns { get { return new ObservableCollection<DataColumn>(_columns); } }
    }
}


namespace BelneLia.PIMS.AO.XLPTCViewer {
    using System.IO;
    using System.Text;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using Microsoft.Win32;
    
    
    /// <summary>
    /// FilterVariables
    /// </summary>
    public partial class FilterVariables : System.Windows.Window {

        public static RoutedUICommand ClearFiltersCommand = new RoutedUICommand("Clear Filters", "Clear Filters", typeof(FilterVariables));

        /// <summary>
        /// The four lists are made before InitializeComponent and never replaced. Their setters
        /// raise no change notice, so anything bound to them keeps the same instances and sees only
        /// Add, Remove and Clear.
        /// </summary>
        public FilterVariables()
        {
            RowInclude = new ObservableCollection<string>();
            RowExclude = new ObservableCollection<string>();
            ColumnInclude = new ObservableCollection<string>();
            ColumnExclude = new ObservableCollection<string>();
            InitializeComponent();
            enterColInclude.Focus();
        }

        /// <summary>
        /// Copies into the existing collections rather than replacing them. Each list must be
        /// non-null.
        /// </summary>
        public void SetCurrentFilter(List<string> rowInclude, List<string> rowExclude, List<string> colInclude, List<string> colExclude)
        {
            RowInclude.Clear();
            foreach (var filter in rowInclude) RowInclude.Add(filter);

            RowExclude.Clear();
            foreach (var filter in rowExclude) RowExclude.Add(filter);

            ColumnInclude.Clear();
            foreach (var filter in colInclude) ColumnInclude.Add(filter);

            ColumnExclude.Clear();
            foreach (var filter in colExclude) ColumnExclude.Add(filter);
        }

        public ObservableCollection<string> RowInclude
        {
            get;
            private set;
        }

        public ObservableCollection<string> RowExclude
        {
            get;
            private set;
        }

        public ObservableCollection<string> ColumnInclude
        {
            get;
            private set;
        }

        public ObservableCollection<string> ColumnExclude
        {
            get;
            private set;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ClearFiltersExecute(object sender, ExecutedRoutedEventArgs e)
        {
            RowInclude.Clear();
            RowExclude.Clear();
            ColumnInclude.Clear();
            ColumnExclude.Clear();
        }

        /// <summary>
        /// The layout is an Int32 count, then for each entry an Int32 byte length and that many
        /// ASCII bytes. An entry of length zero or less is skipped without reading bytes. Running
        /// out of data throws, which Import_Click catches.
        /// </summary>
        private static void ReadFilterList(BinaryReader reader, ObservableCollection<string> target)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int length = reader.ReadInt32();
                if (length > 0)
                {
                    var bytes = reader.ReadBytes(length);
                    target.Add(Encoding.ASCII.GetString(bytes));
                }
            }
        }

        /// <summary>
        /// Writes the layout ReadFilterList reads: a list holding only "AB" takes 4 + 4 + 2 = 10
        /// bytes. Characters outside ASCII are written as '?'.
        /// </summary>
        private static void WriteFilterList(BinaryWriter writer, ObservableCollection<string> source)
        {
            writer.Write(source != null ? source.Count : 0);
            foreach (var filter in source)
            {
                var bytes = Encoding.ASCII.GetBytes(filter);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        /// <summary>
        /// The lists are read straight into the live collections, so they are copied first and put
        /// back when the file cannot be read. The four lists must be read in the order Export_Click
        /// writes them. A cancelled dialog changes nothing.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Title = Properties.Resources.Import;
            dialog.DefaultExt = "trflt";
            dialog.Filter = Properties.Resources.FilterFileFilter;

            if (dialog.ShowDialog().GetValueOrDefault(false))
            {
                var rowInclude = new List<string>(RowInclude);
                var rowExclude = new List<string>(RowExclude);
                var colInclude = new List<string>(ColumnInclude);
                var colExclude = new List<string>(ColumnExclude);
                RowInclude.Clear();
                RowExclude.Clear();
                ColumnInclude.Clear();
                ColumnExclude.Clear();

                try
                {
                    using (var reader = new BinaryReader(File.OpenRead(dialog.FileName)))
                    {
                        ReadFilterList(reader, RowInclude);
                        ReadFilterList(reader, RowExclude);
                        ReadFilterList(reader, ColumnInclude);
                        ReadFilterList(reader, ColumnExclude);
                    }
                }
                catch (Exception ex)
                {
                    SetCurrentFilter(rowInclude, rowExclude, colInclude, colExclude);
                    MessageBox.Show(this, String.Format(Properties.Resources.CannotOpen, dialog.FileName, ex.Message), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// With all four lists empty there is nothing to write and no dialog opens. FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            if (RowInclude.Count == 0 && RowExclude.Count == 0 && ColumnInclude.Count == 0 && ColumnExclude.Count == 0) return;

            var dialog = new SaveFileDialog();
            dialog.Title = Properties.Resources.Export;
            dialog.DefaultExt = "trflt";
            dialog.Filter = Properties.Resources.FilterFileFilter;

            if (dialog.ShowDialog().GetValueOrDefault(false))
            {
                try
                {
                    using (var writer = new BinaryWriter(File.Open(dialog.FileName, FileMode.Create)))
                    {
                        WriteFilterList(writer, RowInclude);
                        WriteFilterList(writer, RowExclude);
                        WriteFilterList(writer, ColumnInclude);
                        WriteFilterList(writer, ColumnExclude);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, String.Format(Properties.Resources.CannotSave, dialog.FileName, ex.Message), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// With the box empty the key is not marked handled, so Return and Escape go on to the
        /// window. Return adds the trimmed text in upper case and clears the box. Text of only
        /// spaces is dropped, and a repeat of an existing filter is added again.
        /// </summary>
        private static void HandleFilterEntry(TextBox entry, ObservableCollection<string> target, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty(entry.Text)) return;

            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                entry.Text = "";
                return;
            }

            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (!string.IsNullOrEmpty(entry.Text.Trim()))
                {
                    target.Add(entry.Text.ToUpperInvariant().Trim());
                }
                entry.Text = "";
            }
        }

        /// <summary>
        /// Hooked to PreviewKeyDown, so it sees the key before the text box handles it.
        /// </summary>
        private void enterColInclude_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HandleFilterEntry(enterColInclude, ColumnInclude, e);
        }

        private void enterRowInclude_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HandleFilterEntry(enterRowInclude, RowInclude, e);
        }

        private void enterColExclude_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HandleFilterEntry(enterColExclude, ColumnExclude, e);
        }

        private void enterRowExclude_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HandleFilterEntry(enterRowExclude, RowExclude, e);
        }

        /// <summary>
        /// Removes the first entry equal to the button's DataContext text, so a filter entered
        /// twice needs one click per copy.
        /// </summary>
        private void ColumnIncludeDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var filter = (sender as Button).DataContext.ToString();
                ColumnInclude.Remove(filter);
            }
        }

        private void ColumnExcludeDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var filter = (sender as Button).DataContext.ToString();
                ColumnExclude.Remove(filter);
            }
        }

        private void RowIncludeDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var filter = (sender as Button).DataContext.ToString();
                RowInclude.Remove(filter);
            }
        }

        private void RowExcludeDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var filter = (sender as Button).DataContext.ToString();
                RowExclude.Remove(filter);
            }
        }
    }
}
