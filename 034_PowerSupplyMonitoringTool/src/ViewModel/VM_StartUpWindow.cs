using System.Windows;
using System.Windows.Input;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// StartUpWindowのViewModel: Operate / New / Edit open the main window (a project file is
    /// chosen first for Operate and Edit), IP setting opens the wizard alone, Close ends the tool.
    /// Each command takes the start-up window as its parameter.
    /// </summary>
    class VM_StartUpWindow : ViewModelBase
    {
        public VM_StartUpWindow()
        {
            OperateCommand = CreateCommand(v => OpenMainWindow(startBtnType.operate, (Window)v));
            NewCommand = CreateCommand(v => OpenMainWindow(startBtnType.newbtn, (Window)v));
            EditCommand = CreateCommand(v => OpenMainWindow(startBtnType.edit, (Window)v));
            IPSettingCommand = CreateCommand(v => App.ShowConnectMainWindow(true));
            CloseCommand = CreateCommand(v => Application.Current.Shutdown());
        }

        public ICommand OperateCommand { get; private set; }
        public ICommand NewCommand { get; private set; }
        public ICommand EditCommand { get; private set; }
        public ICommand IPSettingCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }

        private void OpenMainWindow(startBtnType type, Window startUp)
        {
            if (type == startBtnType.newbtn)
            {
                ProjectDataService.Initialize();
                ProjectDataService.ProjectValiableClear();
            }
            else
            {
                string path = VM_MainWindow.AskProjectFile();
                if (path == null || !VM_MainWindow.LoadProject(path))
                {
                    return;
                }
            }
            VM_MainWindow.StartMode = type;
            MainWindow main = new MainWindow();
            Application.Current.MainWindow = main;
            main.Show();
            startUp.Close();
        }
    }
}
