/*
 * Exercises the battery profiler library against live instruments: the configure control bound to
 * its settings, the voltage adjuster deciding from its first reading, the capacity measurement
 * refusing or running to its cut-off, and profiling starting with its discharge item. Most tests
 * build a bench with NewBench and point its work directory at a fresh temp folder, so result and
 * log files can be read back afterwards. Cut-off and target voltages are set relative to a first
 * voltmeter reading, so each test holds at whatever voltage the battery has now. Several tests
 * read the sourcemeter current to tell whether the load is still on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BatteryProfilerLibrary;
using Instruments;
using Utility;
using Xunit;

namespace Tests
{
    public class BatteryProfilerTests
    {
        /// <summary>
        /// Opens the sourcemeter, voltmeter and currentmeter at GPIB0 24, 23 and 22 before
        /// returning; nothing here closes them, and the tests reach them through the returned data.
        /// </summary>
        private static BProfilerData NewBench(string workDirectory)
        {
            BProfilerData data = new BProfilerData();
            data.sourcemeter = new Sourcemeter("GPIB0::24::INSTR");
            data.voltmeter = new Voltmeter("GPIB0::23::INSTR");
            data.currentmeter = new Currentmeter("GPIB0::22::INSTR");
            data.sourcemeter.Open();
            data.voltmeter.Open();
            data.currentmeter.Open();
            // The tests look up result_capacity.txt, result.txt and the item logs under this
            // directory.
            data.UtilWorkDirectory.WorkDirectory = workDirectory;
            return data;
        }

        [Fact]
        public void ConfigureControlEditsTheBoundSettings()
        {
            BProfilerData data = new BProfilerData();
            data.formSettingData.batteryCapacity = 2000;
            data.formSettingData.isRechargableBattery = false;
            BProfilerBasicConfigureControl control = new BProfilerBasicConfigureControl();
            Form host = new Form();
            host.Controls.Add(control);
            host.Show();
            bool? reported = null;
            // Keeps the last rechargeable state the control raises; it stays null until one is
            // raised.
            control.cbRechargableBatteryState += (state) => reported = state;
            control.BatteryProfilerData = data;

            NumericUpDown capacity = (NumericUpDown)control.Controls["batteryCapacityUpDown"];
            NumericUpDown voltage = (NumericUpDown)control.Controls["batteryFullyChargedVoltage"];
            Control count = control.Controls["profilingCountUpDown"];
            // With isRechargableBattery false at binding, the capacity control shows 2000 and the
            // profiling count control starts disabled.
            Assert.Equal(2000, capacity.Value);
            Assert.False(count.Enabled);

            capacity.Value = 3000;
            voltage.Value = 4350;
            Assert.Equal(3000, data.formSettingData.batteryCapacity);
            // The voltage control works in millivolts: 4350 written to it lands as 4.35 V in
            // psyOutputVoltage, compared to six decimal places.
            Assert.Equal(4.35, data.formSettingData.psyOutputVoltage, 6);

            // Alt+R is handled (returns true): it sets the rechargeable flag, raises
            // cbRechargableBatteryState with true and enables the count control; Alt+X is not
            // handled and returns false.
            Assert.True(control.ProcessCmdKeyHandle(Keys.Alt | Keys.R));
            Assert.True(data.formSettingData.isRechargableBattery);
            Assert.True(reported);
            Assert.True(count.Enabled);
            Assert.False(control.ProcessCmdKeyHandle(Keys.Alt | Keys.X));
            host.Close();
        }

        [Fact]
        public void AdjustDecidesFromTheFirstReading()
        {
            BProfilerData data = NewBench(Bench.NewDirectory());
            data.formSettingData.batteryCapacity = 100;
            // The battery's present voltage becomes the adjust target below.
            double voltage = data.voltmeter.MeasureVoltage(1);

            List<BATTERY_ADJUST_STATE> states = new List<BATTERY_ADJUST_STATE>();
            // A target equal to the present reading makes StartAdjust return true and report
            // exactly READY then DONE.
            BatteryVoltageAdjust atTarget = new BatteryVoltageAdjust(data, voltage);
            atTarget.UpdateBatteryAdjState += (state, v, i) => states.Add(state);
            Assert.True(atTarget.StartAdjust());
            Assert.Equal(new List<BATTERY_ADJUST_STATE> { BATTERY_ADJUST_STATE.READY, BATTERY_ADJUST_STATE.DONE }, states);

            // A target 0.3 V above the reading leaves the adjuster CHARGING with positive
            // sourcemeter current; Dispose brings that current back to exactly zero.
            BatteryVoltageAdjust below = new BatteryVoltageAdjust(data, voltage + 0.3);
            below.UpdateBatteryAdjState += (state, v, i) => { };
            below.StartAdjust();
            Assert.Equal(BATTERY_ADJUST_STATE.CHARGING, below.GetStatus());
            Assert.True(data.sourcemeter.MeasureCurrent() > 0);
            below.Dispose();
            Assert.Equal(0.0, data.sourcemeter.MeasureCurrent());
        }

        [Fact]
        public void CapacityIsRefusedAtOrBelowTheCutOff()
        {
            BProfilerData data = NewBench(Bench.NewDirectory());
            // The cut-off is 10 mV above the present voltage, so the battery already sits below it
            // at start.
            data.formSettingData.measureCapacityCutOffVoltage = data.voltmeter.MeasureVoltage(1) + 0.01;
            List<CALCULATE_STATE> states = new List<CALCULATE_STATE>();
            BProfilerMeasureCapacity measure = new BProfilerMeasureCapacity(data);
            measure.CalculateState += (state) => states.Add(state);

            // StartMeasureCapacity returns false, raises ERROR_INITIAL_VOLT as its only state and
            // leaves the sourcemeter drawing no current.
            Assert.False(measure.StartMeasureCapacity());
            Assert.Equal(new List<CALCULATE_STATE> { CALCULATE_STATE.ERROR_INITIAL_VOLT }, states);
            Assert.Equal(0.0, data.sourcemeter.MeasureCurrent());
            measure.Deinitialize();
        }

        [Fact]
        public void CapacityRunWritesWhatTheBatteryGaveUp()
        {
            string dir = Bench.NewDirectory();
            BProfilerData data = NewBench(dir);
            data.formSettingData.measureCapacityDischargeCurrent = 0.5;
            // A cut-off 0.1 V below the present voltage, which the 0.5 A discharge must reach
            // within the 30 s wait.
            data.formSettingData.measureCapacityCutOffVoltage = data.voltmeter.MeasureVoltage(1) - 0.1;
            CALCULATE_STATE last = CALCULATE_STATE.IDLE;
            BProfilerMeasureCapacity measure = new BProfilerMeasureCapacity(data);
            measure.CalculateState += (state) => last = state;
            DateTime start = DateTime.Now;

            Assert.True(measure.StartMeasureCapacity());
            Assert.True(Bench.WaitFor(() => last == CALCULATE_STATE.STOPPED_BY_REACH_LIMIT, 30));
            // Two seconds come off the wall time, and the range allows 1.5 s more below; for 20 s
            // counted the bounds are 0.5*18.5/3.6 ≈ 2.57 and 0.5*20/3.6 ≈ 2.78 mAh.
            double seconds = (DateTime.Now - start).TotalSeconds - 2.0;
            measure.Deinitialize();

            // 0.5 A for the seconds it took, in mAh
            Assert.InRange(data.measuredBatteryCapacity, 0.5 * (seconds - 1.5) / 3.6, 0.5 * seconds / 3.6);
            string result = File.ReadAllText(Path.Combine(dir, "result_capacity.txt"));
            // The result line uses the same width-6 format, so 2.57 is written as " Measured
            // Capacity : 002.57 mAh".
            Assert.Contains(string.Format(" Measured Capacity : {0,6:000.00} mAh", data.measuredBatteryCapacity), result);
            Assert.Contains("Cut-off Voltage", result);
        }

        [Fact]
        public void CapacityRunGoesOnAfterAFailedZeroVoltRead()
        {
            BProfilerData data = NewBench(Bench.NewDirectory());
            data.formSettingData.measureCapacityDischargeCurrent = 0.5;
            // With the cut-off 0.5 V below the reading, the 0 V reads that follow fall under it,
            // yet the run must stay RUNNING with the sink on.
            data.formSettingData.measureCapacityCutOffVoltage = data.voltmeter.MeasureVoltage(1) - 0.5;
            CALCULATE_STATE last = CALCULATE_STATE.IDLE;
            BProfilerMeasureCapacity measure = new BProfilerMeasureCapacity(data);
            measure.CalculateState += (state) => last = state;
            Assert.True(measure.StartMeasureCapacity());

            // The voltage DMM set to current reads 0 V for a second.
            Currentmeter misset = new Currentmeter("GPIB0::23::INSTR");
            misset.Open();
            misset.SetConfigureDCRangeAndResolution(false, 0.1, 0.0000001);
            Thread.Sleep(1500);
            // Puts the voltmeter back on a 10 V DC range at 0.001 resolution after about 1.5 s of
            // misreads.
            data.voltmeter.SetConfigureVoltDCRangeAndResolution(10, 0.001);
            misset.Close();

            // The sourcemeter still sinks the 0.5 A, read as -0.5 A.
            Assert.Equal(-0.5, data.sourcemeter.MeasureCurrent(), 6);
            Assert.Equal(CALCULATE_STATE.RUNNING, last);
            // The run never reaches its cut-off here, so the test stops it itself.
            measure.StopTimers();
            measure.Deinitialize();
        }

        [Fact]
        public void ProfilingStartsWithTheDischargeItem()
        {
            string dir = Bench.NewDirectory();
            BProfilerData data = NewBench(dir);
            data.formSettingData.batteryCapacity = 10;
            List<CALCULATE_STATE> states = new List<CALCULATE_STATE>();
            BProfilerCalculateVoltageDiff profiler = new BProfilerCalculateVoltageDiff(data);
            profiler.CalculateState += (state) => states.Add(state);
            profiler.InitializeBProfilerCalculator();
            // Adds a discharge item (false) first, then a charge item; both must be accepted.
            Assert.True(profiler.AddItem(false, 0.01, 0));
            Assert.True(profiler.AddItem(true, 0.06, 0));
            // The rest voltage is read before starting; SOCLUT_OCV[0] must match it to three
            // decimals.
            double rest = data.voltmeter.MeasureVoltage(1);

            profiler.StartCalculate();
            Thread.Sleep(2500);
            double current = data.sourcemeter.MeasureCurrent();
            profiler.StopTimers();
            profiler.Deinitialize();

            // RUNNING is the first state raised, and after 2.5 s the first item sinks -0.01 A and
            // writes log_discharge_1mA_1.txt with at least four lines.
            Assert.Equal(CALCULATE_STATE.RUNNING, states[0]);
            Assert.Equal(-0.01, current, 6);
            Assert.Equal(rest, data.SOCLUT_OCV[0], 3);
            Assert.Contains("[ DISCHARGE IBAT ]", File.ReadAllText(Path.Combine(dir, "result.txt")));
            string[] log = File.ReadAllLines(Path.Combine(dir, "log_discharge_1mA_1.txt"));
            Assert.True(log.Length >= 4);
        }
    }
}
