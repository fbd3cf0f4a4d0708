/*
 * Runs a Windows Forms dialog that drives a native BLE library through a polled state machine to
 * find a device, connect to it and read its battery state of charge. The Scan click opens the
 * chosen COM port and starts a 150 ms timer. On each tick the timer pumps the native message
 * handler, reads the native state and acts on it: it starts a scan, fills the device list, calls
 * the skip variant of notifier registration or requests a SOC read. Clicking a listed device asks
 * for confirmation and passes its scan index to the native connect call. A second 900 ms timer,
 * started once notifications are registered, requests more SOC reads; each valid value is shown,
 * stored in the shared PerformanceTestData and raised through get_blesoc.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Timers;

namespace PerformanceTestLibrary
{
    /// <summary>
    /// The timer handler writes socfm_state, bScan and scan_count on a thread-pool thread, and
    /// update_bdaddr_list rewrites them on the UI thread, so both threads share these fields.
    /// </summary>
    public class BleSoc : Form
    {
        /*
         *  The current state of SOCFM
         */
        public enum Socfm_State
        {
            /// <summary>
            /// The timer handler compares these values with the result of CSOCFM_get_state, and
            /// update_lbBLEstatus uses them as indexes into its name array. The order 0 to 12 must
            /// stay in step with both.
            /// </summary>
            STATE_INITIALIZED = 0,
            STATE_SCANNING,
            STATE_SCAN_COMPLETED,
            STATE_CONNECT_READY,
            STATE_CONNECTED,
            STATE_REGISTER_NOTIFIER_READY,
            STATE_REGISTER_NOTIFIER,
            STATE_REGISTERED_NOTIFIER,
            STATE_READY_BATT_LEVEL,
            STATE_DONE_READ_BATT_LEVEL,
            STATE_DISCONNECT,
            STATE_CLOSED,
            STATE_NONE
        }

        /*
         * Scan list format in C code
         */
        public struct slist
        {
            /// <summary>
            /// Only entries whose free byte is 0 are added to the device list by
            /// update_bdaddr_list.
            /// </summary>
            public byte free;
            /// <summary>
            /// Marshalled inline as exactly 6 bytes; ByteArrayToMACString prints them from the last
            /// byte to the first.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] addr;     // Scanned BDADDR
            public UInt16 conidx;   // Scanned connection index
            public UInt16 conhdl;   // Scanned connection handle
            public byte idx;
            public sbyte rssi;
            public byte data_len;
            /// <summary>
            /// Marshalled as an inline 32-character buffer and shown in the DevName column of the
            /// list.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string data;
        };

        /// <summary>
        /// Holds the three column texts of the row the user confirmed; cnt is the scan index as
        /// text and is parsed back to a number for the connect call.
        /// </summary>
        private struct bdaddr
        {
            public string cnt;
            public string devName;
            public string bdaddress;

            public bdaddr(string acount, string adevName, string abdaddress)
            {
                cnt = acount;
                devName = adevName;
                bdaddress = abdaddress;
            }
        };

        /// <summary>
        /// Texts of the activated row joined by newlines, shown in the connection prompt.
        /// </summary>
        public string ConnList;
        /// <summary>
        /// The answer to the last connection prompt; the connect call is made only on Yes.
        /// </summary>
        public DialogResult connRes;

        private bdaddr   SelConnDev;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader column_dcount;
        private System.Windows.Forms.ColumnHeader column_bdaddr;
        private System.Windows.Forms.ColumnHeader column_dName;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btGetSOC;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbBLEStatus;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbBLESOCvalue;
        private System.Windows.Forms.Label lbBLEstatuss;
        private System.Windows.Forms.ComboBox cbComport;

        /*
         * Handler of SOCF.dll for BLE SOC functions  
         */
        [DllImport("SOCFMonitor.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_initialize(UInt16 abc);
        /// <summary>
        /// Used by the rescan branch of the Scan click, when the port is already open.
        /// </summary>
        [DllImport("SOCFMonitor.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_initialize_no_uart();

        /*
         * Basic test function
         */
        [DllImport("SOCFMonitor.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSomethingInC(UInt16 ExampleParam, Char AnotherExampleParam);

        /*
         *  Handler BLE soc .dll
         *  Includes (almost) GAP-related functionality which requires HCI transfer and result of which can't be
         *  monitored from SOCF.dll.
         */
        [DllImport("SOCFMonitor.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_ble_handle();
        [DllImport("SOCFMonitor.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_scan_ready();
        /// <summary>
        /// Fills the caller's array in place and returns a count, which the caller uses to decide
        /// whether to refresh the list.
        /// </summary>
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_get_scan_list([In, Out]slist[] scanList);

        /*
         * Monitoring Function
         */
        // Monitor whether scan is done or not
        [DllImport("SOCFMonitor.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_get_state();
        // Copy scan list from SOCFM
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_get_scan_list_from_socfm([In, Out] slist[] scanList);

        /*
         * Handler for SOCF.dll
         * that is part of functionality from socmon.c
         */
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_scan_connect(UInt16 idx);
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_register_notify();
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_register_notify_skip();
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_read_soc();
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_get_soc();
        [DllImport("SOCFMonitor.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CSOCFM_scan_start();

        /// <summary>
        /// Subscribers receive the SOC percentage, and only values from 0 to 100 are passed on.
        /// </summary>
        public delegate void UpdateBleSocHandler(int soc_val);
        public event UpdateBleSocHandler get_blesoc;

        /// <summary>
        /// Copies the event to a local first, so an unsubscribe between the null check and the call
        /// cannot leave a null delegate to invoke. Any batt_soc outside 0 to 100 raises nothing.
        /// </summary>
        public void UpdateBleSoc()
        {
            UpdateBleSocHandler handler = get_blesoc;
            if ((handler != null) && (batt_soc >= 0) && (batt_soc <= 100))
                handler(batt_soc);
        }

        public static int test_count = 0;

        /// <summary>
        /// Runs every 150 ms on a thread-pool thread, because no SynchronizingObject is set. Each
        /// tick works the native message queue first and then reacts to the state it reports,
        /// posting label and list updates to the UI thread with BeginInvoke.
        /// </summary>
        public void timer_ble_msg_Elapsed(object sender, ElapsedEventArgs e)
        {
            /*
             *  Handler of BLE soc .dll
             *  Includes (almost) GAP-related functionality which requires HCI transfer and result of which can't be
             *  monitored from SOCF.dll.
             */
            CSOCFM_ble_handle();            
            // Read after CSOCFM_ble_handle, so the state takes in any messages that call just
            // processed.
            socfm_state = CSOCFM_get_state();
            
            Console.WriteLine("Calnorix >>> timer_ble_msg_Elapsed, i=["+i+"], socfm_state["+socfm_state+"]\n");
            i++;
            if(socfm_state == (int)Socfm_State.STATE_INITIALIZED)
            {
                Console.WriteLine("Calnorix >>> STATE_INITIALIZED");
                // socfm_state is boxed into the BeginInvoke argument array, so the UI sees the
                // value from this tick even if a later tick changes the field.
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus),socfm_state);
                
                // Clearing bScan here lets the next STATE_SCAN_COMPLETED fetch and list devices
                // again after a rescan.
                bScan = false;
                CSOCFM_scan_start();
            }
            else if(socfm_state == (int)Socfm_State.STATE_SCANNING)
            {
                Console.WriteLine("Calnorix >>> STATE_SCANNING");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
            }
            else if((socfm_state==(int)Socfm_State.STATE_SCAN_COMPLETED) && (!bScan))
            {
                // Set before the list is fetched, so later ticks that still see
                // STATE_SCAN_COMPLETED skip this branch and rows are not added twice.
                bScan=true;
                Console.WriteLine("Calnorix >>> STATE_SCAN_COMPLETED");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);

                scan_count = CSOCFM_get_scan_list(scanList);
                if (scan_count != 0)
                {
                    Console.WriteLine("Calnorix >>> Scan_count[" + scan_count + "]\n");
                    // The rows are added on the UI thread by update_bdaddr_list, which reads the
                    // list again with its own native call.
                    this.BeginInvoke(new TimerEventFiredDelegate(update_bdaddr_list));
                }


            }
            else if(socfm_state == (int)Socfm_State.STATE_CONNECT_READY)
            {
                Console.WriteLine("Calnorix >>> STATE_CONNECT_READY");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
            }
            else if (socfm_state == (int)Socfm_State.STATE_CONNECTED)
            {
                Console.WriteLine("Calnorix >>> STATE_CONNECTED");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
            }
            else if (socfm_state == (int)Socfm_State.STATE_REGISTER_NOTIFIER_READY)
            {
                Console.WriteLine("Calnorix >>> STATE_REGISTER_NOTIFIER_READY");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
                // The skip variant is called on every tick that still reads this state.
                CSOCFM_register_notify_skip();
            }
            else if (socfm_state == (int)Socfm_State.STATE_REGISTER_NOTIFIER)
            {
                Console.WriteLine("Calnorix >>> STATE_REGISTER_NOTIFIER ...");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
            }
            else if (socfm_state == (int)Socfm_State.STATE_REGISTERED_NOTIFIER)
            {
                Console.WriteLine("Calnorix >>> STATE_REGISTERED_NOTIFIER");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);

                // timer_soc_started keeps later ticks in this state from restarting the SOC timer
                // every 150 ms; StopSOCTimer clears it.
                if (_timer_soc != null && !timer_soc_started)
                {
                    _timer_soc.Start();
                    timer_soc_started = true;
                }

                // Requests a read at once; the value arrives later through the
                // STATE_DONE_READ_BATT_LEVEL branch.
                CSOCFM_read_soc();
            }
            else if (socfm_state == (int)Socfm_State.STATE_READY_BATT_LEVEL)
            {
                Console.WriteLine("Calnorix >>> STATE_READY_BATT_LEVEL");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
            }
            else if (socfm_state == (int)Socfm_State.STATE_DONE_READ_BATT_LEVEL)
            {
                Console.WriteLine("Calnorix >>> STATE_DONE_READ_BATT_LEVEL");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
                // This runs on every tick that reads this state, so one reading can be counted
                // more than once by read_cnt in update_lbBLESOCvalue.
                batt_soc = CSOCFM_get_soc();
                Console.WriteLine("Calnorix >>> BATT SOC=[" + batt_soc + "]\n");

                // An out-of-range value is neither shown nor stored, so the label and BleDongleSOC
                // keep the last valid reading.
                if (batt_soc >= 0 && batt_soc <= 100)
                {
                    this.BeginInvoke(new TimerEventFiredDelegate_forSoc(update_lbBLESOCvalue), batt_soc);
                    pTData.BleDongleSOC = batt_soc;
                }

            }
            else
            {
                // Every other value lands here, including DISCONNECT, CLOSED, NONE and -1;
                // update_lbBLEstatus shows -1 as UnInitialized.
                Console.WriteLine("Calnorix >>> STATE_NONE");
                this.BeginInvoke(new TimerEventFiredDelegate_forLb(update_lbBLEstatus), socfm_state);
            }
        }

        public void updateBLEstatus(String str)
        {

        }

        /// <summary>
        /// Asks for a SOC read only when the native state is REGISTERED_NOTIFIER or
        /// READY_BATT_LEVEL; in any other state it does nothing. Called by the SOC timer and the
        /// Get SOC button, and the result is picked up by the polling timer.
        /// </summary>
        public void get_BLE_SOC()
        {
            int get_state = CSOCFM_get_state();
            if (get_state == (int)Socfm_State.STATE_REGISTERED_NOTIFIER || get_state == (int)Socfm_State.STATE_READY_BATT_LEVEL)
            {
                Console.WriteLine("Calnorix >>> get_BLE_SOC");
                CSOCFM_read_soc();
            }
        }

        public System.Timers.Timer _timer_ble_msg= new System.Timers.Timer();
            

        /// <summary>
        /// Stops both timers together and clears timer_soc_started, so the SOC timer is started
        /// again the next time polling reaches STATE_REGISTERED_NOTIFIER.
        /// </summary>
        public void StopSOCTimer()
        {
            if (_timer_soc != null)
            {
                _timer_soc.Stop();
                timer_soc_started = false;
                _timer_ble_msg.Stop();
            }
        }

        /// <summary>
        /// Every 900 ms this reuses the same state-gated read request as the Get SOC button.
        /// </summary>
        private void _timer_soc_Elapsed(object sender, ElapsedEventArgs e)
        {
            get_BLE_SOC();
        }

        public System.Timers.Timer _timer_soc = new System.Timers.Timer();

        /// <summary>
        /// Nine slots are passed by reference to both native scan-list calls, which write into
        /// them.
        /// </summary>
        private slist[] scanList = new slist[9];
        /// <summary>
        /// Rows are appended and never cleared here; the rescan branch of the Scan click clears the
        /// list first. Row text k is the slot index that the connect call later receives.
        /// </summary>
        private void update_bdaddr_list()
        {
            Console.WriteLine("Calnorix >>> update_bdaddr_list\n");
            socfm_state = CSOCFM_get_state();

            Console.WriteLine("Calnorix >>> socfm_state" + socfm_state + "\n");
            scan_count = CSOCFM_get_scan_list_from_socfm(scanList);
            for (int k = 0; k < scan_count; k++)
            {
                // Add BDADDR to the list
                if (scanList[k].free == 0)
                {
                    string bdaddr = String.Empty;
                    Console.WriteLine("Calnorix >>> addr : " + scanList[k].addr.ToString() + "\n");
                    bdaddr = ByteArrayToMACString(scanList[k].addr, 6);
                    Console.WriteLine("Calnorix >>> output : " + bdaddr + " \n");
                    // Column order matches the headers: count, device name, address.
                    listView1.Items.Add(new ListViewItem(new string[] { k.ToString(), scanList[k].data, bdaddr }));
                }
            }


        }

        /// <summary>
        /// Only sets up the SOC timer here; the polling timer stays in the Scan click, where the
        /// COM port is opened.
        /// </summary>
        public BleSoc(PerformanceTestData data)
        {
            InitializeComponent();
            pTData = data;
            _timer_soc.Interval = 900;  // 900ms with interval of _timer_ble_msg (150ms)
            _timer_soc.Elapsed += new ElapsedEventHandler(_timer_soc_Elapsed);

        }


        public void clear_scan_list(){
            listView1.Items.Clear();
        }

        /// <summary>
        /// Two uppercase hex digits per byte with no separator; for example {0x0A, 0xFF} gives
        /// "0AFF".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Walks from index size-1 down to 1, adding a colon after each byte, and then adds byte 0.
        /// For example, bytes 01 02 03 04 05 06 give "06:05:04:03:02:01".
        /// </summary>
        public static string ByteArrayToMACString(byte[] ba, int size)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            for (int k=size-1;k>0;k--)
                hex.AppendFormat("{0:X2}:", ba[k]);
            hex.AppendFormat("{0:X2}", ba[0]);
            return hex.ToString();
        }

        private void bdaddr_list_Load(object sender, EventArgs e)
        {
            Console.WriteLine("Calnorix >>> bdaddr_list_Load\n");
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
                Text = "No Selected Item";
            else
                Text = listView1.SelectedItems[0].Text;
            MessageBox.Show(Text);
        }

        /// <summary>
        /// The list uses OneClick activation, so one click on a row brings up the prompt;
        /// MultiSelect is off, so SelectedItems[0] is that row.
        /// </summary>
        private void listView1_ItemActivate(object sender, EventArgs e)
        {
   
            ConnList = listView1.SelectedItems[0].SubItems[0].Text + "\n" +
                     listView1.SelectedItems[0].SubItems[1].Text + "\n" +
                     listView1.SelectedItems[0].SubItems[2].Text;


            connRes = MessageBox.Show(ConnList +"\n\nDo you want to connect ?","Connection", MessageBoxButtons.YesNo);
		
            if (connRes == DialogResult.Yes)
            {
                SelConnDev.cnt = listView1.SelectedItems[0].SubItems[0].Text;
                SelConnDev.devName = listView1.SelectedItems[0].SubItems[1].Text;
                SelConnDev.bdaddress = listView1.SelectedItems[0].SubItems[2].Text;

                // The DevCount text is the scan slot index, for example "2" becomes 2.
                CSOCFM_scan_connect(Convert.ToUInt16(SelConnDev.cnt));
            }

        }

        /// <summary>
        /// Written by the timer handler and by update_bdaddr_list from CSOCFM_get_state results.
        /// </summary>
        public int socfm_state;

        public int batt_soc;
        /// <summary>
        /// Set from the port picker; 0 means no port has been chosen, and both buttons refuse to go
        /// on in that case.
        /// </summary>
        public ushort comport;
        /// <summary>
        /// Counts valid SOC values shown on the label since the form was created; it is never
        /// reset.
        /// </summary>
        public int read_cnt = 0;
        /// <summary>
        /// Counts polling ticks; used only in the log line.
        /// </summary>
        public int i = 0;

        /// <summary>
        /// Decides whether the Scan click opens the port and starts polling, or only rescans.
        /// </summary>
        public bool uart_opened = false;
        public bool timer_soc_started = false;

        public bool bScan = false;
        public int scan_count = 0;

        private PerformanceTestData pTData;

        /// <summary>
        /// A negative value resets the label to "-" and returns without counting or raising the
        /// event. Otherwise the value is shown with the count, for example 57 on the third read
        /// gives "57 % ( read_cnt : 3 )", and then get_blesoc is raised.
        /// </summary>
        public void update_lbBLESOCvalue(int soc)
        {
            if (soc < 0)
            {
                lbBLESOCvalue.Text = "-";
                return;
            }

            read_cnt++;
            string str = soc.ToString() + " % ( read_cnt : " + read_cnt.ToString() + " )";

            lbBLESOCvalue.Text = str;

            UpdateBleSoc();
        }

        //
        // Update string of lbBLEstatus based on socfm_state
        //
        public void update_lbBLEstatus(int status)
        {
            // -1 is handled before the array lookup.
            if (status == -1)
            {
                lbBLEstatuss.Text = "UnInitialized";
                return;
            }

            // The names follow the enum order, so the index equals the state value; for example 7
            // shows STATE_REGISTERED_NOTIFIER.
            string[] socfm_state_str = { "STATE_INITIALIZED",
                                       "STATE_SCANNING",
                                       "STATE_SCAN_COMPLETED",
                                       "STATE_CONNECT_READY",
                                       "STATE_CONNECTED",
                                       "STATE_REGISTER_NOTIFIER_READY",
                                       "STATE_REGISTER_NOTIFIER",
                                       "STATE_REGISTERED_NOTIFIER",
                                       "STATE_READY_BATT_LEVEL",
                                       "STATE_DONE_READ_BATT_LEVEL",
                                       "STATE_DISCONNECT",
                                       "STATE_CLOSED",
                                       "STATE_NONE"};

            lbBLEstatuss.Text = socfm_state_str[status];
        }

        /// <summary>
        /// Signatures that let the timer thread post list, status and SOC updates to the UI thread
        /// with BeginInvoke.
        /// </summary>
        delegate void TimerEventFiredDelegate();
        delegate void TimerEventFiredDelegate_forLb(int status);
        delegate void TimerEventFiredDelegate_forSoc(int soc);

        private void button1_Click(object sender, EventArgs e)
        {
            // scan
            int ret = 0;
            // Resets the SOC label without raising get_blesoc, because the negative path returns
            // early.
            update_lbBLESOCvalue(-1);

            if (!uart_opened)
            {
                if (comport == 0)
                {
                    MessageBox.Show("Invalid COM port number : COM" + comport + "\nPlease check COM port number");
                    return;
                }

                // A return of 0 means the port opened; any other value is logged, and the method
                // returns before the timer is touched.
                ret = CSOCFM_initialize(comport);
                if (ret == 0)
                {
                    updateBLEstatus("Opened COM port");
                    uart_opened = true;
                }
                else
                {
                    Console.WriteLine("ret=[" + ret + "]\n");
                    updateBLEstatus("Failed COM port");
                    // No port, nothing to poll: the next click tries to open it again.
                    return;
                }

                // The polling timer is set up on the first click that opens the port. Later clicks
                // go to the rescan branch, which reuses the running timer.
                _timer_ble_msg.Interval = 150;
                _timer_ble_msg.Enabled = true;
                // The handler is attached only in this branch, which runs once per successful
                // open, so the handler cannot be attached twice.
                _timer_ble_msg.Elapsed += new ElapsedEventHandler(timer_ble_msg_Elapsed);
                _timer_ble_msg.Start();
            }
            else
            {
                
                Console.WriteLine("RESCAN\n");
                clear_scan_list();
                // Polling keeps running; the next tick that reads STATE_INITIALIZED clears bScan
                // and starts a new scan.
                CSOCFM_initialize_no_uart();
            }
        }

        /// <summary>
        /// Only sends the state-gated read request; the value is shown later by the polling timer.
        /// </summary>
        private void btGetSOC_Click(object sender, EventArgs e)
        {
            if (comport == 0)
            {
                MessageBox.Show("Invalid COM port number : COM" + comport + "\nPlease check COM port number");
                return;
            }

            get_BLE_SOC();
        }

        private void cbComport_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items come from SerialPort.GetPortNames; for "COM3", splitting on 'M' gives "CO" and
            // "3", so comport becomes 3.
            string str = cbComport.SelectedItem.ToString();
            string[] words = str.Split('M');
            comport = UInt16.Parse(words[1]);

            Console.WriteLine("Comport number : [" + comport + "]");

        }

        /// <summary>
        /// Disposes the designer container only when called from Dispose(), and then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a details list with count, name and address columns, Scan and Get SOC
        /// buttons, status and SOC labels, and a port picker filled from the serial ports present,
        /// with the handlers used above attached.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.column_dcount = new System.Windows.Forms.ColumnHeader();
            this.column_dName = new System.Windows.Forms.ColumnHeader();
            this.column_bdaddr = new System.Windows.Forms.ColumnHeader();
            this.button1 = new System.Windows.Forms.Button();
            this.btGetSOC = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lbBLEStatus = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbBLESOCvalue = new System.Windows.Forms.Label();
            this.lbBLEstatuss = new System.Windows.Forms.Label();
            this.cbComport = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.column_dcount,
            this.column_dName,
            this.column_bdaddr});
            this.listView1.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HotTracking = true;
            this.listView1.HoverSelection = true;
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(561, 479);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            // 
            // column_dcount
            // 
            this.column_dcount.Text = "DevCount";
            this.column_dcount.Width = 76;
            // 
            // column_dName
            // 
            this.column_dName.Text = "DevName";
            this.column_dName.Width = 226;
            // 
            // column_bdaddr
            // 
            this.column_bdaddr.Text = "BD Address";
            this.column_bdaddr.Width = 253;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(579, 133);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Scan";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btGetSOC
            // 
            this.btGetSOC.Location = new System.Drawing.Point(579, 217);
            this.btGetSOC.Name = "btGetSOC";
            this.btGetSOC.Size = new System.Drawing.Size(75, 23);
            this.btGetSOC.TabIndex = 2;
            this.btGetSOC.Text = "Get SOC";
            this.btGetSOC.UseVisualStyleBackColor = true;
            this.btGetSOC.Click += new System.EventHandler(this.btGetSOC_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(579, 170);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Status : ";
            // 
            // lbBLEStatus
            // 
            this.lbBLEStatus.AutoSize = true;
            this.lbBLEStatus.Location = new System.Drawing.Point(623, 170);
            this.lbBLEStatus.Name = "lbBLEStatus";
            this.lbBLEStatus.Size = new System.Drawing.Size(0, 13);
            this.lbBLEStatus.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(582, 260);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "BLE SOC : ";
            // 
            // lbBLESOCvalue
            // 
            this.lbBLESOCvalue.AutoSize = true;
            this.lbBLESOCvalue.Location = new System.Drawing.Point(649, 260);
            this.lbBLESOCvalue.Name = "lbBLESOCvalue";
            this.lbBLESOCvalue.Size = new System.Drawing.Size(10, 13);
            this.lbBLESOCvalue.TabIndex = 6;
            this.lbBLESOCvalue.Text = "-";
            // 
            // lbBLEstatuss
            // 
            this.lbBLEstatuss.AutoSize = true;
            this.lbBLEstatuss.Location = new System.Drawing.Point(623, 170);
            this.lbBLEstatuss.Name = "lbBLEstatuss";
            this.lbBLEstatuss.Size = new System.Drawing.Size(64, 13);
            this.lbBLEstatuss.TabIndex = 7;
            this.lbBLEstatuss.Text = "UnInitialized";
            // 
            // cbComport
            // 
            this.cbComport.FormattingEnabled = true;
            this.cbComport.Location = new System.Drawing.Point(579, 55);
            this.cbComport.Name = "cbComport";
            this.cbComport.Size = new System.Drawing.Size(108, 21);
            this.cbComport.TabIndex = 8;
            this.cbComport.DataSource = System.IO.Ports.SerialPort.GetPortNames();
            this.cbComport.SelectedIndexChanged += new System.EventHandler(this.cbComport_SelectedIndexChanged);
            // 
            // BleSoc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(788, 604);
            this.Controls.Add(this.cbComport);
            this.Controls.Add(this.lbBLEstatuss);
            this.Controls.Add(this.lbBLESOCvalue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbBLEStatus);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btGetSOC);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.listView1);
            this.Name = "BleSoc";
            this.Text = "BLE SOC";
            this.Load += new System.EventHandler(this.bdaddr_list_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


    }
}
