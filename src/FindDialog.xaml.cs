/*
 * Lets the user pick one column or row name from a table by typing a pattern into the window
 * itself. SetSource fills and sorts the candidate names. Typed characters reach Window_TextInput
 * and grow a private filter, Backspace and Delete shorten or clear it, and each change runs
 * ApplyFilter to rebuild FilteredVariables and SearchString. Return, OK or a double-click closes
 * with SelectedVariable set and DialogResult true, while Escape or Cancel closes with null and
 * false. The StartSearch and NotFound resource strings serve as placeholder list entries that are
 * never accepted as a choice.
 */
using static BelneLia.PIMS.AO.XLPTCViewer.Properties.Resources;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// Interaction logic for FindDialog.xaml
    /// </summary>
    public partial class FindDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Sorted candidate names from SetSource. It stays null until SetSource runs, so SetSource
        /// must be called before the user types, because ApplyFilter reads this list.
        /// </summary>
        private List<string> allvars;

        /// <summary>
        /// Replaced with a new instance on each filter change rather than edited, which is why
        /// ApplyFilter raises PropertyChanged for it.
        /// </summary>
        public ObservableCollection<string> FilteredVariables { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string SelectedVariable { get; set; }
        public string SearchString { get; set; }

        /// <summary>
        /// Pattern built from typed text, changed only by Window_TextInput and the Backspace and
        /// Delete branches.
        /// </summary>
        string filter = "";
        private KeyConverter converter = new KeyConverter();

        public FindDialog()
        {
            SearchString = "";
            // Starts with only the StartSearch placeholder so the list is not empty before any
            // typing.
            FilteredVariables = new ObservableCollection<string>() { StartSearch };
            InitializeComponent();
        }

        /// <summary>
        /// full chooses AllColumns and AllRows over Columns and Rows; names from both are merged
        /// with duplicates kept, then sorted with the default string comparison.
        /// </summary>
        public void SetSource(DataTable table, bool full)
        {
            if (full)
            {
                allvars = table.AllColumns.Select(col => col.Name).ToList();
                allvars.AddRange(table.AllRows.Select(row => row.Name).ToList());
            }
            else
            {
                allvars = table.Columns.Select(col => col.Name).ToList();
                allvars.AddRange(table.Rows.Select(row => row.Name).ToList());
            }
            allvars.Sort();
        }

        private void listVars_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(listVars.SelectedItem != null && listVars.SelectedItem.ToString() != StartSearch && listVars.SelectedItem.ToString() != NotFound)
            {
                SelectedVariable = listVars.SelectedItem.ToString();
                DialogResult = true;
                Close();
                e.Handled = true;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SelectedVariable = null;
                DialogResult = false;
                Close();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Return tries a lone real match first, then the list's selected item; if neither
                // applies the key is swallowed and the dialog stays open.
                if (FilteredVariables.Count == 0)
                {
                    SelectedVariable = null;
                    DialogResult = false;
                    Close();
                    e.Handled = true;
                }
                else if (FilteredVariables.Count == 1 && FilteredVariables[0] != StartSearch && FilteredVariables[0] != NotFound)
                {
                    SelectedVariable = FilteredVariables[0];
                    DialogResult = true;
                    Close();
                    e.Handled = true;
                }
                else if (listVars.SelectedItem != null && listVars.SelectedItem.ToString() != StartSearch && listVars.SelectedItem.ToString() != NotFound)
                {
                    SelectedVariable = listVars.SelectedItem.ToString();
                    DialogResult = true;
                    Close();
                    e.Handled = true;
                }
                else
                    e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                // Backspace drops the last filter character, and the key is marked handled even on
                // an empty filter so it does nothing else.
                if (filter.Length > 0)
                {
                    filter = filter.Substring(0, filter.Length - 1);
                    ApplyFilter();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                // Delete clears the whole filter at once.
                if (filter.Length > 0)
                {
                    filter = "";
                    ApplyFilter();
                }
                e.Handled = true;
            }
        }

        private void ApplyFilter()
        {
            // An empty filter resets the list to the StartSearch placeholder and clears the
            // heading text.
            if (string.IsNullOrEmpty(filter))
            {
                FilteredVariables = new ObservableCollection<string>() { StartSearch };
                SearchString = "";
            }
            else
            {
                // Case-insensitive prefix match where each '*' stands for exactly one character.
                // For example, "a*c" matches "ABC1" but not "AB". The length check keeps name[c] in
                // range.
                FilteredVariables = new ObservableCollection<string>(allvars.Where(name =>
                {
                    if (name.Length < filter.Length) return false;
                    for(int c = 0; c < filter.Length; c++)
                    {
                        if (filter[c] != '*' && char.ToLower(filter[c]) != char.ToLower(name[c])) return false;

                    }
                    return true;
                }));
                // OK is enabled only for exactly one real match. With none, NotFound is shown and
                // OK disabled; with several, listVars_SelectionChanged enables it once a name is
                // selected. For example, filter "x" over X1 and X2 leaves OK off until one is
                // clicked.
                if (FilteredVariables.Count == 0)
                {
                    FilteredVariables.Add(NotFound);
                    btnOK.IsEnabled = false;
                }
                else if (FilteredVariables.Count == 1)
                {
                    btnOK.IsEnabled = true;
                }
                else
                {
                    btnOK.IsEnabled = false;
                }

                // Inserts the current filter into the SearchingOn format resource as the heading
                // text.
                SearchString = string.Format(SearchingOn, filter);
            }
            // Both properties were reassigned rather than mutated, so listeners are told
            // explicitly.
            OnPropertyChanged("FilteredVariables");
            OnPropertyChanged("SearchString");
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the Return handling, but any remaining case closes with false instead of
            // staying open.
            if (FilteredVariables.Count == 0)
            {
                SelectedVariable = null;
                DialogResult = false;
                Close();
            }
            else if (FilteredVariables.Count == 1 && FilteredVariables[0] != StartSearch && FilteredVariables[0] != NotFound)
            {
                SelectedVariable = FilteredVariables[0];
                DialogResult = true;
                Close();
            }
            else if(listVars.SelectedItem != null && listVars.SelectedItem.ToString() != StartSearch && listVars.SelectedItem.ToString() != NotFound)
            {
                SelectedVariable = listVars.SelectedItem.ToString();
                DialogResult = true;
                Close();
            }
            else
            {
                SelectedVariable = null;
                DialogResult = false;
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedVariable = null;
            DialogResult = false;
            Close();
        }

        private void listVars_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Keeps OK disabled while nothing or a placeholder is selected.
            if(listVars.SelectedItem != null && listVars.SelectedItem.ToString() != StartSearch && listVars.SelectedItem.ToString() != NotFound)
            {
                btnOK.IsEnabled = true;
            }
            else
            {
                btnOK.IsEnabled = false;
            }
        }

        private void Window_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Multi-character text input is appended whole and triggers one refilter.
            if (!string.IsNullOrEmpty(e.Text))
            {
                filter += e.Text;
                ApplyFilter();
            }
        }
    }
}
