/*
 * Holds default directory and file-name pieces for test results and saves a form's picture as a
 * PNG. The directory and file fields begin with a backslash, so appending them to a directory
 * string gives a path. The charge and discharge prefixes and the extension are exposed read-only
 * through properties. CaptureScreen can be called from any thread: off the UI thread it re-invokes
 * itself on the form's thread through Invoke, and on that thread it draws the form into a bitmap
 * and writes it to the file.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace Utility
{
    public class UtilityWorkingDirectory
    {
        public string baseDirectory = "C:\\Contoso Labs";
        public string performanceTestDirectory = "\\performance_test";
        public string profileConfAndResultInfoFile = "\\result.txt";
        public string measureCapacityResultInfoFile = "\\result_capacity.txt";
        public string baseSubDirectory = "\\BatteryProfile_";

        private string workDirectory = string.Empty;
        private string resultFileExtention = ".txt";
        private string pProfilerChgLogFile = "charging_result_";
        private string pProfilerDischgLogFile = "discharging_result_";

        public string WorkDirectory
        {
            get
            {
                return workDirectory;
            }
            set
            {
                workDirectory = value;
            }
        }

        public string PTestFileExtenstion
        {
            get
            {
                return resultFileExtention;
            }
        }

        public string PTestChargeLogFile
        {
            get
            {
                return pProfilerChgLogFile;
            }
        }

        public string PTestDischargeLogFile
        {
            get
            {
                return pProfilerDischgLogFile;
            }
        }

        // Callback Function
        private delegate void Callback_onCaptureScreen(Form form, string file, int width, int height);

        /// <summary>
        /// A null file does nothing. Exceptions thrown by Invoke are swallowed, so a capture
        /// requested while the form is closing fails silently.
        /// </summary>
        public void CaptureScreen(Form form, string file, int width, int height)
        {
            if(file != null)
            {
                if(form.InvokeRequired)
                {
                    var d = new Callback_onCaptureScreen(CaptureScreen);
                    try
                    {
                        form.Invoke(d, form, file, width, height);
                    }
                    catch
                    {
                        // PASS - When Form is being terminated. Need to avoid the timer enabled after closing.
                    }
                }
                else
                {
                    DConsole.WriteLine(DebugLevel.DATA, "Saved result filename("+file+")");
                    // The form is drawn from its top-left corner into a width×height bitmap, and
                    // the bitmap is disposed once saved. Width or height of zero or less makes the
                    // Bitmap constructor throw.
                    using (Bitmap image = new Bitmap(width, height))
                    {
                        form.DrawToBitmap(image, new System.Drawing.Rectangle(0, 0, image.Width, image.Height));
                        image.Save(file, ImageFormat.Png);
                    }
                }
            }
        }
    }
}
