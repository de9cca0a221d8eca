using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.Model.Communication;
using Power_Supply_Monitoring_Tool.Model.File;
using Power_Supply_Monitoring_Tool.Properties;
using Xunit;

namespace Psmt.Tests
{
    /// <summary>Operate mode (VM_MainWindow's Operate button): logging against the stand-in, the
    /// log file, alarms, graphs, the derating estimate and the simulation page.</summary>
    public class OperateTests
    {
        /// <summary>
        /// Path of the saved project; the log copy made at stop is looked for in its folder.
        /// </summary>
        string _project;

        /// <summary>Two units in group 1, a 1 s sampling cycle, the project saved.</summary>
        void Prepare()
        {
            Tool.NewProject();
            // Slot 0 must come before slot 1, because RegisterUnit adds a device only for slots
            // above 0.
            Tool.RegisterUnit(0, "127.0.0.2");
            Tool.RegisterUnit(1, "127.0.0.3");
            // Tree index 0 is the Group1 node, so the cycle check applies to group 1; index 0 of
            // the cycle list is 1 s.
            ProjectDataService.GroupDeviceTreeIndex = 0;
            Assert.True(ProjectDataService.CheckInputLoggingCycle(0));
            _project = Path.Combine(ServiceLab.TempFolder(), "line.psm");
            // The project must be saved with a file name, because the log copy at stop is found as
            // line_*.csv beside it.
            Assert.True(FileControlService.SaveOfProjectFile(_project));
        }

        /// <summary>What the DispatcherTimer's tick does (CommunicationService.LoggingExcute).</summary>
        static void Sample(int count)
        {
            // Each pass is one sample; with the 1 s cycle, Sample(660) stands for 660 seconds of
            // logging.
            for (int i = 0; i < count; i++)
                ProjectDataService.SetLoggingData(ReadWriteCommunication.LoggingSocketCommunication());
        }

        static string[] LogLines()
        {
            // Logging.csv in the work folder holds the log while logging runs.
            return File.ReadAllLines(Path.Combine(LoggingFile.WorkFolder, "Logging.csv"));
        }

        [Fact]
        public void LoggingReadsEachUnitWritesTheLogAndRaisesAlarms()
        {
            using (var units = new StandIn("ip=127.0.0.2,code=0x0103,serial=11,voltage=2417,current=512,peak=733,life=85,total=123456",
                                           "ip=127.0.0.3,code=0x0109,serial=22,current=620,status=0x10"))
            {
                Prepare();
                string output;
                // Slot 0 holds unit 1's voltage limit; 24.5 against a reading of 24.17 raises the
                // first alarm checked below.
                Assert.True(ProjectDataService.CheckInputThreshold(0, 0, "24.5", out output));
                int samples = 0;
                // Counts PropertyChangeLogging events: LoggingStart raises it once for its first
                // sample, and each later tick raises it once more.
                ProjectDataService.PropertyChangeNotification counter = () => samples++;
                ProjectDataService.PropertyChangeLogging += counter;
                try
                {
                    Assert.True(CommunicationService.LoggingStart());
                    Assert.Equal(1, samples);

                    // The units' own identity is read at the start.
                    var thresholds = ProjectDataService.GetDeviceThresholdParameter();
                    Assert.Equal("S8VK-X24024A-EIP", thresholds[0].productsName);
                    Assert.Equal("S8VK-X12024-EIP", thresholds[1].productsName);
                    Assert.Equal("22", thresholds[1].serialNumber);

                    // Values and alarms of the operate page: unit 1 is under its voltage limit,
                    // unit 2 over the 5 A rating of its model and overheated.
                    var values = ProjectDataService.GetDeviceValiable();
                    // Raw values are scaled differently per view: voltage=2417 shows as 24.1 here,
                    // 24.17 in the log and 24.2 in the graph tooltip; total=123456 shows as 123.5
                    // here and unscaled in the log.
                    Assert.Equal(new[] { "24.1", "5.1", "7.3", "8.5", "123.5" }, values[0].valiable.Select(v => v.value));
                    Assert.Equal(new[] { true, false, false, false, false }, values[0].valiable.Select(v => v.isError));
                    Assert.Equal(new[] { "24.0", "6.2", "6.0", "HOT", "12.0" }, values[1].valiable.Select(v => v.value));
                    Assert.Equal(new[] { false, true, true, true, false }, values[1].valiable.Select(v => v.isError));
                    // Tree[0] is the Group1 node, so Tree[1] and Tree[2] are the two units; unit
                    // 2's alarms leave its communication state Normal.
                    Assert.True(ProjectDataService.Tree[1].isError);
                    Assert.Equal(CommunicationState.Normal, ProjectDataService.Tree[2].state);

                    // The DispatcherTimer goes on reading every second.
                    var frame = new DispatcherFrame();
                    // PushFrame runs the dispatcher loop until this 2.5 s timer ends the frame,
                    // letting the 1 s logging timer tick at least twice: one start sample plus two
                    // ticks gives three.
                    var stop = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.5) };
                    // Stopping the timer keeps it from firing again after the frame has ended.
                    stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
                    stop.Start();
                    Dispatcher.PushFrame(frame);
                    Assert.True(samples >= 3, samples + " samples");

                    // A unit that stops answering is marked in the tree and the log.
                    units.Dispose();
                    Sample(1);
                    Assert.Equal(CommunicationState.Communication_Error, ProjectDataService.Tree[1].state);
                    // A failed read blanks the unit's values rather than keeping the last ones.
                    Assert.Equal("", ProjectDataService.GetDeviceValiable()[0].valiable[0].value);
                }
                finally
                {
                    // Both services are static, so the counter must be unhooked and the timer
                    // stopped even when an assert fails; otherwise the next test starts with
                    // logging still running.
                    ProjectDataService.PropertyChangeLogging -= counter;
                    CommunicationService.LoggingStop();
                }

                string[] log = LogLines();
                // Row 0 names each unit's group, row 4 its address and row 5 the headers; data
                // starts at row 6 with one row per sample, which is why the row count minus six
                // equals samples.
                Assert.Equal("," + "\"Group1\",\"Group1\"", log[0]);
                Assert.Equal(",\"127.0.0.2\",\"127.0.0.3\"", log[4]);
                Assert.StartsWith("\"" + Resources.CSV_DateTime + "\",\"" + Resources.CSV_Voltage + "\"", log[5]);
                // First data row: unit 1's 24.17, 5.12, 7.33 through 123456, then unit 2's fields
                // starting at 24.00.
                Assert.EndsWith(",24.17,5.12,7.33,8.5,100,123456,3000,0,24.00,6.20,6.00,10.0,100,12000,3000,16", log[6]);
                Assert.EndsWith(",,,,,,,,,,,,,,,,", log.Last());
                Assert.Equal(samples, log.Length - 6);
                // LoggingStop leaves exactly one line_*.csv in the project folder, identical to
                // the work log.
                string copy = Directory.GetFiles(Path.GetDirectoryName(_project), "line_*.csv").Single();
                Assert.Equal(log, File.ReadAllLines(copy));
            }
        }

        [Fact]
        public void TrendGraphsHoldTheSamplesOfTheSelectedUnit()
        {
            using (new StandIn("ip=127.0.0.2,voltage=2417,current=512,peak=733", "ip=127.0.0.3"))
            {
                Prepare();
                try
                {
                    CommunicationService.LoggingStart();
                    Sample(2);
                    // Index 1 selects unit 1's tree node; the graphs follow the selected unit.
                    ProjectDataService.GroupDeviceTreeIndex = 1;
                    GraphDataInformation graph = GraphicService.GetGraphData();
                    // One sample from LoggingStart plus two from Sample makes three points, and
                    // data[0] is the newest.
                    Assert.Equal(3, graph.data.Count);
                    GraphData latest = graph.data[0];
                    Assert.Equal(new[] { "24.2", "5.1", "7.3" }, new[] { latest.voltToolTip, latest.currToolTip, latest.peakToolTip });
                    // A point's voltage and current are its reading placed between the lowest and
                    // highest scale label, from 0 to 1; for labels 18.0 to 30.0, 24.2 would sit at
                    // (24.2 - 18) / 12 ≈ 0.517.
                    double[] volts = GraphicService.GetYAxisScaleListForVoltageGraph().Select(double.Parse).ToArray();
                    double[] amps = GraphicService.GetYAxisScaleListForCurrentGraph().Select(double.Parse).ToArray();
                    Assert.Equal(3, volts.Length);
                    Assert.Equal(7, amps.Length);
                    Assert.Equal((24.2 - volts[0]) / (volts[2] - volts[0]), latest.voltage, 3);
                    Assert.Equal((5.1 - amps[0]) / (amps[6] - amps[0]), latest.current, 3);
                }
                finally
                {
                    CommunicationService.LoggingStop();
                }
            }
        }

        [Fact]
        public void DeratingEstimateWaitsThenShowsTheOperatingPointAndGuides()
        {
            using (var units = new StandIn("ip=127.0.0.2,code=0x0103,current=500,temp=450", "ip=127.0.0.3"))
            {
                Prepare();
                try
                {
                    CommunicationService.LoggingStart();
                    ProjectDataService.GroupDeviceTreeIndex = 1;
                    // Right after start there are too few samples for an estimate, so the graph
                    // waits.
                    Assert.Equal(DeratingState.DontShowGraph_Wait, GraphicService.GetStateDeratingGraph());
                    Assert.Equal(Resources.Derating_Wait, GraphicService.GetMessageForDeratingGraph());

                    // Ten more minutes of 1 s samples: 11 ambient estimates.
                    Sample(660);
                    Assert.Equal(DeratingState.IndicateGraph, GraphicService.GetStateDeratingGraph());
                    DeratingInformation point = GraphicService.GetDeratingData();
                    // 5 A of 10 A rated is 50 %; ambient 45.0 - (8.3 * 0.5 + 9.4) at AC200V.
                    Assert.Equal(CircleState.SmallCircle, point.state);
                    // An ambient of 45.0 - 13.55 = 31.45 is placed on an axis from 25 to 80:
                    // (31.45 - 25) / 55 ≈ 0.117.
                    Assert.Equal((45.0 - 13.55 - 25) / 55, point.temperature, 3);
                    // A load of 50 % is placed on an axis up to 120 %: 50 / 120 ≈ 0.417.
                    Assert.Equal(50.0 / 120, point.loadFactor, 3);
                    Assert.Equal(Resources.message, GraphicService.GetMessageForDerationgGuidBox());

                    // The simulation page: the same current on a 5 A model.
                    Assert.Equal(9, GraphicService.GetProductNameList().item.Length);
                    GraphicService.SetProductNameListIndex(1);
                    // The same 5 A on the model at index 1 is 100 %, so 100 / 120 ≈ 0.833.
                    Assert.Equal(100.0 / 120, GraphicService.GetSimulationData().loadFactor, 3);

                    // Hotter and more loaded: a changing estimate waits, a steady one guides.
                    units.Set("127.0.0.2", "temp=900,current=900");
                    // After 60 samples the estimate is still changing, so the state goes back to
                    // waiting; 1260 more let it settle.
                    Sample(60);
                    Assert.Equal(DeratingState.DontShowGraph_Wait, GraphicService.GetStateDeratingGraph());
                    Sample(1260);
                    Assert.Equal(DeratingState.IndicateGraph, GraphicService.GetStateDeratingGraph());
                    Assert.Equal(Resources.Temperature_Over70 + "\n" + Resources.LoadFactor_NoMargin, GraphicService.GetMessageForDerationgGuidBox());

                    units.Set("127.0.0.2", "temp=1100");
                    Sample(720);
                    // temp=1100 moves the estimate into the warning state, where the
                    // Derating_Over80 message replaces the graph.
                    Assert.Equal(DeratingState.DontShowGraph_Warning, GraphicService.GetStateDeratingGraph());
                    Assert.Equal(Resources.Derating_Over80, GraphicService.GetMessageForDeratingGraph());
                }
                finally
                {
                    // Stops the logging timer so it does not run into the next test.
                    CommunicationService.LoggingStop();
                }
            }
        }
    }
}
