/*
 * Front end over the derating simulation and the voltage/current graph, both held statically and
 * rebuilt by LoggingStart for the given device types. The cycle methods feed data in, and the
 * getters read results for the device at ProjectDataService.LogDeviceTreeIndex. The constructor
 * builds both with null types, so the fields are set before the first LoggingStart.
 */
using System.Collections.Generic;
using Power_Supply_Monitoring_Tool.Model.Graphic;

namespace Power_Supply_Monitoring_Tool.Model
{
    class GraphicService
    {

        private static DeratingSimulation _deratingsimulation_;
        private static Graph _graph_;

        public GraphicService()
        {
            _deratingsimulation_ = new DeratingSimulation(null);
            _graph_ = new Graph(null);
        }


        public static void LoggingStart(List<DeviceType> types)
        {
            _deratingsimulation_ = new DeratingSimulation(types);
            _graph_ = new Graph(types);
        }

        /// <summary>
        /// Passes the data to the graph built by the last LoggingStart.
        /// </summary>
        public static void LoggingCycleExecute(List<LogDataForGraph> data)
        {
            _graph_.DataControl(data);
        }

        public static void TenSecondCycleExecute(List<string> currList)
        {
            _deratingsimulation_.CurrentMovingAverage(currList);
        }

        public static void OneMinuteCycleExecute(int index, List<string> tempList)
        {
            _deratingsimulation_.Calculation(index, tempList);
        }

        
        /// <summary>
        /// TemperatureFluctuation runs first so that graphDisplayState is current. NoDevice and
        /// StabilizationWait map to their own states, IndicateGraph keeps the IndicateGraph
        /// default, and any other display state becomes DontShowGraph_Warning.
        /// </summary>
        public static DeratingState GetStateDeratingGraph()
        {
            DeratingState ret = DeratingState.IndicateGraph;

            int index = ProjectDataService.LogDeviceTreeIndex;

            //温度変動確認
            _deratingsimulation_.TemperatureFluctuation(index);

            switch (_deratingsimulation_.graphDisplayState)
            {
                case DeratingSimulation.GraphDisplayState.NoDevice:
                    ret = DeratingState.NoDevice;
                    break;
                case DeratingSimulation.GraphDisplayState.StabilizationWait:
                    ret = DeratingState.DontShowGraph_Wait;
                    break;
                case DeratingSimulation.GraphDisplayState.IndicateGraph:
                    break;
                default:
                    ret = DeratingState.DontShowGraph_Warning;
                    break;
            }

            return ret;
        }

        public static string GetMessageForDeratingGraph()
        {
            return _deratingsimulation_.GetMessageOnGraph();
        }

        public static DeratingInformation GetDeratingData()
        {
            // circleState is read before GetXYDataForDerating runs; element 0 of the returned
            // array is the temperature and element 1 the load factor.
            DeratingInformation info = new DeratingInformation { state = _deratingsimulation_.circleState };

            int index = ProjectDataService.LogDeviceTreeIndex;
            double[] graphData = _deratingsimulation_.GetXYDataForDerating(index);

            info.temperature = graphData[0];
            info.loadFactor = graphData[1];
            return info;
        }

        public static string GetMessageForDerationgGuidBox()
        {
            int index = ProjectDataService.LogDeviceTreeIndex;
            return _deratingsimulation_.GetGuidMessage(index);
        }

        
        public static List<string> GetYAxisScaleListForVoltageGraph()
        {
            List<string> ret = new List<string>();

            int index = ProjectDataService.LogDeviceTreeIndex;

            return _graph_.GetVoltageScaleList(index);
        }
        public static List<string> GetYAxisScaleListForCurrentGraph()
        {
            List<string> ret = new List<string>();

            int index = ProjectDataService.LogDeviceTreeIndex;

            return _graph_.GetCurrentScaleList(index);
        }
        public static GraphDataInformation GetGraphData()
        {
            GraphDataInformation ret = new GraphDataInformation();

            int index = ProjectDataService.LogDeviceTreeIndex;

            return _graph_.GetData(index);
        }


        /// <summary>
        /// productNameIndex is reset to 0 along with selectedIndex, so the simulation uses the
        /// entry the drop-down shows first.
        /// </summary>
        public static DropDownListInformation GetProductNameList()
        {
            DropDownListInformation ret = new DropDownListInformation();

            ret.item = _deratingsimulation_.GetSimulationPNameList();
            //初回は必ず先頭表示
            ret.selectedIndex = 0;

            _deratingsimulation_.productNameIndex = 0;

            return ret;
        }

        /// <summary>
        /// Position in the list from GetProductNameList, kept for later simulation calls.
        /// </summary>
        public static void SetProductNameListIndex(int index)
        {
            _deratingsimulation_.productNameIndex = index;
        }

        /// <summary>
        /// LoadFactorForSimulation runs before circleState is read, so the returned state reflects
        /// that calculation for the same index.
        /// </summary>
        public static DeratingInformation GetSimulationData()
        {
            int index = ProjectDataService.LogDeviceTreeIndex;

            _deratingsimulation_.LoadFactorForSimulation(index);

            //モデルデータ設定
            DeratingInformation info = new DeratingInformation { state = _deratingsimulation_.circleState };
            double[] graphData = _deratingsimulation_.GetXYDataForSimulation(index);
            info.temperature = graphData[0];
            info.loadFactor = graphData[1];
            return info;
        }
    }

    class Information
    {
    }
}
