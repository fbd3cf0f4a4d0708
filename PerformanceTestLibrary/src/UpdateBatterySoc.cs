/*
 * Tracks a battery's state of charge by polling a current meter and accumulating the readings over
 * time. Start configures the meter and starts two timers. Every 150 ms a reading joins a running
 * average, which is multiplied by the milliseconds since Start to give an accumulated total. Every
 * 1000 ms that total, added to the starting charge from Set_now_soc, the full reference charge or
 * nothing depending on settings and Mode, becomes a percentage of the reference charge from
 * Capacity and goes out through OnUpdatedCurrent and OnUpdatedSoC. Both timer handlers share the
 * running sums through fields, while the mutex covers only the meter query and read.
 */
using Instruments;
using System;
using System.Threading;
using System.Timers;
using Utility;

namespace PerformanceTestLibrary
{
  // ------ BatteryChecker 구현 -------
  class UpdateBatterySoc : IDisposable
  {
    public delegate void updatedSoC(object sender, UpdatedSoCEventArgs arg);
    public delegate void updatedCurrent(object sender, UpdatedCurrentEventArgs arg);
    public delegate void updatedVoltage(object sender, UpdatedVoltageEventArgs arg);

    /// <summary>
    /// Backing fields for the two events; cal_soc raises the current event, then the report handler
    /// raises the SoC event, on each report tick.
    /// </summary>
    private updatedSoC _OnUpdatedSoC_Event;
    private updatedCurrent _OnUpdatedCurrent_Event;
    private OPERATION_MODE _opMode;

    // Add timer event handler Ticket#SPI-66052 Adding low power mode
    private PerformanceTestData pTData;
    private System.Timers.Timer _timer_current_measure = new System.Timers.Timer();
    private System.Timers.Timer _timer_report_battery_soc = new System.Timers.Timer();
    /// <summary>
    /// Default capacity; the constructor turns it into a reference charge of 3600 × 1800 =
    /// 6,480,000.
    /// </summary>
    private int _capacity = 1800;

    // For current measurement
    private long _ref_time = 0;
    /// <summary>
    /// Set in Start; the measure handler multiplies the running average by the milliseconds elapsed
    /// since this moment.
    /// </summary>
    private DateTime _prevTime;
    private double _measured_soc = 0.0;
    private double _total_bat_cap = 0.0;
    private double _init_bat_cap = 0.0;
    private Mutex currentMutex;
    /// <summary>
    /// _check_count and _sum_current grow on every non-NaN reading, even one whose total is then
    /// rejected, and _avg_current is their quotient.
    /// </summary>
    private long _check_count;
    private double _total_current = 0.0;
    private double _sum_current = 0.0;
    private double _avg_current = 0.0;
    private double _now_current = 0.0;


    public event updatedSoC OnUpdatedSoC
    {
      add { _OnUpdatedSoC_Event += value; }
      remove { _OnUpdatedSoC_Event -= value; }
    }
    public event updatedCurrent OnUpdatedCurrent
    {
      add { _OnUpdatedCurrent_Event += value; }
      remove { _OnUpdatedCurrent_Event -= value; }
    }
    public OPERATION_MODE Mode { get => _opMode; set => _opMode = value; }
    public int Capacity {
      get => _capacity;
      set
      {
        _capacity = value;
        // 3600 * _capacity is int arithmetic, so values above 596,523 wrap before being stored as
        // double; Capacity 2000 gives 7,200,000.
        _total_bat_cap = 3600 * _capacity;
      } }

    public UpdateBatterySoc(PerformanceTestData data)
    {
      pTData = data;
      currentMutex = new Mutex();
      // The reference charge of the default capacity, until a caller sets another.
      Capacity = _capacity;
    }

    public void Dispose()
    {
      _timer_current_measure.Dispose();
      _timer_report_battery_soc.Dispose();
    }

    internal void Start()
    {
      // 현재 인터페이스가 시리얼인경우 리모트상태로 바꾼다.
      if (pTData.currentmeter.InterfaceType == NationalInstruments.VisaNS.HardwareInterfaceType.Serial)
        pTData.currentmeter.SetSystemRemote();

      _prevTime = DateTime.Now;
      // A nonzero shunt selects 4-wire range and integration settings, while readValue divides by
      // the shunt only when it is positive.
      bool use4wire = pTData.shuntResistorValue != 0.0;
      pTData.currentmeter.Reset();
      pTData.currentmeter.SetConfigureDCRangeAndResolution(use4wire, 0.1, 0.0000001);
      pTData.currentmeter.SetMeasurementDCIntegrationTime(use4wire, 10);
      pTData.currentmeter.SetTriggerConfiguration("OFF", 0, 1);
      pTData.currentmeter.InitiateMeasurement();

      // The Elapsed seconds in both events count from this point.
      _ref_time = DateTime.Now.Ticks;
      _check_count = 0;

      // Add timer event handler Ticket#SPI-66052 Adding low power mode
      _timer_report_battery_soc.Interval = 1000;
      _timer_report_battery_soc.Enabled = true;
      // The handlers are attached here and removed in Stop; the same timer objects are reused
      // across Start and Stop.
      _timer_report_battery_soc.Elapsed += new ElapsedEventHandler(timer_report_battery_soc_Elapsed);
      _timer_report_battery_soc.Start();

      // At 150 ms against the 1000 ms report, each report reflects about six or seven new
      // readings.
      _timer_current_measure.Interval = 150;
      _timer_current_measure.Enabled = true;
      _timer_current_measure.Elapsed += new ElapsedEventHandler(timer_current_measure_Elapsed);
      _timer_current_measure.Start();
    }

    internal void Stop()
    {
      DConsole.WriteLine(DebugLevel.FLOW, String.Format("pTData.currentmeter is {0}", (pTData.currentmeter == null) ? "NULL" : "NOT NULL"));
      if (pTData.currentmeter == null)
        return;

      // Add timer event handler Ticket#SPI-66052 Adding low power mode
      this._timer_report_battery_soc.Stop();
      // The report handler checks Enabled on its sender, so a tick that fires after this point
      // returns without reporting.
      this._timer_report_battery_soc.Enabled = false;
      this._timer_report_battery_soc.Elapsed -= new ElapsedEventHandler(timer_report_battery_soc_Elapsed);

      this._timer_current_measure.Stop();
      this._timer_current_measure.Enabled = false;
      this._timer_current_measure.Elapsed -= new ElapsedEventHandler(timer_current_measure_Elapsed);

      if (pTData.currentmeter.InterfaceType == NationalInstruments.VisaNS.HardwareInterfaceType.Serial)
        pTData.currentmeter.SetSystemLocal();
      pTData.currentmeter.Close();
    }

    // measure current
    private void timer_current_measure_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (pTData.currentmeter == null)
        return;

      double cur = readValue();
      if (Double.IsNaN(cur))
      {
        DConsole.WriteLine(DebugLevel.ERROR, "Current Read result : double.NaN");
        return;
      }
      // Holds milliseconds since Start, not seconds.
      double sec = (DateTime.Now - _prevTime).TotalMilliseconds;

      _check_count++;
      _now_current = cur;
      _sum_current += cur;
      _avg_current = _sum_current / _check_count;
      // Readings 0.1, 0.2 and 0.3 give sum 0.6, count 3, average 0.2, and after 3000 ms a total of
      // 600.
      double t_current = _avg_current * sec;
      // With the default capacity the limit is 7,776,000; a rejected total leaves the previous
      // _total_current in place.
      if (Math.Abs(t_current) >= _total_bat_cap * 1.2)
      {
        // If theresult of charge capacity has an abnormal value, ignore it.
        // Current value is not trustworthy
        DConsole.WriteLine(DebugLevel.ERROR, string.Format("time({0}), count({1}), current({2}), sum current({3}), avg current({4})", sec, _check_count, cur, _sum_current, _avg_current));
        return;
      }
      _total_current = t_current;
    }

    /// <summary>
    /// Closes a separate interface port only; the timers and the current meter are untouched, and
    /// null is ignored.
    /// </summary>
    internal void Stop(VisaInterface ifacePort)
    {
      DConsole.WriteLine(DebugLevel.FLOW, String.Format("ifacePort is {0}", (ifacePort == null) ? "NULL" : "NOT NULL"));

      if (ifacePort == null)
        return;
      ifacePort.Close();
    }

    public void Set_now_soc(double soc)
    {
      // The soc argument is a percentage from 0 to 100. This sets the starting charge as that
      // share of the total, for example 50 of 6,480,000 gives 3,240,000. A later Capacity does not
      // change it.
      _init_bat_cap = _total_bat_cap * soc / 100.0;

    }

    // report battery soc
    private void timer_report_battery_soc_Elapsed(object sender, ElapsedEventArgs e)
    {
      System.Timers.Timer t = (System.Timers.Timer)sender;
      if (t.Enabled == false)
        return;
      double current_capacity = 0;
      long elapsed = 0;

      _measured_soc = cal_soc(e.SignalTime, out current_capacity, out elapsed, _opMode);

      if (double.IsNaN(current_capacity))
        return;

      if (_OnUpdatedSoC_Event != null)
      {
        // Dividing by 3600 undoes the factor in Capacity, so 2,592,000 is reported as 720;
        // Math.Round with no mode rounds halves to even.
        int capacity = (int)Math.Round((current_capacity / 3600), 0);
        UpdatedSoCEventArgs soc_args = new UpdatedSoCEventArgs(_measured_soc, capacity, elapsed);
        _OnUpdatedSoC_Event(this, soc_args);
      }
    }

    private double cal_soc(DateTime timeStamp, out double current_capacity, out long elapsed, OPERATION_MODE mode)
    {
      // Whole seconds since Start, taken before the current event so both events carry the same
      // value.
      elapsed = timer_get_elapsed();

      if (_OnUpdatedCurrent_Event != null)
      {
        UpdatedCurrentEventArgs ucEvArgs = new UpdatedCurrentEventArgs(_now_current, _avg_current, _total_current, elapsed);
        _OnUpdatedCurrent_Event(this, ucEvArgs);
      }

      // Both modes add the total to the starting charge from Set_now_soc; with 3,240,000 and a
      // total of -648,000 this gives 2,592,000, which is 40 percent of 6,480,000.
      if (pTData.equalizeInitialSOC == true)
      {
        current_capacity = (mode == OPERATION_MODE.DISCHARGING)
          ? _init_bat_cap + _total_current : _total_current + _init_bat_cap;
      }
      else
      {
        // Without equalizing, discharging adds the total to the full reference charge, and other
        // modes use the total alone.
        current_capacity = (mode == OPERATION_MODE.DISCHARGING)
          ? _total_bat_cap + _total_current : _total_current;
      }
      // A zero or NaN capacity reports SoC 0 and avoids dividing by zero when Capacity is 0. A NaN
      // out value lets the caller skip the report.
      if (double.IsNaN(current_capacity) || current_capacity == 0)
        return 0;

      return current_capacity * 100.0 / _total_bat_cap;
    }

    private long timer_get_elapsed()
    {
      // Integer division truncates, so 25,000,000 ticks is 2 seconds.
      return (DateTime.Now.Ticks - _ref_time) / TimeSpan.TicksPerSecond;
    }

    private double readValue()
    {
      double ret = 0;
      // Returns 0, not NaN, so this value would be counted as a reading by a caller.
      if (pTData.currentmeter == null)
        return 0;

      // Holds the mutex across the stored-reading query and the read, so the pair is not
      // interleaved with another caller using this mutex. Every return path, and a throw, releases it.
      currentMutex.WaitOne();
      try
      {
        // With nothing stored the NaN makes the measure handler drop the tick before any counter
        // changes.
        if (pTData.currentmeter.QueryNumberOfStoredReading() == 0)
        {
          DConsole.WriteLine(DebugLevel.FLOW, "Number of Stored Reading is Zero(0)");
          return Double.NaN;
        }
        ret = pTData.currentmeter.MeasureCurrent();
      }
      finally
      {
        currentMutex.ReleaseMutex();
      }
      // Double.Equals treats NaN as equal to NaN, unlike ==, so a NaN reading is logged and
      // returned unchanged; otherwise a positive shunt divides it, so 0.05 with 0.1 becomes 0.5.
      if (ret.Equals(Double.NaN))
        DConsole.WriteLine(DebugLevel.ERROR, "Error! During current(Shunt resistor) measurement. value:" + ret.ToString());
      else if (pTData.shuntResistorValue > 0)
        ret /= pTData.shuntResistorValue;

      return ret;
    }

    /// <summary>
    /// Value is the cal_soc percentage, Capacity the rounded charge divided by 3600, and Elapsed
    /// whole seconds since Start.
    /// </summary>
    public class UpdatedSoCEventArgs : EventArgs
    {
      public double Value { get; private set; }
      public int Capacity { get; private set; }
      public long Elapsed { get; private set; }

      public UpdatedSoCEventArgs(double soc, int capacity, long elapsed)
      {
        Value = soc;
        Capacity = capacity;
        Elapsed = elapsed;
      }
    }

    /// <summary>
    /// Carries the latest reading, the running average, the last accepted accumulated total and
    /// whole seconds since Start.
    /// </summary>
    public class UpdatedCurrentEventArgs : EventArgs
    {
      public double CurrentValue { get; private set; }
      public double AverageCurrentValue { get; private set; }
      public double TotalCurrent { get; private set; }
      public long Elapsed { get; private set; }

      public UpdatedCurrentEventArgs(double value, double avgValue, double total, long elapsed)
      {
        CurrentValue = value;
        AverageCurrentValue = avgValue;
        TotalCurrent = total;
        Elapsed = elapsed;
      }
    }

    public class UpdatedVoltageEventArgs : EventArgs
    {
      public double VoltageValue { get; private set; }

      public UpdatedVoltageEventArgs(double value)
      {
        VoltageValue = value;
      }
    }
  }
}
