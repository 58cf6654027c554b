/*
 * Edits the display and export options. The caller sets the properties before showing the dialog,
 * Window_Loaded copies them into the controls, and OK_Click copies the controls back before
 * closing with DialogResult true. Cancel leaves the properties as they were given.
 */
using System;
using System.Windows;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// Interaction logic for ViewOptionsDialog.xaml
    /// </summary>
    public partial class ViewOptionsDialog : Window
    {
        public bool ShowOnlyNonZeros { get; set; }
        /// <summary>
        /// Held as text: the dialog neither parses nor checks it.
        /// </summary>
        public string PivotTolerance { get; set; }
        public TrancolDocument.DisplayFormatType Format { get; set; }
        public int HtmlColumns { get; set; }
        public int HtmlRows { get; set; }
        public int HtmlFontSize { get; set; }
        public bool HtmlSort { get; set; }

        public ViewOptionsDialog()
        {
            this.InitializeComponent();
            // The format box lists the DisplayFormatType values in declaration order, and Format
            // is read back from its selected item.
            this.formatBox.ItemsSource = Enum.GetValues(typeof(TrancolDocument.DisplayFormatType));
        }

        /// <summary>
        /// The properties are set after construction, so the controls are filled when shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.nonZeroCheck.IsChecked = this.ShowOnlyNonZeros;
            this.toleranceBox.Text = this.PivotTolerance;
            this.formatBox.SelectedItem = this.Format;
            this.columnsBox.Text = this.HtmlColumns.ToString();
            this.rowsBox.Text = this.HtmlRows.ToString();
            this.fontSizeBox.Text = this.HtmlFontSize.ToString();
            this.sortCheck.IsChecked = this.HtmlSort;
        }

        /// <summary>
        /// A number box whose text isn't a whole number keeps the value it was given.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            int number;
            this.ShowOnlyNonZeros = this.nonZeroCheck.IsChecked.GetValueOrDefault(false);
            this.PivotTolerance = this.toleranceBox.Text;
            this.Format = (TrancolDocument.DisplayFormatType)this.formatBox.SelectedItem;
            // Example: "12" sets 12, while "12.5" or an empty box keeps the value the dialog was
            // given; a negative whole number such as "-3" is accepted.
            if (Int32.TryParse(this.columnsBox.Text, out number))
                this.HtmlColumns = number;
            if (Int32.TryParse(this.rowsBox.Text, out number))
                this.HtmlRows = number;
            if (Int32.TryParse(this.fontSizeBox.Text, out number))
                this.HtmlFontSize = number;
            this.HtmlSort = this.sortCheck.IsChecked.GetValueOrDefault(false);
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The caller's ShowDialog returns false, and the properties keep the values set before
            // showing.
            this.DialogResult = false;
            this.Close();
        }
    }
}
