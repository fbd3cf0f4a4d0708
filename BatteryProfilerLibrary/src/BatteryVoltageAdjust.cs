/*
 * Drives a battery to a target voltage by charging or discharging it through a sourcemeter and
 * checking it with a separate voltmeter on one-second timer ticks. StartAdjust takes a first
 * reading and derives the current and the constant-current or constant-voltage mode from the
 * voltage gap. It then either reports DONE at once, or switches the output on and starts two
 * timers. Each adjust tick reads the voltage, moves between CHARGING, DISCHARGING and RELAXING,
 * and restarts itself until DONE or until StopAdjust clears isAdjusting. The update timer only
 * reports the shared state, voltage and current fields, which timer threads and the caller both
 * touch.
 */
using System;
using System.Windows.Forms;
using Utility;
using Instruments;

namespace BatteryProfilerLibrary
{

	public class BatteryVoltageAdjust
	{
        /// <summary>
        /// In CV mode this band on |measured − target| decides DONE in _decideNextState and ends a
        /// CV charge or discharge in the tick.
        /// </summary>
        private const double DIFF_VOLTAGE_RANGE = 0.0007;   // epsilon; 0.7 mV of diff

        /// <summary>
        /// Interval for both timers and for every restart of the adjust timer.
        /// </summary>
        private const int  RELAX_INTVAL = 1000;
        private const int  CHG_DISCHG_INTVAL = 1000;
        /// <summary>
        /// Counted in CV relaxing ticks: at one tick per second a voltage inside the band must hold
        /// for this many ticks before DONE.
        /// </summary>
        private const int  MAX_RELAX_COUNT = 120;	// 120 sec
        /// <summary>
        /// Relaxing ticks allowed in CV before charging or discharging resumes; it is also the
        /// number of low-current ticks a CV charge or discharge needs before it stops.
        /// </summary>
        private const int  MAX_ERR_RELAX_COUNT = 20;

        /// <summary>
        /// Charging sources at target + 1 mV, and a CC charge ends once the voltage is 0.9 mV over
        /// the target.
        /// </summary>
        double CHARGE_OFFSET = 0.001; // 1 mV
        /// <summary>
        /// Discharging targets 1 mV below the target voltage.
        /// </summary>
        double DISCHARGE_OFFSET = 0.001; // 1 mV

        /// <summary>
        /// Set only by CalculateTargetCurrent: CC when the gap exceeds 0.2 V, otherwise CV.
        /// </summary>
        enum CONSTANT_MODE { CC_MODE, CV_MODE, };

        Sourcemeter sourcemeter = null;
        Voltmeter voltmeter = null;
        
        /// <summary>
        /// The tick acts on state; nextState is written only by StartAdjust.
        /// </summary>
        private BATTERY_ADJUST_STATE state = BATTERY_ADJUST_STATE.READY;
        private BATTERY_ADJUST_STATE nextState = BATTERY_ADJUST_STATE.READY;

        /// <summary>
        /// relaxCount grows by one per relaxing tick and is read by _decideNextState;
        /// relaxErrorCount grows only in CV relaxing ticks, whether or not the voltage is in the
        /// band.
        /// </summary>
        private int relaxCount = 0;
        private int relaxErrorCount = 0;
        private double targetVoltage = 0;
        private double measuredVoltage = 0;
        private double measuredCurrent = 0;
        private double targetCurrent = 0;
        /// <summary>
        /// Counts ticks so that the status line is logged every tenth tick.
        /// </summary>
        private long adjustTimerCount = 0;

        /// <summary>
        /// aTimer is stopped at the start of each tick and restarted at its end; updateTimer runs
        /// on its own until StopAdjust stops it.
        /// </summary>
        System.Timers.Timer aTimer = null;
        System.Timers.Timer updateTimer = null;
        BProfilerData bProfileData = null;
        CONSTANT_MODE cMode;

        public delegate void BatteryVoltageAdjustState(BATTERY_ADJUST_STATE state, double voltage, double current);
        public event BatteryVoltageAdjustState UpdateBatteryAdjState;

        public delegate void AdjustPsyState(INSTRUMENT_STATE state);
        public event AdjustPsyState PsyState;

        public delegate void AdjustEloadState(INSTRUMENT_STATE state);
        public event AdjustEloadState EloadState;

        public delegate void AdjustVoltmetreState(INSTRUMENT_STATE state);
        public event AdjustVoltmetreState VoltmetreState;

        /// <summary>
        /// Incremented on every CC charge/discharge tick and on CV low-current ticks, and reset
        /// only when the stop condition fires, so counts can carry over between runs.
        /// </summary>
        int chargeHitCount = 0;
        int dischargeHitCount = 0;

        /// <summary>
        /// Serialises current readings, which StartAdjust and the tick can both reach.
        /// </summary>
        System.Threading.Mutex readMutex = null;

        // Cleared by StopAdjust, so a timer tick that is still measuring neither switches an output
        // on nor restarts the timer.
        private volatile bool isAdjusting = false;

        /// <summary>
        /// Resets and clears both instruments taken from data and sets the voltmeter to a 10 V
        /// range with 0.001 resolution and an integration time of 1.0.
        /// </summary>
        public BatteryVoltageAdjust(BProfilerData data, double voltage)
        {
            bProfileData = data;
            targetVoltage = voltage;
            sourcemeter = data.sourcemeter;
            voltmeter = data.voltmeter;

            sourcemeter.Reset();
            sourcemeter.Clear();

            voltmeter.Reset();
            voltmeter.Clear();
            voltmeter.SetConfigureVoltDCRangeAndResolution(10.0, 0.001);
            voltmeter.SetMeasurementVoltDCIntegrationTime(1.0);

            adjustTimerCount = 0;
            state = BATTERY_ADJUST_STATE.READY;

            readMutex = new System.Threading.Mutex();
        }

        /// <summary>
        /// StopAdjust runs first so the instruments are released before the timers are unhooked;
        /// removing a fresh delegate instance works because delegates compare equal by target and
        /// method.
        /// </summary>
        public void Dispose()
        {
            StopAdjust();

            if (aTimer != null)
            {
                aTimer.Elapsed -= new System.Timers.ElapsedEventHandler(AdjustTimer_ElapsedHandler);
                aTimer.Dispose();
                aTimer = null;
            }

            if (updateTimer != null)
            {
                updateTimer.Elapsed -= new System.Timers.ElapsedEventHandler(UpdateTimer_ElapsedHandler);
                updateTimer.Dispose();
                updateTimer = null;
            }
        }

        /// <summary>
        /// Only stores the value; a voltage already programmed stays in force until the next
        /// _startCharge or _startDischarge.
        /// </summary>
        public void setTargetVoltage(double voltage)
        {
            targetVoltage = voltage;
        }

        public bool StartAdjust()
        {
            // This function charges/discharges batteries automatically for a given voltage.
            // Bench instruments such as SMU and DMM should be initialized before calling
            // If this fails, this function returns false. If succeed, returns true.

            if ((sourcemeter == null) || (voltmeter == null))
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Invalid instrument instance");
                return false;
            }
            
            relaxCount = 0;
            relaxErrorCount = 0;
            state = BATTERY_ADJUST_STATE.READY;
            isAdjusting = true;

            // Both the current and the mode depend on this reading.
            MeasureVoltage(); // measure voltage

            UpdateBatteryAdjState(state, measuredVoltage, measuredCurrent);

            // Must come before _decideNextState, which branches on the cMode set here; for example
            // target 3.7 V and reading 3.2 V give a 0.5 V gap, CC mode, and CHARGING from READY.
            targetCurrent = CalculateTargetCurrent();

            // From READY the decision is DONE only in CV with the voltage already inside the 0.7
            // mV band; CC always picks a direction.
            state = nextState = _decideNextState();

            DConsole.WriteLine(DebugLevel.FLOW, String.Format("State({0}), Target({1:0.0000}), Voltage({2:0.0000})",
                state, targetVoltage, measuredVoltage));

            if (nextState == BATTERY_ADJUST_STATE.DONE)
            {
                UpdateBatteryAdjState(state, measuredVoltage, measuredCurrent);
            }
            else 
            {
                if (nextState == BATTERY_ADJUST_STATE.CHARGING)
                {
                    _startCharge();
                    // Fills measuredCurrent so the first update reports a live current.
                    MeasureCurrent();
                }
                else if (nextState == BATTERY_ADJUST_STATE.DISCHARGING)
                {
                    _startDischarge();
                    MeasureCurrent();
                }

                // start new timer
                aTimer = new System.Timers.Timer();
                aTimer.Interval = RELAX_INTVAL;
                aTimer.Elapsed += new System.Timers.ElapsedEventHandler(AdjustTimer_ElapsedHandler);
                aTimer.Start();
                
                // start update timer
                updateTimer = new System.Timers.Timer();
                updateTimer.Interval = RELAX_INTVAL;
                updateTimer.Elapsed += new System.Timers.ElapsedEventHandler(UpdateTimer_ElapsedHandler);
                updateTimer.Start();
            }

            return true;
        }

        public void StopAdjust()
        {
            // Cleared first so a tick that is still measuring sees it and does not restart its
            // timer.
            isAdjusting = false;
            relaxCount = 0;
            relaxErrorCount = 0;

            if (aTimer != null)
            {
                aTimer.Stop();
            }

            if (updateTimer != null)
            {
                updateTimer.Stop();
            }
            
            voltmeter.Reset();

            // Only the sourcemeter output is switched off here.
            sourcemeter.OutputDisable();

            DConsole.WriteLine(DebugLevel.FLOW, "Stop adjusting.");
        }

        public BATTERY_ADJUST_STATE GetStatus()
        {
            return state;
        }

        /// <summary>
        /// Chooses the next state from the latest reading, cMode and the relax counters, and clears
        /// those counters when it leaves RELAXING. In CC mode it never returns DONE: finishing
        /// relies on a later start recomputing cMode to CV once the gap is 0.2 V or less. In any
        /// state not handled, the current state is returned unchanged.
        /// </summary>
        private BATTERY_ADJUST_STATE _decideNextState()
        {
            BATTERY_ADJUST_STATE nState = state;
            double diffVolt = Math.Abs(measuredVoltage - targetVoltage);

            DConsole.WriteLine(DebugLevel.DATA, 
                string.Format("diffVolt({0}), Mode({1}), State({2}), MeasuredVolt({3}), TargetVolt({4}))",
                    diffVolt, cMode, state, measuredVoltage, targetVoltage));

            if(cMode == CONSTANT_MODE.CC_MODE)
            {
                if(state == BATTERY_ADJUST_STATE.READY)
                {
                    // A reading equal to the target counts as above it, so it discharges.
                    if(measuredVoltage - targetVoltage < 0)
                    {
                        nState = BATTERY_ADJUST_STATE.CHARGING;
                    }
                    else
                    {
                        nState = BATTERY_ADJUST_STATE.DISCHARGING;
                    }
                }
                else if(state == BATTERY_ADJUST_STATE.RELAXING)
                {
                    // With one-second ticks the battery rests for about 31 ticks before the
                    // direction is chosen again.
                    if(relaxCount > 30)
                    {
                        relaxCount = 0;

                        if(measuredVoltage - targetVoltage < 0)
                        {
                            nState = BATTERY_ADJUST_STATE.CHARGING;
                        }
                        else
                        {
                            nState = BATTERY_ADJUST_STATE.DISCHARGING;
                        }
                    }
                    else
                    {
                        // diffVolt check
                        if(diffVolt >= 0.1)
                        {
                            relaxCount = 0;
                            if(measuredVoltage > targetVoltage)
                            {
                                nState = BATTERY_ADJUST_STATE.DISCHARGING;
                            }
                            else
                            {
                                nState = BATTERY_ADJUST_STATE.CHARGING;
                            }
                        }
                    }
                }
            }
            else // CV_MODE
            {
                if(diffVolt <= DIFF_VOLTAGE_RANGE)
                {
                    // Inside the band, DONE comes only after 120 relaxing ticks, or at once if not
                    // relaxing.
                    if((state == BATTERY_ADJUST_STATE.RELAXING) && (relaxCount < MAX_RELAX_COUNT))
                    {
                        nState = BATTERY_ADJUST_STATE.RELAXING;
                    }
                    else
                    {
                        nState = BATTERY_ADJUST_STATE.DONE;

                        relaxCount = 0;
                        relaxErrorCount = 0;
                    }
                }
                else
                {
                    // relaxErrorCount counts every CV relaxing tick, so after 25 in-band ticks a
                    // drift to 0.8 mV off restarts charging at once, as 25 ≥ 20.
                    if((state == BATTERY_ADJUST_STATE.RELAXING) && (relaxErrorCount < MAX_ERR_RELAX_COUNT))
                    {
                        nState = BATTERY_ADJUST_STATE.RELAXING;
                    }
                    else
                    {
                        relaxErrorCount = 0;
                        relaxCount = 0;

                        if(targetVoltage - measuredVoltage > 0) // charging
                        {
                            nState = BATTERY_ADJUST_STATE.CHARGING;
                        }
                        else // discharging
                        {
                            nState = BATTERY_ADJUST_STATE.DISCHARGING;
                        }
                    }
                }
            }

            DConsole.WriteLine(DebugLevel.DATA, "Decided next state(" + nState + ")");
                                
            return nState;
        }

        /// <summary>
        /// Runs on a thread-pool thread once per second. It reads the voltage, advances the state
        /// machine, and restarts the timer unless DONE was reached or StopAdjust ran.
        /// </summary>
        private void AdjustTimer_ElapsedHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Any branch that sets this to 0 ends the ticking.
            long timerVal = RELAX_INTVAL;
            adjustTimerCount++;

            if((adjustTimerCount/10) >= 1)
            {
                DConsole.WriteLine(DebugLevel.FLOW, 
                    string.Format("state({0}), voltage({1:0.0000}), current({2:0.00000}), mode({3})", 
                    state, measuredVoltage, measuredCurrent, cMode));
                adjustTimerCount = 0;
            }

            // Stopping first keeps a slow instrument read from overlapping the next tick, since
            // the timer would otherwise keep firing.
            aTimer.Stop();

            // measure voltage
            MeasureVoltage();

            // StopAdjust ran during the reading: no output is switched on again.
            if (!isAdjusting)
            {
                return;
            }

            if(cMode == CONSTANT_MODE.CC_MODE)
            {
                if (state == BATTERY_ADJUST_STATE.CHARGING)
                {
                    // check measured voltage
                    double offset = CHARGE_OFFSET - 0.0001;
                    
                    chargeHitCount++;

                    if ((measuredVoltage - targetVoltage) >= offset && chargeHitCount >= 5)
                    {
                        chargeHitCount = 0;
                        _stopCharge();
                        state = BATTERY_ADJUST_STATE.RELAXING;
                        timerVal = RELAX_INTVAL;
                    }

                }
                else if (state == BATTERY_ADJUST_STATE.DISCHARGING)
                {
                    // check measured voltage
                    double offset = DISCHARGE_OFFSET - 0.0001;



                    dischargeHitCount++;

                    // For a discharge the voltage must fall the offset less 0.1 mV below the target,
                    // as the sink's limit stops it one offset below, and at least five ticks must
                    // have passed before the load is released.
                    if (((targetVoltage - measuredVoltage) >= offset)  && dischargeHitCount >= 5)
                    {
                        dischargeHitCount = 0;
                        _stopDischarge();
                        state = BATTERY_ADJUST_STATE.RELAXING;
                        timerVal = RELAX_INTVAL;
                    }
                }
                else if (state == BATTERY_ADJUST_STATE.RELAXING)
                {
                    // decide next state
                    BATTERY_ADJUST_STATE nState = _decideNextState();
                    state = nState;

                    if (nState == BATTERY_ADJUST_STATE.CHARGING)
                    {
                        _startCharge();
                        MeasureCurrent();
                        timerVal = RELAX_INTVAL;
                    }
                    else if (nState == BATTERY_ADJUST_STATE.DISCHARGING)
                    {
                        _startDischarge();
                        MeasureCurrent();
                        timerVal = RELAX_INTVAL;
                    }
                    else if (nState == BATTERY_ADJUST_STATE.DONE)
                    {
                        // timerVal 0 and the isAdjusting cleared by StopAdjust both keep the timer
                        // from restarting; the final state is reported before returning.
                        timerVal = 0;
                        _stopCharge();
                        _stopDischarge();

                        StopAdjust();

                        UpdateBatteryAdjState(state, measuredVoltage, measuredCurrent);
                        DConsole.WriteLine(DebugLevel.FLOW, "Battery Adjusting DONE\n");
                        return;
                    }
                    else if (nState == BATTERY_ADJUST_STATE.RELAXING)
                    {
                        relaxCount++;
                        timerVal = RELAX_INTVAL;
                    }
                }
            }
            else // CV_MODE
            {
                if (state == BATTERY_ADJUST_STATE.CHARGING)
                {
                    MeasureCurrent();

                    if (PsyState != null)
                    {
                        bProfileData.psyCurrent = measuredCurrent;
                        PsyState(INSTRUMENT_STATE.READING);
                    }

                    // The charge ends only when the current has tapered to 0.33 mA or less and the
                    // voltage is inside the band; it needs 20 such low-current ticks, not
                    // necessarily in a row.
                    if(Math.Abs(measuredCurrent) <= 0.00033)
                    {
                        chargeHitCount++;
                        // check measured voltage
                        if (Math.Abs(targetVoltage - measuredVoltage) <= DIFF_VOLTAGE_RANGE && chargeHitCount >= MAX_ERR_RELAX_COUNT)
                        {
                            chargeHitCount = 0;
                            _stopCharge();
                            state = BATTERY_ADJUST_STATE.RELAXING;
                            timerVal = RELAX_INTVAL;
                        }
                    }
                }
                else if (state == BATTERY_ADJUST_STATE.DISCHARGING)
                {
                    MeasureCurrent();

                    if (EloadState != null)
                    {
                        bProfileData.eloadCurrent = measuredCurrent;
                        EloadState(INSTRUMENT_STATE.READING);
                    }

                    // Same rule as charging, with a 0.3 mA current threshold.
                    if(Math.Abs(measuredCurrent) <= 0.0003)
                    {
                        dischargeHitCount++;
                        // check measured voltage
                        if (Math.Abs(targetVoltage - measuredVoltage) <= DIFF_VOLTAGE_RANGE && dischargeHitCount >= MAX_ERR_RELAX_COUNT)
                        {
                            dischargeHitCount = 0;
                            _stopDischarge();
                            state = BATTERY_ADJUST_STATE.RELAXING;
                            timerVal = RELAX_INTVAL;
                        }
                    }
                }
                else if (state == BATTERY_ADJUST_STATE.RELAXING)
                {
                    // decide next state
                    BATTERY_ADJUST_STATE nState = _decideNextState();
                    state = nState;

                    if (nState == BATTERY_ADJUST_STATE.CHARGING)
                    {
                        _startCharge();
                        MeasureCurrent();
                        timerVal = RELAX_INTVAL;
                    }
                    else if (nState == BATTERY_ADJUST_STATE.DISCHARGING)
                    {
                        _startDischarge();
                        MeasureCurrent();
                        timerVal = RELAX_INTVAL;
                    }
                    else if (nState == BATTERY_ADJUST_STATE.DONE)
                    {
                        timerVal = 0;
                        _stopCharge();
                        _stopDischarge();

                        StopAdjust();

                        UpdateBatteryAdjState(state, measuredVoltage, measuredCurrent);
                        DConsole.WriteLine(DebugLevel.FLOW, "Battery Adjusting DONE\n");
                        return;
                    }
                    else if (nState == BATTERY_ADJUST_STATE.RELAXING)
                    {
                        // Both counters rise here, which feeds the CV limits in _decideNextState.
                        relaxCount++;
                        relaxErrorCount++;
                        timerVal = RELAX_INTVAL;
                    }
                }
            }

            // aTimer is checked because Dispose can set it to null.
            if(timerVal > 0 && aTimer != null && isAdjusting)
            {
                aTimer.Interval = timerVal;
                aTimer.Start();
            }
        }

        /// <summary>
        /// Re-applies the sense configuration before every reading; the mutex is released in
        /// finally so a failed read does not leave it held.
        /// </summary>
        private void MeasureCurrent()
        {
            readMutex.WaitOne();
            try
            {
                sourcemeter.ConfigureSenseCurrent(1, 1.0);
                measuredCurrent = sourcemeter.MeasureCurrent();
            }
            finally
            {
                readMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Copies the reading into the shared data only when a VoltmetreState handler is attached.
        /// </summary>
        private void MeasureVoltage()
        {
            measuredVoltage = voltmeter.MeasureVoltage(1);

            if (VoltmetreState != null)
            {
                bProfileData.measuredVoltage = measuredVoltage;
                VoltmetreState(INSTRUMENT_STATE.READING);
            }
        }

        /// <summary>
        /// Reports whatever the last tick stored, so values can lag the instruments by up to a
        /// tick.
        /// </summary>
        private void UpdateTimer_ElapsedHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateBatteryAdjState(state, measuredVoltage, measuredCurrent);
        }

        /// <summary>
        /// Recomputes the current and cMode from the latest reading, so a charge started in CC can
        /// become CV once the gap falls to 0.2 V. For example, batteryCapacity 2000 with a 0.15 V
        /// gap gives 2000 × 0.25 / 1000 = 0.5 and CV mode. The sourcemeter is reset before it is
        /// programmed at target + 1 mV.
        /// </summary>
        private void _startCharge()
        {
            double offset = targetVoltage + CHARGE_OFFSET;
            targetCurrent = CalculateTargetCurrent();

            DConsole.WriteLine(DebugLevel.FLOW, string.Format("started({0})...", cMode.ToString()));
            sourcemeter.Reset();

            DConsole.WriteLine(DebugLevel.FLOW, string.Format("Target current({0}), Voltage({1})", targetCurrent, offset));

            if (cMode == CONSTANT_MODE.CC_MODE)
            {
                sourcemeter.SourceCurrent(targetCurrent, offset);
            }
            else
            {
                sourcemeter.SourceVoltage(offset, targetCurrent);
            }

            sourcemeter.OutputEnable();

            if (PsyState != null)
            {
                MeasureCurrent();

                DConsole.WriteLine(DebugLevel.FLOW, string.Format("Charging. Voltage({0} V), Current({1} A)", offset, measuredCurrent));

                bProfileData.psyVoltage = offset;
                bProfileData.psyCurrent = measuredCurrent;
                PsyState(INSTRUMENT_STATE.READING);
            }
        }


        /// <summary>
        /// Turns the output off before lowering the ranges and resetting, so the next start begins
        /// from a reset instrument.
        /// </summary>
        private void _stopCharge()
        {
            DConsole.WriteLine(DebugLevel.FLOW, "Charging stopped...");

            sourcemeter.OutputDisable();

            sourcemeter.SetSourceRange("VOLT", "MIN");
            sourcemeter.SetSourceRange("CURR", "MIN");

            sourcemeter.Reset();
            sourcemeter.Clear();

            if (PsyState != null)
            {
                PsyState(INSTRUMENT_STATE.READY);
            }
        }

        /// <summary>
        /// Aims at target − 1 mV. CC passes a negative current so the sourcemeter sinks it; CV
        /// passes the voltage below the battery's with a positive targetCurrent. It is switched
        /// with InputEnable, which _stopDischarge mirrors with InputDisable.
        /// </summary>
        private void _startDischarge()
        {
            double offset = targetVoltage - DISCHARGE_OFFSET;
            targetCurrent = CalculateTargetCurrent();

            DConsole.WriteLine(DebugLevel.FLOW, string.Format("started({0})...", cMode.ToString()));
            sourcemeter.Reset();

            DConsole.WriteLine(DebugLevel.FLOW, string.Format("Target current({0}), Voltage({1})", targetCurrent, offset));

            if (cMode == CONSTANT_MODE.CC_MODE)
            {
                sourcemeter.SourceCurrent(-targetCurrent, offset);
            }
            else
            {
                sourcemeter.SourceVoltage(offset, targetCurrent);
            }

            sourcemeter.InputEnable();

            if (EloadState != null)
            {
                MeasureCurrent();

                DConsole.WriteLine(DebugLevel.FLOW, string.Format("Discharging. Current({0} A)", measuredCurrent));

                bProfileData.eloadCurrent = measuredCurrent;
                EloadState(INSTRUMENT_STATE.READING);
            }
        }

        private void _stopDischarge()
        {
            DConsole.WriteLine(DebugLevel.FLOW, "Discharging stopped...");

            sourcemeter.InputDisable();

            sourcemeter.SetSourceRange("VOLT", "MIN");
            sourcemeter.SetSourceRange("CURR", "MIN");

            sourcemeter.Reset();
            sourcemeter.Clear();

            if (EloadState != null)
            {
                EloadState(INSTRUMENT_STATE.READY);
            }
        }

        /// <summary>
        /// Scales batteryCapacity by the gap band: &gt;0.7 V → 0.55, &gt;0.3 → 0.5, &gt;0.2 → 0.3,
        /// otherwise 0.25, each divided by 1000. It also sets cMode: a 0.25 V gap gives factor 0.3
        /// in CC, and exactly 0.2 V gives 0.25 in CV. A zero gap returns 0 and selects CV.
        /// </summary>
        private double CalculateTargetCurrent()
        {
            double iResult = 0;
            double diffVolt = 0;

            diffVolt = Math.Abs(measuredVoltage - targetVoltage);

            if (diffVolt > 0)
            {
                if (diffVolt > 0.7)
                {
                    iResult = (bProfileData.formSettingData.batteryCapacity * 0.55) / 1000;
                }
                else if (diffVolt > 0.3)
                {
                    iResult = (bProfileData.formSettingData.batteryCapacity * 0.5) / 1000;
                }
                else if (diffVolt > 0.2)
                {
                    iResult = (bProfileData.formSettingData.batteryCapacity * 0.3) / 1000;
                }
                else
                {
                    iResult = (bProfileData.formSettingData.batteryCapacity * 0.25) / 1000;
                }
            }

            if (diffVolt > 0.2)
                cMode = CONSTANT_MODE.CC_MODE;
            else
            {
                cMode = CONSTANT_MODE.CV_MODE;
            }

            return iResult;
        }
    }
}
