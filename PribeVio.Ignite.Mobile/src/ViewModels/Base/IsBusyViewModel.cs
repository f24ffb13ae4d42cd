using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PribeVio.Ignite.Mobile.ViewModels.Base
{
    /// <summary>
    /// A view model that reports when it is busy; pages hide their content and show a busy
    /// indicator while <see cref="IsBusy"/> is set.
    /// </summary>
    public class IsBusyViewModel : IViewModelBase, INotifyPropertyChanged
    {
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
