/*
 * Reads command-line name-value pairs into options and builds the form. It then finds the
 * instruments by the identity each VISA resource reports, opens them, and overrides the default
 * settings from the options. Only after that does it hand the shared BProfilerData to the settings
 * control. Each button, or the --run option, creates one library job on that data, subscribes to
 * its state event and starts it. Show and Finish may run off the UI thread, so list updates and
 * closing go through BeginInvoke. Profiling runs as passes: each finished pass schedules the next
 * until the profiler reports the whole run done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using BatteryProfilerLibrary;
using Instruments;
using Utility;

namespace BatteryProfilerExample
{
    /// <summary>
    /// The library's example: finds the bench, builds BProfilerData on it, hosts the settings
    /// control and starts the voltage adjust, the capacity measurement or the profiling.
    ///   BatteryProfilerExample [--work DIR] [--run adjust|capacity|profile] [--target V]
    ///     [--cutoff V] [--current A] [--low-current A] [--high-current A] [--charge-current A] [--shunt OHM]
    ///     [--capacity MAH] [--full-mv MV] [--relax MIN] [--count N]
    /// With --run the job starts at once and the program ends with it.
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// Every job is built on this one instance, which the settings control also receives.
        /// </summary>
        private BProfilerData data = new BProfilerData();
        private Dictionary<string, string> options;
        private bool exitWhenDone;
        private BProfilerBasicConfigureControl configureControl = new BProfilerBasicConfigureControl();
        private ListBox stateList = new ListBox();
        /// <summary>
        /// The job fields keep the latest job of each kind referenced while it runs; starting the
        /// same kind again replaces the reference.
        /// </summary>
        private BatteryVoltageAdjust adjust = null;
        private BProfilerMeasureCapacity capacity = null;
        private BProfilerCalculateVoltageDiff profiler = null;

        public ExampleForm(Dictionary<string, string> options)
        {
            this.options = options;
            this.Text = "Battery Profiler Example";
            this.ClientSize = new Size(640, 480);
            this.configureControl.Location = new Point(8, 8);
            FlowLayoutPanel buttons = new FlowLayoutPanel() { Location = new Point(8, 160), Size = new Size(620, 36) };
            buttons.Controls.Add(NewButton("&Adjust voltage", (s, e) => StartAdjust()));
            buttons.Controls.Add(NewButton("&Measure capacity", (s, e) => StartCapacity()));
            buttons.Controls.Add(NewButton("Pro&file", (s, e) => StartProfile()));
            this.stateList.Location = new Point(8, 200);
            this.stateList.Size = new Size(620, 270);
            this.Controls.Add(this.configureControl);
            this.Controls.Add(buttons);
            this.Controls.Add(this.stateList);

            // FindBench runs before the options are applied; Show works here without a window
            // handle by adding to the list directly.
            FindBench();
            BProfilerFormSettingData settings = this.data.formSettingData;
            // A relative --work path is resolved against the current directory; the default "."
            // gives the current directory itself.
            this.data.UtilWorkDirectory.WorkDirectory = Path.GetFullPath(Option("work", "."));
            // Each Number call falls back to the current default, so an absent option leaves the
            // setting unchanged; the int casts truncate, e.g. --capacity 1500.9 gives 1500.
            settings.batteryCapacity = (int)Number("capacity", settings.batteryCapacity);
            settings.fullyChargedVoltage = (int)Number("full-mv", settings.fullyChargedVoltage);
            // The supply voltage follows the full-charge millivolts: 4200 mV gives 4.2 V.
            settings.psyOutputVoltage = settings.fullyChargedVoltage / 1000.0;
            settings.relaxationTime = (int)Number("relax", settings.relaxationTime);
            settings.profilingCount = (int)Number("count", settings.profilingCount);
            settings.measureCapacityCutOffVoltage = Number("cutoff", settings.measureCapacityCutOffVoltage);
            settings.measureCapacityDischargeCurrent = Number("current", settings.measureCapacityDischargeCurrent);
            settings.dischgHighCurrent = Number("high-current", settings.dischgHighCurrent);
            settings.chgHighCurrent = Number("charge-current", settings.chgHighCurrent);
            settings.shuntResistorValue = Number("shunt", settings.shuntResistorValue);
            // The control receives the data only after the options are in the settings.
            this.configureControl.BatteryProfilerData = this.data;
        }

        private Button NewButton(string text, EventHandler click)
        {
            Button button = new Button() { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Jobs start here rather than in the constructor, so the handle exists when Show and
        /// Finish call BeginInvoke.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            string job = Option("run", null);
            // Any --run value sets exit-on-done, but an unknown value starts no job, so the form
            // stays open.
            this.exitWhenDone = (job != null);
            if (job == "adjust")
                StartAdjust();
            else if (job == "capacity")
                StartCapacity();
            else if (job == "profile")
                StartProfile();
        }

        private string Option(string name, string fallback)
        {
            // Keys are stored without their leading dashes, so "run" matches --run.
            return this.options.ContainsKey(name) ? this.options[name] : fallback;
        }

        private double Number(string name, double fallback)
        {
            // The fallback is printed in the invariant culture so it parses back unchanged; an
            // option that is not a number makes double.Parse throw a FormatException.
            return double.Parse(Option(name, fallback.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Takes each instrument from the first resource whose identity names it.
        /// </summary>
        private void FindBench()
        {
            // Every found resource is queried and listed; when two resources identify as the same
            // kind, the null checks keep the first one.
            foreach (string resource in UtilityVisaInterface.GetVisaInterfaceList())
            {
                string idn = UtilityVisaInterface.GetIDN(resource);
                Show(resource + " : " + idn.Trim());
                if (idn.Contains("SOURCEMETER") && this.data.sourcemeter == null)
                    this.data.sourcemeter = new Sourcemeter(resource);
                else if (idn.Contains("VOLTMETER") && this.data.voltmeter == null)
                    this.data.voltmeter = new Voltmeter(resource);
                else if (idn.Contains("CURRENTMETER") && this.data.currentmeter == null)
                    this.data.currentmeter = new Currentmeter(resource);
            }
            // Opening follows the whole scan, so each kept instrument is opened once.
            this.data.sourcemeter.Open();
            this.data.voltmeter.Open();
            this.data.currentmeter.Open();
        }

        /// <summary>
        /// Shows a line in the list and on the console; callable from the timer threads.
        /// </summary>
        private void Show(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
            // Before the handle exists BeginInvoke cannot be used, so the constructor's calls add
            // to the list directly.
            if (this.IsHandleCreated)
                this.BeginInvoke((MethodInvoker)(() => this.stateList.Items.Add(line)));
            else
                this.stateList.Items.Add(line);
        }

        private void Finish()
        {
            // Close is posted to the UI thread, so it runs after the current event handler
            // returns.
            if (this.exitWhenDone)
                this.BeginInvoke((MethodInvoker)(() => Close()));
        }

        private void StartAdjust()
        {
            // --target defaults to 3.8 V.
            double target = Number("target", 3.8);
            this.adjust = new BatteryVoltageAdjust(this.data, target);
            // The handler is attached before StartAdjust, so no state raised after the start is
            // missed.
            this.adjust.UpdateBatteryAdjState += (state, voltage, current) =>
            {
                Show(string.Format("Adjust to {0} V: {1}, {2:0.0000} V, {3:0.000000} A", target, state, voltage, current));
                if (state == BATTERY_ADJUST_STATE.DONE)
                    Finish();
            };
            this.adjust.StartAdjust();
        }

        private void StartCapacity()
        {
            this.capacity = new BProfilerMeasureCapacity(this.data);
            this.capacity.CalculateState += (state) =>
            {
                Show("Capacity: " + state);
                if (state == CALCULATE_STATE.STOPPED_BY_REACH_LIMIT)
                {
                    // The result file name is appended to the work directory string exactly as
                    // both are stored.
                    Show(string.Format("Measured {0:0.00} mAh, in {1}", this.data.measuredBatteryCapacity,
                        this.data.UtilWorkDirectory.WorkDirectory + this.data.UtilWorkDirectory.measureCapacityResultInfoFile));
                    this.capacity.Deinitialize();
                    Finish();
                }
            };
            // A false return means the measurement did not start, so the job is released at once
            // and, with --run, the program ends here.
            if (!this.capacity.StartMeasureCapacity())
            {
                Show("Capacity: refused, the battery is at or below the cut-off voltage");
                this.capacity.Deinitialize();
                Finish();
            }
        }

        private void StartProfile()
        {
            this.profiler = new BProfilerCalculateVoltageDiff(this.data);
            this.profiler.CalculateState += (state) =>
            {
                // RUNNING updates are not listed; the shown pass number is 1-based, so
                // ProfilingCount 0 appears as "pass 1".
                if (state != CALCULATE_STATE.RUNNING)
                    Show(string.Format("Profile pass {0}: {1}, SOC {2:0.0} %", this.profiler.ProfilingCount + 1, state, this.data.measuredSOC));
                if (state == CALCULATE_STATE.DONE_PROFILING)
                {
                    // The next pass is posted to the UI thread instead of started inside the state
                    // handler, so it begins after the handler returns; its count is one more than
                    // the finished pass.
                    this.BeginInvoke((MethodInvoker)(() => StartProfilePass((UInt16)(this.profiler.ProfilingCount + 1))));
                }
                else if (state == CALCULATE_STATE.DONE_WHOLE)
                {
                    Show("Profile written to " + this.data.UtilWorkDirectory.WorkDirectory);
                    // On the whole run's end the profiler is released before the form may close.
                    this.profiler.Deinitialize();
                    Finish();
                }
            };
            // The first pass has count 0.
            StartProfilePass(0);
        }

        /// <summary>
        /// One pass: a discharge item at the low current (the high current comes from the settings)
        /// resting between steps, then a charge item.
        /// </summary>
        private void StartProfilePass(UInt16 count)
        {
            // Each pass initializes the calculator again before its items are added; the count is
            // set and the run started only after both items are in.
            this.profiler.InitializeBProfilerCalculator();
            // --low-current defaults to 0.01 A; the rest time comes from --relax or its default of
            // 10 minutes.
            this.profiler.AddItem(false, Number("low-current", 0.01), this.data.formSettingData.relaxationTime);
            // The charge item has no rest time.
            this.profiler.AddItem(true, this.data.formSettingData.chgHighCurrent, 0);
            this.profiler.ProfilingCount = count;
            this.profiler.StartCalculate();
        }

        /// <summary>
        /// Windows Forms needs the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            // Arguments are taken as name-value pairs: an odd last argument is ignored, and a
            // repeated name keeps its last value.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            DebugLevel.DebugMask = DebugLevel.ERROR | DebugLevel.WARNING | DebugLevel.FLOW;
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm(options));
        }
    }
}
