/*
 * Plain data holders passed between model and views for device variables, thresholds, detail
 * display, drop-down lists, logging targets and graph points. Several constructors fill fixed
 * arrays of five with empty entries so that bindings never meet a null slot.
 */
using System;
using System.Collections.Generic;

namespace Power_Supply_Monitoring_Tool.Model
{
    public class VariableInformation
    {
        public string name { get; set; }
        public ValueInformation[] valiable { get; set; }
        public List<string> threshold { get; set; }

        /// <summary>
        /// Five value slots and five empty threshold strings, so indexes 0 to 4 are present from
        /// construction.
        /// </summary>
        public VariableInformation()
        {
            valiable = new ValueInformation[5];
            List<string> thList = new List<string>();
            for (int i = 0; i < 5; i++)
            {
                thList.Add("");
                valiable[i] = new ValueInformation();
            }
            threshold = thList;
        }
    }

    public class ThresholdInformation
    {
        public string name { get; set; }
        public string productsName { get; set; }
        public string serialNumber { get; set; }
        public string ipAddress { get; set; }
        public List<string> threshold { get; set; }

        /// <summary>
        /// Five empty threshold strings, the same count as VariableInformation.threshold.
        /// </summary>
        public ThresholdInformation()
        {
            List<string> thList = new List<string>();
            for (int i = 0; i < 5; i++)
            {
                thList.Add("");
            }
            threshold = thList;
        }
    }

    public class DetailDisplayInformation
    {
        public ValueInformation[] valiable { get; set; }
        public string productsName { get; set; }
        public string serialNumber { get; set; }
        public string macAddress { get; set; }
        public string ipAddress { get; set; }
        public string subnetmask { get; set; }
        public string defaultGateway { get; set; }

        public DetailDisplayInformation()
        {
            //ここでは、データバインド時のNull参照エラーを防ぐために実装
            valiable = new ValueInformation[5];
            for (int i = 0; i < 5; i++)
            {
                valiable[i] = new ValueInformation();
            }
        }
    }

    public class ValueInformation
    {
        public string value { get; set; }
        public bool isError { get; set; }

        public ValueInformation()
        {
            //ここでは、データバインド時の違うタブでの対象機器情報を初期化するために実装
            value = "";
            isError = false;
        }
    }

    /// <summary>
    /// selectedIndex is a position in item; the system settings window copies item into combo boxes
    /// whose IDs equal these positions.
    /// </summary>
    public class DropDownListInformation
    {
        public int selectedIndex { get; set; }
        public string[] item { get; set; }
    }

    /// <summary>
    /// One logging target; CommunicationService.LoggingStart reads its address and serial.
    /// </summary>
    public class LoggingTargetInformation
    {
        public string ipAddress { get; set; }
        public long serialNumber { get; set; }
    }

    
    public class GraphDataInformation
    {
        public DateTime latestTime { get; set; }    //Xはファイルと同じため、X軸表示の時には使わない
        public List<GraphData> data { get; set; }
    }

    /// <summary>
    /// Each value is paired with its tooltip text.
    /// </summary>
    public class GraphData
    {
        public double voltage { get; set; }
        public string voltToolTip { get; set; }
        public double current { get; set; }
        public string currToolTip { get; set; }
        public double peakcurrent { get; set; }
        public string peakToolTip { get; set; }
    }

    /// <summary>
    /// Filled by GraphicService, with temperature from element 0 and loadFactor from element 1 of
    /// the simulation's XY array.
    /// </summary>
    public class DeratingInformation
    {
        public CircleState state { get; set; }
        public double temperature { get; set; }
        public double loadFactor { get; set; }
    }
}
