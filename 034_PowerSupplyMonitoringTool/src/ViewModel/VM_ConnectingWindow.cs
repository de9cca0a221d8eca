/*
 * View model for the connecting window. It remembers its window once loaded and closes it when
 * ProjectDataService raises PropertyChangeLogging, raising ConnectingCloseEvent first.
 */
using System;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.ViewModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    class VM_ConnectingWindow : ViewModelBase
    {
        //-----Event----------------------------------------------------------------------------------
        public delegate void ConnectingCloseEventHandler();
        public static event ConnectingCloseEventHandler ConnectingCloseEvent;


        //-----field----------------------------------------------------------------------------------
        private Window _win_;


        //-----initialization-------------------------------------------------------------------------
        public VM_ConnectingWindow()
        {
            ProjectDataService.PropertyChangeLogging += () =>
            {
                // Before Window_Loaded, and after a close, the reference is null and the
                // notification is ignored. Clearing it after Close stops later notifications from
                // closing the window again.
                if (_win_ != null)
                {
                    ConnectingCloseEvent();
                    _win_.Close();
                    _win_ = null;
                }
            };
        }


        //-----【コントロール】イベント使用メソッド------【コントロール】イベント使用メソッド------
        //-----Window-------------------------------------------------------------------------------
        public void Window_Loaded(Object sender, RoutedEventArgs args)
        {
            _win_ = sender as Window;
        }
    }
}
