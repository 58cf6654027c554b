/*
 * Base class for WPF dependency objects that also raise INotifyPropertyChanged, giving subclasses
 * helpers to notify named properties and indexer bindings.
 */
using System.ComponentModel;
using System.Windows;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    public class NotifiableObjectBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // utilize this to implicitly update indexer
        public void RaiseIndexerPropertyChanged()
        {
            // WPF bindings listen for the name "Item[]" on indexer paths, so this one call
            // refreshes all of them.
            OnPropertyChanged("Item[]");
        }

        protected virtual void InternalUpdateProperty<T>(string propertyName, ref T propertyField, T value)
        {
            // Assigns and notifies unconditionally, even when the value equals the current field.
            propertyField = value;
            OnPropertyChanged(propertyName);
        }
    }
}
