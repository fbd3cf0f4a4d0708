/*
 * A settings dialog that binds its checkboxes and library controls to one shared
 * PerformanceTestData and lists GPIB and serial resources on a background worker. It cross-wires
 * the meter and serial controls so each learns the port the other selected. On Start it logs the
 * configuration, opens the current meter and shows the chart form modally. When that form closes,
 * this one closes and raises UpdateTestResultChart with the log path and test mode if the run
 * reported no error and had a nonzero start tick. Checkbox handlers and Alt shortcuts write
 * straight into pTData.
 */
using Instruments;
using PerformanceTestLibrary;
using System;
using System.Linq;
using Utility;
using System.Windows.Forms;
using System.ComponentModel;

namespace PerformanceTester
{
    public partial class PerformanceTestSettingForm : Form
    {
        #region Interface Object

        /// <summary>
        /// Raised from showForm after a chart run, with the log file path and mode taken from the
        /// shared UpdateChartLog.
        /// </summary>
        public delegate void PerformanceTestResultChartUpdate(String path, OPERATION_MODE mode);
        public event PerformanceTestResultChartUpdate UpdateTestResultChart;

        #endregion

        // test configurations
        PerformanceTestData pTData;

        // logging
        UpdateChartLog _if_pertest;

        // device
        private String[] gpibResources;
        /// <summary>
        /// Both arrays are filled on the worker thread in findInterface_DoWorker and read in
        /// findInterface_RunWorkerCompleted once the work has ended.
        /// </summary>
        private String[] serialResources;

        // waiter
        private BackgroundWorker findInterface_bworker;

        /// <summary>
        /// InitializeComponent must run first because it creates the checkboxes and attaches their
        /// handlers. Setting Checked to true here therefore fires cbUseBLEDongle_CheckedChanged,
        /// which disables the serial control and disposes targetSerial.
        /// </summary>
        public PerformanceTestSettingForm(PerformanceTestData pTData)
        {
            InitializeComponent();

            this.pTData = pTData;
            this.cbUseBLEDongle.Checked = pTData.useDongleInterface;
            this.cbInitialBatterySOC.Checked = pTData.equalizeInitialSOC;
            
            // The resource search runs off the UI thread, so the form can open while instruments
            // are enumerated.
            findInterface_bworker = new BackgroundWorker();
            findInterface_bworker.WorkerReportsProgress = false;
            findInterface_bworker.DoWork += new DoWorkEventHandler(findInterface_DoWorker);
            findInterface_bworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(findInterface_RunWorkerCompleted);
            findInterface_bworker.RunWorkerAsync();

            // This UpdateChartLog wraps the same pTData and is shared with the configuration
            // control and, later, the chart form.
            _if_pertest = new UpdateChartLog(this.pTData);

            // Initialize update chart log for configruration control
            this.perTestSettingsControl1.ChartLog = _if_pertest;

            // Initialize Galvanometer setting control
            this.gpibSettingsControl1.PTestData = pTData;
            // Each selection event hands the chosen port string to the other control, so the meter
            // and serial controls both know what the other picked.
            this.gpibSettingsControl1.MeterDevicePort_Selected += new PerformanceTestMetreControl.meterDevicePort_Selected(MeterDevicePort_SelectedHandler);
            this.serialPortSettingsControl1.Interface = pTData.targetSerial;
            this.serialPortSettingsControl1.InterfaceSerialport_Selected += new PerformanceTestSerialControl.interfaceSerialport_Selected(InterfaceSerialport_SelectedHandler);
        }

        #region Handles

        private void MeterDevicePort_SelectedHandler(String p)
        {

            this.serialPortSettingsControl1.GPIBDevicePortInfo = p;
        }
        private void InterfaceSerialport_SelectedHandler(String p)
        {

            this.gpibSettingsControl1.SerialPortInfo = p;
        }
        private void findInterface_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e)
        {
            // A search that threw leaves the arrays it did not reach null; the user is told why.
            if (e.Error != null)
            {
                DConsole.WriteLine(DebugLevel.ERROR, UtilityMessageBox.MessageFindResourcesError + " " + e.Error.Message);
                UtilityMessageBox.MessageBoxErrorButtonOK(UtilityMessageBox.MessageFindResourcesError + "\n" + e.Error.Message);
            }
            // Only the meter control receives the lists, serial ones included.
            this.gpibSettingsControl1.UpdateResources(gpibResources,serialResources);
        }
        private void findInterface_DoWorker(object sender, DoWorkEventArgs e)
        {
            gpibResources = UtilityVisaInterface.FindGpibResources();
            serialResources = UtilityVisaInterface.FindSerialResources();
        }
        private void buttonStart_Click(object sender, EventArgs e)
        {
            // The form is hidden, not closed, so it can own the modal chart form and receive its
            // FormClosing event.
            this.Hide();
            DConsole.WriteLine(DebugLevel.FLOW, " ");
            DConsole.WriteLine(DebugLevel.DATA, "========================================================================");
            DConsole.WriteLine(DebugLevel.DATA, "- Use BLE dongle: " + this.pTData.useDongleInterface);
            DConsole.WriteLine(DebugLevel.DATA, "- Equalize initial SOC: " + this.pTData.equalizeInitialSOC);
            DConsole.WriteLine(DebugLevel.DATA, "- Serial Port: " + this.pTData.targetSerial.PortName);
            DConsole.WriteLine(DebugLevel.DATA, "- Baud rate: " + this.pTData.targetSerial.BaudRate);
            DConsole.WriteLine(DebugLevel.DATA, "- Instrument Port: " + this.pTData.currentmeterPort);
            DConsole.WriteLine(DebugLevel.DATA, "- Shunt resistor: " + this.pTData.shuntResistorValue + " ohm");
            DConsole.WriteLine(DebugLevel.DATA, "- Battery capacitance: " + this._if_pertest.Capacity + " mAh");
            DConsole.WriteLine(DebugLevel.DATA, "- Select mode: " + this._if_pertest.TestMode);
            DConsole.WriteLine(DebugLevel.DATA, "- Logging directory: " + this.pTData.WorkDir.WorkDirectory + this.pTData.WorkDir.performanceTestDirectory);
            DConsole.WriteLine(DebugLevel.DATA, "========================================================================");
            DConsole.WriteLine(DebugLevel.DATA, " ");

            this.pTData.currentmeter = new Currentmeter(this.pTData.currentmeterPort);
            if (pTData.currentmeter == null)
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Instrument Error!");
                return;
            }
            this.pTData.currentmeter.Open();
            // Target is assigned only in serial mode; with the dongle, targetSerial may already
            // have been disposed by the checkbox handler.
            if (!pTData.useDongleInterface)
            {
                this._if_pertest.Target = this.pTData.targetSerial;
            }

            PerformanceTestChartForm ptf = new PerformanceTestChartForm(pTData);
            ptf.WorkingObject = this._if_pertest;
            ptf.StartPosition = FormStartPosition.CenterScreen;
            ptf.FormClosing += new FormClosingEventHandler(showForm);
            // ShowDialog blocks until the chart form closes, and showForm runs during that
            // closing.
            ptf.ShowDialog(this);            
            // Mono ignores the Close in showForm while this form owns the modal chart.
            Close();
        }


        #region Handler : Performance Tester Connect
        /// <summary>
        /// Closes this hidden form, then raises UpdateTestResultChart only when it has a
        /// subscriber, the chart form reports no error and its StartedTick is nonzero.
        /// </summary>
        private void showForm(object sender, FormClosingEventArgs e)
        {
            DConsole.WriteLine(DebugLevel.FLOW, "FormClosing Handler");

            Close();

            // The type check guards the cast, since only the chart form's FormClosing is wired to
            // this handler.
            if (sender.GetType().Equals(typeof(PerformanceTestChartForm)))
            {
                PerformanceTestChartForm ptform = (PerformanceTestChartForm)sender;

                // back from performance form
                if (this.UpdateTestResultChart != null)
                {
                    if (!ptform.isError && ptform.StartedTick != 0)
                    {
                        this.UpdateTestResultChart(this._if_pertest.getLogFilepath(), this._if_pertest.TestMode);
                    }
                }
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Marks the access as coming from configuration before the control refreshes its log
        /// directory from it.
        /// </summary>
        private void PerformanceTestSetting_Shown(object sender, EventArgs e)
        {
            this._if_pertest.AccessFrom = AccessType.FROM_CONFIGURATION;
            this.perTestSettingsControl1.UpdateLogDirectory();
        }

        #region Check Event Handler

        private void cbUseBLEDongle_CheckedChanged(object sender, EventArgs e)
        {
            if (cbUseBLEDongle.Checked)
            {
                this.serialPortSettingsControl1.Enabled = false;
                pTData.useDongleInterface = true;
                // Disposing only closes the port and leaves the object referenced; switching back
                // to serial reuses it with its port and baud rate, and its Open makes a new port.
                if (pTData.targetSerial != null)
                {
                    pTData.targetSerial.Dispose();
                }
            }
            else
            {
                this.serialPortSettingsControl1.Enabled = true;
                pTData.useDongleInterface = false;
                // A serial interface is created only when none exists, so an existing one keeps
                // its port and baud rate.
                if (pTData.targetSerial == null)
                {
                    pTData.targetSerial = new InterfaceTargetSerial();
                }
            }
        }

        /// <summary>
        /// Mirrors the checkbox state into pTData, which buttonStart_Click later logs.
        /// </summary>
        private void cbInitialBatterySOC_CheckedChanged(object sender, EventArgs e)
        {
            if (cbInitialBatterySOC.Checked)
            {
                pTData.equalizeInitialSOC = true;
            }
            else
            {
                pTData.equalizeInitialSOC = false;
            }
        }

        #endregion
        #region Handle Key Combination
        /// <summary>
        /// Alt+D and Alt+E toggle the checkboxes, which fires their CheckedChanged handlers just as
        /// a click would. The other Alt combinations go to the child control that owns that
        /// shortcut. Matching is exact, so Alt+Shift+D is not caught here.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool processed = false;
            // Use BLE dongle
            if (keyData == (Keys.D | Keys.Alt))
            {
                this.cbUseBLEDongle.Checked = !this.cbUseBLEDongle.Checked;
                processed = true;
            }
            // Equalize initial SOC
            else if (keyData == (Keys.E| Keys.Alt))
            {
                this.cbInitialBatterySOC.Checked = !this.cbInitialBatterySOC.Checked;
                processed = true;
            }

            // Serial Port
            else if (keyData == (Keys.P | Keys.Alt) ||
                keyData == (Keys.B | Keys.Alt))
            {
               processed = this.serialPortSettingsControl1.ProcessCmdKeyHandle(keyData);
            }

            // GPIB
            else if (keyData == (Keys.I | Keys.Alt) ||
                keyData == (Keys.S | Keys.Alt))
            {
              processed = gpibSettingsControl1.ProcessCmdKeyHandle(keyData);
            }

            // Battery Catalog
            else if ( keyData == (Keys.C | Keys.Alt) ||
                keyData == (Keys.M | Keys.Alt) ||
                keyData == (Keys.L | Keys.Alt) )
            {
                processed = this.perTestSettingsControl1.ProcessCmdKeyHandle(keyData);
            }

            // A key is swallowed only when it was handled; if a child control returns false, the
            // key falls through to the base form's normal processing.
            if (processed)
                return true;

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

    }
}
