/*
 * Drives the main window: a fixed set of 21 tree rows mirrors ProjectDataService.Tree, the toolbar
 * commands change the project, the file or the mode, and three visibility flags pick the page.
 * Selecting a row sets IsSelected, which calls SelectNode; that points
 * ProjectDataService.GroupDeviceTreeIndex at the matching tree entry. It then either tells the
 * edit page through EditWindowDispEvent or switches pages in operate mode. Changes to the project
 * are followed by Refresh, which rebuilds row names and marks and re-raises the button states,
 * because those getters read the service directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.Properties;
using Power_Supply_Monitoring_Tool.View;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// MainWindowのViewModel: the toolbar (file, system setting, operate/edit mode), the tree of
    /// 3 groups x 6 units with Add / Rename / Delete, and which page is shown (edit page, operate
    /// overview of a group, detail of a unit). It hands the Model's logging and derating notices
    /// on to the detail pages.
    /// </summary>
    class VM_MainWindow : ViewModelBase
    {
        //-----Event----------------------------------------------------------------------------------
        public delegate void DetailWindowDispEventHandler(int windowType);
        /// <summary>
        /// Raised only from ShowPage, with (int)opeDetailType.Derating, when a unit row is chosen
        /// in operate mode while the detail page is still hidden.
        /// </summary>
        public static event DetailWindowDispEventHandler DetailMainWindowDispEvent;
        public delegate void TreeSelectDetailEventHandler();
        /// <summary>
        /// Raised instead of DetailMainWindowDispEvent when the detail page is already visible and
        /// another unit row is chosen.
        /// </summary>
        public static event TreeSelectDetailEventHandler TreeSelectDetailDispEvent;
        /// <summary>
        /// The operate overview shows another group.
        /// </summary>
        public static event TreeSelectDetailEventHandler TreeSelectOperateDispEvent;
        public delegate void LoggingEventHandler();
        /// <summary>
        /// Forwarded from ProjectDataService.PropertyChangeLogging only while the detail page is
        /// visible; the tree itself is refreshed on every sample either way.
        /// </summary>
        public static event LoggingEventHandler PropertyChangeLoggingEvent_Detail;
        public delegate void DeratingEventHandler();
        /// <summary>
        /// Forwarded from ProjectDataService.PropertyChangeDerating, likewise only while the detail
        /// page is visible.
        /// </summary>
        public static event DeratingEventHandler PropertyChangeDeratingEvent;
        public delegate void EditWindowDispEventHandler(editState state);
        /// <summary>
        /// Tells the edit page what changed: Init on load, reload and return to edit mode, Select
        /// on a new row in edit mode, and Rename, Add or Del after those actions.
        /// </summary>
        public static event EditWindowDispEventHandler EditWindowDispEvent;

        /// <summary>
        /// The start-up button that opened the main window.
        /// </summary>
        public static startBtnType StartMode { get; set; }

        /// <summary>
        /// One row of the tree (a group, or a unit slot of a group).
        /// </summary>
        public class TreeNode : ViewModelBase
        {
            /// <summary>
            /// Rows call back into their owner so that selecting one row deselects all the others.
            /// </summary>
            private readonly VM_MainWindow _owner_;
            private string _name_ = "";
            private string _editName_ = "";
            private bool _isSelected_;
            private bool _isEditing_;
            private Visibility _nodeVisible_ = Visibility.Visible;
            private Visibility _alarmVisible_ = Visibility.Hidden;
            private Visibility _connectErrorVisible_ = Visibility.Hidden;

            /// <summary>
            /// Rows are created once in the constructor and never replaced; Group is 0 to 2 and
            /// Slot is -1 to 5.
            /// </summary>
            public TreeNode(VM_MainWindow owner, int group, int slot)
            {
                _owner_ = owner;
                Group = group;
                Slot = slot;
            }

            public int Group { get; private set; }
            /// <summary>
            /// -1 for the group row.
            /// </summary>
            public int Slot { get; private set; }
            public string Name { get { return _name_; } set { _name_ = value; RaisePropertyChanged("Name"); } }
            public string EditName { get { return _editName_; } set { _editName_ = value; RaisePropertyChanged("EditName"); } }
            public bool IsSelected
            {
                get { return _isSelected_; }
                set
                {
                    // The equality check stops a loop: SelectNode sets the other rows to false,
                    // which does nothing for rows already false, and setting a selected row to
                    // true again does not call SelectNode (Reload clears the flag first for that
                    // reason).
                    if (_isSelected_ != value)
                    {
                        _isSelected_ = value;
                        RaisePropertyChanged("IsSelected");
                        if (value)
                        {
                            _owner_.SelectNode(this);
                        }
                    }
                }
            }
            public bool IsEditing
            {
                get { return _isEditing_; }
                set
                {
                    // NameVisible and EditVisible are computed from this flag, so their change
                    // notices are raised here too; the label and the text box swap places.
                    _isEditing_ = value;
                    RaisePropertyChanged("IsEditing");
                    RaisePropertyChanged("NameVisible");
                    RaisePropertyChanged("EditVisible");
                }
            }
            public Visibility NameVisible { get { return _isEditing_ ? Visibility.Collapsed : Visibility.Visible; } }
            public Visibility EditVisible { get { return _isEditing_ ? Visibility.Visible : Visibility.Collapsed; } }
            public Visibility NodeVisible { get { return _nodeVisible_; } set { _nodeVisible_ = value; RaisePropertyChanged("NodeVisible"); } }
            public Visibility AlarmVisible { get { return _alarmVisible_; } set { _alarmVisible_ = value; RaisePropertyChanged("AlarmVisible"); } }
            public Visibility ConnectErrorVisible { get { return _connectErrorVisible_; } set { _connectErrorVisible_ = value; RaisePropertyChanged("ConnectErrorVisible"); } }
        }

        //-----field----------------------------------------------------------------------------------
        private mainMode _mode_ = mainMode.Edit;
        private Window _win_;
        private TreeNode _selected_;
        private TreeNode _renaming_;
        private Visibility _editVisible_ = Visibility.Visible;
        private Visibility _operateVisible_ = Visibility.Collapsed;
        private Visibility _detailVisible_ = Visibility.Collapsed;

        //-----initialization-------------------------------------------------------------------------
        public VM_MainWindow()
        {
            Nodes = new List<TreeNode>();
            // Slot runs from -1 (the group row) to 5, giving 7 rows per group and 21 in all; for
            // example group 2, slot 3 lands at 2 * 7 + 1 + 3 = 18.
            for (int g = 0; g < 3; g++)
            {
                for (int s = -1; s < 6; s++)
                {
                    Nodes.Add(new TreeNode(this, g, s));
                }
            }

            // None of the commands uses its parameter; SystemSettingCommand opens a modal dialog
            // owned by the main window once that window has loaded.
            NewCommand = CreateCommand(v => NewProject());
            OpenCommand = CreateCommand(v => OpenProject());
            SaveCommand = CreateCommand(v => SaveProject(false));
            SaveAsCommand = CreateCommand(v => SaveProject(true));
            SystemSettingCommand = CreateCommand(v => new SystemSettingWindow { Owner = _win_ }.ShowDialog());
            OperateCommand = CreateCommand(v => StartOperate());
            EditCommand = CreateCommand(v => StartEdit());
            AddCommand = CreateCommand(v => AddUnit());
            RenameCommand = CreateCommand(v => StartRename());
            DeleteCommand = CreateCommand(v => DeleteUnit());

            // The wizard of the edit page has written a unit's settings.
            VM_EditModeWindow.IpSettingEvent += index => Refresh();
            // The connecting dialog closes on the first logging sample.
            VM_ConnectingWindow.ConnectingCloseEvent += () => ShowPage();
            // Each logging sample refreshes the tree first, so alarm and connection marks follow
            // the data, and then notifies the detail page.
            ProjectDataService.PropertyChangeLogging += () =>
            {
                Refresh();
                if (DetailVisible == Visibility.Visible && PropertyChangeLoggingEvent_Detail != null)
                {
                    PropertyChangeLoggingEvent_Detail();
                }
            };
            ProjectDataService.PropertyChangeDerating += () =>
            {
                if (DetailVisible == Visibility.Visible && PropertyChangeDeratingEvent != null)
                {
                    PropertyChangeDeratingEvent();
                }
            };
        }

        //-----Properties-----------------------------------------------------------------------------
        /// <summary>
        /// Tree rows: group g is Nodes[g * 7], its slot s is Nodes[g * 7 + 1 + s].
        /// </summary>
        public List<TreeNode> Nodes { get; private set; }

        public string ProjectName { get { return FileControlService.ProjectName; } }
        public bool IsEditMode { get { return _mode_ == mainMode.Edit; } }
        public bool IsOperateMode { get { return _mode_ == mainMode.Operate; } }
        /// <summary>
        /// These getters read ProjectDataService directly, so the view sees new values only after
        /// RaiseButtonStates raises their names.
        /// </summary>
        public bool OperateEnable { get { return IsEditMode && ProjectDataService.IsEnableRunningButton; } }
        public bool AddEnable { get { return IsEditMode && ProjectDataService.IsEnableDeviceAddButton; } }
        /// <summary>
        /// Rename works on group and unit rows alike, Delete only on unit rows (Slot &gt;= 0), and
        /// both only in edit mode.
        /// </summary>
        public bool RenameEnable { get { return IsEditMode && _selected_ != null; } }
        public bool DeleteEnable { get { return IsEditMode && _selected_ != null && _selected_.Slot >= 0; } }
        public Visibility OperateGuideVisible { get { return ProjectDataService.IsEnableGuideForRunningModeButton ? Visibility.Visible : Visibility.Hidden; } }
        public Visibility AddGuideVisible { get { return ProjectDataService.IsEnableGuideForAddDeviceButton ? Visibility.Visible : Visibility.Hidden; } }
        public Visibility EditVisible { get { return _editVisible_; } private set { _editVisible_ = value; RaisePropertyChanged("EditVisible"); } }
        public Visibility OperateVisible { get { return _operateVisible_; } private set { _operateVisible_ = value; RaisePropertyChanged("OperateVisible"); } }
        public Visibility DetailVisible { get { return _detailVisible_; } private set { _detailVisible_ = value; RaisePropertyChanged("DetailVisible"); } }

        public ICommand NewCommand { get; private set; }
        public ICommand OpenCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand SaveAsCommand { get; private set; }
        public ICommand SystemSettingCommand { get; private set; }
        public ICommand OperateCommand { get; private set; }
        public ICommand EditCommand { get; private set; }
        public ICommand AddCommand { get; private set; }
        public ICommand RenameCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }

        //-----【コントロール】イベント使用メソッド-----------------------------------------------------
        public void Window_Loaded(object sender, RoutedEventArgs args)
        {
            // The window is kept as the owner of later dialogs; until this runs it is null.
            _win_ = sender as Window;
            Refresh();
            // Selecting the first group row runs SelectNode, which in edit mode raises Select
            // before the Init below.
            Nodes[0].IsSelected = true;
            if (EditWindowDispEvent != null)
            {
                EditWindowDispEvent(editState.Init);
            }
            // Starting from the operate button skips the edit page and goes straight into logging.
            if (StartMode == startBtnType.operate)
            {
                StartOperate();
            }
        }

        public void Window_Closed(object sender, EventArgs args)
        {
            // Logging runs only in operate mode, so only then is it stopped before the application
            // ends.
            if (IsOperateMode)
            {
                CommunicationService.LoggingStop();
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The rename box of the tree lost the focus: the new name is checked and stored.
        /// </summary>
        public void RenameText_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clearing _renaming_ first makes the handler act once per rename even if the focus is
            // lost again.
            if (_renaming_ == null)
            {
                return;
            }
            TreeNode node = _renaming_;
            _renaming_ = null;
            node.IsEditing = false;
            // On a rejected name the row's Name stays as it was, since only EditName held the
            // typed text and Refresh is not called.
            if (!ProjectDataService.CheckGroupDeviceName(node.EditName))
            {
                MessageBox.Show(node.Slot < 0 ? Resources.MsgGroupNameErr : Resources.MsgSupplyNameErr, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (!ProjectDataService.RenameGroupDevice(node.EditName))
            {
                MessageBox.Show(Resources.MsgReNameErr, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Refresh pulls the stored name back from the project tree into the row.
            Refresh();
            if (EditWindowDispEvent != null)
            {
                EditWindowDispEvent(editState.Rename);
            }
        }

        //-----Tree-----------------------------------------------------------------------------------
        /// <summary>
        /// Position of a tree row in ProjectDataService.Tree.
        /// </summary>
        private static int TreeIndexOf(int group, int slot)
        {
            // Walks the tree counting parent entries; at the group-th parent, found at index i,
            // the answer is i + 1 + slot, so slot -1 gives the parent itself. Example: tree P, c,
            // c, P, c with group 1, slot 0: found reaches 1 at i = 3 and the result is 4. The
            // result is -1 when the tree has fewer groups.
            List<TreeInformation> tree = ProjectDataService.Tree;
            int found = -1;
            for (int i = 0; i < tree.Count; i++)
            {
                // found advances only on parent entries, because && skips the increment for
                // children.
                if (tree[i].isParent && ++found == group)
                {
                    return i + 1 + slot;
                }
            }
            return -1;
        }

        private void SelectNode(TreeNode node)
        {
            _selected_ = node;
            // Clearing every other row keeps at most one row selected.
            foreach (TreeNode other in Nodes)
            {
                if (other != node)
                {
                    other.IsSelected = false;
                }
            }
            // The service is pointed at the matching entry of its flat tree, or at -1 when none
            // matches.
            ProjectDataService.GroupDeviceTreeIndex = TreeIndexOf(node.Group, node.Slot);
            if (IsEditMode)
            {
                if (EditWindowDispEvent != null)
                {
                    EditWindowDispEvent(editState.Select);
                }
            }
            else
            {
                ShowPage();
            }
            // A new selection changes RenameEnable and DeleteEnable, so the states are raised
            // again.
            RaiseButtonStates();
        }

        /// <summary>
        /// Names, visibility and alarm / connection marks of every row, from the project's tree.
        /// </summary>
        private void Refresh()
        {
            List<TreeInformation> tree = ProjectDataService.Tree;
            int group = -1;
            int slot = 0;
            foreach (TreeNode node in Nodes)
            {
                // All rows are hidden first and only rows matched by a tree entry become visible
                // again, so removed groups and units disappear from the tree.
                node.NodeVisible = Visibility.Collapsed;
            }
            foreach (TreeInformation info in tree)
            {
                TreeNode node;
                if (info.isParent)
                {
                    // A parent entry starts the next group and resets the slot counter; the
                    // children that follow fill that group's slots in order, so the n-th child of
                    // group g goes to Nodes[g * 7 + 1 + n].
                    group++;
                    slot = 0;
                    node = Nodes[group * 7];
                }
                else
                {
                    node = Nodes[group * 7 + 1 + slot];
                    slot++;
                }
                node.NodeVisible = Visibility.Visible;
                node.Name = info.name;
                // Alarm marks show only in operate mode, and connection-error marks only on unit
                // rows whose state is not Normal, so a Refresh after returning to edit mode hides
                // them all.
                node.AlarmVisible = IsOperateMode && info.isError ? Visibility.Visible : Visibility.Hidden;
                node.ConnectErrorVisible = IsOperateMode && !info.isParent && info.state != CommunicationState.Normal ? Visibility.Visible : Visibility.Hidden;
            }
            RaisePropertyChanged("ProjectName");
            RaiseButtonStates();
        }

        private void RaiseButtonStates()
        {
            RaisePropertyChanged("IsEditMode");
            RaisePropertyChanged("IsOperateMode");
            RaisePropertyChanged("OperateEnable");
            RaisePropertyChanged("AddEnable");
            RaisePropertyChanged("RenameEnable");
            RaisePropertyChanged("DeleteEnable");
            RaisePropertyChanged("OperateGuideVisible");
            RaisePropertyChanged("AddGuideVisible");
        }

        /// <summary>
        /// Edit page in edit mode; in operate mode the group's overview or the unit's detail.
        /// </summary>
        private void ShowPage()
        {
            if (IsEditMode)
            {
                EditVisible = Visibility.Visible;
                OperateVisible = Visibility.Collapsed;
                DetailVisible = Visibility.Collapsed;
                return;
            }
            EditVisible = Visibility.Collapsed;
            if (_selected_ != null && _selected_.Slot >= 0)
            {
                // Whether the detail page was already up decides the event: a page that was hidden
                // opens at the derating view, and a page already open just changes unit.
                bool shown = DetailVisible == Visibility.Visible;
                OperateVisible = Visibility.Collapsed;
                DetailVisible = Visibility.Visible;
                if (shown)
                {
                    if (TreeSelectDetailDispEvent != null)
                    {
                        TreeSelectDetailDispEvent();
                    }
                }
                else if (DetailMainWindowDispEvent != null)
                {
                    DetailMainWindowDispEvent((int)opeDetailType.Derating);
                }
            }
            else
            {
                // A group row in operate mode shows that group's overview page.
                DetailVisible = Visibility.Collapsed;
                OperateVisible = Visibility.Visible;
                if (TreeSelectOperateDispEvent != null)
                {
                    TreeSelectOperateDispEvent();
                }
            }
        }

        //-----Buttons--------------------------------------------------------------------------------
        private void AddUnit()
        {
            // The service adds the unit; Refresh then makes its row visible before the edit page
            // is told.
            ProjectDataService.AddDevice();
            Refresh();
            if (EditWindowDispEvent != null)
            {
                EditWindowDispEvent(editState.Add);
            }
        }

        private void StartRename()
        {
            if (_selected_ == null)
            {
                return;
            }
            // The row is held until its text box loses focus; EditName starts as the current name.
            _renaming_ = _selected_;
            _renaming_.EditName = _renaming_.Name;
            _renaming_.IsEditing = true;
        }

        private void DeleteUnit()
        {
            if (_selected_ == null || _selected_.Slot < 0)
            {
                return;
            }
            // Nothing is deleted unless the user presses OK.
            if (MessageBox.Show(Resources.MsgDelConfirm, Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }
            ProjectDataService.DeleteDevice();
            Refresh();
            // The deleted unit's group row is selected next; _selected_ still points at the
            // deleted row when its Group is read, and SelectNode runs before Del is raised.
            Nodes[_selected_.Group * 7].IsSelected = true;
            if (EditWindowDispEvent != null)
            {
                EditWindowDispEvent(editState.Del);
            }
        }

        private void StartOperate()
        {
            // The service is told first, then the mode flips so that Refresh shows the alarm and
            // connection marks.
            ProjectDataService.RunningModeButtonClick();
            _mode_ = mainMode.Operate;
            Refresh();
            // The connecting dialog is modeless, so this method returns at once; the page switch
            // comes later, when ConnectingCloseEvent calls ShowPage.
            ConnectingWindow connecting = new ConnectingWindow { Owner = _win_ };
            connecting.Show();
            // Logging starts once the dialog is shown; its first sample closes the dialog.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CommunicationService.LoggingStart()));
        }

        private void StartEdit()
        {
            // Logging stops before the mode flips back, so that Refresh hides the operate-mode
            // marks and ShowPage picks the edit page.
            CommunicationService.LoggingStop();
            _mode_ = mainMode.Edit;
            Refresh();
            ShowPage();
            if (EditWindowDispEvent != null)
            {
                EditWindowDispEvent(editState.Init);
            }
        }

        /// <summary>
        /// A changed project may be saved first; false: the user cancelled.
        /// </summary>
        private bool AskSave()
        {
            // Returns true when there is nothing to save. No goes on without saving; Yes returns
            // the save's result, so a cancelled save dialog or a failed write also stops the
            // caller.
            if (!ProjectDataService.IsProjectDataModify)
            {
                return true;
            }
            MessageBoxResult answer = MessageBox.Show(Resources.MsgSaveConfirm, Resources.Information, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (answer == MessageBoxResult.Cancel)
            {
                return false;
            }
            return answer == MessageBoxResult.No || SaveProject(false);
        }

        private void NewProject()
        {
            if (!AskSave())
            {
                return;
            }
            // The project is reset and then cleared, before the tree and the edit page are
            // rebuilt.
            ProjectDataService.Initialize();
            ProjectDataService.ProjectValiableClear();
            Reload();
        }

        private void OpenProject()
        {
            if (!AskSave())
            {
                return;
            }
            string path = AskProjectFile();
            // A cancelled file dialog or a failed load skips the reload of the tree and the edit
            // page.
            if (path != null && LoadProject(path))
            {
                Reload();
            }
        }

        private void Reload()
        {
            Refresh();
            // Clearing first forces IsSelected to change, so SelectNode runs even if the first
            // group row was already selected.
            Nodes[0].IsSelected = false;
            Nodes[0].IsSelected = true;
            if (EditWindowDispEvent != null)
            {
                EditWindowDispEvent(editState.Init);
            }
        }

        private bool SaveProject(bool askName)
        {
            string path = FileControlService.ProjectFilePath;
            // Save As always asks for a path; a plain Save asks only when the project has no file
            // yet, and offers the project name as the file name.
            if (askName || string.IsNullOrEmpty(path))
            {
                SaveFileDialog dialog = new SaveFileDialog
                {
                    Filter = Resources.ProjectFileExtension,
                    Title = Resources.ProjectFileSaveTitle,
                    FileName = FileControlService.ProjectName,
                };
                // ShowDialog returns a nullable bool; anything but true, including closing the
                // dialog, cancels the save.
                if (dialog.ShowDialog() != true)
                {
                    return false;
                }
                path = dialog.FileName;
            }
            if (!FileControlService.SaveOfProjectFile(path))
            {
                MessageBox.Show(Resources.MsgSaveProjectFileErr, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Saved: the project counts as unchanged again; the selection stays.
            ProjectDataService.ProjectValiableClear();
            if (_selected_ != null)
            {
                // The service's tree index is set again from the selected row's group and slot.
                ProjectDataService.GroupDeviceTreeIndex = TreeIndexOf(_selected_.Group, _selected_.Slot);
            }
            Refresh();
            return true;
        }

        /// <summary>
        /// The project file the user picks, or null.
        /// </summary>
        public static string AskProjectFile()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = Resources.ProjectFileExtension,
                Title = Resources.ProjectFileSelect,
            };
            // Anything but a true result, including a closed dialog, gives null.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Loads a project file; when it has a password, the password window asks for it first.
        /// </summary>
        public static bool LoadProject(string path)
        {
            string password;
            // Loading takes two steps: the password is read first without loading the project, so
            // a cancelled or failed password check ends here and the project file is never fully
            // read.
            if (!FileControlService.LoadOfPasswordOnly(path, out password))
            {
                MessageBox.Show(Resources.MsgLoadProjectFileErr, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // An empty password means none is set, and the window is skipped.
            if (password != "")
            {
                // The read password is handed to the service and the OK flag is reset before the
                // modal window opens; loading goes on only if isPasswdOK is true after it closes.
                ProjectDataService.workPassword = password;
                ProjectDataService.isPasswdOK = false;
                new PasswordWindow().ShowDialog();
                if (!ProjectDataService.isPasswdOK)
                {
                    return false;
                }
            }
            // Only now is the whole project read; a failure here shows the same message as a
            // failed password read.
            if (!FileControlService.LoadOfProjectFile(path))
            {
                MessageBox.Show(Resources.MsgLoadProjectFileErr, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
    }
}
