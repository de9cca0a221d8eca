/*
 * Attaches to a Window and binds the standard Close command to it. Invoking Close shows an
 * OK/Cancel dialog and closes the window only when Cancel is not chosen. The command is always
 * reported as executable.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;



namespace Power_Supply_Monitoring_Tool.ViewModel
{
    public class ApplicationCommandBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            CommandBinding cb = new CommandBinding(ApplicationCommands.Close, CloseCommandExecuted, CloseCommandCanExecute);
            this.AssociatedObject.CommandBindings.Add(cb);
        }

        private void CloseCommandExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // On Cancel the method returns without closing and without marking the command
            // handled.
            if (MessageBox.Show("画面を閉じますか？", "タイトル", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
            {
                return;
            }
            this.AssociatedObject.Close();

            e.Handled = true;
        }

        private void CloseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
    }
}
