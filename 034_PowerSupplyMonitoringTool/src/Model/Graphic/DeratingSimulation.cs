/*
 * Tracks per-device current and temperature readings to place an operating point on a derating
 * chart, or to pick the status shown instead of the chart. CurrentMovingAverage keeps a 60-sample
 * ring per device and averages it. Calculation turns that average into a load factor against the
 * device's rated value and stores a load-corrected temperature in an 11-sample ring.
 * TemperatureFluctuation reads that ring to set graphDisplayState and circleState, which
 * GetMessageOnGraph and GetGuidMessage turn into text, while the GetXYData methods scale the
 * newest sample to 0..1 chart coordinates. A parse failure in either input resets both rings'
 * counters, so the stabilization wait starts over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Power_Supply_Monitoring_Tool.Model.Graphic
{
    public class DeratingSimulation
    {
        //特性画面の状態表現
        public enum GraphDisplayState
        {
            /// <summary>
            /// Set by TemperatureFluctuation when the index is -1; GetMessageOnGraph returns an
            /// empty string for it, as it does for IndicateGraph.
            /// </summary>
            NoDevice = -1,
            CommuError = 0,       // "通信エラー発生中"
            StabilizationWait = 1,// "温度安定待ち中"
            LowTemperature = 2,   // "温度が低い"
            HighTemperature = 3,  // "温度が高い"
            /// <summary>
            /// Only state in which circleState is updated and GetGuidMessage returns text; it means
            /// the ring is full, the swing is within fluctuation_1 and the newest sample is above
            /// 25 and below 80.
            /// </summary>
            IndicateGraph = 4
        }
        private GraphDisplayState _graphDisplayState_;
        public GraphDisplayState graphDisplayState
        {
            get { return _graphDisplayState_; }
            private set { _graphDisplayState_ = value; }
        }
        //周囲温度ゆらぎ判定の状態表現
        private CircleState _circleState_;
        /// <summary>
        /// Written only by TemperatureFluctuation after it reaches IndicateGraph, so it keeps its
        /// last value while any other state is shown.
        /// </summary>
        public CircleState circleState
        {
            get { return _circleState_; }
            private set { _circleState_ = value; }
        }
        //演算時に使用する変数
        private List<DeviceType> _target_;              //測定対象のID（Name確認用）
        /// <summary>
        /// Set per slot by AmbientTemperature on every call, true when that slot's temperature
        /// string did not parse.
        /// </summary>
        private List<bool> _isCommuError_;              //通信エラー状態
        /// <summary>
        /// Percent of rated current per slot, from LoadFactorForDerating; 100 means the averaged
        /// current equals the rated value.
        /// </summary>
        private List<double> _derationgLoadFactor_;

        /// <summary>
        /// Filling restarts at slot 0 after every reset, so slots 0 to _averageCounter_ - 1 are the
        /// filled ones that the average reads.
        /// </summary>
        private int _averageCounter_;               //移動平均回数（要素数：60）
        private List<double[]> _averageWork_;       //移動平均演算ワーク
        private int _aveSetPosition_;               //演算セットポジション

        //内部演算用
        private List<double> _current_;       //保存の現在値の電流の平均。　デバイスの要素数数

        /// <summary>
        /// TemperatureFluctuation reports StabilizationWait until this reaches 11.
        /// </summary>
        private int _tempCounter_;          //判定回数（要素数：11）
        private List<double[]> _tempWork_;  //ゆらぎ値の計算用
        /// <summary>
        /// Slot for the next write; position - 1, wrapping to 10, is the newest sample, and once
        /// the ring is full this slot itself holds the oldest.
        /// </summary>
        private int _tempSetPosition_;      //判定セットポジション

        /// <summary>
        /// Per-model constants: rated is the divisor for the load factor, coefficient holds four
        /// [a, b] pairs chosen by the index passed to Calculation, and fluctuation_1 and
        /// fluctuation_2 are the swing thresholds used by TemperatureFluctuation.
        /// </summary>
        public class CalculationData
        {
            public double rated { get; set; }
            public List<List<double>> coefficient { get; set; }
            public double fluctuation_1 { get; set; }
            public double fluctuation_2 { get; set; }
            public CalculationData(
                double rat,
                double a1,
                double b1,
                double a2,
                double b2,
                double a3,
                double b3,
                double a4,
                double b4,
                double fl1,
                double fl2
            )
            {
                rated = rat;
                // coefficient[k][0] is the slope and coefficient[k][1] the intercept of the
                // load-to-offset line used in AmbientTemperature.
                coefficient = new List<List<double>>();
                List<double> coef = new List<double>();
                coef.Add(a1);
                coef.Add(b1);
                coefficient.Add(coef);
                coef = new List<double>();
                coef.Add(a2);
                coef.Add(b2);
                coefficient.Add(coef);
                coef = new List<double>();
                coef.Add(a3);
                coef.Add(b3);
                coefficient.Add(coef);
                coef = new List<double>();
                coef.Add(a4);
                coef.Add(b4);
                coefficient.Add(coef);
                fluctuation_1 = fl1;
                fluctuation_2 = fl2;
            }
        }
        /// <summary>
        /// Indexed by (int)DeviceType and by SimulationPNameData.index; created with 11 entries in
        /// SetConstData.
        /// </summary>
        private List<CalculationData> _calc_;

        public class SimulationPNameData
        {
            public string productsName { get; set; }      //Combobox等のItemSource用

            public int index { get; set; }                //DeviceTypeのインデックス
            public SimulationPNameData(string pn, int ind)
            {
                productsName = pn;
                index = ind;
            }
        }
        /// <summary>
        /// The order of element 2 defines what productNameIndex selects.
        /// </summary>
        private List<SimulationPNameData>[] _simuPNameList_;

        private int _productNameIndex_;         //Combbxで選択するリストのインデックスを保存
        private double _simulationLoadFactor_;  //シミュレーション対象機種での負荷率

        /// <summary>
        /// A null types argument gives an empty target list, so the per-slot loops do nothing. The
        /// loop builds 18 slots of every per-device list, so _target_ may hold at most 18 devices,
        /// and (int)_target_[i] must be a valid index into the 11-entry _calc_ table built by
        /// SetConstData.
        /// </summary>
        public DeratingSimulation(List<DeviceType> types = null)
        {
            //初期化
            _target_ = types ?? new List<DeviceType>();
            _isCommuError_ = new List<bool>();
            _derationgLoadFactor_ = new List<double>();
            _averageWork_ = new List<double[]>();
            _current_ = new List<double>();
            _tempWork_ = new List<double[]>();

            _averageCounter_ = 0;
            _aveSetPosition_ = 0;
            _tempCounter_ = 0;
            _tempSetPosition_ = 0;
            _simulationLoadFactor_ = 0.0;

            _productNameIndex_ = 0;



            //ここで規定数の初期化
            while (_averageWork_.Count < 18)
            {
                _isCommuError_.Add(false);

                _derationgLoadFactor_.Add(0.0);

                _averageWork_.Add(new double[60]);

                _current_.Add(0.0);

                _tempWork_.Add(new double[11]);
            }
            SetConstData();
        }
        /// <summary>
        /// 電流値の移動平均をとるメソッド
        /// </summary>
        /// <param name="currList">電流値の多次元リスト</param>
        public void CurrentMovingAverage(List<string> currList)
        {


            //データエラーチェック用
            bool errorFlag = false;

            // The counter grows only until the ring is full; after that each new sample overwrites
            // the oldest.
            if (_averageCounter_ < 60)
            {
                _averageCounter_++;
            }
            for (int i = 0; i < _target_.Count; ++i)
            {
                double doub = 0.0;
                // currList must have at least _target_.Count entries; an unparsable entry stores 0
                // and triggers a reset of all counters.
                if (Double.TryParse(currList[i], out doub))
                {
                    _averageWork_[i][_aveSetPosition_] = doub;
                }
                else
                {
                    _averageWork_[i][_aveSetPosition_] = 0.0;
                    errorFlag = true;
                }
            }
            //エラーになった場合の初期化
            if (errorFlag)
            {
                _averageCounter_ = 0;
                // Set to -1 so the shared increment below lands on 0; the reset also clears the
                // temperature counters so the stabilization wait starts over.
                _aveSetPosition_ = -1;      // 0にできない。。。
                _tempCounter_ = 0;
                _tempSetPosition_ = 0;

            }

            ++_aveSetPosition_;
            if (_aveSetPosition_ >= 60)
            {
                _aveSetPosition_ = 0;
            }



            // Averages only the first _averageCounter_ slots, e.g. three samples 2.0, 2.2 and 2.4
            // give 2.2; right after a reset the counter is 0 and the average is 0.
            for (int i = 0; i < _target_.Count; ++i)
            {
                if (_averageCounter_ == 0)
                {
                    _current_[i] = 0.0;
                }
                else
                {
                    double sum = 0.0;
                    for (int j = 0; j < _averageCounter_; ++j)
                    {
                        sum += _averageWork_[i][j];
                    }
                    _current_[i] = sum / _averageCounter_;
                }
            }


        }
        /// <summary>
        /// Derating画面で表示する出力データのメソッドの呼び出し
        /// </summary>
        /// <param name="index">Combobox.selectedindex 通信ポートチェックボタン</param>
        /// <param name="tempList">温度値のリスト</param>
        public void Calculation(int index, List<string> tempList)    // tempList:温度測定値のリスト   index: Combobox.selectedindex　通信ポートチェックボタン
        {
            // Order matters: AmbientTemperature reads the load factor computed here, which in turn
            // uses the averages from the latest CurrentMovingAverage call.
            LoadFactorForDerating();
            AmbientTemperature(index, tempList);
        }

        /// <summary>
        /// Derating画面のロードファクターを計算する関数
        /// </summary>
        private void LoadFactorForDerating()
        {
            for (int i = 0; i < _target_.Count; i++)
            {
                // Example: an average of 3.0 against a rated value of 3.75 gives 80; the slot's
                // device type selects the rated value.
                _derationgLoadFactor_[i] = _current_[i] / _calc_[(int)_target_[i]].rated * 100;
            }
        }
        /// <summary>
        /// Derating画面の感温部分の温度を出力させるメソッド
        /// </summary>
        /// <param name="index">Combobox.selectedindex 通信ポートチェックボタン</param>
        /// <param name="tempList">温度値のリスト</param>
        private void AmbientTemperature(int index, List<string> tempList)    // tempList:温度測定値のリスト   index: Combobox.selectedindex　通信ポートチェックボタン
        {
            bool errorFlag = false;

            if (_tempCounter_ < 11)
            {
                _tempCounter_++;
            }
            for (int i = 0; i < _target_.Count; ++i)
            {
                double doub = 0.0;
                if (Double.TryParse(tempList[i], out doub))
                {
                    // Stores the reading minus a*(load/100)+b from the pair chosen by index, which
                    // must be 0 to 3. With the first table entry and pair 0, a load of 80 gives
                    // 30.2*0.8+10.0 = 34.16, so a reading of 70 is stored as 35.84.
                    _tempWork_[i][_tempSetPosition_] = doub - (_calc_[(int)_target_[i]].coefficient[index][0] * (_derationgLoadFactor_[i] / 100.0) + _calc_[(int)_target_[i]].coefficient[index][1]);
                    _isCommuError_[i] = false;

                }
                else
                {
                    _tempWork_[i][_tempSetPosition_] = 0.0;

                    _isCommuError_[i] = true;

                    errorFlag = true;
                }
            }
            //エラーになった場合の初期化
            if (errorFlag)
            {
                // Unlike the reset in CurrentMovingAverage, _aveSetPosition_ goes straight to 0
                // because it is not incremented here; _tempSetPosition_ gets -1 for the increment
                // below.
                _averageCounter_ = 0;
                _aveSetPosition_ = 0;
                _tempCounter_ = 0;
                _tempSetPosition_ = -1;     // 0にできない。。。

            }

            ++_tempSetPosition_;
            if (_tempSetPosition_ >= 11)
            {
                _tempSetPosition_ = 0;
            }
        }
        /// <summary>
        /// 機種別温度ゆらぎを計算を行う関数
        /// </summary>
        /// <param name="index">Combobox.selectedindex　通信ポートチェックボタン</param>
        public void TemperatureFluctuation(int index)
        {
            // before is the slot about to be overwritten, the oldest of 11 samples once the ring
            // is full, and current is the newest, so their difference is the change over the last
            // ten intervals.
            int before = _tempSetPosition_;
            int current = _tempSetPosition_;
            current--;
            if (current < 0) { current = 10; }

            //通信エラーチェック
            if (index == -1) { graphDisplayState = GraphDisplayState.NoDevice; return; }   // 機種名が選択されていない
            if (_isCommuError_[index]) { graphDisplayState = GraphDisplayState.CommuError; return; }   // 通信エラー発生

            //温度安定待ちのチェック
            if (_tempCounter_ < 11) { graphDisplayState = GraphDisplayState.StabilizationWait; return; }    // 準備処理中
            // Example with fluctuation_1 of 1.7: a swing of 2.0 between oldest and newest keeps
            // the wait state.
            if (Math.Abs(_tempWork_[index][current] - _tempWork_[index][before]) > _calc_[(int)_target_[index]].fluctuation_1) { graphDisplayState = GraphDisplayState.StabilizationWait; return; }

            //25℃以下、80℃以上のチェック
            if (_tempWork_[index][current] <= 25) { graphDisplayState = GraphDisplayState.LowTemperature; return; }
            if (_tempWork_[index][current] >= 80) { graphDisplayState = GraphDisplayState.HighTemperature; return; }

            //通常の処理（25~80）
            //周囲温度
            graphDisplayState = GraphDisplayState.IndicateGraph;

            // With fluctuation_2 of 1.0, a swing of 1.3 gives LargeCircle and 0.5 gives
            // SmallCircle.
            if (Math.Abs(_tempWork_[index][current] - _tempWork_[index][before]) > _calc_[(int)_target_[index]].fluctuation_2)
            {
                _circleState_ = CircleState.LargeCircle;
                return;
            }
            else
            {
                _circleState_ = CircleState.SmallCircle;
            }
        }

        /// <summary>
        /// DeratingComponent画面に出力するメッセージを取得するメソッド
        /// 装置の動作状態で使用
        /// </summary>
        /// <returns>DeratingComponentに出力する機種ごとのメッセージ</returns>
        public string GetMessageOnGraph()
        {
            // NoDevice and IndicateGraph both yield an empty string; each other state maps to its
            // resource text.
            string operationMessage = "";
            if (graphDisplayState == GraphDisplayState.NoDevice)
            {
            }
            else if (graphDisplayState == GraphDisplayState.CommuError)
            {
                operationMessage = Properties.Resources.MsgComError;
            }
            else if (graphDisplayState == GraphDisplayState.StabilizationWait)
            {
                operationMessage = Properties.Resources.Derating_Wait;
            }
            else if (graphDisplayState == GraphDisplayState.LowTemperature)
            {
                operationMessage = Properties.Resources.Derating_Under25;
            }
            else if (graphDisplayState == GraphDisplayState.HighTemperature)
            {
                operationMessage = Properties.Resources.Derating_Over80;
            }
            else
            {
                operationMessage = "";
            }
            return operationMessage;
        }

        /// <summary>
        /// 装置の動作状態を取得するメソッド
        /// </summary>
        /// <param name="index">Combobox.selectedindex ディスプレイ上の対応するインデックス</param>
        /// <returns>Derating画面に出力するMessage</returns>
        public string GetGuidMessage(int index)
        {
            string guidMessage = "";
            // Returns empty for every state but IndicateGraph, so TemperatureFluctuation must run
            // first for current text.
            if (graphDisplayState != GraphDisplayState.IndicateGraph) { return guidMessage; }


            // This reads the newest sample, the same one used by TemperatureFluctuation.
            int current = _tempSetPosition_ - 1;
            if (current < 0) { current = 10; }
            // Temperature and load messages are chosen independently, e.g. 65 and a load of 85
            // give Temperature_NoMargin, a newline, then LoadFactor_NoMargin; when no threshold is
            // met the common resource message replaces the empty string.
            if (_tempWork_[index][current] >= 70)
            {
                guidMessage = Properties.Resources.Temperature_Over70 + "\n";
            }
            else if (_tempWork_[index][current] >= 60)
            {
                guidMessage = Properties.Resources.Temperature_NoMargin + "\n";
            }
            if (_derationgLoadFactor_[index] >= 100)
            {
                guidMessage = guidMessage + Properties.Resources.LoadFactor_Over100;
            }
            else if (_derationgLoadFactor_[index] >= 80)
            {
                guidMessage = guidMessage + Properties.Resources.LoadFactor_NoMargin;
            }

            if (guidMessage == "")
            {
                guidMessage = Properties.Resources.message;         // メッセージ：各機種共通で"注"
            }
            return guidMessage;
        }

        /// <summary>
        /// Derating画面のgraphのXYデータを計算を行う関数
        /// </summary>
        /// <param name="index">Combobox.selectedindex ディスプレイ上の対応するインデックス</param>
        /// <returns>graphの位置データ</returns>
        public double[] GetXYDataForDerating(int index)
        {
            // Maps the newest temperature sample over 25 to 80 and the load factor over 0 to 120
            // onto 0..1, clamping values outside; e.g. 52.5 and 90 give (0.5, 0.75). Index -1
            // gives the origin.
            double[] data = new double[2];

            int current = _tempSetPosition_ - 1;

            if (current < 0) { current = 10; }

            if (index == -1)
            {
                data[0] = 0;
                data[1] = 0;
            }
            else
            {
                // グラフ表示範囲：横軸 25～80[℃]、  縦軸 0～120[%]

                data[0] = (_tempWork_[index][current] - 25) / 55;
                // X:横軸
                if (data[0] < 0) { data[0] = 0; }
                if (data[0] > 1) { data[0] = 1; }

                data[1] = (_derationgLoadFactor_[index] - 0) / 120;
                // Y:縦軸
                if (data[1] < 0) { data[1] = 0; }
                if (data[1] > 1) { data[1] = 1; }
            }
            return data;
        }

        /// <summary>
        /// Simulation画面のgraphのXYデータを計算を行う関数
        /// </summary>
        /// <param name="index">Combobox.selectedindex ディスプレイ上の対応するインデックス</param>
        /// <returns>graphの位置データ</returns>
        public double[] GetXYDataForSimulation(int index)
        {
            // Same X as GetXYDataForDerating; Y comes from _simulationLoadFactor_, so
            // LoadFactorForSimulation must run first for it to reflect the latest data.
            double[] data = new double[2];

            int current = _tempSetPosition_ - 1;

            if (current < 0) { current = 10; }

            if (index == -1)
            {
                data[0] = 0;
                data[1] = 0;
            }
            else
            {
                // グラフ表示範囲：横軸 25～80[℃]、  縦軸 0～120[%]

                data[0] = (_tempWork_[index][current] - 25) / 55;
                // X:横軸
                if (data[0] < 0) { data[0] = 0; }
                if (data[0] > 1) { data[0] = 1; }

                data[1] = (_simulationLoadFactor_ - 0) / 120;
                // Y:縦軸
                if (data[1] < 0) { data[1] = 0; }
                if (data[1] > 1) { data[1] = 1; }
            }
            return data;
        }

        /// <summary>
        /// 選択されたシミュレーション対象機種での負荷率を計算する関数
        /// </summary>
        /// <param name="index">Combobox.selectedindex ディスプレイ上の対応するインデックス</param>
        public void LoadFactorForSimulation(int index)
        {
            if (index == -1)
            {
                _simulationLoadFactor_ = 0.0;
                return;
            }
            // productNameIndex picks an entry of the nine-item list, whose index field points into
            // _calc_.
            int simulationType = _simuPNameList_[2][_productNameIndex_].index;
            // Rescales to the simulated model's rating: load times measured rated over simulated
            // rated; e.g. 80 on a 3.75 rating is 3.0, which is 60 against a 5.0 rating.
            _simulationLoadFactor_ = _derationgLoadFactor_[index] * _calc_[(int)_target_[index]].rated / _calc_[simulationType].rated;
        }

        /// <summary>
        /// シミュレーション対象機種名のリストを取得するメソッド
        /// </summary>
        /// <returns>機種名の配列</returns>
        public string[] GetSimulationPNameList()
        {
            // The names come back in the order that productNameIndex uses.
            string[] names = new string[9];
            for (int i = 0; i < 9; ++i)
            {
                names[i] = _simuPNameList_[2][i].productsName;
            }
            return names;
        }

        private void SetConstData()
        {
            // One entry per DeviceType value in enum order: rated value, four (a, b) pairs, then
            // fluctuation_1 and fluctuation_2.
            _calc_ = new List<CalculationData>()
            {
                new CalculationData(3.75, 30.2, 10.0, 28, 	11.9, 21.9, 15.6, 21.4, 17.6, 1.7, 1.0),
                new CalculationData(5.0, 11.6, 10.9, 9.9, 11.3, 8.1, 10.4, 6.7, 11.1, 1.9, 1.0),
                new CalculationData(10.0, 19.1, 4.9, 15.6, 6.3, 8.3, 9.4, 6.4, 10.8, 1.7, 1.0),
                new CalculationData(20.0, 12.9, 9.1, 10.9, 10.1, 8.9, 9.5, 8.2, 9.8, 1.6, 1.0),
                new CalculationData(5.0, 22.0, 7.3, 20.2, 7.7, 16.4, 9.8, 16.3, 11.0, 2.0, 1.0),
                new CalculationData(4.5, 38.7, 6.6, 33.1, 8.7, 27.6, 10.0, 26.3, 10.5, 2.0, 1.0),
                new CalculationData(2.5, 40.1, 7.6, 36.0, 8.5, 27.3, 10.8, 23.6, 14.0, 1.8, 1.0),
                new CalculationData(3.75, 30.2, 10.0, 28, 	11.9, 21.9, 15.6, 21.4, 17.6, 1.7, 1.0),
                new CalculationData(5.0, 14.6, 13.6, 12.4, 14.2, 10.2, 13.0, 8.4, 13.9, 1.9, 1.0),
                new CalculationData(10.0, 19.1, 4.9, 15.6, 6.3, 8.3, 9.4, 6.4, 10.8, 1.7, 1.0),
                new CalculationData(20.0, 16.1, 11.4, 13.6, 12.6, 11.1, 11.9, 10.3, 12.2, 1.6, 1.0),
            };
            _simuPNameList_ = new List<SimulationPNameData>[3];            // 0:X03    1:X06   2:X09(8を含む)
            _simuPNameList_[0] = new List<SimulationPNameData>()
            {
                new SimulationPNameData("S8VK-X03005-EIP",4)
            };
            _simuPNameList_[1] = new List<SimulationPNameData>()
            {
                new SimulationPNameData("S8VK-X06012-EIP",5)
            };
            // Each entry's second argument is an index into _calc_.
            _simuPNameList_[2] = new List<SimulationPNameData>()
            {
                new SimulationPNameData("S8VK-X09024A-EIP",0),
                new SimulationPNameData("S8VK-X12024A-EIP",1),
                new SimulationPNameData("S8VK-X24024A-EIP",2),
                new SimulationPNameData("S8VK-X48024A-EIP",3),
                new SimulationPNameData("S8VK-X06024-EIP",6),
                new SimulationPNameData("S8VK-X09024-EIP",7),
                new SimulationPNameData("S8VK-X12024-EIP",8),
                new SimulationPNameData("S8VK-X24024-EIP",9),
                new SimulationPNameData("S8VK-X48024-EIP",10)
            };
        }

        /// <summary>
        /// No range check here; LoadFactorForSimulation expects a value from 0 to 8.
        /// </summary>
        public int productNameIndex
        {
            get { return _productNameIndex_; }
            set { _productNameIndex_ = value; }
        }
    }
}
