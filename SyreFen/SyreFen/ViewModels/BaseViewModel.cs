using Ralbevel.Mvvm;

namespace SyreFen.ViewModels
{
    /// <summary>
    /// ViewModelBase with its change notification callable from outside, as the licence plate's
    /// RaisePropertyChanged(object, object) calls it through a BaseViewModel reference.
    /// </summary>
    public class BaseViewModel : ViewModelBase
    {
        public new void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
