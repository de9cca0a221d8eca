/*
 * Gives the derived view models change notification by property name and a factory for
 * delegate-backed commands.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// Base of every view model: property change notice and commands.
    /// </summary>
    class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copies the handler first, so an unsubscribe after the null check cannot leave a null
            // to call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected ICommand CreateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            return new _DelegateCommand(execute, canExecute);
        }
    }
}
