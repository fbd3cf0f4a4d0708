/*
 * UtilityLog writes test output through two writer pairs: the first for a result file and the
 * second for a sample log file. A profiler run opens them with one of the create methods, writes
 * headers, then one line per sample, and finishes with a close method. The pulse tester reuses the
 * second pair through its own create, header, body and close methods, with a file name joined to
 * the directory given to the constructor or to LogPath. Sample writers do nothing while their
 * writer is closed, whereas the header and capacity writers use the writer directly and need it
 * open. Most writes flush at once, so the files stay current during a run. TimerStartException is
 * a named exception that carries only a message.
 */
using System;
using System.Linq;
using System.IO;

namespace Utility
{
    public class TimerStartException : ApplicationException
    {
        public TimerStartException(string message)
            : base(message)
        {
        }
    }

    public class UtilityLog
    {
        private FileStream fStream1;
        private StreamWriter sWriter1;

        private FileStream fStream2;
        private StreamWriter sWriter2;

        /// <summary>
        /// Starts equal to the directory; CreateWriterForPTester later stores the full file path
        /// here, while _log_directory keeps the directory.
        /// </summary>
        private string _log_path = string.Empty;
        private string _log_directory = string.Empty;
        public string LogPath
        {
            get { return _log_path; }
            // Setting LogPath resets both, so the next CreateWriterForPTester builds its path
            // under the new directory.
            set { _log_path = value; _log_directory = value; }
        }

        public UtilityLog(string path)
        {
            _log_path = path;
            _log_directory = path;
        }

        // For Performance Tester
        #region Performance Tester Log Write-In API

        public bool CreateWriterForBProfiler(string rFilename, bool deleteRFile, string logFilename, bool deleteLogFile)
        {
            // With deleteRFile false the result file keeps earlier runs and new output is appended
            // to it; with it true each run starts a fresh file.
            if (deleteRFile && File.Exists(rFilename))
            {
                File.Delete(rFilename);
            }
            fStream1 = new FileStream(rFilename, FileMode.Append);
            if (fStream1 == null)
            {
                return false;    
            }
            sWriter1 = new StreamWriter(fStream1);
            if (sWriter1 == null)
            {
                return false;
            }

            if (deleteLogFile && File.Exists(logFilename))
            {
                File.Delete(logFilename);
            }
            // Create truncates an older log, so none of its lines remain after this run's.
            fStream2 = new FileStream(logFilename, FileMode.Create);
            if (fStream2 == null)
            {
                return false;
            }
            sWriter2 = new StreamWriter(fStream2);
            if (sWriter2 == null)
            {
                return false;
            }
            return true;
        }

        public bool CreateStreamWriterForBProfiler(string rFilename, bool deleteRFile, string logFilename, bool deleteLogFile)
        {
            // Unlike CreateWriterForBProfiler, a result writer that is still open is kept, so
            // several calls add to one result file while each call starts a new log file.
            // rFilename is used only when the first pair is closed, and deleteRFile is not read.
            if(fStream1==null && sWriter1 ==null)
            {
                fStream1 = new FileStream(rFilename, FileMode.Append);
                if (fStream1 == null)
                {
                    return false;
                }
                sWriter1 = new StreamWriter(fStream1);
                if (sWriter1 == null)
                {
                    return false;
                }
            }

            if (deleteLogFile && File.Exists(logFilename))
            {
                File.Delete(logFilename);
            }
            fStream2 = new FileStream(logFilename, FileMode.Create);
            if (fStream2 == null)
            {
                return false;
            }
            sWriter2 = new StreamWriter(fStream2);
            if (sWriter2 == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Heading for the averaged rows from WriteAvgVoltDiff: the charge table has one voltage
        /// column, matching the two-argument overload, and the discharge table has two, matching
        /// the three-argument one. The discharge heading starts with two line breaks, because
        /// WriteLine adds one after "\n"; the charge heading starts with one.
        /// </summary>
        public void WriteHeaderInformationForResultFile(bool isCharge)
        {
            if (isCharge)
            {
                sWriter1.Write("\n");
                sWriter1.WriteLine(" [ CHARGE IBAT ] ");
                sWriter1.WriteLine("========================");
                sWriter1.WriteLine("   SOC    HIGH IBATmV)  ");
                sWriter1.WriteLine("========================");
            }
            else
            {
                sWriter1.WriteLine("\n");
                sWriter1.WriteLine(" [ DISCHARGE IBAT ] ");
                sWriter1.WriteLine("=======================================");
                sWriter1.WriteLine("   SOC    HIGH IBAT(mV)  LOW IBAT(mV)  ");
                sWriter1.WriteLine("=======================================");
            }
           
            sWriter1.Flush();
        }

        /// <summary>
        /// Columns follow WriteLogVoltDiff's field order; this heading is not flushed here and
        /// reaches the file with the first flushed sample.
        /// </summary>
        public void WriteHeaderInformationForLogFile()
        {
            sWriter2.WriteLine("===================================================================");
            sWriter2.WriteLine("YYYY-MM-DD_HH:MM:SS   SOC  CAPACITY REF_VOLT  MEAS_VOLT  CURRENT   ");
            sWriter2.WriteLine("===================================================================");
        }

        /// <summary>
        /// Arguments are in volts and amps and are printed in mV and mA; for example, 3.0 V prints
        /// as 3000 mV and 0.5 A as 500 mA.
        /// </summary>
        public void WriteHeaderForMeasureCapacityResultFile(double initialVolt, double cutOffVolt, double dischargeCurrent)
        {
            sWriter1.Write("\n");
            sWriter1.WriteLine(" [ Configuration ] ");
            sWriter1.WriteLine("======================================");
            sWriter1.WriteLine(" - Initial Voltage   : " + (initialVolt * 1000.0).ToString() + " mV");
            sWriter1.WriteLine(" - Cut-off Voltage   : " + (cutOffVolt * 1000.0).ToString() + " mV");
            sWriter1.WriteLine(" - Discharge Current : " + (dischargeCurrent * 1000.0).ToString() + " mA");
            sWriter1.WriteLine("======================================");
            sWriter1.Flush();
        }

        /// <summary>
        /// Heading for WriteLogForMeasurementBatteryCapacity rows; like the other log headings, it
        /// is flushed by the first sample write.
        /// </summary>
        public void WriteHeaderForMeasureCapacityLogFile()
        {
            sWriter2.WriteLine("==================================================");
            sWriter2.WriteLine("YYYY-MM-DD_HH:MM:SS   CAPACITY   MEASURED_VOLTAGE ");
            sWriter2.WriteLine("==================================================");
        }

        /// <summary>
        /// The capacity has at least four integer digits and one decimal, so 123.45 prints as
        /// "0123.5". The voltage has four decimals, so 3.7 prints as "3.7000".
        /// </summary>
        public void WriteLogForMeasurementBatteryCapacity(DateTime time, double batcap, double mVolt)
        {
            if (sWriter2 != null)
            {
                sWriter2.Write(time.ToString("yyyy-MM-dd_HH:mm:ss") + "    ");
                sWriter2.Write(string.Format("{0,6:0000.0}", batcap) + "        ");
                sWriter2.WriteLine(string.Format("{0,6:0.0000}", mVolt) + "  ");
                sWriter2.Flush();
            }
        }

        /// <summary>
        /// Nulls the writers and the streams, so CreateStreamWriterForBProfiler reopens the result
        /// file for the next run.
        /// </summary>
        public bool CloseWriterForBProfiler()
        {
            // Closing the writer first flushes its buffered text before the stream goes away.
            if (sWriter1 != null)
            {
                sWriter1.Close();
                sWriter1 = null;
                fStream1.Close();
                fStream1 = null;
            }
            if (sWriter2 != null)
            {
                sWriter2.Close();
                sWriter2 = null;
                fStream2.Close();
                fStream2 = null;
            }
            return true;
        }

        /// <summary>
        /// Closes only the result pair and leaves the log open; CreateStreamWriterForBProfiler then
        /// opens a new result file on its next call.
        /// </summary>
        public bool CloseStreamWriter1()
        {
            if(sWriter1 !=null)
            {
                sWriter1.Close();
                sWriter1 = null;
                fStream1.Close();
                fStream1 = null;
            }
            return true;
        }

        /// <summary>
        /// Like the other close methods, this also clears fStream2, so a later create call starts
        /// clean.
        /// </summary>
        public bool CloseStreamWriter2()
        {
            if (sWriter2 != null)
            {
                sWriter2.Close();
                sWriter2 = null;
                fStream2.Close();
                fStream2 = null;
            }
            return true;
        }

        /// <summary>
        /// The capacity has at least three integer digits and two decimals, so 12.3 prints as
        /// "012.30" and 1234.5 as "1234.50". sWriter1 must be open, since it is used without a null
        /// check.
        /// </summary>
        public void WriteLogForMeasureCapacityResult(double capacity)
        {
            sWriter1.Write("\n");
            sWriter1.WriteLine(" [ Capacity ] ");
            sWriter1.WriteLine("======================================");
            sWriter1.WriteLine(string.Format(" Measured Capacity : {0,6:000.00} mAh", capacity));
            sWriter1.WriteLine("======================================");
            sWriter1.Flush();
        }

        /// <summary>
        /// Sample character stream for measurement values of SOC, VOLTAGE and CURRENT. 
        /// </summary>
        public void WriteLog(DateTime time, double rsoc, double batcap, double volt, double current)
        {
            if(sWriter2 !=null)
            {
                // The width-10 current field has no separator before it; its padding separates it
                // from the voltage. For example, 3.7 V and 0.5 A print as "3.7000 00.500000", and
                // -0.5 A fills all ten characters as "-00.500000".
                sWriter2.Write(time.ToString("yyyy-MM-dd_HH:mm:ss") + "  ");
                sWriter2.Write(string.Format("{0,5:000.0}", rsoc) + "  ");
                sWriter2.Write(string.Format("{0,6:0000.0}", batcap) + "  ");
                sWriter2.Write(string.Format("{0,6:0.0000}", volt));
                sWriter2.WriteLine(string.Format("{0,10:00.000000}", current));
                sWriter2.Flush();
            }
        }

        /// <summary>
        /// Goes to the result file, not the log, with the voltage at five decimals, so 3.7 prints
        /// as "3.70000".
        /// </summary>
        public void WriteOcv(DateTime time, double rsoc, double batcap, double volt)
        {
            if (sWriter1 != null)
            {
                sWriter1.Write(time.ToString("yyyy-MM-dd_HH:mm:ss") + "  ");
                sWriter1.Write(string.Format("{0,5:000.0}", rsoc) + "  ");
                sWriter1.Write(string.Format("{0,6:0000.0}", batcap) + "  ");
                sWriter1.WriteLine(string.Format("{0,7:0.00000}", volt));
                sWriter1.Flush();
            }
        }

        /// <summary>
        /// rVolt and mVolt fill the REF_VOLT and MEAS_VOLT columns of
        /// WriteHeaderInformationForLogFile.
        /// </summary>
        public void WriteLogVoltDiff(DateTime time, double rsoc, double batcap, double rVolt, double mVolt, double current)
        {
            if (sWriter2 != null)
            {
                sWriter2.Write(time.ToString("yyyy-MM-dd_HH:mm:ss") + "  ");
                sWriter2.Write(string.Format("{0,5:000.0}", rsoc) + "  ");
                sWriter2.Write(string.Format("{0,6:0000.0}", batcap) + "   ");
                sWriter2.Write(string.Format("{0,6:0.0000}", rVolt) + "    ");
                sWriter2.Write(string.Format("{0,6:0.0000}", mVolt) + "  ");
                sWriter2.WriteLine(string.Format("{0,10:00.000000}", current));
                sWriter2.Flush();
            }
        }

        /// <summary>
        /// The values are rounded to whole numbers; rsoc 50 prints as "  050 %" and a high voltage
        /// of 12.6 prints as "   0013".
        /// </summary>
        public void WriteAvgVoltDiff(double rsoc, double highVolt, double lowVolt)
        {
            if (sWriter1 != null)
            {
                sWriter1.Write(string.Format("{0,5:000} %", rsoc) + "    ");
                sWriter1.Write(string.Format("{0,7:0000}", highVolt) + "       ");
                sWriter1.WriteLine(string.Format("{0,7:0000}", lowVolt) + "   ");
                sWriter1.Flush();
            }
        }

        /// <summary>
        /// Charge variant with a single voltage column, matching the charge heading.
        /// </summary>
        public void WriteAvgVoltDiff(double rsoc, double highVolt)
        {
            if (sWriter1 != null)
            {
                sWriter1.Write(string.Format("{0,5:000} %", rsoc) + "    ");
                sWriter1.WriteLine(string.Format("{0,7:0000}", highVolt) + "   ");
                sWriter1.Flush();
            }
        }
        #endregion
     
        // For Pulse Tester
        #region Pulse Tester Log Write-In API

        public bool CreateWriterForPTester(string file)
        {
            // The file is joined to the directory with a backslash, for example "logs" and
            // "run1.txt" give "logs\run1.txt".
            if(file == null)
            {
                return false;
            }
            _log_path = _log_directory + @"\" + file;
            fStream2 = new FileStream(_log_path, FileMode.OpenOrCreate);
            if (fStream2 == null)
            {
                return false;
            }
            sWriter2 = new StreamWriter(fStream2);
            if (sWriter2 == null)
            {
                fStream2.Close();
                fStream2.Dispose();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The header is not flushed; it reaches the file with the first body line or at close.
        /// </summary>
        public void WriteHeaderForPTester(string header)
        {
            if(header == null)
            {
                return;
            }
            if(sWriter2 == null)
            {
                return;
            }
            sWriter2.WriteLine(header);
        }

        /// <summary>
        /// Each body line is flushed, so the file is current after every call.
        /// </summary>
        public void WriteBodyForPTester(string log)
        {
            if(log == null)
            {
                return;
            }
            if(sWriter2 == null)
            {
                return;
            }
            sWriter2.WriteLine(log);
            sWriter2.Flush();
        }

        /// <summary>
        /// Closes the writer, then the stream; Dispose after Close has no further effect on either.
        /// </summary>
        public void CloseWriterForPTester()
        {
            if (sWriter2 != null)
            {
                sWriter2.Close();
                sWriter2.Dispose();
            }
            if (fStream2 != null)
            {
                fStream2.Close();
                fStream2.Dispose();
            }
        }

        #endregion
    }
}
