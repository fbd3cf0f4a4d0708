/*
 * Starts the test through WorkingObject when the window is first shown, then plots target and
 * gauge SOC against elapsed seconds as results arrive. WorkingObject must be set before the form
 * is shown, and its four events are subscribed before Start is called. The handlers hand every
 * control update to the form's thread through RunOnForm. The isCompleted and isError flags decide
 * in OnFormClosing whether to ask the user and whether to call Stop. With the dongle option set, a
 * BleSoc window opens over this one and is closed with it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PerformanceTestLibrary;
using Utility;
using ZedGraph;

namespace PerformanceTester
{
    /// <summary>
    /// Runs the performance test of WorkingObject and plots the target's and the gauge's SOC live.
    /// </summary>
    public class PerformanceTestChartForm : Form
    {
        /// <summary>
        /// Set when Start fails or an invalid SOC arrives; in either case OnFormClosing neither
        /// asks nor calls Stop.
        /// </summary>
        public bool isError = false;
        /// <summary>
        /// DateTime ticks when the run started, 0 if it never did.
        /// </summary>
        public long StartedTick = 0;

        private PerformanceTestData pTData;
        private bool isCompleted = false;
        private BleSoc bleSoc = null;
        private PointPairList targetPoints = new PointPairList();
        private PointPairList batteryPoints = new PointPairList();

        private ZedGraphControl zedGraph;
        private System.Windows.Forms.Label labelResult;
        private System.Windows.Forms.Label labelCurrent;

        public UpdateChartLog WorkingObject { get; set; }

        public PerformanceTestChartForm(PerformanceTestData pTData)
        {
            InitializeComponent();
            this.pTData = pTData;
        }

        private void InitializeComponent()
        {
            this.zedGraph = new ZedGraphControl();
            this.labelResult = new System.Windows.Forms.Label();
            this.labelCurrent = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.zedGraph.Dock = DockStyle.Fill;
            GraphPane pane = this.zedGraph.GraphPane;
            pane.Title.Text = "Performance Test";
            pane.XAxis.Title.Text = "Elapsed (sec)";
            pane.YAxis.Title.Text = "SOC (%)";
            pane.AddCurve("Target SOC", this.targetPoints, Color.Blue, SymbolType.None);
            pane.AddCurve("Gauge SOC", this.batteryPoints, Color.Red, SymbolType.None);

            this.labelResult.Dock = DockStyle.Bottom;
            this.labelResult.Height = 24;
            this.labelResult.Text = "Waiting for the first SOC ...";
            this.labelCurrent.Dock = DockStyle.Bottom;
            this.labelCurrent.Height = 24;

            this.ClientSize = new Size(800, 560);
            this.Controls.Add(this.zedGraph);
            this.Controls.Add(this.labelCurrent);
            this.Controls.Add(this.labelResult);
            this.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PerformanceTestChartForm";
            this.Text = "Performance Test Chart";
            this.ResumeLayout(false);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            this.WorkingObject.onUpdatedTestResult += new updatedTestResult(this.WorkingObject_onUpdatedTestResult);
            this.WorkingObject.onUpdatedCurrent += new updatedCurrent(this.WorkingObject_onUpdatedCurrent);
            this.WorkingObject.onCompletedTest += new completedTest(this.WorkingObject_onCompletedTest);
            this.WorkingObject.onEventInvalidSOC += new eventInvalidSOC(this.WorkingObject_onEventInvalidSOC);

            // On failure StartedTick stays 0, so the Close below skips both the stop question and
            // Stop.
            if (!this.WorkingObject.Start())
            {
                DConsole.WriteLine(DebugLevel.ERROR, "The performance test could not start.");
                this.isError = true;
                UtilityMessageBox.MessageBoxErrorButtonOK(UtilityMessageBox.MessageSerialPortOpenError);
                Close();
                return;
            }
            this.StartedTick = DateTime.Now.Ticks;
            this.Text = "Performance Test Chart - " + this.WorkingObject.TestMode;

            if (this.pTData.useDongleInterface)
            {
                // Modal over this modal window: Mono gives input to the top modal window only.
                this.bleSoc = new BleSoc(this.pTData);
                // BeginInvoke defers ShowDialog until OnShown has returned; called directly, it
                // would block here until the BleSoc window closed.
                this.BeginInvoke((MethodInvoker)(() => this.bleSoc.ShowDialog(this)));
            }
        }

        /// <summary>
        /// A running test stops only when the user confirms; the owner's FormClosing handler then
        /// runs from base.OnFormClosing.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Asks only while a started run is neither completed nor stopped by an error;
            // answering No cancels the close and leaves the test running.
            if (this.StartedTick != 0 && !this.isCompleted && !this.isError)
            {
                if (UtilityMessageBox.MessageBoxQuestingButtonYesNo(UtilityMessageBox.messageAskProcessStop) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // After an invalid SOC the working object has stopped itself already.
            if (this.StartedTick != 0 && !this.isError)
            {
                this.WorkingObject.Stop();
            }
            if (this.bleSoc != null)
            {
                this.bleSoc.StopSOCTimer();
                this.bleSoc.Close();
            }
            base.OnFormClosing(e);
        }

        private void RunOnForm(MethodInvoker action)
        {
            // BeginInvoke posts the action to the form's thread without waiting; actions arriving
            // before the handle exists or after disposal are dropped.
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke(action);
            }
        }

        private void WorkingObject_onUpdatedTestResult(object sender, UpdatedResultEventArgs arg)
        {
            RunOnForm(() =>
            {
                // Both lists get the same x value, so the two curves stay aligned; AxisChange
                // rescales to the new range before Invalidate repaints.
                this.targetPoints.Add(arg.Elapsed, arg.TargetSoC);
                this.batteryPoints.Add(arg.Elapsed, arg.BatterySoC);
                this.labelResult.Text = string.Format("Target SOC {0:0.0} %   Gauge SOC {1:0.0} %   Max diff {2:0.0} %   Capacity {3} mAh   Elapsed {4} sec",
                    arg.TargetSoC, arg.BatterySoC, arg.Maxdiff, arg.Capacity, arg.Elapsed);
                this.zedGraph.AxisChange();
                this.zedGraph.Invalidate();
            });
        }

        private void WorkingObject_onUpdatedCurrent(object sender, UpdatedCurrentArgs arg)
        {
            RunOnForm(() =>
            {
                this.labelCurrent.Text = string.Format("Current {0:0.000000} A   Average {1:0.000000} A", arg.Current, arg.AverageCurrent);
            });
        }

        private void WorkingObject_onCompletedTest(object sender, CompletedTestArgs arg)
        {
            // Set before the post, so a close request right after completion no longer asks for
            // confirmation.
            this.isCompleted = true;
            DConsole.WriteLine(DebugLevel.FLOW, "Completed after " + arg.Elapsed + " sec");
            RunOnForm(() =>
            {
                this.Text = "Performance Test Chart - " + this.WorkingObject.TestMode + " - Completed";
            });
        }

        private void WorkingObject_onEventInvalidSOC(object sender, double value)
        {
            // Set at once, outside the post, so a close started before the message box appears
            // still skips Stop.
            this.isError = true;
            RunOnForm(() =>
            {
                this.Text = "Performance Test Chart - Stopped";
                UtilityMessageBox.MessageBoxErrorButtonOK(UtilityMessageBox.MessageInvalidSOC + " (" + value + ")");
            });
        }
    }
}
