/*
 * Code-behind for the edit page, a WPF user control whose base class is fully qualified because
 * both imported namespaces define UserControl.
 */
using System.Windows.Forms;
using System.Windows.Controls;



/* 電源供給ソフト　編集ページ　用コードビハインド
 *  
 */

namespace Power_Supply_Monitoring_Tool.View
{
    /// <summary>
    /// EditModeWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EditModeWindow : System.Windows.Controls.UserControl
    {
        public EditModeWindow()
        {
            // Builds the XAML-defined elements, so it must run before any of them are used.
            InitializeComponent();
        }
        
    }



}
