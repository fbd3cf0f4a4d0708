/*
 * Builds a static chart of one finished run from its log file, opened with read-write sharing so a
 * file another writer still holds open can be read. Each line whose first whitespace-separated
 * field parses as a timestamp becomes one DataForResult. Its elapsedTime, targetSOC and gaugeSOC
 * fill two curves; other lines are skipped.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Utility;
using ZedGraph;

namespace PerformanceTester
{
    /// <summary>
    /// Reads a finished run's log back, one DataForResult a row, and plots target and gauge SOC
    /// against the elapsed time.
    /// </summary>
    public class PerformanceTestResultForm : Form
    {
        private ZedGraphControl zedGraph;

        public PerformanceTestResultForm(string path, OPERATION_MODE mode)
        {
            this.zedGraph = new ZedGraphControl();
            this.zedGraph.Dock = DockStyle.Fill;
            this.ClientSize = new Size(800, 560);
            this.Controls.Add(this.zedGraph);
            this.Text = "Performance Test Result - " + mode;

            PointPairList targetPoints = new PointPairList();
            PointPairList gaugePoints = new PointPairList();
            int count = 0;
            DateTime firstTime = DateTime.MinValue;
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] items = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime time;
                    // Blank lines, headers and lines without a leading time in the exact form
                    // yyyy-MM-dd_HH:mm:ss are skipped and not counted.
                    if (items.Length == 0 || !DateTime.TryParseExact(items[0], "yyyy-MM-dd_HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                        continue;
                    if (count == 0)
                        firstTime = time;

                    // The elapsed value passed in is whole seconds from the first parsed row: a
                    // row at 10:01:30 after a first row at 10:00:00 gives 90. count numbers only
                    // parsed rows, starting at 0.
                    DataForResult data = new DataForResult(items, (long)(time - firstTime).TotalSeconds, count++, true);
                    targetPoints.Add(data.elapsedTime, data.targetSOC);
                    gaugePoints.Add(data.elapsedTime, data.gaugeSOC);
                }
            }
            DConsole.WriteLine(DebugLevel.DATA, "Result rows(" + count + ") from " + path);

            GraphPane pane = this.zedGraph.GraphPane;
            pane.Title.Text = Path.GetFileName(path);
            pane.XAxis.Title.Text = "Elapsed (sec)";
            pane.YAxis.Title.Text = "SOC (%)";
            pane.AddCurve("Target SOC", targetPoints, Color.Blue, SymbolType.None);
            pane.AddCurve("Gauge SOC", gaugePoints, Color.Red, SymbolType.None);
            this.zedGraph.AxisChange();
        }
    }
}
