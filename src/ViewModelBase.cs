/*
 * Raises PropertyChanged by name for derived view models. The local copy keeps a concurrent
 * unsubscribe from nulling the handler mid-call.
 */
using System.ComponentModel;

namespace LumitesterSC
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
