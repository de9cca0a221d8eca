/*
 * Keeps a 360-sample history of timestamped voltage, current and peak-current readings for each
 * device slot and turns it into normalized points for a trend graph. DataControl writes one
 * reading per slot at a shared ring position and advances it. GetData walks that ring backwards
 * from the newest sample and scales each value to 0..1 using the device's axis ticks, which
 * GetVoltageScaleList and GetCurrentScaleList also return as labels. The tick row is chosen by
 * (int)DeviceType of the target at the given slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using Power_Supply_Monitoring_Tool.Model;

namespace Power_Supply_Monitoring_Tool.Model.Graphic
{
    public class Graph
    {
        /// <summary>
        /// Display slot i maps to row (int)_target_[i] of _axisYScalePoint.
        /// </summary>
        private List<DeviceType> _target_;     //対象ID
        /// <summary>
        /// Samples stored so far, capped at 360; GetData returns at most this many points.
        /// </summary>
        private int _Counter_;  //通算数
        /// <summary>
        /// 18 slots of 360 records, prefilled by the constructor so writes by index always find an
        /// element.
        /// </summary>
        private List<List<LogDataForGraph>> _graphData_;//グラフデータ値、要素数360
        /// <summary>
        /// Next slot to write; the one before it, wrapping to 359, holds the newest sample.
        /// </summary>
        private int _SetPosition_;//表示位置

        private List<LogDataForGraph> _logData_ = new List<LogDataForGraph>();

        /// <summary>
        /// Per model row: entries 0 to 2 are voltage ticks and 3 to 9 current ticks, each low to
        /// high; the index fields below name the ends used for scaling.
        /// </summary>
        private List<string>[] _axisYScalePoint;        // 機種別の目盛り
        int _voltageMinIndex_;
        int _voltageMaxIndex_;
        int _currentMinIndex_;
        int _currentMaxIndex_;

        private void SetConstData()
        {
            _axisYScalePoint = new List<string>[]
            {
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 1.0"," 2.0"," 3.0"," 4.0"," 5.0"," 6.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 1.0"," 2.0"," 3.0"," 4.0"," 5.0"," 6.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 2.5"," 5.0"," 7.5","10.0","12.5","15.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 5.0","10.0","15.0","20.0","25.0","30.0"},
                new List<string>(){" 4.0"," 5.0"," 6.0"," 0.0"," 1.0"," 2.0"," 3.0"," 4.0"," 5.0"," 6.0"},
                new List<string>(){"10.0","12.0","14.0"," 0.0"," 1.0"," 2.0"," 3.0"," 4.0"," 5.0"," 6.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 0.5"," 1.0"," 1.5"," 2.0"," 2.5"," 3.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 1.0"," 2.0"," 3.0"," 4.0"," 5.0"," 6.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 1.0"," 2.0"," 3.0"," 4.0"," 5.0"," 6.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 2.5"," 5.0"," 7.5","10.0","12.5","15.0"},
                new List<string>(){"18.0","24.0","30.0"," 0.0"," 5.0","10.0","15.0","20.0","25.0","30.0"}
            };
            _voltageMinIndex_ = 0;
            _voltageMaxIndex_ = 2;
            _currentMinIndex_ = 3;
            _currentMaxIndex_ = 9;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Graph(List<DeviceType> types = null)
        {
            // A null list gives no targets, and the scale getters then fall back to row 0.
            _target_ = new List<DeviceType>();
            if (types != null)
            {
                _target_ = types;
            }
            _Counter_ = 0;          // 初期化
            _graphData_ = new List<List<LogDataForGraph>>();    //初期化
            _SetPosition_ = 0;      // 初期化
            _logData_ = new List<LogDataForGraph>();    // 初期化

            LogDataForGraph logData = new LogDataForGraph();
            List<LogDataForGraph> graphData = new List<LogDataForGraph>();
            // ここで規定数の初期化
            while (_graphData_.Count < 18)
            {
                logData = new LogDataForGraph();
                _logData_.Add(logData);

                graphData = new List<LogDataForGraph>();
                _graphData_.Add(graphData);

                // Fills each slot with 360 empty records so DataControl can assign by index
                // instead of adding.
                while (_graphData_[_graphData_.Count - 1].Count < 360)
                {
                    logData = new LogDataForGraph();
                    _graphData_[_graphData_.Count - 1].Add(logData);
                }
            }

            SetConstData();
        }

        public void DataControl(List<LogDataForGraph> data)
        {
            // All slots share one position and counter, so each call should carry a reading for
            // every slot; data may hold at most 18 items.
            if (_Counter_ < 360)
            {
                _Counter_++;
            }

            for (int i = 0; i < data.Count; ++i)
            {
                _graphData_[i][_SetPosition_] = data[i];
            }

            _SetPosition_++;
            if (_SetPosition_ >= 360)
            {
                _SetPosition_ = 0;
            }
        }

        /// <summary>
        ///  電圧グラフ目盛りを取得
        /// </summary>
        public List<string> GetVoltageScaleList(int index)
        {
            List<string> voltageAxisPoint = new List<string>();
            if (_target_.Count == 0)
            {
                voltageAxisPoint.Add(_axisYScalePoint[0][0]);
                voltageAxisPoint.Add(_axisYScalePoint[0][1]);
                voltageAxisPoint.Add(_axisYScalePoint[0][2]);
            }
            else
            {
                // An index of -1 falls back to the first target.
                if (index == -1)
                {
                    index = 0;
                }

                voltageAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][0]);
                voltageAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][1]);
                voltageAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][2]);
            }
            return voltageAxisPoint;
        }

        /// <summary>
        ///  電流グラフ目盛りを取得
        /// </summary>
        public List<string> GetCurrentScaleList(int index)
        {
            List<string> currentAxisPoint = new List<string>();
            if (_target_.Count == 0)
            {
                currentAxisPoint.Add(_axisYScalePoint[0][3]);
                currentAxisPoint.Add(_axisYScalePoint[0][4]);
                currentAxisPoint.Add(_axisYScalePoint[0][5]);
                currentAxisPoint.Add(_axisYScalePoint[0][6]);
                currentAxisPoint.Add(_axisYScalePoint[0][7]);
                currentAxisPoint.Add(_axisYScalePoint[0][8]);
                currentAxisPoint.Add(_axisYScalePoint[0][9]);
            }
            else
            {
                if (index == -1)
                {
                    index = 0;
                }

                currentAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][3]);
                currentAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][4]);
                currentAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][5]);
                currentAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][6]);
                currentAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][7]);
                currentAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][8]);
                currentAxisPoint.Add(_axisYScalePoint[(int)_target_[index]][9]);
            }
            return currentAxisPoint;
        }

        public GraphDataInformation GetData(int index)
        {

            GraphDataInformation ret = new GraphDataInformation();


            List<GraphData> list = new List<GraphData>();
            ret.data = list;

            if (index == -1)
            {
                ret.latestTime = DateTime.Now;
                return ret;
            }


            // latestTime comes from the newest slot; before the first DataControl call that slot
            // is an empty record with a default time.
            int showIndex = _SetPosition_ - 1;
            if (showIndex < 0) { showIndex += 360; }
            ret.latestTime = _graphData_[index][showIndex]._time_;       //以降をループさせる

            // Points are added newest first, and the loop stops at _Counter_ so prefilled records
            // that were never written are not converted.
            for (int count = 0; count < 360; ++count)
            {
                if (count >= _Counter_)
                {
                    break;      // 十分なデータがない場合
                }

                showIndex = _SetPosition_ - 1 - count;
                if (showIndex < 0) { showIndex += 360; }
                GraphData data = new GraphData();

                data.voltToolTip = _graphData_[index][showIndex]._voltage_;     // ツールチップ用
                double v = Convert.ToDouble(_graphData_[index][showIndex]._voltage_);
                double max = Convert.ToDouble(_axisYScalePoint[(int)_target_[index]][_voltageMaxIndex_]);
                double min = Convert.ToDouble(_axisYScalePoint[(int)_target_[index]][_voltageMinIndex_]);
                // Example with ticks 18.0 to 30.0: 24 gives 0.5; values outside the range clamp to
                // 0 or 1.
                double graphPosX = (v - min) / (max - min);     // 座標取得
                if (graphPosX < 0) { graphPosX = 0; }
                if (graphPosX > 1) { graphPosX = 1; }
                data.voltage = graphPosX;

                data.currToolTip = _graphData_[index][showIndex]._current_;     // ツールチップ用
                data.peakToolTip = _graphData_[index][showIndex]._peakCurrent_;
                double i = Convert.ToDouble(_graphData_[index][showIndex]._current_);
                max = Convert.ToDouble(_axisYScalePoint[(int)_target_[index]][_currentMaxIndex_]);
                min = Convert.ToDouble(_axisYScalePoint[(int)_target_[index]][_currentMinIndex_]);
                // Current and peak share the current axis; with ticks 0.0 to 6.0, a current of 1.5
                // gives 0.25.
                double graphPosY = (i - min) / (max - min);     // 座標取得
                if (graphPosY < 0) { graphPosY = 0; }
                if (graphPosY > 1) { graphPosY = 1; }
                data.current = graphPosY;

                graphPosY = (Convert.ToDouble(_graphData_[index][showIndex]._peakCurrent_) - min) / (max - min); // 座標取得
                if (graphPosY < 0) { graphPosY = 0; }
                if (graphPosY > 1) { graphPosY = 1; }
                data.peakcurrent = graphPosY;

                list.Add(data);
            }

            return ret;
        }
    }
}
