using System;
using System.IO;
using System.Windows.Forms;
using PerformanceTestLibrary;
using Utility;

namespace PerformanceTester
{
    static class Program
    {
        /// <summary>
        /// The work directory comes from the first argument, else the current directory. After the
        /// settings window closes, the result chart shows the run it handed on, if any.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            DebugLevel.DebugMask = DebugLevel.ERROR | DebugLevel.WARNING | DebugLevel.FLOW | DebugLevel.DATA;

            PerformanceTestData pTData = new PerformanceTestData();
            pTData.WorkDir.WorkDirectory = (args.Length > 0) ? Path.GetFullPath(args[0]) : Directory.GetCurrentDirectory();

            string resultPath = null;
            OPERATION_MODE resultMode = OPERATION_MODE.DISCHARGING;

            PerformanceTestSettingForm settingForm = new PerformanceTestSettingForm(pTData);
            settingForm.UpdateTestResultChart += (path, mode) =>
            {
                resultPath = path;
                resultMode = mode;
            };
            Application.Run(settingForm);

            if (resultPath != null)
            {
                Application.Run(new PerformanceTestResultForm(resultPath, resultMode));
            }
        }
    }
}
