/*
 * Lets the user pick the target's serial port and baud rate, and copies each choice into the
 * InterfaceTargetSerial object held in Interface, if one is set. A port change also raises
 * InterfaceSerialport_Selected. It logs a warning when the port equals the one recorded through
 * GPIBDevicePortInfo. The baud rate is also pushed when Interface is assigned. A parent form can
 * forward its command keys to ProcessCmdKeyHandle to get the Alt+P and Alt+B shortcuts.
 */
using System;
using System.Windows.Forms;
using Utility;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// Picks the target's serial port and baud rate and writes them into Interface.
    /// </summary>
    public partial class PerformanceTestSerialControl : UserControl
    {
        public delegate void interfaceSerialport_Selected(String p);
        /// <summary>
        /// Raised with the port's display text after each non-null selection, whether or not
        /// Interface is set.
        /// </summary>
        public event interfaceSerialport_Selected InterfaceSerialport_Selected = null;

        private InterfaceTargetSerial targetInterface = null;
        /// <summary>
        /// Used only for the shared-port warning; a matching port is still written to Interface and
        /// still raises the event.
        /// </summary>
        private string gpibDevicePort = string.Empty;

        public InterfaceTargetSerial Interface
        {
            get
            {
                return this.targetInterface;
            }
            set
            {
                this.targetInterface = value;
                if (this.targetInterface != null)
                {
                    // ValueChanged fires only on a change, so the rate already shown is copied
                    // here at once. That rate is 115200 unless the user changed it, always within
                    // 1200 to 921600, which fits an int.
                    this.targetInterface.BaudRate = Convert.ToInt32(this.baudRateUpDown.Value);
                }
            }
        }

        /// <summary>
        /// The port that the meter control picked.
        /// </summary>
        public String GPIBDevicePortInfo
        {
            set
            {
                this.gpibDevicePort = value;
            }
        }

        public PerformanceTestSerialControl()
        {
            InitializeComponent();
        }

        private void comPortComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection writes nothing and raises no event.
            if (this.comPortComboBox.SelectedItem == null)
                return;

            string port = this.comPortComboBox.SelectedItem.ToString();
            if (port.Equals(this.gpibDevicePort))
            {
                DConsole.WriteLine(DebugLevel.WARNING, "The instrument uses the port(" + port + ") too.");
            }
            if (this.targetInterface != null)
            {
                this.targetInterface.PortName = port;
            }
            if (InterfaceSerialport_Selected != null)
                InterfaceSerialport_Selected(port);
        }

        private void baudRateUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (this.targetInterface == null)
                return;

            this.targetInterface.BaudRate = Convert.ToInt32(this.baudRateUpDown.Value);
        }

        /// <summary>
        /// Alt+P focuses the port, Alt+B the baud rate; returns true when the key was one of them.
        /// </summary>
        public bool ProcessCmdKeyHandle(Keys keyData)
        {
            if (keyData == (Keys.Alt | Keys.P))
            {
                this.comPortComboBox.Focus();
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.B))
            {
                this.baudRateUpDown.Focus();
                // Selecting the whole text makes typed digits replace the old rate.
                this.baudRateUpDown.Select(0, this.baudRateUpDown.Text.Length);
                return true;
            }

            // False tells the caller the key was not handled here, so it can pass it on.
            return false;
        }
    }
}
