/*
 * Base for view models that raises PropertyChanged for bound views, naming the calling member by
 * default, and offers an IsBusy flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelnoBex.ViewModels.Base
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
