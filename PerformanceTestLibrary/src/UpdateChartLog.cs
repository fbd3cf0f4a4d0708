/*
 * Joins target SoC readings from a target checker with gauge SoC and current from an
 * UpdateBatterySoc, and on each tick of its own timer compares them, writes a log row, raises
 * result events and ends the test on an error code, over-current or reaching the SoC limit. The
 * constructor wires the checkers' events to handlers that only store the latest values in fields,
 * and the timer tick reads those fields, so the checkers' timer threads and this timer share that
 * state without locking. Start must come before ticks: it resets the fields, opens a new log file,
 * then starts the target checker, the battery checker and the timer in that order. Stop shuts them
 * down in the same order.
 */
using Instruments;
using System;
using System.IO;
using System.Linq;
using System.Timers;
using Utility;

namespace PerformanceTestLibrary
{
  // ------ UpdateChartLog 구현 -------
  public class UpdatedResultEventArgs : EventArgs
  {
    public double TargetSoC { get; private set; }
    public double BatterySoC { get; private set; }
    /// <summary>
    /// Holds the largest absolute target-to-gauge gap since the last reset, not the gap of this
    /// tick.
    /// </summary>
    public double Maxdiff { get; private set; }
    public int Capacity { get; private set; }
    public long Elapsed { get; private set; }
    /// <summary>
    /// True on every tick in charging mode; in discharging mode only on the first tick after a new
    /// target SoC arrived.
    /// </summary>
    public bool IsUpdate { get; private set; }
    public UpdatedResultEventArgs(double target, double battery, double diff, int capacity, long elapsed, bool isUpdate)
    {
      TargetSoC = target;
      BatterySoC = battery;
      Capacity = capacity;
      Elapsed = elapsed;
      Maxdiff = diff;
      IsUpdate = isUpdate;
    }
  }

  public class UpdatedCurrentArgs : EventArgs
  {
    public double Voltage { get; private set; }
    public double Current { get; private set; }
    public double AverageCurrent { get; private set; }
    /// <summary>
    /// The battery checker's running average current times milliseconds since its Start.
    /// </summary>
    public double Total { get; private set; }
    public long Elapsed { get; private set; }

    public bool IsUpdate { get; private set; }
    public UpdatedCurrentArgs(double voltage, double current, double avg_current, double total, long elapsed, bool isUpdate)
    {
      Voltage = voltage;
      Current = current;
      AverageCurrent = avg_current;
      Total = total;
      Elapsed = elapsed;
      IsUpdate = isUpdate;
    }
  }

  public class CompletedTestArgs : EventArgs
  {
    /// <summary>
    /// Whole seconds since the battery checker started, as last reported by its SoC event.
    /// </summary>
    public long Elapsed { get; private set; }

    public CompletedTestArgs(long elapsed)
    {
      Elapsed = elapsed;
    }
  }

  public class UpdateChartLog : IDisposable
  {
    public UtilityLog LogInf
    {
      get => _logInf;
      set => _logInf = value;
    }
    /// <summary>
    /// These are public delegate fields, not events, so any holder can assign or invoke them; each
    /// use below checks for null first.
    /// </summary>
    public updatedTestResult onUpdatedTestResult;
    public updatedCurrent onUpdatedCurrent;
    public completedTest onCompletedTest;
    public eventInvalidSOC onEventInvalidSOC;

    private UtilityLog _logInf;
    private UtilityWorkingDirectory _workDirInt;

    private System.Timers.Timer _timer = new System.Timers.Timer();
    /// <summary>
    /// Copied into the timer only in Start, so changing Interval while running has no effect until
    /// the next Start.
    /// </summary>
    private double _interval = 1000; //ms
    private double _targetSoC = -1;
    /// <summary>
    /// NaN means no usable gauge reading yet and keeps the tick in its waiting branch.
    /// </summary>
    private double _batterySoC = Double.NaN;
    private long _elapsed = 0;
    private int _capacity = 0;
    private double _current = 0.0;
    private int _measuredTargetVoltage = 0;
    private int _measuredTargetTime = 0;
    private double _equipVoltage = 0.0;
    private double _total_current = 0.0;
    private double _average_current = 0.0;
    private double _max_diff = 0.0;

    // ADD LOGGING V2
    private AccessType accessFrom;
    private UpdateTargetSoc _targetChecker;
    private UpdateBatterySoc _batteryChecker;
    // --- ADD LOGGING

    private int _timerCount = 0;
    // add Ticket#SPI-65672 Adding dynamic load support
    private bool isDynamicLoad = false;
    private double maxCurrent;
    private double minCurrent;
    private int maxInterval;
    private int minInterval;

    // Add Ticket#SPI-66214 NanoBox
    private bool isTargetSOCUpdated = false;

    // Add Ticket#SPI-66052 Adding low power mode
    private PerformanceTestData pTData;

    public AccessType AccessFrom { get => accessFrom; set => accessFrom = value; }

    public InterfaceTargetSerial Target {
      get => _targetChecker.portInt;
      set => _targetChecker.portInt = value; }
    /// <summary>
    /// Setting this recomputes the battery checker's reference charge, but an initial SoC already
    /// seeded from the target stays at its old value.
    /// </summary>
    public int Capacity { get => _batteryChecker.Capacity; set => _batteryChecker.Capacity = value; }
    public OPERATION_MODE TestMode { get => _batteryChecker.Mode; set => _batteryChecker.Mode = value; }
    public double Interval { get => _interval; set => _interval = value; }
    /// <summary>
    /// Keeps the largest absolute value ever assigned: from 3.0, assigning -5.2 gives 5.2, and
    /// assigning 1.0 after that still leaves 5.2. Only reset lowers it, back to 0.
    /// </summary>
    public double MaxDiff { get => _max_diff; set => _max_diff = Math.Max(_max_diff, Math.Abs(value)); }
    public bool IsDynamicLoad { get => isDynamicLoad; set => isDynamicLoad = value; }
    public double MaxCurrent { get => maxCurrent; set => maxCurrent = value; }
    public double MinCurrent { get => minCurrent; set => minCurrent = value; }
    public int MaxInterval { get => maxInterval; set => maxInterval = value; }
    public int MinInterval { get => minInterval; set => minInterval = value; }


    /// <summary>
    /// The log writer is rooted at the work directory plus the performance test directory, the same
    /// folder _generateLogFilename checks for duplicates.
    /// </summary>
    public UpdateChartLog(PerformanceTestData pTData)
    {
      this.pTData = pTData;
      _workDirInt = pTData.WorkDir;
      _logInf = new UtilityLog(_workDirInt.WorkDirectory + _workDirInt.performanceTestDirectory);
      _targetChecker = new UpdateTargetSoc(pTData);
      _targetChecker.OnUpdatedSoC += new UpdateTargetSoc.updatedSoC(_targetChecker_OnUpdatedSoC);
      _targetChecker.OnUpdatedTargetVoltage += new UpdateTargetSoc.updatedTargetVoltage(_targetChecker_OnUpdateTargetVoltage);

      _batteryChecker = new UpdateBatterySoc(pTData);
      _batteryChecker.OnUpdatedSoC += new UpdateBatterySoc.updatedSoC(_batteryChecker_OnUpdatedSoC);
      _batteryChecker.OnUpdatedCurrent += new UpdateBatterySoc.updatedCurrent(_batteryChecker_OnUpdatedCurrent);
    }

    /// <summary>
    /// The target port is disposed before its checker, then the battery checker, whose Dispose
    /// releases both of its timers.
    /// </summary>
    public void Dispose()
    {
      _timer.Dispose();
      _logInf.CloseWriterForPTester();

      if (_targetChecker != null)
      {
        _targetChecker.portInt.Dispose();
        _targetChecker.Dispose();
      }
      if (_batteryChecker != null)
        _batteryChecker.Dispose();
    }

    /// <summary>
    /// reset runs first, so a new log file and header already exist even when the target checker
    /// fails and false is returned before the battery checker or the timer starts.
    /// </summary>
    public bool Start()
    {
      bool ret = false;
      reset();
      DConsole.WriteLine(DebugLevel.DATA, "Use USB dongle " + pTData.useDongleInterface.ToString());
      if (_targetChecker != null)
      {
        // The dongle path passes the flag and a value of 1000 to the target checker; the serial
        // path uses its default start.
        if (pTData.useDongleInterface)
          ret = _targetChecker.Start(pTData.useDongleInterface, 1000);
        else
          ret = _targetChecker.Start();

        if (ret == false)
          return false;
      }

      _batteryChecker.Start();

      _timer.Interval = _interval;
      _timer.Enabled = true;
      // The handler is added on every Start; Stop removes it again so repeated Start and Stop
      // cycles do not run the tick twice.
      _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
      _timer.Start();

      return true;
    }

    /// <summary>
    /// The chart timer stops first, then the target checker, then the battery checker, which also
    /// closes the current meter.
    /// </summary>
    public void Stop()
    {
      DConsole.WriteLine(
        DebugLevel.FLOW,
        String.Format("target Checker {0}, battery checker {1}",
          (_targetChecker == null) ? "NULL" : "NOT NULL",
          (_batteryChecker == null) ? "NULL" : "NOT NULL"
          )
        );


      _timer.Stop();
      _timer.Enabled = false;
      _timer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);

      if (_targetChecker != null)
        _targetChecker.Stop();

      if (_batteryChecker != null)
        _batteryChecker.Stop();
    }

    private void reset()
    {
      // -100 marks "no target SoC received yet". The first positive target value is then used to
      // set the initial battery SoC. Values between -100 and 0 are error codes from the target.
      _targetSoC = -100;
      _batterySoC = Double.NaN;
      _elapsed = 0;
      _capacity = 0;
      _current = 0;
      _total_current = 0.0;
      _average_current = 0.0;
      _max_diff = 0.0;
      _timerCount = 0;

      // Each reset opens a fresh log file, so every Start produces its own file.
      _initLog();
    }

    /// <summary>
    /// Counts ticks in groups of ten; at 1000 ms that is about ten seconds. If the target delivered
    /// no data during those ten ticks the serial port is reset, otherwise its data counter is
    /// cleared, and the tick count starts again either way.
    /// </summary>
    private void CheckTargetSerialPort()
    {
      DConsole.WriteLine(DebugLevel.DATA, string.Format("_timerCount({0}), _targetChecker.dataCount({1})", _timerCount, _targetChecker.dataCount));
      // 10 second
      if (_timerCount == 10)
      {
        if (_targetChecker.dataCount == 0)
          _targetChecker.ResetSerialPort();
        else
        _targetChecker.dataCount = 0;
        _timerCount = 0;
      }
    }

    private void _timer_Elapsed(Object sender, ElapsedEventArgs e)
    {
      DConsole.WriteLine(DebugLevel.DATA, string.Format("targetSoc({0}), _batterySoc({1})", _targetSoC, _batterySoC));
      // The tick counter is shared with CheckTargetSerialPort, which clears it every tenth tick.
      _timerCount++;

      // Also runs while waiting for the first readings. It only stops the test when the target
      // reports an error code strictly between -100 and 0.
      if ((_targetSoC <= -1) || (_batterySoC.Equals(Double.NaN)))
      {
        CheckTargetSerialPort();
        if (onEventInvalidSOC != null)
        {
          // -100 is left out so the startup marker keeps waiting: a target value of -3 stops the
          // test, -100 does not. With no onEventInvalidSOC handler set, error codes are ignored
          // and the tick only keeps waiting.
          if ((_targetSoC > -100) && (_targetSoC < 0))
          {
            DConsole.WriteLine(DebugLevel.ERROR, "Target SOC("+ _targetSoC + ") or Gauge SOC(" + _batterySoC + ") is invalid");

            // Stop is called before listeners are notified, so a handler sees the timers and
            // instruments already shut down.
            Stop();
            onEventInvalidSOC(this, _targetSoC);
          }
        }
        return;
      }
      else
      {
        // A current reading above 10000 is treated as a connection fault and ends the test with
        // code -6.
        if(_current > 10000)
        {
          DConsole.WriteLine(DebugLevel.DATA, string.Format("_current({0})", _current));

          if (onEventInvalidSOC != null)
          {
            DConsole.WriteLine(DebugLevel.ERROR, "Over current issue is happened. Need to check connection\n");
            Stop();
            // -6 goes through the same channel as the target's error codes, so listeners tell it
            // apart by value.
            onEventInvalidSOC(this, -6);
          }
          return;
        }
      }

      CheckTargetSerialPort();

      // The setter keeps the largest absolute gap, so this assignment can only raise _max_diff.
      this.MaxDiff = _targetSoC - _batterySoC;

      // Written before the events are raised; _logging itself also drops rows while either SoC is
      // negative.
      _logging(_measuredTargetTime, _measuredTargetVoltage, _targetSoC, _batterySoC, _capacity, _current, _equipVoltage, _total_current);
      // Cleared after each row so a target time value is logged at most once.
      _measuredTargetTime = 0;

      // In charging mode every row is flagged as updated. In discharging mode only ticks after a
      // new target SoC are flagged, and the flag is cleared after notifying.
      if (_batteryChecker.Mode == OPERATION_MODE.CHARGING)
        isTargetSOCUpdated = true;

      if (onUpdatedTestResult != null)
        onUpdatedTestResult(this, new UpdatedResultEventArgs(_targetSoC, _batterySoC, _max_diff, _capacity, _elapsed, isTargetSOCUpdated));

      if (onUpdatedCurrent != null)
        onUpdatedCurrent(this, new UpdatedCurrentArgs(_equipVoltage, _current, _average_current, _total_current, _elapsed, isTargetSOCUpdated));

      isTargetSOCUpdated = false;
      // The test ends when either side reaches the limit: 0 or below when discharging, 100 or
      // above when charging.
      if (isCompleted(_targetSoC) || isCompleted(_batterySoC))
      {
        // Only this timer stops here; the target and battery checkers keep running until Stop is
        // called, which also closes the meter.
        _timer.Enabled = false;
        _timer.Stop();

        DConsole.WriteLine(DebugLevel.VERBOSE, "Peformance test has been completed.");
        _logInf.CloseWriterForPTester();

        if (onCompletedTest != null)
          onCompletedTest(this, new CompletedTestArgs(_elapsed));
      }
    }

    private void _targetChecker_OnUpdatedSoC(object sender, UpdateTargetSoc.UpdatedSoCEventArgs arg)
    {
      // Any target value, including an error code, marks the next tick as updated.
      isTargetSOCUpdated = true;

      // Added for equalizing the initial SOC ticket(SPI-63218)
      if (_targetSoC == -100 && arg.Value > 0)
      {
        if (pTData.equalizeInitialSOC == true)
        {
          _batteryChecker.Set_now_soc(arg.Value);
        }
      }

      _targetSoC = arg.Value;
    }

    private void _targetChecker_OnUpdateTargetVoltage(object sender, UpdateTargetSoc.UpdatedTargetVoltageEventArgs arg)
    {
      _measuredTargetVoltage = arg.Value;
    }

    private void _targetChecker_OnUpdateTargetTime(object sender, UpdateTargetSoc.UpdatedTargetTimeEventArgs arg)
    {
      _measuredTargetTime = arg.Value;
    }

    private void _batteryChecker_OnUpdatedSoC(object sender, UpdateBatterySoc.UpdatedSoCEventArgs arg)
    {
      // A negative gauge SoC before any valid target is treated as no data yet, which keeps the
      // timer in its waiting branch.
      if ((_targetSoC <= -1) && (arg.Value < 0))
      {
        _batterySoC = Double.NaN;
      }
      else
      {
        _batterySoC = arg.Value;
      }

      // Elapsed and capacity are taken even when the SoC is turned into NaN, so they stay current
      // while waiting.
      _elapsed = arg.Elapsed;
      _capacity = arg.Capacity;
    }

    /// <summary>
    /// Called from the battery checker's SoC timer once per second, just before its SoC event, so
    /// current and SoC fields belong to the same report.
    /// </summary>
    private void _batteryChecker_OnUpdatedCurrent(object sender, UpdateBatterySoc.UpdatedCurrentEventArgs arg)
    {
      _current = arg.CurrentValue;
      _average_current = arg.AverageCurrentValue;
      _total_current = arg.TotalCurrent;
    }

    private void _batteryChecker_OnUpdatedVoltage(object sender, UpdateBatterySoc.UpdatedVoltageEventArgs arg)
    {
      _equipVoltage = arg.VoltageValue;
    }

    /// <summary>
    /// Any mode other than charging or discharging never completes, and a NaN SoC never matches
    /// either comparison.
    /// </summary>
    private bool isCompleted(double soc)
    {
      if ((_batteryChecker.Mode == OPERATION_MODE.DISCHARGING) && (soc <= 0))
      {
        return true;
      }
      else if ((_batteryChecker.Mode == OPERATION_MODE.CHARGING) && (soc >= 100))
      {
        return true;
      }
      return false;
    }

    private void _initLog()
    {
      if (_logInf != null)
      {
        _logInf.CreateWriterForPTester(_generateLogFilename());
        // Columns line up with the row format in _logging: CURRENT is the meter current, G_SOC the
        // gauge, T_SOC the target, T_CURRENT the total and VOLTAGE the target voltage.
        string header = "========================================================================\r\n" +
            "YYYY-MM-DD_HH:MM:SS     CURRENT    G_SOC   T_SOC   T_CURRENT   VOLTAGE  \r\n" +
            "========================================================================\r\n";
        _logInf.WriteHeaderForPTester(header);
      }
    }

    /// <summary>
    /// Closes the writer without stopping timers; a later tick could still call _logging against
    /// the closed writer.
    /// </summary>
    public void DeinitLog()
    {
      if (_logInf != null)
        _logInf.CloseWriterForPTester();
    }


    private static class Constants
    {
      public const string log_ver = "V2";
      public const string log_header = "@V2 Timestamp\tTarget\tBattery\tCapacity\tCurrent\t\tTotal";
    }

    private string _generateLogFilename()
    {
      // The mode chooses a charge or discharge file name prefix; the minute-stamped part and the
      // extension are added after it.
      string path = (this.TestMode == OPERATION_MODE.CHARGING) ? _workDirInt.PTestChargeLogFile : _workDirInt.PTestDischargeLogFile;
      // Names are made per minute. Later runs in the same minute get "_2", "_3" and so on.
      string ret = path + string.Format("{0:yyyyMMdd_HHmm}", DateTime.Now) + _workDirInt.PTestFileExtenstion;

      // Check duplication ticket(SPI-64162), in the directory the log is written to
      int count = 2;
      while (File.Exists(_workDirInt.WorkDirectory + _workDirInt.performanceTestDirectory + @"\" + ret))
      {
        DConsole.WriteLine(DebugLevel.FLOW, "There is same file(" + ret + ")");
        // has duplication
        ret = path + string.Format("{0:yyyyMMdd_HHmm}", DateTime.Now) + "_" + count++ + _workDirInt.PTestFileExtenstion;
      }

      DConsole.WriteLine(DebugLevel.DATA, "Performance test log file name:" + ret);

      return ret;
    }

    /// <summary>
    /// The guard tests the fields _targetSoC and _batterySoC rather than the target and gauge
    /// parameters, which are the same values when called from the tick.
    /// </summary>
    private void _logging(int time, int targetVoltage, double target, double gauge, int cap, double current, double equipVoltage, double total)
    {
      if (_logInf == null)
        return;

      // Rows are skipped until both the target and battery SoC values are non-negative, which also
      // skips the -100 startup marker.
      if ((_targetSoC < 0) || (_batterySoC < 0))
        return;

      // Only current, gauge SoC, target SoC, total and target voltage are written. The time, cap
      // and equipVoltage parameters do not appear in the row.
      string logString = string.Format("{0:yyyy-MM-dd_HH:mm:ss}  {1,10:0.00000}    {2,4:000.0}   {3,5:000.0}  {4,7:0.0}      {5,5}",
        DateTime.Now, current, gauge, target, total, targetVoltage);
      _logInf.WriteBodyForPTester(logString);
    }

    /// <summary>
    /// Returns null when no log object exists; otherwise whatever path the log object reports for
    /// its current file.
    /// </summary>
    public string getLogFilepath()
    {
      if (_logInf == null)
        return null;
      return _logInf.LogPath;
    }
  }
}
