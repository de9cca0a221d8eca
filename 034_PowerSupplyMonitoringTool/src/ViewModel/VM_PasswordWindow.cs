/*
 * Backs a password dialog whose buttons pass the window itself as the command parameter, so each
 * command can close that window. OK compares the bound Password through ProjectDataService, while
 * Cancel closes without checking.
 */
using System.Windows;
using System.Windows.Input;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.Properties;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// PasswordWindowのViewModel: the password of the project being opened
    /// (ProjectDataService.workPassword) is asked for; OK closes the window only when it matches.
    /// </summary>
    class VM_PasswordWindow : ViewModelBase
    {
        private string _password_ = "";

        public VM_PasswordWindow()
        {
            // The parameter is cast to Window, so the view must bind the dialog itself as
            // CommandParameter, or the cast throws.
            OKButtonExecute = CreateCommand(v => OKButtonClickEvent((Window)v));
            CancelButtonExecute = CreateCommand(v => ((Window)v).Close());
        }

        public string Password { get { return _password_; } set { _password_ = value; RaisePropertyChanged("Password"); } }
        public ICommand OKButtonExecute { get; private set; }
        public ICommand CancelButtonExecute { get; private set; }

        private void OKButtonClickEvent(Window window)
        {
            // On a mismatch the error is shown and the window stays open, so the user can type
            // again.
            if (!ProjectDataService.CheckPasswword(Password))
            {
                MessageBox.Show(Resources.MsgPasswordError, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            window.Close();
        }
    }
}
