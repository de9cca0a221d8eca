/*
 * Enumerations the view models share for the main window. They cover edit versus operate mode,
 * which screen is showing, and the communication step in edit and in operate mode. They also cover
 * which detail view the operate screen draws and which start button began communication. No member
 * has an explicit value, so each one's number is its position from zero.
 */
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interactivity;

namespace Power_Supply_Monitoring_Tool.ViewModel
{
    /// <summary>
    /// 編集/運転モード
    /// </summary>
    public enum mainMode
    {
        Edit,
        Operate,
    }

    /// <summary>
    /// 運転モードの画面遷移表示状況
    /// </summary>
    public enum dispWindow
    {
        editMode,
        operateMode,
        detailMode,
    }

    /// <summary>
    /// 編集モードの通信状況
    /// </summary>
    public enum editState
    {
        Init,
        Add,
        Del,
        Rename,
        Select,

    }

    /// <summary>
    /// 運転モードの通信状況
    /// </summary>
    public enum dispState
    {
        Init,
        Select,
        Logging,

    }

    /// <summary>
    /// 運転モードのグラフ表示状態
    /// </summary>
    public enum opeDetailType
    {
        Derating,
        Simuration,
        Graph,
    }

    /// <summary>
    /// 運転モードの通信タイプ
    /// </summary>
    public enum startBtnType
    {
        operate,
        newbtn,
        edit,
    }

}
