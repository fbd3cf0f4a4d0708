/*
 * Finds the instrument connections a user can choose from. GPIB instruments come from the NI-VISA
 * local resource manager and serial port names come from System.IO.Ports. GetVisaInterfaceList
 * merges the two into one list with the GPIB entries first. GetIDN opens one named resource and
 * sends the standard *IDN? identification query. GPIB search and IDN errors are logged through
 * DConsole instead of being thrown. A failed GPIB search yields null, and a failed IDN query
 * yields a fixed placeholder text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using NationalInstruments.VisaNS;
using System.IO.Ports;

/// <summary>
/// A message sink with one method per severity: trace, warning and error.
/// </summary>
public interface IGuiContext
{
    void Trace(string message);
    void Warn(string message);
    void Error(string message);
}

namespace Utility
{
    /// <summary>
    /// The IGuiContext methods have empty bodies, so any message passed to them is discarded.
    /// </summary>
    public class UtilityVisaInterface : IGuiContext
    {
        #region IGuiContext Members

        public void Trace(string message)
        {
        }

        public void Warn(string message)
        {
        }

        public void Error(string message)
        {
        }

        #endregion

        public static String[] FindGpibResources()
        {
            String[] gpibAddrs = null;

            try
            {
                // The pattern matches instrument resources on any GPIB board, such as
                // "GPIB0::5::INSTR". On any exception, gpibAddrs stays null.
                gpibAddrs = ResourceManager.GetLocalManager().FindResources("GPIB?*INSTR");
            }
            catch (System.DllNotFoundException err)
            {
                // Only this handler logs the full exception text with its stack trace; the other
                // handlers log just the Message.
                DConsole.WriteLine(DebugLevel.ERROR, "DllNotFoundException occured.\n\n" + err.ToString());
            }
            catch (NationalInstruments.VisaNS.VisaException err)
            {
                DConsole.WriteLine(DebugLevel.ERROR, "VisaException occured.\n\n" + err.Message);
            }
            catch (System.Exception err)
            {
                DConsole.WriteLine(DebugLevel.ERROR, "Exception occured.\n\n" + err.Message);
            }

            return gpibAddrs;
        }

        public static string[] FindSerialResources()
        {
            String[] serialPortAddrs = null;

            // This call is not wrapped in try/catch, so its exceptions reach the caller. It
            // returns plain names such as "COM1".
            serialPortAddrs = SerialPort.GetPortNames();

            return serialPortAddrs;
        }

        // serial, gpib resource name으로 지정된 resource의 정보를 가지고 온다.
        public static String GetIDN(String pName)
        {
            MessageBasedSession mbSession = null;
            Session ioSession = null;
            string visaResponce = null;

            try
            {
                // Open returns a general Session. If the resource is not message-based, the cast
                // below throws, and the general handler returns the placeholder.
                ioSession = ResourceManager.GetLocalManager().Open(pName);

                mbSession = (MessageBasedSession)ioSession;

                // The instrument's reply is returned exactly as Query gives it.
                visaResponce = mbSession.Query("*IDN?\n");

            }
            catch (NationalInstruments.VisaNS.VisaException err)
            {
                DConsole.WriteLine(Utility.DebugLevel.WARNING, err.Message);
                visaResponce = "The IDN string is not available";
            }
            catch (Exception err)
            {
                visaResponce = "The IDN string is not available";
                DConsole.WriteLine(Utility.DebugLevel.WARNING, err.Message);
            }
            finally
            {
                // The opened session is closed whether the query answered or failed.
                if (ioSession != null)
                {
                    ioSession.Dispose();
                }
            }
            
            return visaResponce;
        }

        //#####################################################################
        // 사용하는 visa 리소스의 정보를 가져온다.
        // serial port, gpib.
        public static List<String> GetVisaInterfaceList()
        {
            List<String> VisaList = new List<String>();

            string[] gpibList = null;
            string[] serialList = null;

            DConsole.WriteLine(Utility.DebugLevel.FLOW, "Finding resources ...");
            gpibList = FindGpibResources();
            serialList = FindSerialResources();
            
            VisaList.Clear();

            // This null check is needed because FindGpibResources returns null on failure. For
            // example, one GPIB device and COM1 give the list ["GPIB0::5::INSTR", "COM1"].
            if (gpibList != null)
            {
                foreach (String gpibAddr in gpibList)
                {
                    VisaList.Add(gpibAddr);
                }
            }

            if (serialList != null)
            {
                foreach (String serialAddr in serialList)
                {
                    VisaList.Add(serialAddr);
                }
            }

            return VisaList;
        }
    }    
}
