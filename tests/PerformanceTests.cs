/*
 * Tests the performance tester: the settings window and its metre, serial and configure controls
 * writing into PerformanceTestData; UpdateChartLog runs fed by a serial target or a BLE dongle
 * SOC, or ended on an invalid SOC; the BleSoc window; and the result chart read back from a log
 * file. NewTestData gives each run a fresh work directory with a performance_test folder and an
 * open currentmeter, and NewChartLog adds capacity 10 and DISCHARGING mode. Serial runs start a
 * target process with Bench.StartTarget on a per-process port path and stop it in a finally block.
 * Runs report through events that the tests poll with Bench.WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Instruments;
using PerformanceTestLibrary;
using PerformanceTester;
using Utility;
using Xunit;
using ZedGraph;

namespace Tests
{
    public class PerformanceTests
    {
        private static PerformanceTestData NewTestData()
        {
            PerformanceTestData pTData = new PerformanceTestData();
            pTData.WorkDir.WorkDirectory = Bench.NewDirectory();
            // The settings form makes this folder itself (checked in the first test); runs built
            // here skip the form, so it is created directly.
            Directory.CreateDirectory(pTData.WorkDir.WorkDirectory + "/performance_test");
            pTData.currentmeter = new Currentmeter("GPIB0::22::INSTR");
            pTData.currentmeter.Open();
            return pTData;
        }

        private static UpdateChartLog NewChartLog(PerformanceTestData pTData)
        {
            UpdateChartLog chartLog = new UpdateChartLog(pTData);
            // The dongle test builds its UpdateChartLog without this helper to keep the default
            // capacity of 1800.
            chartLog.Capacity = 10;
            chartLog.TestMode = OPERATION_MODE.DISCHARGING;
            return chartLog;
        }

        [Fact]
        public void SettingsWindowFindsTheMeterAndItsControlsWriteTheSettings()
        {
            PerformanceTestData pTData = new PerformanceTestData();
            pTData.WorkDir.WorkDirectory = Bench.NewDirectory();
            PerformanceTestSettingForm form = new PerformanceTestSettingForm(pTData);
            form.Show();
            // After Show the form finds the meter port by itself; WaitFor pumps window events for
            // up to 10 s until currentmeterPort is no longer empty.
            Assert.True(Bench.WaitFor(() => pTData.currentmeterPort != string.Empty, 10));
            Assert.Equal("GPIB0::22::INSTR", pTData.currentmeterPort);
            Assert.NotNull(form.Icon);
            Assert.True(Directory.Exists(pTData.WorkDir.WorkDirectory + "/performance_test"));
            form.Close();

            PerformanceTestMetreControl metre = new PerformanceTestMetreControl();
            string selected = null;
            metre.MeterDevicePort_Selected += (p) => selected = p;
            metre.PTestData = pTData;
            // Given a single serial resource, UpdateResources selects it and raises
            // MeterDevicePort_Selected with that name.
            metre.UpdateResources(null, new[] { "/dev/ttyS9" });
            Assert.Equal("/dev/ttyS9", selected);
            ((NumericUpDown)metre.Controls["shuntUpDown"]).Value = 0.25m;
            Assert.Equal(0.25, pTData.shuntResistorValue);
            // Alt+S is handled by the metre control and Alt+P is not; the serial control below
            // handles Alt+B but not Alt+I.
            Assert.True(metre.ProcessCmdKeyHandle(Keys.Alt | Keys.S));
            Assert.False(metre.ProcessCmdKeyHandle(Keys.Alt | Keys.P));

            PerformanceTestSerialControl serial = new PerformanceTestSerialControl();
            serial.Interface = pTData.targetSerial;
            ((NumericUpDown)serial.Controls["baudRateUpDown"]).Value = 9600;
            // The baud rate control writes straight into the shared targetSerial.
            Assert.Equal(9600, pTData.targetSerial.BaudRate);
            Assert.True(serial.ProcessCmdKeyHandle(Keys.Alt | Keys.B));
            Assert.False(serial.ProcessCmdKeyHandle(Keys.Alt | Keys.I));

            PerformanceTestConfigureControl configure = new PerformanceTestConfigureControl();
            UpdateChartLog chartLog = new UpdateChartLog(pTData);
            configure.ChartLog = chartLog;
            // Right after binding, the capacity reads the default 1800; setting capacityUpDown to
            // 700 writes through to the chart log.
            Assert.Equal(1800, chartLog.Capacity);
            ((NumericUpDown)configure.Controls["capacityUpDown"]).Value = 700;
            Assert.Equal(700, chartLog.Capacity);
        }

        [Fact]
        public void SerialRunLogsBothSocsUntilTheTargetIsEmpty()
        {
            PerformanceTestData pTData = NewTestData();
            // With equalizeInitialSOC on and the target started at SOC 3, the first gauge SOC must
            // fall between 1 and 3.
            pTData.equalizeInitialSOC = true;
            // The process id keeps the port path apart from other test processes.
            string port = "/tmp/ttyBENCH" + Process.GetCurrentProcess().Id;
            Process target = Bench.StartTarget(port, "--soc 3 --rate 60");
            try
            {
                pTData.targetSerial.PortName = port;
                UpdateChartLog chartLog = NewChartLog(pTData);
                chartLog.Target = pTData.targetSerial;
                List<UpdatedResultEventArgs> results = new List<UpdatedResultEventArgs>();
                bool completed = false;
                chartLog.onUpdatedTestResult += (s, arg) => results.Add(arg);
                chartLog.onCompletedTest += (s, arg) => completed = true;

                Assert.True(chartLog.Start());
                // Completion is awaited for up to 20 s; the last result must show target SOC 0.
                Assert.True(Bench.WaitFor(() => completed, 20));
                chartLog.Stop();

                Assert.Equal(0.0, results.Last().TargetSoC);
                Assert.InRange(results.First().BatterySoC, 1.0, 3.0);
                // The first four lines are the header (three lines and a blank, as in the chart
                // test below); the fourth column of each row is T_SOC, which must end at 000.0.
                string[] rows = File.ReadAllLines(chartLog.getLogFilepath()).Skip(4).ToArray();
                Assert.True(rows.Length >= 2);
                Assert.Equal("000.0", rows.Last().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[3]);
            }
            finally
            {
                Bench.Stop(target);
            }
        }

        /// <summary>
        /// Starts a serial run on port, calls sent once it started, and returns the value that
        /// stopped it as invalid.
        /// </summary>
        private static double? InvalidSocOfARun(string port, Action sent)
        {
            PerformanceTestData pTData = NewTestData();
            pTData.targetSerial.PortName = port;
            UpdateChartLog chartLog = NewChartLog(pTData);
            chartLog.Target = pTData.targetSerial;
            double? invalid = null;
            // Keeps the reported value; it is null until an invalid SOC arrives.
            chartLog.onEventInvalidSOC += (s, value) => invalid = value;

            Assert.True(chartLog.Start());
            // sent runs only after Start has opened the port, so anything it writes reaches the
            // run.
            sent();
            Assert.True(Bench.WaitFor(() => invalid != null, 20));
            return invalid;
        }

        [Fact]
        public void SerialRunStopsOnAnInvalidSocOrAPortThatDoesNotOpen()
        {
            PerformanceTestData pTData = NewTestData();
            pTData.targetSerial.PortName = "/tmp/no-such-port";
            // Start returns false when the port path does not exist.
            Assert.False(NewChartLog(pTData).Start());

            string port = "/tmp/ttyBENCHX" + Process.GetCurrentProcess().Id;
            Process target = Bench.StartTarget(port, "--soc 50 --invalid-after 2");
            try
            {
                // With --invalid-after 2 the run must stop on an invalid SOC reported as -1.
                Assert.Equal(-1.0, InvalidSocOfARun(port, () => { }));
            }
            finally
            {
                Bench.Stop(target);
            }

            // a line whose SOC is no number
            port = "/tmp/ttyBENCHN" + Process.GetCurrentProcess().Id;
            // socat links two raw PTYs: the run opens port, and text written to port-board comes
            // out on it.
            Process pair = Process.Start("socat", "PTY,link=" + port + ",raw,echo=0 PTY,link=" + port + "-board,raw,echo=0");
            try
            {
                Assert.True(Bench.WaitFor(() => File.Exists(port) && File.Exists(port + "-board"), 10));
                // A line whose SOC field is not a number is also reported as -1.
                Assert.Equal(-1.0, InvalidSocOfARun(port, () =>
                    Process.Start("bash", "-c 'printf \"LANNETOR_SWFG VOL=3800 SOC=abc\\r\\n\" > " + port + "-board'").WaitForExit()));
            }
            finally
            {
                // socat may have ended already with the run's port
                Process.Start("kill", pair.Id.ToString()).WaitForExit();
            }
        }

        [Fact]
        public void DongleRunWaitsForTheFirstSocAndEndsAtZero()
        {
            PerformanceTestData pTData = NewTestData();
            // With useDongleInterface set, the run takes the target SOC from BleDongleSOC and no
            // serial port is set.
            pTData.useDongleInterface = true;
            // the default capacity
            UpdateChartLog chartLog = new UpdateChartLog(pTData);
            chartLog.TestMode = OPERATION_MODE.DISCHARGING;
            List<double> targetSocs = new List<double>();
            List<double> gaugeSocs = new List<double>();
            bool completed = false, invalid = false;
            chartLog.onUpdatedTestResult += (s, arg) => { targetSocs.Add(arg.TargetSoC); gaugeSocs.Add(arg.BatterySoC); };
            chartLog.onCompletedTest += (s, arg) => completed = true;
            chartLog.onEventInvalidSOC += (s, value) => invalid = true;

            Assert.True(chartLog.Start());
            // For 1.5 s, with BleDongleSOC not yet set, no result is reported: the run waits for
            // the first SOC.
            System.Threading.Thread.Sleep(1500);
            Assert.Empty(targetSocs);
            pTData.BleDongleSOC = 40;
            Assert.True(Bench.WaitFor(() => targetSocs.Count > 0, 5));
            Assert.Equal(40.0, targetSocs[0]);
            // The first gauge SOC at the default capacity lies between 99 and 101.
            Assert.InRange(gaugeSocs[0], 99.0, 101.0);
            // A dongle SOC of 0 ends the run through onCompletedTest without any invalid SOC
            // event.
            pTData.BleDongleSOC = 0;
            Assert.True(Bench.WaitFor(() => completed, 5));
            Assert.False(invalid);
            chartLog.Stop();

            // Stop ends the dongle polling, with no serial port set.
            UpdateTargetSoc targetChecker = new UpdateTargetSoc(pTData);
            int socs = 0;
            targetChecker.OnUpdatedSoC += (s, arg) => socs++;
            // After Stop and a 300 ms settle, the count of reported SOCs must not grow over the
            // next 500 ms.
            Assert.True(targetChecker.Start(true, 1000));
            Assert.True(Bench.WaitFor(() => socs > 0, 5));
            targetChecker.Stop();
            System.Threading.Thread.Sleep(300);
            int stopped = socs;
            System.Threading.Thread.Sleep(500);
            Assert.Equal(stopped, socs);
        }

        [Fact]
        public void DongleWindowPollsOnlyOnceItsPortOpened()
        {
            BleSoc ble = new BleSoc(new PerformanceTestData());
            ((ComboBox)ble.Controls["cbComport"]).DataSource = new[] { "/dev/ttyACM250" };
            ble.Show();
            // Show takes the number from the single combo entry /dev/ttyACM250 as comport 250.
            Assert.Equal(250, ble.comport);
            Button scan = (Button)ble.Controls["button1"];
            // Two clicks within the same second of events leave uart_opened false and the counter
            // i at 0.
            scan.PerformClick();
            scan.PerformClick();
            // a second of the window's events
            Bench.WaitFor(() => false, 1);
            Assert.False(ble.uart_opened);
            Assert.Equal(0, ble.i);
            ble.Close();
        }

        [Fact]
        public void ResultChartPlotsTheLogRowsAgainstElapsedSeconds()
        {
            string path = Path.Combine(Bench.NewDirectory(), "discharging_result.txt");
            // Three header lines and a blank precede the rows, as in the logs UpdateChartLog
            // writes.
            File.WriteAllLines(path, new[]
            {
                "========================================================================",
                "YYYY-MM-DD_HH:MM:SS     CURRENT    G_SOC   T_SOC   T_CURRENT   VOLTAGE  ",
                "========================================================================",
                "",
                "2026-12-14_08:23:21    -0.05000    100.0   067.0    -45.2       3804",
                "2026-12-14_08:23:23    -0.05000    099.5   066.0   -145.2       3790",
                "2026-12-14_08:24:21    -0.05000    090.0   060.5  -2945.2       3700",
            });

            PerformanceTestResultForm form = new PerformanceTestResultForm(path, OPERATION_MODE.DISCHARGING);
            GraphPane pane = ((ZedGraphControl)form.Controls[0]).GraphPane;
            IPointList target = pane.CurveList["Target SOC"].Points;
            IPointList gauge = pane.CurveList["Gauge SOC"].Points;

            Assert.Equal(3, target.Count);
            // X is seconds since the first row's timestamp: 08:23:21 gives 0, 08:23:23 gives 2,
            // 08:24:21 gives 60; the target curve's Y is T_SOC, so 067.0 plots as 67.
            Assert.Equal(new[] { 0.0, 2.0, 60.0 }, Enumerable.Range(0, 3).Select(i => target[i].X));
            Assert.Equal(new[] { 67.0, 66.0, 60.5 }, Enumerable.Range(0, 3).Select(i => target[i].Y));
            // The gauge curve takes G_SOC, so the second row's 099.5 plots as 99.5.
            Assert.Equal(99.5, gauge[1].Y);
        }
    }
}
