using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// A cell's background from its row and, for the matrix columns, the column's Swapped and Name.
    /// </summary>
    public class SelectionFormatter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            DataRow row = values[0] as DataRow;
            bool rowSwapped = row != null && row.Swapped;
            bool columnSwapped = values.Length > 1 && values[1] is bool && (bool)values[1];
            if (rowSwapped && columnSwapped)
                return MainWindow.IntersectBrush;
            if (rowSwapped || columnSwapped)
                return MainWindow.SwappedBrush;
            return Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A cell's border: highlighted where a row meets the column it was exchanged with.
    /// </summary>
    public class SelectionBorderFormatter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            DataRow row = values[0] as DataRow;
            if (row != null && row.SwappedWith != null && row.SwappedWith == values[2] as string)
                return MainWindow.HighlightBrush;
            return Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A cell's text colour from its row and the column's Name: a value too small to swap on is
    /// greyed.
    /// </summary>
    public class EpsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            DataRow row = values[0] as DataRow;
            string column = values[1] as string;
            double? value = (row != null && column != null) ? row[column] : null;
            if (value.HasValue && Math.Abs(value.Value) < TrancolDocument.PivotThreshold)
                return MainWindow.PivotWarningBrush;
            return Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A cell's text: its value (the first value of a matrix cell's bindings, or the Cost) in
    /// TrancolDocument.DisplayFormat, as the HTML export writes it; no value gives empty text.
    /// </summary>
    public class PivotFormatter : IMultiValueConverter, IValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(values[0], targetType, parameter, culture);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double))
                return "";
            switch (TrancolDocument.DisplayFormat)
            {
                case TrancolDocument.DisplayFormatType.G8: return String.Format("{0:G8}", value);
                case TrancolDocument.DisplayFormatType.N4: return String.Format("{0:N4}", value);
                case TrancolDocument.DisplayFormatType.N6: return String.Format("{0:N6}", value);
                case TrancolDocument.DisplayFormatType.N8: return String.Format("{0:N8}", value);
            }
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
