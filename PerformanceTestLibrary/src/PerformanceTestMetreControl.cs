using System;
using System.Windows.Forms;
using Utility;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// Picks the current meter's port among the found GPIB and serial resources, and the shunt
    /// resistor, and writes them into PTestData.
    /// </summary>
    public partial class PerformanceTestMetreControl : UserControl
    {
        public delegate void meterDevicePort_Selected(String p);
        public event meterDevicePort_Selected MeterDevicePort_Selected = null;

        private PerformanceTestData pTestData = null;
        private string targetSerialPort = string.Empty;

        public PerformanceTestData PTestData
        {
            get
            {
                return this.pTestData;
            }
            set
            {
                this.pTestData = value;
                if (this.pTestData != null)
                {
                    this.pTestData.shuntResistorValue = Convert.ToDouble(this.shuntUpDown.Value);
                }
            }
        }

        /// <summary>
        /// The port that the target's serial control picked.
        /// </summary>
        public String SerialPortInfo
        {
            set
            {
                this.targetSerialPort = value;
            }
        }

        public PerformanceTestMetreControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the GPIB resources first, then the serial ports; either may be null.
        /// </summary>
        public void UpdateResources(String[] gpibResources, String[] serialResources)
        {
            this.instrumentComboBox.Items.Clear();
            if (gpibResources != null)
                this.instrumentComboBox.Items.AddRange(gpibResources);
            if (serialResources != null)
                this.instrumentComboBox.Items.AddRange(serialResources);

            DConsole.WriteLine(DebugLevel.FLOW, "Found " + this.instrumentComboBox.Items.Count + " instrument ports");
            if (this.instrumentComboBox.Items.Count > 0)
                this.instrumentComboBox.SelectedIndex = 0;
        }

        private void instrumentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.instrumentComboBox.SelectedItem == null)
                return;

            string port = this.instrumentComboBox.SelectedItem.ToString();
            if (port.Equals(this.targetSerialPort))
            {
                DConsole.WriteLine(DebugLevel.WARNING, "The target uses the port(" + port + ") too.");
            }
            if (this.pTestData != null)
            {
                this.pTestData.currentmeterPort = port;
            }
            if (MeterDevicePort_Selected != null)
                MeterDevicePort_Selected(port);
        }

        private void shuntUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (this.pTestData == null)
                return;

            this.pTestData.shuntResistorValue = Convert.ToDouble(this.shuntUpDown.Value);
        }

        /// <summary>
        /// Alt+I focuses the instrument port, Alt+S the shunt resistor; returns true when the key
        /// was one of them.
        /// </summary>
        public bool ProcessCmdKeyHandle(Keys keyData)
        {
            if (keyData == (Keys.Alt | Keys.I))
            {
                this.instrumentComboBox.Focus();
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.S))
            {
                this.shuntUpDown.Focus();
                this.shuntUpDown.Select(0, this.shuntUpDown.Text.Length);
                return true;
            }

            return false;
        }
    }
}
