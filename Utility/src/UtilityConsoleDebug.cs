/*
 * DConsole sends Console output either to a file or to standard output and prints level-tagged
 * debug lines, while DebugLevel holds the shared switches those lines are filtered and decorated
 * by. SetStreamWriterOut points Console.Out at a file, SetConsoleOut points it back at standard
 * output and closes that file, and WriteLine prints through whichever target is current. Because
 * the redirection goes through Console, any Console.WriteLine elsewhere in the process follows the
 * same target. WriteLine flushes the file writer after each line, so the file is current while the
 * program runs.
 */
using System;
using System.Linq;
using System.IO;

namespace Utility
{
    public static class DConsole
    {
        /// <summary>
        /// File writer opened by SetStreamWriterOut; null while output goes to standard output, and
        /// WriteLine flushes it only when it is set.
        /// </summary>
        private static StreamWriter streamWriter = null;

        public static void SetConsoleOut()
        {
            // Points Console.Out at the standard output again, undoing an earlier SetStreamWriterOut,
            // and closes that file.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            if (streamWriter != null)
            {
                streamWriter.Close();
                streamWriter = null;
            }
        }

        public static void SetStreamWriterOut(string path)
        {
            try
            {
                // Append keeps an existing file and adds to its end; OpenOrCreate is used only
                // when the file is missing, so it creates it.
                if(File.Exists(path))
                {
                    streamWriter = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write));
                }
                else
                {
                    streamWriter = new StreamWriter(new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write));
                }
                Console.SetOut(streamWriter);
            }
            catch (Exception err)
            {
                // A path that cannot be opened is reported in a dialog and written to the current
                // console output instead.
                System.Windows.Forms.MessageBox.Show(err.Message);
                Console.SetOut(Console.Out);
                Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// Prints only when debugLevel shares a bit with DebugMask. For example, with DebugMask = 3
        /// (ERROR|WARNING), WriteLine(DebugLevel.FLOW, "x") prints nothing because 4 &amp; 3 is 0,
        /// while WriteLine(DebugLevel.WARNING, "x") prints "[WARNING]  x". The caller attributes
        /// fill path, member and line, so callers pass only the level and the text.
        /// </summary>
        public static void WriteLine(int debugLevel, string format,
            [System.Runtime.CompilerServices.CallerFilePath]string path = null,
            [System.Runtime.CompilerServices.CallerMemberName]string member = null,
            [System.Runtime.CompilerServices.CallerLineNumber]uint line = 0)
        {
            string outputFormat = string.Empty;
            string debugLevelString = string.Empty;

            if ((DebugLevel.DebugMask & debugLevel) != 0)
            {
                // A combined level such as ERROR|WARNING passes the mask test but matches none of
                // these cases, so its line has no tag.
                if (debugLevel == DebugLevel.ERROR)
                {
                    debugLevelString = "[ERROR]   ";
                }
                else if (debugLevel == DebugLevel.WARNING)
                {
                    debugLevelString = "[WARNING] ";
                }
                else if (debugLevel == DebugLevel.FLOW)
                {
                    debugLevelString = "[FLOW]    ";
                }
                else if (debugLevel == DebugLevel.DATA)
                {
                    debugLevelString = "[DATA]    ";
                }
                else if (debugLevel == DebugLevel.VERBOSE)
                {
                    debugLevelString = "[VERBOSE] ";
                }

                // DisplayFilename adds both the local time and the source file's name, not only
                // the name.
                if (DebugLevel.DisplayFilename)
                {
                    debugLevelString = debugLevelString + DateTime.Now.ToString() + " " + Path.GetFileName(path);
                }
                if (DebugLevel.DisplayLine)
                {
                    debugLevelString = debugLevelString + " " + line.ToString();
                }
                if (DebugLevel.DisplayCaller)
                {
                    debugLevelString = debugLevelString + " " + member;
                }

                // The text is printed as given; it is not used as a format string.
                outputFormat = debugLevelString + " " + format;

                Console.WriteLine(outputFormat);  // If you want to change the print content rather than console. Modify here.

                if (streamWriter != null)
                    streamWriter.Flush();
            }
        }
    }

    // Print debug level message with bitwise MASK.
    public class DebugLevel
    {
        public static bool DisplayLine { get; set; }
        public static bool DisplayFilename { get; set; }
        public static bool DisplayCaller { get; set; }
        /// <summary>
        /// Bitwise OR of the level values to print; at its default of 0 nothing is printed.
        /// </summary>
        public static int DebugMask { get; set; }

        /// <summary>
        /// Each level is a separate bit, so levels can be combined in DebugMask.
        /// </summary>
        public static int ERROR = 1;
        public static int WARNING = 2;
        public static int FLOW = 4;
        public static int DATA = 8;
        public static int VERBOSE = 16;
    }
}
