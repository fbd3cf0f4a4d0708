/*
 * Holds shared user-facing message text and static wrappers around the WinForms MessageBox.Show
 * call. Each wrapper fixes the buttons, the icon and usually the caption for one kind of dialog: a
 * warning, an error, a yes/no question or a yes/no/cancel question. All members are static, so
 * callers use them without creating an instance.
 */
using System.Windows.Forms;

namespace Utility
{
    public class UtilityMessageBox
    {
        // message
        public static string messageSetWorkingDirecotry = "Please, set working directory\n To set a working directory, you can use\n   File -> set working Directory menu.\n";
        public static string messageBProfilingAgain = "The battery profiling process has been done.\n Will you do the profiling work again ?";
        public static string messageNotExistBProfilingFile = "There is no a battery profiling file.\n You should generate a battery profile first.\n";
        public static string messageAskProcessStop = "Do you really want to stop this process ?";

        // battery adjust... status 
        public static string MessageAdjust = "Battery adjusting ...";
        public static string MessageAdjCharging = " in charge";
        public static string MessageAdjDischarging = " in discharge";
        public static string MessageAdjRelax = " in relaxation";
        public static string MessageAdjInit = " in initialization";
        public static string MessageAdjDone = " Done";

        // message
        public static string MessageSerialPortOpenError = "Serial port open failed.";
        public static string MessageInvalidSOC = "The test has been stopped: an invalid SOC, or an over current.";
        public static string MessageFindResourcesError = "Finding resources failed.";

        /// <summary>
        /// The constructor does nothing, because every message and method here is static.
        /// </summary>
        public UtilityMessageBox()
        {
        }

        /// <summary>
        /// Nothing is returned, because the dialog offers only the OK button.
        /// </summary>
        public static void MessageBoxWarningButtonOK(string message)
        {
            MessageBox.Show(message, "Warning !", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); 
        }

        /// <summary>
        /// With only an OK button, the result can only be DialogResult.OK. Pressing Esc also closes
        /// the dialog as OK.
        /// </summary>
        public static DialogResult MessageBoxErrorButtonOK(string message)
        {
            DialogResult dialogResult = MessageBox.Show(message, "Error ", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return dialogResult;
        }

        /// <summary>
        /// This overload lets the caller choose the caption. Its parameters come title first, which
        /// is the reverse of the MessageBox.Show argument order.
        /// </summary>
        public static DialogResult MessageBoxErrorButtonOK(string title, string message)
        {
            DialogResult dialogResult = MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);

            return dialogResult;
        }

        /// <summary>
        /// The caller compares the result with DialogResult.Yes or DialogResult.No.
        /// </summary>
        public static DialogResult MessageBoxQuestingButtonYesNo(string message)
        {
            DialogResult dialogResult = MessageBox.Show(message, "Questing ?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            return dialogResult;
        }

        /// <summary>
        /// Callers must handle Cancel as a third result, separate from Yes and No.
        /// </summary>
        public static DialogResult MessageBoxQuestiongButtonYesNoCancle(string message)
        {
            DialogResult dialogResult = MessageBox.Show(message, "Select button ?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            return dialogResult;
        }
    }
}
