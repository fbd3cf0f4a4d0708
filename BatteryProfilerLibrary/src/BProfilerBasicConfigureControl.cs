/*
 * Keeps the settings of a BProfilerData in step with this control's numeric fields and checkbox.
 * Assigning BatteryProfilerData copies its formSettingData into the controls. After that, each
 * control's change handler writes the edited value back. While no data object is set, every
 * handler returns at once, so edits stay in the controls only. The rechargeable checkbox also
 * enables or disables the profiling count and raises cbRechargableBatteryState.
 * ProcessCmdKeyHandle lets a hosting form send Alt shortcuts to the fields.
 */
using System;
using System.Windows.Forms;
using Utility;

namespace BatteryProfilerLibrary
{
    public partial class BProfilerBasicConfigureControl : UserControl
    {
        /// <summary>
        /// Raised with the new checked state after formSettingData has been updated and the
        /// profiling count enabled or disabled.
        /// </summary>
        public delegate void CheckboxChanged(bool state);
        public event CheckboxChanged cbRechargableBatteryState = null;

        /// <summary>
        /// Null until a host assigns BatteryProfilerData.
        /// </summary>
        BProfilerData bProfileData = null;
        public BProfilerData BatteryProfilerData
        {
            get
            {
                return this.bProfileData;
            }
            set
            {
                // The field is set before PopulateControl, so change handlers fired while the
                // controls are filled write into this new object.
                bProfileData = value;
                PopulateControl();
            }
        }

        public BProfilerBasicConfigureControl()
        {
            InitializeComponent();
        }

        private void PopulateControl()
        {
            // Assigning null leaves the controls showing the previous values.
            if (this.bProfileData == null)
                return;

            this.batteryCapacityUpDown.Value = this.bProfileData.formSettingData.batteryCapacity;
            this.batteryFullyChargedVoltage.Value = this.bProfileData.formSettingData.fullyChargedVoltage;
            this.cbRechargable.Checked = this.bProfileData.formSettingData.isRechargableBattery;
            this.relaxationTime.Value = this.bProfileData.formSettingData.relaxationTime;
            this.profilingCountUpDown.Value = this.bProfileData.formSettingData.profilingCount;
            // CheckedChanged fires only when the state actually changes. If the checkbox already
            // matched the loaded value, this call is what still brings the profiling count's
            // enabled state in line.
            UpdateProfilingCountComponent();
        }

        private void UpdateProfilingCountComponent()
        {
            // The profiling count and its label can be edited only while the battery is marked
            // rechargeable.
            if (this.cbRechargable.Checked)
            {
                this.label2.Enabled = true;
                this.profilingCountUpDown.Enabled = true;
            }
            else
            {
                this.label2.Enabled = false;
                this.profilingCountUpDown.Enabled = false;
            }
        }

        /// <summary>
        /// When enabling, this reloads the relaxation time from formSettingData, so
        /// BatteryProfilerData must already be set. Disabling keeps whatever value is shown.
        /// </summary>
        void UpdateComponentRelaxation(bool enable)
        {
            if (enable)
            {
                this.label6.Enabled = true;
                this.relaxationTime.Enabled = true;
                this.relaxationTime.Value = this.bProfileData.formSettingData.relaxationTime;
            }
            else
            {
                this.label6.Enabled = false;
                this.relaxationTime.Enabled = false;
            }
        }

        private void batteryCapacityUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (this.bProfileData == null)
                return;

            this.bProfileData.formSettingData.batteryCapacity = Convert.ToInt32(this.batteryCapacityUpDown.Value);
        }

        private void batteryFullyChargedVoltage_ValueChanged(object sender, EventArgs e)
        {
            if (this.bProfileData == null)
                return;

            this.bProfileData.formSettingData.fullyChargedVoltage = Convert.ToInt32(this.batteryFullyChargedVoltage.Value);
            // Value / 1000 is decimal division, so 4200 mV becomes 4.2 before it is converted to
            // double.
            this.bProfileData.formSettingData.psyOutputVoltage = Convert.ToDouble(this.batteryFullyChargedVoltage.Value / 1000);

            // initialVbatVolt is logged for comparison but is not written by this control.
            DConsole.WriteLine(DebugLevel.DATA, String.Format("Fully charged voltage({0}), Initial VBAT({1})", bProfileData.formSettingData.fullyChargedVoltage, bProfileData.formSettingData.initialVbatVolt));
        }

        private void relaxationTime_ValueChanged(object sender, EventArgs e)
        {
            if (this.bProfileData == null)
                return;

            this.bProfileData.formSettingData.relaxationTime = Convert.ToInt32(this.relaxationTime.Value);
        }

        private void profilingCountUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (this.bProfileData == null)
                return;

            this.bProfileData.formSettingData.profilingCount = Convert.ToInt32(this.profilingCountUpDown.Value);
        }

        private void ShowWarningMessage()
        {
            MessageBox.Show("Invalid value. Please, Check the value.", "ERROR !", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void cbOCVGenerate_CheckedChanged(object sender, EventArgs e)
        {
            if (this.bProfileData == null)
                return;
        }

        private void cbRechargable_CheckedChanged(object sender, EventArgs e)
        {
            if (this.bProfileData == null)
                return;

            // The state is stored and the enabled states updated before subscribers are notified,
            // so they see the new settings.
            this.bProfileData.formSettingData.isRechargableBattery = this.cbRechargable.Checked;
            UpdateProfilingCountComponent();

            if (cbRechargableBatteryState != null)
                cbRechargableBatteryState(this.cbRechargable.Checked);
        }

        /// <summary>
        /// Returns true when the key was handled, so the host can stop processing it. The letters
        /// match the ampersand mnemonics in the label texts. Alt+R toggles the checkbox, which runs
        /// its CheckedChanged handler.
        /// </summary>
        public bool ProcessCmdKeyHandle(Keys keyData)
        {
            if (keyData == (Keys.Alt | Keys.C))
            {
                this.batteryCapacityUpDown.Focus();
                this.batteryCapacityUpDown.Select(0, this.batteryCapacityUpDown.ToString().Length);
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.V))
            {
                this.batteryFullyChargedVoltage.Focus();
                this.batteryFullyChargedVoltage.Select(0, this.batteryFullyChargedVoltage.ToString().Length);
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.T))
            {
                this.relaxationTime.Focus();
                this.relaxationTime.Select(0, this.relaxationTime.ToString().Length);
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.R))
            {
                this.cbRechargable.Checked = !this.cbRechargable.Checked;
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.P))
            {
                this.profilingCountUpDown.Focus();
                this.profilingCountUpDown.Select(0, this.profilingCountUpDown.ToString().Length);
                return true;
            }

            // Any other key returns false and is left to the host.
            return false;
        }

    }
}
