using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Timers;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// Tracks the target's state of charge, voltage and time, either polled from the dongle on a
    /// timer or parsed from serial messages, and raises an event on every assignment even when the
    /// value is unchanged.
    /// </summary>
    public class UpdateTargetSoc : IDisposable
    {
        InterfaceTargetSerial _port;
        PerformanceTestData pTData;
        public InterfaceTargetSerial portInt
        {
            get 
            {
                return _port;
            }
            set 
            {
                this._port = value;
                // Each set adds the handlers again without removing them from the previous port,
                // so assigning twice makes one message get parsed twice.
                _port.DataReceived += new dataReceived(this.DataReceivedFromTarget);
                _port.SerialportErrorReceived += new SerialErrorReceived(SerialportErrorReceived_Handler);
            }
        }
        /// <summary>
        /// Counts only messages that gave a valid SoC, not every message received.
        /// </summary>
        int data_count = 0;//data counter
        public int dataCount
        {
            get { return data_count; }
            set { data_count = value; }
        }
        #region SoC event handler
        //Declare delegate
        public delegate void updatedSoC(object sender, UpdatedSoCEventArgs arg);
        public class UpdatedSoCEventArgs : EventArgs
        {
            public UpdatedSoCEventArgs(double soc)
            {
                Value = soc;
            }
            public double Value { get; private set; }
        }
        public event updatedSoC OnUpdatedSoC;
        public double SoC
        {
            get { return _target_soc; }
            set
            {
                _target_soc = value;
                // The field is read twice, so a handler removed on another thread between the
                // check and the call can still end up as null here.
                if (OnUpdatedSoC != null)
                {
                    // The handler runs on whichever thread set SoC, which can be a timer or serial
                    // thread, so a Windows Forms listener must marshal to the UI thread itself.
                    OnUpdatedSoC(this, new UpdatedSoCEventArgs(this._target_soc));
                }
            }
        }
        #endregion
        #region Target voltage event handler
        //Declare delegate
        public delegate void updatedTargetVoltage(object sender, UpdatedTargetVoltageEventArgs arg);
        public class UpdatedTargetVoltageEventArgs : EventArgs
        {
            public UpdatedTargetVoltageEventArgs(int voltage)
            {
                Value = voltage;
            }
            public int Value { get; private set; }
        }
        public event updatedTargetVoltage OnUpdatedTargetVoltage;
        int _target_voltage = 0;
        public int ReadTargetVoltage
        {
            get { return _target_voltage; }
            set
            {
                _target_voltage = value;
                if (OnUpdatedTargetVoltage != null)
                {
                    OnUpdatedTargetVoltage(this, new UpdatedTargetVoltageEventArgs(this._target_voltage));
                }
            }
        }
        #endregion
        #region Target time event handler
        //Declare delegate
        public delegate void updatedTargetTime(object sender, UpdatedTargetTimeEventArgs arg);
        public class UpdatedTargetTimeEventArgs : EventArgs
        {
            public UpdatedTargetTimeEventArgs(int time)
            {
                Value = time;
            }
            public int Value { get; private set; }
        }
        public event updatedTargetTime OnUpdatedTargetTime;
        int _target_time = 0;
        public int ReadTargetTime
        {
            get { return _target_time; }
            set
            {
                _target_time = value;
                if (OnUpdatedTargetTime != null)
                {
                    OnUpdatedTargetTime(this, new UpdatedTargetTimeEventArgs(this._target_time));
                }
            }
        }
        #endregion
        //for Data parsing
        string seperatorSWFG = "LANNETOR_SWFG SOC=";
        string seperatorSoc = "SOC=";
        string seperatorVolt = "VOL=";
        string seperatorTime = "TIME=";

        //timer for sending AT command to target device to get SoC
        private System.Timers.Timer _timer_requestSoC = new System.Timers.Timer();
        //value of target SoC
        double _target_soc = -1; //-1 is initial value before reading SoC
        /// <summary>
        /// Refresh interval of SoC from remote device
        /// </summary>
        public double Interval
        {
            get { return this._timer_requestSoC.Interval; }
            set
            {
                // A running timer is stopped and restarted so the new interval counts from now.
                if (this._timer_requestSoC.Enabled)
                {
                    this._timer_requestSoC.Stop();
                    this._timer_requestSoC.Interval = value;
                    this._timer_requestSoC.Start();
                }
                else
                {
                    this._timer_requestSoC.Interval = value;
                }
            }
        }

        /// <summary>
        /// Splitting on both space and '=' makes each value the token right after its key, e.g.
        /// "VOL=3391 SOC=723" gives VOL, 3391, SOC, 723.
        /// </summary>
        string[] separators = {" ", "="};

        public UpdateTargetSoc(PerformanceTestData data)
        {
            pTData = data;
        }
        public void Dispose()
        {
            this._timer_requestSoC.Dispose();
        }

        /// <summary>
        /// Opens the serial link only; returns false when no port is set or it fails to open.
        /// </summary>
        public bool Start()
        {
            Utility.DConsole.WriteLine( Utility.DebugLevel.FLOW, String.Format("_port({0})", (this._port == null) ? "NULL" : "not NULL"));
            if (this._port == null)
            {
                return false;
            }
            else
            {
                //if success in opening, return true, otherwise false.
                if (_port.Open() == false)
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Only dongle mode starts the timer; the arguments are not read and the flag comes from
        /// the test data, so UART mode returns false.
        /// </summary>
        public bool Start(bool useBleDongle, int interval)
        {
            Utility.DConsole.WriteLine( Utility.DebugLevel.FLOW, String.Format("useDongleInterface({0})", pTData.useDongleInterface.ToString()));
            if (pTData.useDongleInterface)
            {
                // The handler is removed before it is added, so a second Start without Stop still
                // reads the dongle SoC once per tick.
                this._timer_requestSoC.Elapsed -= new ElapsedEventHandler(this.timer_requestSoC_Dongle_Elapsed);
                this._timer_requestSoC.Elapsed += new ElapsedEventHandler(this.timer_requestSoC_Dongle_Elapsed);
                _timer_requestSoC.Enabled = true;
                _timer_requestSoC.Start();
                return true;
            }
            else
            {
                return false;
            }

        }

        public void Stop()
        {
            Utility.DConsole.WriteLine( Utility.DebugLevel.FLOW, String.Format("_port({0})", (this._port == null) ? "NULL" : "not NULL"));
            // The timer is stopped first, so a dongle-only run with no port set stops too.
            this._timer_requestSoC.Stop();
            this._timer_requestSoC.Enabled = false;
            if (pTData.useDongleInterface)
            {
                // Which handler is detached depends on the flag as it is now, so changing the flag
                // between Start and Stop leaves the dongle handler attached.
                this._timer_requestSoC.Elapsed -= new ElapsedEventHandler(this.timer_requestSoC_Dongle_Elapsed);
            }
            else
            {
                this._timer_requestSoC.Elapsed -= new ElapsedEventHandler(this.timer_requestSoC_Elapsed);
            }

            if (this._port == null)
            {
                return;
            }

            // The port is disposed but the field keeps the reference; its Dispose only closes,
            // so a later Start opens it again.
            this._port.Close();
            this._port.Dispose();
        }

        //Reset SerialPort to target
        public void ResetSerialPort()
        {
            Utility.DConsole.WriteLine( Utility.DebugLevel.FLOW, String.Format("_port({0})", (this._port == null) ? "NULL" : "not NULL"));
            if (this._port == null)
            {
                return;
            }

            // Called from the serial error event, so it runs on the port's event thread.
            bool open_result = this._port.ReOpen();
            Utility.DConsole.WriteLine( Utility.DebugLevel.ERROR, "Monitoring. Trying to re-open. Open result(" + open_result.ToString() + ")");
        }
        #region event and function for LMT22
        // SoC request timer event handlers
        private void timer_requestSoC_Dongle_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Copies whatever the dongle last reported, so SoC updates at the timer rate even
            // without new data.
            SoC = pTData.BleDongleSOC;
        }
		#endregion
		#region event and handler for UART
        // SoC request timer event handlers
        private void timer_requestSoC_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this._port == null)
            {
                return;
            }

            this._port.Send("AT+FUELGAIC=1");
        }
		#endregion
        //parsing received buffer 
        private void DataReceivedFromTarget(object sender, SerialPortEventArgs arg)
        {
            string protocolText = arg.ReceivedData;
            bool imageMsg = false;//Make not to be recognized SoC data
            //Data receive is done.
            if (protocolText == null ||
                protocolText.Equals(String.Empty))
            {
                return;
            }

            Utility.DConsole.WriteLine( Utility.DebugLevel.DATA, "Received message:" + protocolText);

            //**Example
            //LANNETOR_SWFW:210=image-ok
            //LANNETOR_SWFG VOL=3391 SOC=723 CAP=28466 AVGCUR=30 TEMP=213 AVGPWR=63 DBITS=0x00000006 T=1082
            //LANNETOR_UA 68 0c F0 C7 3A 0D 00 00 08 F0 57 0E 5E 0F 68 0C 00 13 F0 

            //for target SoC
            string[] msgArray = protocolText.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
            // socIdx and voltageIdx point at the token after the key and can be one past the end
            // when the key comes last.
            int i = 0;
            int socIdx = -1;
            int voltageIdx = -1;
            int timeIdx = -1;
            double result_soc = -1;
            foreach (string text in msgArray)
            {
                if (text.Equals("SOC"))
                {
                    socIdx = i + 1;
                }
                if (text.Equals("VOL"))
                {
                    voltageIdx = i + 1;
                }
                // Firmware image or bootloader messages carry no SoC; they are reported as -100 so
                // they differ from an ordinary invalid -1.
                if (text.StartsWith("image") ||
                    text.Equals("Bootloader")) //0x00000040
                {
                    imageMsg = true;
                }
                i++;
            }
          
            //발견 못하면 -1
            if (socIdx == -1 || voltageIdx == -1)
            {
                //if there's no valid SOC value, SOC is set to -1
                if (imageMsg)
                {
                    SoC = -100;
                }
                else
                {
                    SoC = -1;
                }
                
            }
            else
            {
                try
                {
                    // Raw value is tenths, e.g. "723" gives 72.3. A non-numeric token throws
                    // FormatException, caught below, and result_soc stays -1.
                    result_soc = Convert.ToDouble(msgArray[socIdx]) / 10;
                    // The bound applies after dividing by ten: 0 to 100 percent.
                    if (result_soc < 0 || result_soc > 100)
                    {
                        result_soc = -1;
                    }
                }
                catch (SystemException e)
                {
                    Utility.DConsole.WriteLine( Utility.DebugLevel.ERROR, e.Message);
                }

                // When the index was past the end, result_soc stays -1 and this falls through to
                // the invalid branch.
                if (result_soc >= 0)
                {
                    data_count += 1; // increasing data counter
                    // SoC is raised before the voltage is read, so listeners see the new SoC along
                    // with the previous voltage.
                    SoC = result_soc;

                    int result_voltage;
                    try
                    {
                        // Int16 throws OverflowException for values over 32767, and a non-numeric
                        // token FormatException; both are caught below like a missing value.
                        result_voltage =  Convert.ToInt16(msgArray[voltageIdx]);
                        // Negative voltages are dropped quietly and the earlier valid SoC stays in
                        // place.
                        if (result_voltage >= 0)
                        {
                            ReadTargetVoltage = result_voltage;
                        }
                    }
                    catch (SystemException e)
                    {
                        Utility.DConsole.WriteLine( Utility.DebugLevel.ERROR, e.Message);
                        // A message with VOL as its last token, or no number after it, undoes the
                        // SoC already raised above by raising -1 right after it.
                        SoC = -1;
                        return;
                    }

                    Utility.DConsole.WriteLine( Utility.DebugLevel.DATA, String.Format("Parsed SOC({0}), Voltage({1})", result_soc, result_voltage));
                }
                else
                {
                    SoC = -1;
                }
            }

        }
        private void SerialportErrorReceived_Handler(object sender, SerialErrorReceivedEventArgs arg)
        {
            Utility.DConsole.WriteLine( Utility.DebugLevel.ERROR, String.Format("Serial Port error type({0})", arg.EventType));
            this.ResetSerialPort(); //re-open COM port if IO error is occured
        }
        /// <summary>
        /// Returns the integer after "TIME=" up to the end of the message, or -1 when the key is
        /// missing, the text is not a number or the value is not positive.
        /// </summary>
        private int getTargetTimefromMessage(string msg)
        {
            int idx = msg.IndexOf(seperatorTime);
            int time = 0;

            if (idx < 0)
            {
                return -1;
            }
            else
            {
                try
                {
                    idx += seperatorTime.Length;
                    // Everything to the end of the message must be numeric, e.g. "TIME=1082" gives
                    // 1082 but "TIME=1082 X" gives -1.
                    time = Convert.ToInt32(msg.Substring(idx, msg.Length - idx));
                    if (time > 0)
                    {
                        return time;
                    }
                }
                catch (SystemException e)
                {
                    Utility.DConsole.WriteLine( Utility.DebugLevel.ERROR, e.Message);
                }
            }
            return -1;

        }
    }
}
