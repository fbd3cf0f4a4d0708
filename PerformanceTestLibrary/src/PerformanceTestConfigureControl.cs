using System;
using System.IO;
using System.Windows.Forms;
using Utility;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// Sets the battery capacity and the test mode of ChartLog, and shows its log directory.
    /// </summary>
    public partial class PerformanceTestConfigureControl : UserControl
    {
        private UpdateChartLog chartLog = null;

        public UpdateChartLog ChartLog
        {
            get
            {
                return this.chartLog;
            }
            set
            {
                this.chartLog = value;
                if (this.chartLog != null)
                {
                    this.chartLog.Capacity = Convert.ToInt32(this.capacityUpDown.Value);
                    if (this.modeComboBox.SelectedItem != null)
                        this.chartLog.TestMode = (OPERATION_MODE)this.modeComboBox.SelectedItem;
                }
            }
        }

        public PerformanceTestConfigureControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes sure the directory that the chart log writes to exists, and shows it.
        /// </summary>
        public void UpdateLogDirectory()
        {
            if (this.chartLog == null)
                return;

            string directory = this.chartLog.LogInf.LogPath;
            Directory.CreateDirectory(directory);
            this.logDirectoryTextBox.Text = directory;
            DConsole.WriteLine(DebugLevel.DATA, "Log directory: " + directory);
        }

        private void capacityUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (this.chartLog == null)
                return;

            this.chartLog.Capacity = Convert.ToInt32(this.capacityUpDown.Value);
        }

        private void modeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.chartLog == null || this.modeComboBox.SelectedItem == null)
                return;

            this.chartLog.TestMode = (OPERATION_MODE)this.modeComboBox.SelectedItem;
        }

        /// <summary>
        /// Alt+C focuses the capacity, Alt+M the mode, Alt+L the log directory; returns true when
        /// the key was one of them.
        /// </summary>
        public bool ProcessCmdKeyHandle(Keys keyData)
        {
            if (keyData == (Keys.Alt | Keys.C))
            {
                this.capacityUpDown.Focus();
                this.capacityUpDown.Select(0, this.capacityUpDown.Text.Length);
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.M))
            {
                this.modeComboBox.Focus();
                return true;
            }
            else if (keyData == (Keys.Alt | Keys.L))
            {
                this.logDirectoryTextBox.Focus();
                this.logDirectoryTextBox.SelectAll();
                return true;
            }

            return false;
        }
    }
}
