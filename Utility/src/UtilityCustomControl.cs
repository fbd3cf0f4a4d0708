/*
 * Windows Forms controls that fill or constrain themselves when their control is created. The
 * combo boxes list the members of an enum or the machine's serial port names. The numeric up/downs
 * take their limits from an int array that a subclass sets in its constructor. RestrictedUpDown2
 * accepts any typed integer between the first and last entries and puts back the current value
 * with a message otherwise, while RestrictedUpDown moves a stepped value onto the next listed
 * entry in the direction of the step. DoubleClickHandle and DoubleClickedEventArg give a
 * double-click event signature carrying a point and an Exit flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;

namespace Utility
{
    public delegate void DoubleClickHandle(object sender, DoubleClickedEventArg e);

    public sealed class DoubleClickedEventArg
    {
        public Point Point { get; set; }

        public bool Exit { get; set; }
    }

    /// <summary>
    /// Lists every member of enum T in declaration order and selects the first; at design time the
    /// list is left alone.
    /// </summary>
    public abstract class EnumComboBox<T> : ComboBox
    {
        protected override void OnCreateControl()
        {

            Type t = typeof(T);
            if (!DesignMode)
            {
                Items.Clear();
                foreach (T i in Enum.GetValues(t))
                    Items.Add(i);
                SelectedIndex = 0;
            }
            base.OnCreateControl();
        }
    }

    /// <summary>
    /// Items are cleared even in the designer, so the designer shows an empty list.
    /// </summary>
    public class ComPortComboBox : ComboBox
    {
        protected override void OnCreateControl()
        {
            Items.Clear();
            if (!DesignMode)
            {
                Items.AddRange(SerialPort.GetPortNames());
                // Keeps the port whose name equals the current Text selected; when no port
                // matches, IndexOf gives -1 and nothing is selected.
                SelectedIndex = Items.IndexOf(this.Text);
            }
            base.OnCreateControl();
        }
    }

    public class OperationModeComboBox : EnumComboBox<OPERATION_MODE>
    {
    }

    public class PortComboBox : ComboBox
    {
        protected override void OnCreateControl()
        {
            Items.Clear();
            if(!DesignMode)
            {
                Items.AddRange(SerialPort.GetPortNames());
                // Selects the first port; with no serial ports nothing is selected.
                if (Items.Count > 0)
                    SelectedIndex = 0;
            }
            base.OnCreateControl();
        }
    }

    // Restricted Up/Down

    public abstract class RestrictedUpDown2 : NumericUpDown
    {
        /// <summary>
        /// The first entry becomes Minimum and the last Maximum; subclass constructors replace this
        /// array before the control is created, so the default {1, 3} applies only if a subclass
        /// leaves it.
        /// </summary>
        protected int[] nuUpDown = new int[2] { 1, 3 };
        private int oldValue;

        /// <summary>
        /// Limits are set here rather than in the constructor because the subclass array is only
        /// assigned after this base class has been initialized.
        /// </summary>
        protected override void OnCreateControl()
        {
            Minimum = nuUpDown[0];
            Maximum = nuUpDown[nuUpDown.Length - 1];
            base.OnCreateControl();
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            oldValue = (int)Value;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Empty text is ignored, so clearing the box while typing raises no error.
            if(!Text.Equals(string.Empty))
            {
               
                try
                {
                    // Non-numeric text raises FormatException, a number beyond the int range
                    // OverflowException, and a value outside Minimum..Maximum
                    // ArgumentOutOfRangeException from the Value setter. All restore the last
                    // valid value.
                    Value = Convert.ToInt32(Text);
                    // TextChanged is raised only for text that was accepted as a value.
                    base.OnTextChanged(e);
                    oldValue = (int)Value;
                }
                catch (FormatException err)
                {
                    // Setting Text back raises OnTextChanged again, which now parses a valid
                    // value.
                    Text = Value.ToString();
                    DConsole.WriteLine(DebugLevel.WARNING, err.Message);
                    MessageBox.Show("Invalid value. Please, Check the value. Must be non-negative", "ERROR !", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception err2) when (err2 is ArgumentOutOfRangeException || err2 is OverflowException)
                {
                    Text = Value.ToString();
                    DConsole.WriteLine(DebugLevel.WARNING, err2.Message);
                    String sMessage = String.Format("The value is out of range. Must be non-negative and between {0} and {1}.", Minimum, Maximum);
                    MessageBox.Show(sMessage, "ERROR !", MessageBoxButtons.OK, MessageBoxIcon.Error);                   
                }
            }
        }
    }

    /// <summary>
    /// Range 0 to 10000 in steps of 100.
    /// </summary>
    public class BatteryCapacityUpDown : RestrictedUpDown2
    {
        public BatteryCapacityUpDown()
        {
            Increment = new decimal(100);
            nuUpDown = new int[2] { 0, 10000 };
        }
    }

    public class ProfilingCountUpDown : RestrictedUpDown2
    {
        public ProfilingCountUpDown()
        {
            Increment = new decimal(1);
            nuUpDown = new int[2] { 1, 5 };
        }
    }

    public class BatteryFullyChargedVoltage : RestrictedUpDown2
    {
        public BatteryFullyChargedVoltage()
        {
            Increment = new decimal(50);
            nuUpDown = new int[2] { 0, 4500 };
        }
    }

    public class RelaxationTime : RestrictedUpDown2
    {
        public RelaxationTime()
        {
            Increment = new decimal(1);
            nuUpDown = new int[2] { 0, 50 };
        }
    }


    // Baud Rate
    public abstract class RestrictedUpDown : NumericUpDown
    {
        /// <summary>
        /// Sorted ascending list of allowed values; the first and last become the limits, and the
        /// stepping below relies on the order.
        /// </summary>
        protected int[] baudRates = new int[2] { 1, 2 };
        private int oldValue;

        protected override void OnCreateControl()
        {
            Minimum = baudRates[0];
            Maximum = baudRates[baudRates.Length-1];
            base.OnCreateControl();
        }

        /// <summary>
        /// A step by Increment usually lands between listed values and is moved to the neighbouring
        /// entry. From 9600 an up step gives 9601, which is above oldValue, so First(p &gt; 9601)
        /// picks 19200; a down step gives 9599 and Last(p &lt; 9599) picks 4800.
        /// </summary>
        protected override void OnValueChanged(EventArgs e)
        {
            if (!baudRates.Contains((int)Value))
            {
                // Setting Value here calls this method again with a listed value, which takes the
                // branch-free path and updates oldValue.
                if ((int)Value > oldValue)
                    Value = baudRates.First(p => p > Value);
                else
                    Value = baudRates.Last(p => p < Value);
            }
            base.OnValueChanged(e);
            oldValue = (int)Value;
        }
    }

    public class BaudRateUpDown : RestrictedUpDown
    {
        public BaudRateUpDown()
        {
            // Standard serial baud rates, so the control spans 1200 to 921600.
            baudRates = new int[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };
        }
    }
}
