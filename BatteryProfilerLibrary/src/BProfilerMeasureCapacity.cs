/*
 * Runs a constant-current battery discharge and estimates the capacity it delivers.
 * StartMeasureCapacity opens the log and result files, reads the starting voltage and configures
 * the instruments, then starts three timers. The current timer keeps a running mean of the current
 * and multiplies it by the elapsed time. The calculate timer turns that product into capacity, and
 * the voltage timer logs voltage and capacity until the cut-off voltage is reached. The timers
 * share the accumulator fields, and the two mutexes serialise instrument reads. Callers must call
 * StartMeasureCapacity before the timers run, and Deinitialize last, because it disposes the
 * timers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Utility;
using Instruments;

namespace BatteryProfilerLibrary
{
    public class BProfilerMeasureCapacity
    {
        /// <summary>
        /// Subscribers receive instrument and run states through these events. Each is raised only
        /// when it has a handler, so states raised before anyone subscribes are lost.
        /// </summary>
        public delegate void CalculatePsyState(INSTRUMENT_STATE state);
        public event CalculatePsyState PsyState;
        public delegate void CalculateEloadState(INSTRUMENT_STATE state);
        public event CalculateEloadState EloadState;
        public delegate void CalculateVoltmetreState(INSTRUMENT_STATE state);
        public event CalculateVoltmetreState VoltmetreState;
        public delegate void CalculateCurrmetreState(INSTRUMENT_STATE state);
        public event CalculateCurrmetreState CurrmetreState;
        public delegate void CalculateDifferenceState(CALCULATE_STATE state);
        public event CalculateDifferenceState CalculateState;

        private BProfilerData bProfileData = null;

        private Sourcemeter sourcemeter = null;
        private Voltmeter voltmeter = null;
        private Currentmeter currentmeter = null;

        /// <summary>
        /// Elapsed handlers of System.Timers.Timer run on thread-pool threads, so the three
        /// handlers below can run at the same time as each other.
        /// </summary>
        private System.Timers.Timer measureCurrTimer = null;
        private System.Timers.Timer calculateTimer = null;
        private System.Timers.Timer measureVoltTimer = null;
        private Mutex currentMutex = null;
        private Mutex voltageMutex = null;

        private double _ref_voltage = 0;
        private double _measuredVoltage = 0;
        /// <summary>
        /// Holds the latest current sample. It is negative while the load draws current, because
        /// the source is driven with the negated discharge current.
        /// </summary>
        private double _current = double.NaN;
        private double _sum_current = 0.0;
        private double _avg_current = 0.0;
        /// <summary>
        /// Holds the mean current times the milliseconds since _startDateTime. For example, a mean
        /// of -0.5 over 3,600,000 ms gives -1,800,000.
        /// </summary>
        private double _total_current = 0.0;
        /// <summary>
        /// Holds the capacity as total/3600. If the readings are in amps, the result is in mAh:
        /// 1,800,000 / 3600 = 500.
        /// </summary>
        private double measuredCapacity = 0.0;
        private DateTime _startDateTime;
        private bool useShunt = false;
        private bool isStartedCurrentMeasureTimer = false;
        private long current_check_count = 0;

        private UtilityLog logWriter = null;

        public BProfilerMeasureCapacity(BProfilerData data)
        {
            bProfileData = data;
            sourcemeter = bProfileData.sourcemeter;
            voltmeter = bProfileData.voltmeter;
            currentmeter = bProfileData.currentmeter;

            // A shunt value of zero or below means current is read directly. A positive value
            // means readings are divided by it, so this test also rules out division by zero.
            useShunt = bProfileData.formSettingData.shuntResistorValue > 0;

            currentMutex = new Mutex();
            voltageMutex = new Mutex();

            // Instantiate new timer
            measureCurrTimer = new System.Timers.Timer();
            measureCurrTimer.Interval = 150;    // The numPlotInterval(0.150 second * 340 points) = 51 seconds
            // Hook up the Elapsed event for the timer
            measureCurrTimer.Elapsed += measureCurrTimer_Elapsed;

            // Instantiate new timer
            measureVoltTimer = new System.Timers.Timer();
            measureVoltTimer.Interval = 1000;    // The intervalVoltMeasure(1000ms)
            // Hook up the Elapsed event for the timer
            measureVoltTimer.Elapsed += measureVoltTimer_Elapsed;

            // Instantiate new timer
            calculateTimer = new System.Timers.Timer();
            calculateTimer.Interval = 1000;    // calculate interval 1000ms
            // Hook up the Elapsed event for the timer
            calculateTimer.Elapsed += calculateTimer_Elapsed;

            logWriter = new UtilityLog(bProfileData.UtilWorkDirectory.WorkDirectory);
            if (CalculateState != null)
                CalculateState(CALCULATE_STATE.READY);
        }

        public bool StartMeasureCapacity()
        {
            string logFileName = GetLogFileName();
            string resultFileName = GetResultFilename();
            logWriter.CreateStreamWriterForBProfiler(resultFileName, false, logFileName, false);
            logWriter.WriteHeaderForMeasureCapacityLogFile();
            logWriter.WriteHeaderForMeasureCapacityResultFile(bProfileData.formSettingData.measureCapacityInitialVoltage,
                                                              bProfileData.formSettingData.measureCapacityCutOffVoltage,
                                                              bProfileData.formSettingData.measureCapacityDischargeCurrent);

            // Reset the instruments for measuring current and voltage.
            voltmeter.Reset();
            // set 10V range to measure the initial voltage.
            voltmeter.SetConfigureVoltDCRangeAndResolution(10, 0.001);
            voltmeter.SetMeasurementVoltDCRange(10);
            voltmeter.SetMeasurementVoltDCIntegrationTime(0.2);
            // A failed read returns 0. With any cut-off of zero or above, a 0 V read fails the
            // check below and the run is refused.
            _ref_voltage = _readVoltmetreValue();
            DConsole.WriteLine(DebugLevel.DATA, string.Format("First the measured voltage({0})", _ref_voltage));

            // Check, if initial voltage is measured value is bigger than cutoff
            if (bProfileData.formSettingData.measureCapacityCutOffVoltage >= _ref_voltage)
            {
                if (VoltmetreState != null)
                    VoltmetreState(INSTRUMENT_STATE.DISABLE);
                if (CalculateState != null)
                    CalculateState(CALCULATE_STATE.ERROR_INITIAL_VOLT);
                return false;
            }

            currentmeter.Reset();
            // Passes the same useShunt flag to both configuration calls, so the current meter is
            // set up for the same measurement path that _readCurrmetreValue later converts.
            currentmeter.SetConfigureDCRangeAndResolution(useShunt, 0.1, 0.0000001);
            currentmeter.SetMeasurementDCIntegrationTime(useShunt, 10);
            currentmeter.SetTriggerConfiguration("OFF", 0, 1);

            _StartCalculate();

            return true;
        }

        void _StartCalculate()
        {
            if (CalculateState != null)
                CalculateState(CALCULATE_STATE.RUNNING);
            // The discharge current is negated when passed to SourceCurrent below, so the
            // sourcemeter sinks current from the battery. The output voltage setting is passed as
            // the second argument.
            double current = bProfileData.formSettingData.measureCapacityDischargeCurrent;
            double voltage = bProfileData.formSettingData.psyOutputVoltage;
            DConsole.WriteLine(DebugLevel.DATA, string.Format("current({0}), voltage({1})", current, voltage));

            // Reset data
            ResetData();

            // Reset the instruments for measuring current and voltage.
            sourcemeter.Reset();
            sourcemeter.SourceCurrent(-current, voltage);
            sourcemeter.InputEnable();
            if (EloadState != null)
            {
                bProfileData.eloadCurrent = current;
                EloadState(INSTRUMENT_STATE.READY);
            }

            // Start current reading
            currentmeter.InitiateMeasurement();
            _startDateTime = System.DateTime.Now;

            // timer start
            calculateTimer.Start();
            measureVoltTimer.Start();
            // The flag is raised before the current timer starts because both its Elapsed handler
            // and _readCurrmetreValue return early while it is false.
            isStartedCurrentMeasureTimer = true;
            measureCurrTimer.Start();
        }

        /// <summary>
        /// Stops sampling without releasing anything, so Deinitialize is still needed afterwards.
        /// Clearing the flag makes any tick already queued return early.
        /// </summary>
        public void StopTimers()
        {
            if (measureCurrTimer != null)
            {
                measureCurrTimer.Stop();
                isStartedCurrentMeasureTimer = false;
            }
            if (measureVoltTimer != null)
                measureVoltTimer.Stop();
            if (calculateTimer != null)
                calculateTimer.Stop();

        }

        /// <summary>
        /// Disposes all three timers, disables the source output, resets every instrument and
        /// closes the log writers. The object cannot start a new run after this.
        /// </summary>
        public void Deinitialize()
        {
            if (measureCurrTimer != null)
            {
                measureCurrTimer.Elapsed -= measureCurrTimer_Elapsed;
                measureCurrTimer.Dispose();
            }
            if (measureVoltTimer != null)
            {
                measureVoltTimer.Elapsed -= measureVoltTimer_Elapsed;
                measureVoltTimer.Dispose();
            }
            if (calculateTimer != null)
            {
                calculateTimer.Elapsed -= calculateTimer_Elapsed;
                calculateTimer.Dispose();
            }

            {
                sourcemeter.InputDisable();
                sourcemeter.Reset();
            }
            {
                voltmeter.Reset();
                if (VoltmetreState != null)
                    VoltmetreState(INSTRUMENT_STATE.DISABLE);
            }
            {
                currentmeter.Reset();
                if (CurrmetreState != null)
                    CurrmetreState(INSTRUMENT_STATE.DISABLE);
            }

            if (logWriter != null)
                logWriter.CloseWriterForBProfiler();
        }

        private void measureCurrTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!isStartedCurrentMeasureTimer)
            {
                DConsole.WriteLine(DebugLevel.FLOW, "The isStartedCurrentMeasureTimer is FALSE.");
                return;
            }

            // A NaN result means no stored reading was ready. The sample is skipped, so neither
            // the count nor the sum changes.
            _current = _readCurrmetreValue();
            if (_current.Equals(double.NaN))
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Current Read result : double.NaN");
                return;
            }

            // Elapsed time is counted from the start of the run, not from the first sample.
            double deltaTime = (System.DateTime.Now - _startDateTime).TotalMilliseconds;
            ++current_check_count;
            _sum_current += _current;

            // Example: readings of -0.5, -0.5 and -0.6 give a sum of -1.6 and a count of 3, so the
            // mean is about -0.533. At 450 ms the total is about -240.
            _avg_current = _sum_current / current_check_count;
            _total_current = _avg_current * deltaTime;
        }

        private void measureVoltTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Logs every tick, including ticks where the read failed and returned 0.
            _measuredVoltage = _readVoltmetreValue();
            {
                logWriter.WriteLogForMeasurementBatteryCapacity(System.DateTime.Now, measuredCapacity, _measuredVoltage);
                DConsole.WriteLine(DebugLevel.DATA, string.Format("Measured voltage : ({0}), Measured capacity : ({1})", _measuredVoltage, measuredCapacity));
            }

            // Reaching the cut-off ends the run. The load is switched off first, then all timers
            // are stopped. The result written below is the last capacity computed by the calculate
            // timer. A 0 V reading is a failed measurement and does not end the run.
            if (_measuredVoltage != 0 && _measuredVoltage <= bProfileData.formSettingData.measureCapacityCutOffVoltage)
            {
                sourcemeter.InputDisable();
                if (EloadState != null)
                    EloadState(INSTRUMENT_STATE.DISABLE);
                StopMeasureCurrTimer();
                calculateTimer.Stop();
                measureVoltTimer.Stop();
                // This pause blocks the timer thread for two seconds before the final result is
                // written.
                Thread.Sleep(2000);

                logWriter.WriteLogForMeasureCapacityResult(measuredCapacity);

                if (VoltmetreState != null)
                    VoltmetreState(INSTRUMENT_STATE.DISABLE);
                if (CurrmetreState != null)
                    CurrmetreState(INSTRUMENT_STATE.DISABLE);
                if (CalculateState != null)
                    CalculateState(CALCULATE_STATE.STOPPED_BY_REACH_LIMIT);
            }
        }
        private void calculateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Until the first valid current sample arrives, the previous capacity (0 after
            // construction) stays published.
            if (_total_current == 0)
            {
                return;
            }

            // Negating the total turns the negative discharge total into a positive capacity.
            double total_current = -_total_current;

            // Dividing milliseconds by 3600 rather than by 3,600,000 scales the result by 1000, so
            // amps give mAh.
            measuredCapacity = total_current / 3600;
            bProfileData.measuredBatteryCapacity = measuredCapacity;
        }

        void ResetData()
        {
            // Does not clear measuredCapacity or _startDateTime. _StartCalculate resets the start
            // time right after this call.
            DConsole.WriteLine(DebugLevel.DATA, "Reset DATA");
            _sum_current = 0.0;
            _avg_current = 0.0;
            _total_current = 0.0;
            current_check_count = 0;
        }

        private void psyChangeOutputCurrent(double current)
        {
            DConsole.WriteLine(DebugLevel.DATA, string.Format("current({0}), vcompliance({1})", current, bProfileData.formSettingData.psyOutputVoltage));
            // Changes the current level of the running source. It does not reset or re-enable the
            // source, unlike _StartCalculate.
            sourcemeter.ChangeCurrentLevelOnISourceState(current);
        }

        private void eloadChangeOutputCurrent(double current)
        {
            DConsole.WriteLine(DebugLevel.DATA, string.Format("current({0}), vcompliance({1})", current, bProfileData.formSettingData.psyOutputVoltage));
            sourcemeter.ChangeCurrentLevelOnISourceState(current);
        }

        private void StopMeasureCurrTimer()
        {
            isStartedCurrentMeasureTimer = false;
            measureCurrTimer.Stop();
            if (CurrmetreState != null)
                CurrmetreState(INSTRUMENT_STATE.DISABLE);
        }

        private double _readCurrmetreValue()
        {
            // Returns 0, not NaN, when there is no meter or sampling is off.
            if (currentmeter == null || !isStartedCurrentMeasureTimer) return 0;
            // Every early return below releases the mutex first, because Mutex is owned by the
            // thread that waits on it.
            currentMutex.WaitOne();
            double res;
            // A count of zero means the meter has no stored reading yet. In that case NaN is
            // returned without a measurement.
            ushort storedResult = currentmeter.QueryNumberOfStoredReading();
            if (storedResult == 0)
            {
                currentMutex.ReleaseMutex();
                return double.NaN;
            }

            res = currentmeter.MeasureCurrent();
            currentMutex.ReleaseMutex();

            if (!res.Equals(double.NaN))
            {
                if (useShunt)
                    res = res / bProfileData.formSettingData.shuntResistorValue;

                bProfileData.measuredCurrent = res;
                if (CurrmetreState != null)
                    CurrmetreState(INSTRUMENT_STATE.READY);
            }
            else
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Error! During current(Shunt resistor) measurement. value:" + res.ToString());
            }

            return res;
        }
        private double _readVoltmetreValue()
        {
            double res = 0;
            if (voltmeter == null) return 0;
            voltageMutex.WaitOne();
            // A result of exactly 0 is treated as a failed read. It is reported as an error state
            // and does not update bProfileData.measuredVoltage.
            res = voltmeter.MeasureVoltage(1);
            voltageMutex.ReleaseMutex();
            if (res != 0)
            {
                bProfileData.measuredVoltage = res;
                if (VoltmetreState != null)
                    VoltmetreState(INSTRUMENT_STATE.READY);
            }
            else
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Error! During voltage measurement. value:" + res.ToString());
                if (VoltmetreState != null)
                    VoltmetreState(INSTRUMENT_STATE.ERROR);
            }

            return res;
        }

        string GetResultFilename()
        {
            // No separator is inserted here, unlike GetLogFileName, so either the work directory
            // or the configured file name must supply it.
            string res = bProfileData.UtilWorkDirectory.WorkDirectory + bProfileData.UtilWorkDirectory.measureCapacityResultInfoFile;
            DConsole.WriteLine(DebugLevel.DATA, "Result filename: " + res);
            return res;
        }
        string GetLogFileName()
        {
            string res = "log_measureCapacity.txt";
            res = bProfileData.UtilWorkDirectory.WorkDirectory + "\\" + res;
            DConsole.WriteLine(DebugLevel.DATA, "Log filename: " + res);
            return res;
        }
    }
}
