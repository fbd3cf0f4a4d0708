/*
 * Runs a timer-driven battery profiling sequence that walks a list of charge or discharge items
 * through a table of SOC steps. A sourcemeter drives the current, a currentmeter integrates the
 * charge moved, and a voltmeter records terminal voltages. StartCalculate sets up the meters and
 * reads a reference voltage, then _StartCalculate switches the source on and starts three timers.
 * The current timer accumulates average current times elapsed time; the calculate timer turns that
 * into an SOC estimate and decides when a step ends; the voltage timer logs every second and,
 * after a settling wait, averages ten readings into BProfilerData's per-SOC arrays. When a step
 * ends, the relax timer waits with the source off, stores the rested voltage and starts the next
 * step or item, and all four timers share the index and accumulator fields.
 */
using System;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using Utility;
using Instruments;
using Timer = System.Timers.Timer;

namespace BatteryProfilerLibrary
{
    /// <summary>
    /// Holds one profiling run's state. Callers build the item list with
    /// InitializeBProfilerCalculator and AddItem, subscribe to the events, call StartCalculate, and
    /// finish with StopTimers or Deinitialize.
    /// </summary>
    public class BProfilerCalculateVoltageDiff
    {
        /// <summary>
        /// Capacity of calculateItems. AddItem refuses an eleventh item and returns false.
        /// </summary>
        const int MAX_NUMS_ITEM = 10;

        /// <summary>
        /// The instrument fields are taken from the shared BProfilerData in the constructor. The
        /// one sourcemeter acts as the supply for charge items and as the load for discharge items.
        /// </summary>
        BProfilerData bProfileData = null;
        Sourcemeter sourcemeter = null;
        Voltmeter voltmeter = null;
        Currentmeter currentmeter = null;
        Timer measureCurrTimer = null;       // 150 ms period
        Timer relaxTimer = null;             // 1 sec period
        Timer calculateTimer = null;         // 1 sec period
        Timer measureVoltTimer = null;       // 1 sec period

        /// <summary>
        /// These serialize the currentmeter and voltmeter queries. System.Timers callbacks run on
        /// pool threads, so ticks of different timers can overlap.
        /// </summary>
        Mutex currentMutex = null;
        Mutex voltageMutex = null;

        // Calculate item
        struct CALCULATE_ITEM
        {
            /// <summary>
            /// Chooses the supply or load path in _StartCalculate and the SOC threshold table used
            /// by calculateTimer_Elapsed.
            /// </summary>
            public GENERATE_TYPE type;
            /// <summary>
            /// Stored as a magnitude; the sign is applied where it is used, and the load path
            /// negates it.
            /// </summary>
            public double current;
            public double relaxTime;         // by second    
        }

        /// <summary>
        /// Filled in call order by AddItem; only the first numCalculateItems entries are set.
        /// </summary>
        CALCULATE_ITEM[] calculateItems = null;
        int numCalculateItems = 0;
        /// <summary>
        /// The item being run. It advances only in relaxTimer_Elapsed after that item's last SOC
        /// step. Many branches treat index 0 as the stepwise discharge pass and index 1 as the
        /// charge pass.
        /// </summary>
        int idxCalculateItem = 0;
        /// <summary>
        /// The SOC step within the current item, running from 0 up to bProfileData.IDX_LAST. It
        /// returns to 0 when the item changes.
        /// </summary>
        int idxSOC = 0;

        /// <summary>
        /// Latest currentmeter reading, NaN until the first read. It is also written on every
        /// voltage log line.
        /// </summary>
        double _current = Double.NaN;
        /// <summary>
        /// Read by StartCalculate before the source is enabled. It is logged with each voltage
        /// reading, and on the first step of the first item it becomes the 100 percent OCV.
        /// </summary>
        double _ref_voltage = 0.0;
        double _avg_voltage = 0.0;

        /// <summary>
        /// Running sum of post-settling voltage readings, divided by voltage_check_count on every
        /// tenth reading.
        /// </summary>
        double _sum_voltage = 0.0;
        double _measuredVoltage = 0.0;
        /// <summary>
        /// The sum of current readings divided by current_check_count gives _avg_current. ResetData
        /// clears both at the start of each step.
        /// </summary>
        double _sum_current = 0.0;
        double _avg_current = 0.0;
        /// <summary>
        /// Signed charge moved so far, read by calculateTimer_Elapsed. A value of exactly 0 doubles
        /// as "no reading yet".
        /// </summary>
        double _total_current = 0.0;
        /// <summary>
        /// Denominator of every SOC estimate. It is set once in the constructor, so later changes
        /// to formSettingData.batteryCapacity are not picked up.
        /// </summary>
        double batteryCapacity = 0.0;
        /// <summary>
        /// Latest estimates published by calculateTimer_Elapsed and written on each voltage log
        /// line.
        /// </summary>
        double measuredCapacity = 0.0;
        double estimatedSOC = 0;

        /// <summary>
        /// Per-step charge totals for item 0. The slot for the current step is overwritten with
        /// that step's running product, while earlier slots keep their final values.
        /// </summary>
        double[] _sub_tCurrent;

        DateTime _startDateTime;  // for measuring current

        /// <summary>
        /// True when a positive shunt resistance is configured. It changes the currentmeter setup,
        /// and every current reading is divided by that resistance.
        /// </summary>
        bool useShunt = false;
        /// <summary>
        /// Gate for voltage averaging. It is cleared once a step's readings are stored, and only a
        /// new step or a new SOC index sets it again.
        /// </summary>
        bool startedNewIndex = true;
        /// <summary>
        /// Set when the readings of the final SOC step are stored. calculateTimer_Elapsed then ends
        /// that step even without a threshold crossing.
        /// </summary>
        bool is_done_last_item = false;
        /// <summary>
        /// Guards the measureCurrTimer callback and _readCurrmetreValue. It is cleared before the
        /// timer stops, so a tick already queued returns without reading.
        /// </summary>
        bool isStartedCurrentMeasureTimer = false;

        /// <summary>
        /// Settling wait in seconds before voltage readings are averaged, taken from
        /// CalculateDuration.
        /// </summary>
        long duration = 0;
        /// <summary>
        /// Start of the relaxation period, in DateTime ticks.
        /// </summary>
        long startTicks = 0;
        /// <summary>
        /// Base of the settling wait. It is reset at each step start, at each SOC index change in
        /// continuous mode, and between the two passes of item 0.
        /// </summary>
        long startNewIndexOfSocTicks = 0;
        /// <summary>
        /// current_check_count divides the current sum and voltage_check_count counts the ten
        /// readings of an average, so both feed the results.
        /// </summary>
        long current_check_count = 0;  // for debug
        long voltage_check_count = 0;  // for debug
        /// <summary>
        /// Counts completed averages within a step of item 0: 0 during the low-current pass, 1
        /// during the high-current pass. It returns to 0 once the step's readings are complete.
        /// </summary>
        long come_in_count = 0;   // for debug
        /// <summary>
        /// Open-circuit voltage the next item is expected to reach, set in relaxTimer_Elapsed: the
        /// first OCV entry before a charge item, the last entry before a discharge item.
        /// </summary>
        public double NextItemTargetVoltage { get; set; }
        /// <summary>
        /// Zero-based run number set by the caller. Run n writes log names ending in n+1, and it is
        /// the final pass when profilingCount equals ProfilingCount + 1.
        /// </summary>
        public UInt16 ProfilingCount { get; set; }

        // UtilityLog
        UtilityLog logWriter = null;

        #region EVENT

        /// <summary>
        /// Only a state is passed. For SET_VALUE, the matching value (psyVoltage, eloadCurrent,
        /// measuredVoltage or measuredCurrent) is stored in BProfilerData just before the event is
        /// raised.
        /// </summary>
        public delegate void CalculatePsyState(INSTRUMENT_STATE state);
        public delegate void CalculateEloadState(INSTRUMENT_STATE state);
        public delegate void CalculateVoltmetreState(INSTRUMENT_STATE state);
        public delegate void CalculateCurrmetreState(INSTRUMENT_STATE state);

        /// <summary>
        /// Reports progress. RUNNING is raised at each step start and DONE_DIFFERENCE when the
        /// source is switched off for relaxation. DONE_PROFILING or DONE_WHOLE is raised when the
        /// last item ends.
        /// </summary>
        public delegate void CalculateDifferenceState(CALCULATE_STATE state);
        //
        public event CalculatePsyState PsyState;
        /// <summary>
        /// Most of these events are raised inside System.Timers callbacks that have no
        /// SynchronizingObject, so handlers run on pool threads rather than the UI thread.
        /// </summary>
        public event CalculateEloadState EloadState;
        public event CalculateVoltmetreState VoltmetreState;
        public event CalculateCurrmetreState CurrmetreState;

        public event CalculateDifferenceState CalculateState;

        #endregion EVENT
        #region FUNCTION

        /// <summary>
        /// Wires the four timers to their handlers without starting them and sizes _sub_tCurrent to
        /// NUM_SIZE_SOC. The given data must already hold the instruments, settings and work
        /// directory, because all of them are read here.
        /// </summary>
        public BProfilerCalculateVoltageDiff(BProfilerData data)
        {
            this.bProfileData = data;
            this.sourcemeter = this.bProfileData.sourcemeter;
            this.voltmeter = this.bProfileData.voltmeter;
            this.currentmeter = this.bProfileData.currentmeter;

            // Zero or a negative resistance leaves current readings unscaled.
            this.useShunt = this.bProfileData.formSettingData.shuntResistorValue > 0;
            this.batteryCapacity = this.bProfileData.formSettingData.batteryCapacity * 3600;       // Convert to mAsec

            this.currentMutex = new Mutex();
            this.voltageMutex = new Mutex();

            // Measure Current
            this.measureCurrTimer = new Timer();
            this.measureCurrTimer.Interval = 150;             // 150 msec
            this.measureCurrTimer.Elapsed += new ElapsedEventHandler(this.measureCurrTimer_Elapsed);

            // Measure voltage
            this.measureVoltTimer = new Timer();
            this.measureVoltTimer.Interval = 1000;            // 1 sec
            this.measureVoltTimer.Elapsed += new ElapsedEventHandler(this.measureVoltTimer_Elapsed);

            // for calculate
            this.calculateTimer = new Timer();
            this.calculateTimer.Interval = 1000;              // 1 sec
            this.calculateTimer.Elapsed += new ElapsedEventHandler(this.calculateTimer_Elapsed);

            this.relaxTimer = new Timer();
            this.relaxTimer.Interval = 1000;                  // 1 sec
            this.relaxTimer.Elapsed += new ElapsedEventHandler(this.relaxTimer_Elapsed);

            this.logWriter = new UtilityLog(bProfileData.UtilWorkDirectory.WorkDirectory);

            this.calculateItems = new CALCULATE_ITEM[MAX_NUMS_ITEM];

            if (null != this.CalculateState)
            {
                this.CalculateState(CALCULATE_STATE.IDLE);
            }

            this._sub_tCurrent = new double[this.bProfileData.NUM_SIZE_SOC];
        }

        /// <param name="current">unit is mA</param>
        public bool AddItem(bool charge, double current, double time)
        {
            // Items fill slots in call order. The eleventh and later calls log an error and return
            // false without changing the list.
            if (this.numCalculateItems < MAX_NUMS_ITEM)
            {
                DConsole.WriteLine(DebugLevel.FLOW, string.Format("charge({0}), current({1}), time({2}), num({3})", charge, current, time, this.numCalculateItems));
                if (charge)
                {
                    this.calculateItems[numCalculateItems].type = GENERATE_TYPE.GTYPE_CHARGE;                    
                }
                else
                {
                    this.calculateItems[numCalculateItems].type = GENERATE_TYPE.GTYPE_DISCHARGE;
                }

                this.calculateItems[numCalculateItems].current = current;
                this.calculateItems[numCalculateItems].relaxTime = time;
                ++this.numCalculateItems;

                return true;
            }

            DConsole.WriteLine(DebugLevel.ERROR, "Exceeded a max item number");
            return false;
        }

        /// <summary>
        /// Empties the item list, rewinds both indexes and zeroes the three per-SOC voltage arrays.
        /// SOCLUT_OCV and the old item contents are left as they are, so AddItem must be called
        /// again before StartCalculate.
        /// </summary>
        public void InitializeBProfilerCalculator()
        {
            this.numCalculateItems = 0;
            this.idxCalculateItem = 0;
            this.idxSOC = 0;

            for (int i = 0; i < this.bProfileData.NUM_SIZE_SOC; ++i)
            {
                this.bProfileData.dischgHighIbatVolt[i] = 0.0;                
                this.bProfileData.dischgLowIbatVolt[i] = 0.0;                
   
                this.bProfileData.chargeIbatVolt[i] = 0.0;
            }            
        }

        #region INTERFACE

        /// <summary>
        /// Begins the item at idxCalculateItem. It clears the per-step charge slots, opens the log
        /// and result files, configures both meters, reads the reference voltage, then hands over
        /// to _StartCalculate. relaxTimer_Elapsed calls it again for each later item, so it runs
        /// once per item.
        /// </summary>
        public void StartCalculate()
        {
            this.is_done_last_item = false;

            for (int i = 0; i < this.bProfileData.NUM_SIZE_SOC; ++i )
            {
                this._sub_tCurrent[i] = 0.0;
            }

            DConsole.WriteLine(DebugLevel.DATA, string.Format("Type({0}), Num of Items({1}), Item index({2})", this.calculateItems[this.idxCalculateItem].type,
                this.numCalculateItems, this.idxCalculateItem));

            string diffLogFile = _GetDiffLogFileName();
            string averageFileName = _GetAverageFilename();

            this.logWriter.CreateStreamWriterForBProfiler(averageFileName, false, diffLogFile,
                false);
            this.logWriter.WriteHeaderInformationForLogFile();
            {
                // Gets true for every item after the first.
                this.logWriter.WriteHeaderInformationForResultFile(0 != this.idxCalculateItem);
            }

            // The voltmeter is reset and set to a 10 range, 0.001 resolution and 0.2 integration
            // time before the reference read. Each item therefore starts from the same meter
            // setup.
            this.voltmeter.Reset();
            this.voltmeter.SetConfigureVoltDCRangeAndResolution(10, 0.001);
            this.voltmeter.SetMeasurementVoltDCRange(10);
            this.voltmeter.SetMeasurementVoltDCIntegrationTime(0.2);

            // The source is still off here, whether at the first item or after relaxation, so this
            // is the battery voltage with no current flowing.
            this._ref_voltage = this._readVoltmetreValue();

            this.currentmeter.Reset();

            this.currentmeter.SetConfigureDCRangeAndResolution(this.useShunt, 0.1, 0.0000001);
            this.currentmeter.SetMeasurementDCIntegrationTime(this.useShunt, 10);
            this.currentmeter.SetTriggerConfiguration("OFF", 0, 1);

            // The currentmeter must be configured before this call, because _StartCalculate calls
            // its InitiateMeasurement.
            this._StartCalculate();
        }

        /// <summary>
        /// Halts all four timers without touching the instruments or log files. Clearing the guard
        /// flag makes a current tick already in flight return early.
        /// </summary>
        public void StopTimers()
        {
            if (null != this.measureCurrTimer)
            {
                this.measureCurrTimer.Stop();
                this.isStartedCurrentMeasureTimer = false;
            }

            if (null != this.measureVoltTimer)
            {
                this.measureVoltTimer.Stop();
            }

            if (null != this.calculateTimer)
            {
                this.calculateTimer.Stop();
            }

            if (null != this.relaxTimer)
            {
                this.relaxTimer.Stop();
            }
        }

        /// <summary>
        /// Final teardown. It detaches and disposes the timers, switches the sourcemeter's output
        /// and input off, resets all three meters, raises the meter events and closes the log
        /// writers.
        /// </summary>
        public void Deinitialize()
        {
            if (null != this.measureCurrTimer)
            {
                // A new delegate instance still removes the subscription, because delegates
                // compare equal by target and method.
                this.measureCurrTimer.Elapsed -= new ElapsedEventHandler(this.measureCurrTimer_Elapsed);
                this.measureCurrTimer.Dispose();
            }

            if (null != this.measureVoltTimer)
            {
                this.measureVoltTimer.Elapsed -= new ElapsedEventHandler(this.measureVoltTimer_Elapsed);
                this.measureVoltTimer.Dispose();
            } 

            if (null != this.calculateTimer)
            {
                this.calculateTimer.Elapsed -= new ElapsedEventHandler(this.calculateTimer_Elapsed);
                this.calculateTimer.Dispose();
            }

            if (null != this.relaxTimer)
            {
                this.relaxTimer.Elapsed -= new ElapsedEventHandler(this.relaxTimer_Elapsed);
                this.relaxTimer.Dispose();                    
            }

            this.sourcemeter.OutputDisable();
            this.sourcemeter.InputDisable();
            this.sourcemeter.Reset();
            this.voltmeter.Reset();
            if (null != this.VoltmetreState)
            {
                this.VoltmetreState(INSTRUMENT_STATE.DISABLE_OUTPUT);
            }
            this.currentmeter.Reset();
            if (null != this.CurrmetreState)
            {
                this.CurrmetreState(INSTRUMENT_STATE.DISABLE_OUTPUT);
            }

            // LOG, average writer
            if (null != this.logWriter)
            {
                this.logWriter.CloseWriterForBProfiler();                    
            }
        }

        #endregion INTERFACE
        #region PRIVATE

        /// <summary>
        /// Every 150 ms while a step is active, adds one current reading and converts the running
        /// average into charge moved since _startDateTime: average times elapsed milliseconds.
        /// Example: readings of 100, 102 and 98 average 100, which gives 45,000 at 450 ms. NaN
        /// readings are skipped before counting, so the average uses only good samples.
        /// </summary>
        void measureCurrTimer_Elapsed(object sender, ElapsedEventArgs e)
        {  
            double sum = 0.0;

            // Checked first because a tick can still arrive after StopMeasureCurrTimer has stopped
            // the timer.
            if (false == this.isStartedCurrentMeasureTimer)
            {
                DConsole.WriteLine(DebugLevel.FLOW, "The isStartedCurrentMeasureTimer is FALSE.");
                return;
            }
           
            this._current = this._readCurrmetreValue();
            // Equals is used because NaN == NaN is false, while double.Equals treats two NaNs as
            // equal.
            if (this._current.Equals(double.NaN))
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Current Read result : double.NaN");                
                return;
            }

            TimeSpan span = DateTime.Now - this._startDateTime;
            double msec = span.TotalMilliseconds;

            ++this.current_check_count;

            this._sum_current += this._current;
            this._avg_current = this._sum_current / this.current_check_count;
            // Item 0 restarts _startDateTime at every step. Summing slots 0..idxSOC therefore
            // gives the charge since the item began. Example: earlier slots of -500 and -480 plus
            // a running -120 at idxSOC 2 give -1,100.
            if (0 == this.idxCalculateItem)
            {
                // discharge                
                this._sub_tCurrent[this.idxSOC] = this._avg_current * msec;
                for (int i = 0; i <= this.idxSOC; ++i)
                {
                    sum += this._sub_tCurrent[i];
                }
                this._total_current = sum;
            }
            else
            {
                // charge
                // This is mA·ms, while batteryCapacity is mA·s, so the charge SOC is scaled 1000
                // times the discharge scale.
                this._total_current = this._avg_current * msec;
            }
        }

        /// <summary>
        /// Every second, reads and logs the voltage. Once duration seconds have passed since
        /// startNewIndexOfSocTicks and startedNewIndex is set, it sums readings, and every tenth
        /// reading forms an average stored into the per-SOC arrays. It keeps running during
        /// relaxation, so _measuredVoltage is fresh when relaxTimer_Elapsed stores the OCV.
        /// </summary>
        void measureVoltTimer_Elapsed(object sender, ElapsedEventArgs e)
        {          
            this._measuredVoltage = this._readVoltmetreValue();

            // Whole seconds since the step (or the high-current pass) started.
            long s = (DateTime.Now.Ticks - this.startNewIndexOfSocTicks) / TimeSpan.TicksPerSecond;
            
            // Logged on every tick, including settling and relaxation, so the log holds the whole
            // voltage curve.
            this.logWriter.WriteLogVoltDiff(DateTime.Now, estimatedSOC, measuredCapacity, _ref_voltage, _measuredVoltage, _current);

            // Example: with duration 2460, the average is built from the readings at about seconds
            // 2460 to 2469 of the wait.
            if (s >= this.duration && this.startedNewIndex)
            {
                this._sum_voltage += this._measuredVoltage;
                ++this.voltage_check_count;
                DConsole.WriteLine(DebugLevel.DATA, string.Format("count({0}), ref_voltage({1}), read_voltage({2}), sum_voltage({3})",
                    this.voltage_check_count, this._ref_voltage, this._measuredVoltage, this._sum_voltage));
                if (10 == this.voltage_check_count)
                {
                    this._avg_voltage = this._sum_voltage / this.voltage_check_count;
                    // diff is only written to the console; the arrays receive the average itself.
                    double diff = this._ref_voltage - this._avg_voltage;

                    // For item 0, the first average is taken at the step current and the second
                    // after switching to the high discharge current. Only item index 1 writes
                    // chargeIbatVolt; any later item stores nothing here.
                    if (0 == this.come_in_count && 0 == this.idxCalculateItem)
                    {
                        this.bProfileData.dischgLowIbatVolt[this.idxSOC] = this._avg_voltage;
                    }
                    else if (1 == this.come_in_count && 0 == this.idxCalculateItem)
                    {
                        this.bProfileData.dischgHighIbatVolt[this.idxSOC] = this._avg_voltage;
                    }
                    else if (1 == this.idxCalculateItem)
                    {
                        this.bProfileData.chargeIbatVolt[this.idxSOC] = this._avg_voltage;
                    }

                    DConsole.WriteLine(DebugLevel.DATA, string.Format("Item index({0}), SOC index({1}), Diff voltage({2})",
                        this.idxCalculateItem, this.idxSOC, diff));

                    this._sum_voltage = 0.0;
                    this._avg_voltage = 0.0;
                    this.voltage_check_count = 0;
                    // Incremented before the branch below, so 1 means the low-current pass just
                    // finished and 2 means the high-current pass did.
                    ++this.come_in_count;

                    {
                        if (0 == this.idxCalculateItem)
                        {
                            if (1 == this.come_in_count)
                            {
                                // Restarting the clock gives the high current, set further down,
                                // the same settling time before the second average.
                                this.startNewIndexOfSocTicks = DateTime.Now.Ticks;
                            }
                            else if (2 == this.come_in_count)
                            {
                                // Writes the SOC and both averages scaled by 1000, then closes the
                                // gate so no further averages are taken in this step.
                                this.logWriter.WriteAvgVoltDiff(this.bProfileData.SOC_I100[this.idxSOC],
                                    this.bProfileData.dischgHighIbatVolt[this.idxSOC] * 1000,
                                    this.bProfileData.dischgLowIbatVolt[this.idxSOC] * 1000);
                                this.startedNewIndex = false;
                                this.come_in_count = 0;
                                // if allocated item is the last, the variable named "is_done_last_item" is got TRUE.
                                if (this.idxSOC == this.bProfileData.IDX_LAST)
                                {
                                    // the last index
                                    this.is_done_last_item = true;
                                }
                            }
                        }
                        else
                        {
                            // Later items take one average per SOC index, logged against SOC_100,
                            // and then close the gate.
                            this.logWriter.WriteAvgVoltDiff(this.bProfileData.SOC_100[this.idxSOC],
                                    this.bProfileData.chargeIbatVolt[this.idxSOC] * 1000);
                            this.startedNewIndex = false;
                            this.come_in_count = 0;
                            // if allocated item is the last, the variable named "is_done_last_item" is got TRUE.
                            if (this.idxSOC == this.bProfileData.IDX_LAST)
                            {
                                // the last index
                                this.is_done_last_item = true;
                            }
                        }
                    }    

                    // Charge items change nothing more. Every discharge average, including a
                    // step's last one, is followed by switching the load to dischgHighCurrent.
                    if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
                    {
                        return;
                    }
                    else if (GENERATE_TYPE.GTYPE_DISCHARGE == this.calculateItems[this.idxCalculateItem].type)
                    {
                        double changeCurrent = this.bProfileData.formSettingData.dischgHighCurrent;
                        // Negated to match the sign used with SourceCurrent in _StartCalculate,
                        // while the positive value is stored for the event.
                        this.eloadChangeOutputCurrent(-changeCurrent);

                        if (null != this.EloadState)
                        {
                            this.bProfileData.eloadCurrent = changeCurrent;
                            this.EloadState(INSTRUMENT_STATE.SET_VALUE);
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Every second, turns _total_current into an SOC estimate and a capacity, publishes both,
        /// and decides whether the current step is over. A charge item ends at or above the next
        /// SOC_100 entry and a discharge item at or below the next SOC_I100 entry. The final step
        /// of item 0 or 1 also ends once is_done_last_item is set.
        /// </summary>
        void calculateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Check current first
            if (0.0 == this._total_current)
            {                
                // No reading since ResetData yet, so the previous estimate stays in place.
                return;
            }

            double tempCapacity;

            if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
            {
                tempCapacity = this._total_current;
            }
            else
            {
                // Discharge adds the signed total to full capacity, so negative readings lower the
                // SOC from 100 percent; charge counts up from zero.
                tempCapacity = this.batteryCapacity + this._total_current;                
            }

            // Example: 2000 mAh gives batteryCapacity 7,200,000. A total of -720,000 leaves
            // 6,480,000, so the SOC is 90 and measuredCapacity is 1800.
            this.estimatedSOC = tempCapacity * 100 / this.batteryCapacity;

            this.bProfileData.measuredSOC = this.estimatedSOC;

            this.measuredCapacity = tempCapacity / 3600;   // unit is [ mAh ]
            this.bProfileData.measuredBatteryCapacity = this.measuredCapacity;

            // Thresholds are read at idxSOC + 1, the boundary where the current step ends.
            if ((GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type &&
                    this.estimatedSOC >= this.bProfileData.SOC_100[this.idxSOC + 1]) ||
                (GENERATE_TYPE.GTYPE_DISCHARGE == this.calculateItems[this.idxCalculateItem].type &&
                    this.estimatedSOC <= this.bProfileData.SOC_I100[this.idxSOC + 1]) ||
                (GENERATE_TYPE.GTYPE_DISCHARGE == this.calculateItems[this.idxCalculateItem].type &&
                    this.idxSOC == this.bProfileData.IDX_LAST &&
                    0 == this.idxCalculateItem &&
                    true == this.is_done_last_item) ||
                (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type &&
                    this.idxSOC == this.bProfileData.IDX_LAST &&
                    1 == this.idxCalculateItem &&
                    true == this.is_done_last_item)
                    )
            {
                // At the last SOC index, the step ends with the source off and relaxation.
                // relaxTimer_Elapsed then moves to the next item.
                if (this.bProfileData.IDX_LAST == this.idxSOC &&
                    this.idxCalculateItem < this.numCalculateItems)
                {
                    this.StopMeasureCurrTimer();                    
                    this.calculateTimer.Stop();
                    if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
                    {                        
                        this.sourcemeter.OutputDisable();
                        if (null != this.PsyState)
                        {
                            this.PsyState(INSTRUMENT_STATE.DISABLE_OUTPUT);
                        }
                    }
                    else
                    {                        
                        this.sourcemeter.InputDisable();
                        if (null != this.EloadState)
                        {
                            this.EloadState(INSTRUMENT_STATE.DISABLE_OUTPUT);
                        }
                    }
                    this.startTicks = DateTime.Now.Ticks;
                    this.relaxTimer.Start();
                    // Event
                    if (null != this.CalculateState)
                    {
                        this.CalculateState(CALCULATE_STATE.DONE_DIFFERENCE);
                    }
                }
                else if (this.bProfileData.IDX_LAST > this.idxSOC &&
                    this.idxCalculateItem < this.numCalculateItems)
                {
                    // Item 0 pauses to relax at every SOC boundary, so a rested voltage is stored
                    // for each step.
                    if (0 == this.idxCalculateItem)
                    {
                        this.StopMeasureCurrTimer();                        
                        this.calculateTimer.Stop();
                        if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
                        {  
                            this.sourcemeter.OutputDisable();
                            if (null != this.PsyState)
                            {
                                this.PsyState(INSTRUMENT_STATE.DISABLE_OUTPUT);
                            }
                        }
                        else
                        {                            
                            this.sourcemeter.InputDisable();
                            if (null != this.EloadState)
                            {
                                this.EloadState(INSTRUMENT_STATE.DISABLE_OUTPUT);
                            }
                        }
                        this.startTicks = DateTime.Now.Ticks;
                        this.relaxTimer.Start();
                        // Event
                        if (null != this.CalculateState)
                        {
                            this.CalculateState(CALCULATE_STATE.DONE_DIFFERENCE);
                        }
                    }
                    else
                    {
                        // Later items run continuously: only idxSOC advances, the wait clock
                        // restarts and averaging reopens. The current integration carries on,
                        // because ResetData is not called.
                        double current = this.calculateItems[this.idxCalculateItem].current;
                        this.startNewIndexOfSocTicks = DateTime.Now.Ticks;
                        this.startedNewIndex = true;
                        ++this.idxSOC;
                        if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
                        {
                            DConsole.WriteLine(DebugLevel.FLOW, "idxCalculateItem == 1, "
                                + "calculateItems[idxCalculateItem].type == GENERATE_TYPE.GTYPE_CHARGE ");
                        }
                        else if (GENERATE_TYPE.GTYPE_DISCHARGE == this.calculateItems[this.idxCalculateItem].type)
                        {
                            DConsole.WriteLine(DebugLevel.WARNING, "### WARNING !!!!!!!!!!!!!! ");
                            // Puts the load back to this item's current after the voltage timer
                            // switched it to the high current.
                            this.eloadChangeOutputCurrent(-current);
                            if (null != this.EloadState)
                            {
                                this.bProfileData.eloadCurrent = current;
                                this.EloadState(INSTRUMENT_STATE.SET_VALUE);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every second, checks how long the source has been off. After the relax time, it stores
        /// the rested voltage for item 0, then starts the next SOC step, starts the next item, or
        /// finishes the run.
        /// </summary>
        void relaxTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            long tickDiff = DateTime.Now.Ticks - this.startTicks;

            // Whole seconds; diffSec/60 below turns them into whole minutes, compared against
            // relaxationTime (or a fixed 5 for later items).
            long diffSec = tickDiff / TimeSpan.TicksPerSecond;

            int timeForRelax = 0;
            if (0 == this.idxCalculateItem)
            {
                timeForRelax = this.bProfileData.formSettingData.relaxationTime;
            }
            else
            {
                timeForRelax = 5;
            }

            // Whole minutes by integer division: 299 seconds gives 4 and does not meet a 5-minute
            // relax, while 300 seconds gives 5 and does.
            if (diffSec/60 >= timeForRelax)
            {
                this.relaxTimer.Stop();
                // The latest voltage timer reading becomes this step's OCV. At the last index it
                // is also the zero-percent reference, pairing with the hundred-percent one set in
                // _StartCalculate.
                if (0 == this.idxCalculateItem && this.idxSOC <= this.bProfileData.IDX_LAST)
                {
                    // For gettting difference voltage
                    this.bProfileData.SOCLUT_OCV[this.idxSOC] = this._measuredVoltage;

                    if (this.idxSOC == this.bProfileData.IDX_LAST)
                    {
                        this.bProfileData.formSettingData.refVoltageZeroPercent = this._measuredVoltage;
                    }
                }
                DConsole.WriteLine(DebugLevel.DATA, "relaxTimer_Elapsed. idxSOC(" + this.idxSOC + "), idxCalculateItem(" +
                    this.idxCalculateItem + ")");
                if (this.bProfileData.IDX_LAST == this.idxSOC &&
                    this.idxCalculateItem < this.numCalculateItems)
                {
                    // The item advances before its type is read, so NextItemTargetVoltage follows
                    // the new item.
                    ++this.idxCalculateItem;
                    this.idxSOC = 0;

                    if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
                    {
                        this.NextItemTargetVoltage = this.bProfileData.SOCLUT_OCV[0];
                    }
                    else
                    {
                        this.NextItemTargetVoltage = this.bProfileData.SOCLUT_OCV[this.bProfileData.IDX_LAST];
                    }


                    // Another item restarts through StartCalculate, which reconfigures the meters
                    // and reads a new reference; otherwise the run ends.
                    if (this.idxCalculateItem < this.numCalculateItems)
                    {                        
                        this.StartCalculate();
                    }
                    else
                    {
                        //All items are done
                        this.measureVoltTimer.Stop();
                        if (null != this.VoltmetreState)
                        {
                            this.VoltmetreState(INSTRUMENT_STATE.DISABLE_OUTPUT);
                        }
                        if (null != this.CurrmetreState)
                        {
                            this.CurrmetreState(INSTRUMENT_STATE.DISABLE_OUTPUT);
                        }
                        DConsole.WriteLine(DebugLevel.DATA, string.Format("bProfileData.formSettingData.profilingCount({0}), this.ProfilingCount({1})",
                            this.bProfileData.formSettingData.profilingCount, this.ProfilingCount));
                        this.bProfileData.isExistBProfileData = true;
                        // Saves the settings, including the OCV references updated during the run,
                        // as .program.xml in the work directory.
                        this.bProfileData.SerializeObject<BProfilerFormSettingData>(
                            this.bProfileData.formSettingData,
                            this.bProfileData.UtilWorkDirectory.WorkDirectory + @"\" + @".program.xml");

                        // The run is complete on the last profiling pass or for a non-rechargeable
                        // battery, and only then are all writers closed. Otherwise only the second
                        // stream closes, and DONE_PROFILING leaves room for another pass.
                        if (this.bProfileData.formSettingData.profilingCount == (this.ProfilingCount + 1)
                            || false == this.bProfileData.formSettingData.isRechargableBattery)
                        {
                            this.logWriter.CloseWriterForBProfiler();
                            if (null != this.CalculateState)
                            {
                                this.CalculateState(CALCULATE_STATE.DONE_WHOLE);
                            }
                        }
                        else
                        {
                            this.logWriter.CloseStreamWriter2();
                            if (null != this.CalculateState)
                            {
                                this.CalculateState(CALCULATE_STATE.DONE_PROFILING);
                            }
                        }                        
                    }                    
                }
                else if (this.bProfileData.IDX_LAST > this.idxSOC &&
                    0 == this.idxCalculateItem)
                {                    
                    // Within item 0, the next step restarts through _StartCalculate. This keeps
                    // the meter setup, reference voltage and _sub_tCurrent slots.
                    ++this.idxSOC;
                    this._StartCalculate();
                }
            }
        }

        /// <summary>
        /// Clears the current and voltage accumulators and counts at each step start.
        /// _sub_tCurrent, _current and the SOC estimates survive.
        /// </summary>
        private void ResetData()
        {
            DConsole.WriteLine(DebugLevel.DATA, "Reset DATA");

            this._sum_current = 0.0;
            this._avg_current = 0.0;
            this._total_current = 0.0;
            this._avg_voltage = 0.0;
            this._sum_voltage = 0.0;

            this.current_check_count = 0;
            this.voltage_check_count = 0;
        }

        /// <summary>
        /// Sets the sourcemeter's current level to the value as given. The log line shows
        /// psyOutputVoltage as compliance, although it is not passed on.
        /// </summary>
        void psyChangeOutputCurrent(double current)
        {
            DConsole.WriteLine(DebugLevel.DATA, string.Format("current({0}), vcompliance({1})", 
                current, this.bProfileData.formSettingData.psyOutputVoltage));
            this.sourcemeter.ChangeCurrentLevelOnISourceState(current);
        }

        /// <summary>
        /// Same call as psyChangeOutputCurrent, so discharge callers must pass a negative current.
        /// </summary>
        void eloadChangeOutputCurrent(double current)
        {
            DConsole.WriteLine(DebugLevel.DATA, string.Format("current({0}), vcompliance({1})",
                current, this.bProfileData.formSettingData.psyOutputVoltage));
            this.sourcemeter.ChangeCurrentLevelOnISourceState(current);
        }

        /// <summary>
        /// Clears the guard before stopping the timer, so a tick already dispatched returns early
        /// and _readCurrmetreValue gives 0.0 without querying the meter.
        /// </summary>
        void StopMeasureCurrTimer()
        {            
            this.isStartedCurrentMeasureTimer = false;            
            this.measureCurrTimer.Stop();
            if (null != this.CurrmetreState)
            {
                this.CurrmetreState(INSTRUMENT_STATE.DISABLE_OUTPUT);                
            }
        }

        /// <summary>
        /// Returns 0.0 when stopped or when there is no meter, and NaN when the meter holds no
        /// stored reading. Otherwise it returns the reading, divided by the shunt resistance in
        /// shunt mode. A non-NaN value is stored in measuredCurrent and announced.
        /// </summary>
        double _readCurrmetreValue()
        {
            if (null == this.currentmeter ||
                false == this.isStartedCurrentMeasureTimer)
            {
                return 0.0;
            }

            this.currentMutex.WaitOne();

            double currentValue;
            UInt16 numOfReadings = this.currentmeter.QueryNumberOfStoredReading();            

            if (0 == numOfReadings)
            {
                // Released before the early return, because the mutex is owned by this thread and
                // an unreleased one would leave later reads waiting.
                this.currentMutex.ReleaseMutex();
                return Double.NaN;
            }

            currentValue = this.currentmeter.MeasureCurrent();

            this.currentMutex.ReleaseMutex();

            // A NaN from the meter is logged and returned unchanged, and measureCurrTimer_Elapsed
            // skips it.
            if (!currentValue.Equals(Double.NaN))
            {
                if (true == this.useShunt)
                {
                    currentValue = currentValue / this.bProfileData.formSettingData.shuntResistorValue;
                }

                this.bProfileData.measuredCurrent = currentValue;
                if (null != this.CurrmetreState)
                {
                    this.CurrmetreState(INSTRUMENT_STATE.SET_VALUE);
                }
            }
            else
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Error! During current(Shunt resistor) measurement. value:" + currentValue);
            }

            return currentValue;
        }

        /// <summary>
        /// Returns 0.0 if there is no voltmeter. A reading of exactly 0.0 raises VoltmetreState
        /// ERROR but is still returned, so callers store and log it.
        /// </summary>
        double _readVoltmetreValue()
        {
            double voltageValue = 0.0;

            if (null == this.voltmeter)
            {
                return 0.0;
            }

            this.voltageMutex.WaitOne();

            voltageValue = this.voltmeter.MeasureVoltage(1);

            this.voltageMutex.ReleaseMutex();

            if (0.0 != voltageValue)
            {
                this.bProfileData.measuredVoltage = voltageValue;
                if (null != this.VoltmetreState)
                {
                    this.VoltmetreState(INSTRUMENT_STATE.SET_VALUE);
                }
            }
            else
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Error! During voltage measurement. value:" + voltageValue);
                if (null != this.VoltmetreState)
                {
                    this.VoltmetreState(INSTRUMENT_STATE.ERROR);
                }
            }

            return voltageValue;
        }

        /// <summary>
        /// Starts one step. It announces RUNNING, resets the accumulators, records the 100 percent
        /// reference on the very first step, switches the sourcemeter on as supply or load, starts
        /// the current measurement and starts the three measuring timers.
        /// </summary>
        private void _StartCalculate()
        {
            if (null != this.CalculateState)
            {
                this.CalculateState(CALCULATE_STATE.RUNNING);
            }

            double current = this.calculateItems[this.idxCalculateItem].current;
            double voltage = this.bProfileData.formSettingData.psyOutputVoltage;

            DConsole.WriteLine(DebugLevel.DATA, string.Format("current({0}), voltage({1})", current, voltage));
            this.ResetData();

            // Only the first step of the first item records _ref_voltage as the 100 percent OCV.
            if (0 == this.idxCalculateItem && 0 == this.idxSOC)
            {
                this.bProfileData.SOCLUT_OCV[this.idxSOC] = this._ref_voltage;
                this.bProfileData.formSettingData.refVoltageHundredPercent = this._ref_voltage;
            }

            if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
            {
                // ResetData has just zeroed _total_current, so a charge item starts at 0 percent
                // and a discharge item at 100 percent.
                if (0 == this.idxSOC)
                {
                    this.estimatedSOC = this._total_current * 100 / this.batteryCapacity;
                }

                this.sourcemeter.Reset();
                this.sourcemeter.SourceVoltage(voltage, current);
                this.sourcemeter.OutputEnable();

                if (null != this.PsyState)
                {
                    this.bProfileData.psyVoltage = voltage;
                    this.bProfileData.psyCurrent = current;
                    this.PsyState(INSTRUMENT_STATE.SET_VALUE);
                }
            }
            else
            {
                if (0 == this.idxSOC)
                {
                    this.estimatedSOC = (this.batteryCapacity + this._total_current) * 100 / batteryCapacity;
                }
                
                this.sourcemeter.Reset();
                // Discharge sources the negated item current, with psyOutputVoltage as the second
                // argument, and enables the input.
                this.sourcemeter.SourceCurrent(-current, voltage);                
                this.sourcemeter.InputEnable();

                if (null != this.EloadState)
                {
                    this.bProfileData.eloadCurrent = current;
                    this.EloadState(INSTRUMENT_STATE.SET_VALUE);
                }
            }

            this.currentmeter.InitiateMeasurement();

            // Recomputed for every step from the rated capacity in mAh.
            this.duration = this.CalculateDuration(this.idxCalculateItem, this.bProfileData.formSettingData.batteryCapacity);
            
            this._startDateTime = DateTime.Now;
            
            DConsole.WriteLine(DebugLevel.DATA, "Duration(" + this.duration + ")");

            // Settling starts now, and no averages are taken until duration seconds later.
            this.startNewIndexOfSocTicks = DateTime.Now.Ticks;
            this.startedNewIndex = true;

            this.calculateTimer.Start();
            this.measureVoltTimer.Start();

            // Set just before the start so the first tick reads instead of returning early.
            this.isStartedCurrentMeasureTimer = true;               
            this.measureCurrTimer.Start();
        }

        /// <summary>
        /// Settling wait in seconds. Item 0 waits one minute per whole 50 mAh plus one minute,
        /// using integer division, and later items wait 30 seconds. Example: 2000 mAh gives (40 +
        /// 1) × 60 = 2460; 120 mAh gives (2 + 1) × 60 = 180.
        /// </summary>
        private long CalculateDuration(int index, int capacity)
        {
            long duration = 0;
            if (0 == index)
            {
                duration = (((capacity / 50) + 1 ) * 60);
            }
            else
            {
                duration = 30;
            }

            DConsole.WriteLine(DebugLevel.DATA, "Calculated duration : " + duration);

            return duration;
        }

        private String _GetAverageFilename()
        {
            // Joins the work directory and the result file name directly, without adding a
            // separator.
            string averageFilename = this.bProfileData.UtilWorkDirectory.WorkDirectory + this.bProfileData.UtilWorkDirectory.profileConfAndResultInfoFile;

            DConsole.WriteLine(DebugLevel.DATA, "Average filename: " + averageFilename);

            return averageFilename;
        }

        /// <summary>
        /// Example: discharge with dischgHighCurrent 1000 on ProfilingCount 0 gives
        /// log_discharge_1000mA_1.txt in the work directory. Charge items use chgHighCurrent rather
        /// than the item current.
        /// </summary>
        private String _GetDiffLogFileName()
        {
            string logFileName = string.Empty;
            string typeOp = this._GetTypeOfOperation();
            if (typeOp.Equals("charge"))
            {
                double highCurrent = this.bProfileData.formSettingData.chgHighCurrent;
                logFileName = highCurrent.ToString();
            }
            else
            {
                logFileName = this.bProfileData.formSettingData.dischgHighCurrent.ToString();
            }

            logFileName = string.Format("log_{0}_{1}mA_{2}.txt", typeOp, logFileName, this.ProfilingCount + 1);
            logFileName = this.bProfileData.UtilWorkDirectory.WorkDirectory + @"\" + logFileName;

            DConsole.WriteLine(DebugLevel.DATA, "Log filename: " + logFileName);

            return logFileName;
        }

        private string _GetOcvFileName()
        {
            string ocvFileName = String.Empty;

            string typeOp = this._GetTypeOfOperation();

            // Uses the current item's own current, so a 500 mA charge item gives
            // ocv_charge_500mA.txt.
            ocvFileName = string.Format("ocv_{0}_{1}mA.txt", typeOp, this.calculateItems[this.idxCalculateItem].current);
            ocvFileName = this.bProfileData.UtilWorkDirectory.WorkDirectory + @"\" + ocvFileName;

            DConsole.WriteLine(DebugLevel.DATA, "OCV filename: " + ocvFileName);

            return ocvFileName;
        }

        /// <summary>
        /// Any item not marked as charge maps to "discharge", and the file-name builders use this
        /// word directly.
        /// </summary>
        private string _GetTypeOfOperation()
        {
            string stringType = String.Empty;

            if (GENERATE_TYPE.GTYPE_CHARGE == this.calculateItems[this.idxCalculateItem].type)
            {
                stringType = "charge";
            }
            else
            {
                stringType = "discharge";
            }

            return stringType;
        }

        #endregion PRIVATE

        #endregion FUNCTION
    }
}
