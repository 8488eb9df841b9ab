// Stand-in for GalaSoft.MvvmLight.ViewModelBase (MvvmLight package, not served here):
// only the member the installer's view models call, RaisePropertyChanged, and the
// INotifyPropertyChanged event that WPF bindings listen to.
using System.ComponentModel;

namespace GalaSoft.MvvmLight
{
    /// <summary>
    /// Base class of the view models: tells bound views that a property changed.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        public virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
