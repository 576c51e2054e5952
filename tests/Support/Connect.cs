/*
 * Looks up a channel on the shared communication bus by key and, if none is found, builds a serial
 * or CAN channel from a ConnectInfo and adds it to the bus. Later calls with the same key get that
 * same instance.
 */
using System;
using BrariZa.Commun;
using BrariZa.Commun.Channel;
using BrariZa.Commun.Handler.Can;
using BrariZa.Commun.Handler.Serial;
using BrariZa.System;

namespace BrariZa.Tests.Support
{
    /// <summary>
    /// Gets the channel as ConnectDeviceVm's connect button does: the bus's channel under
    /// "method_baud", or a new one built like CreateChannel and added to the bus.
    /// </summary>
    public static class Connect
    {
        public static CommunChannel Serial(string port, string baudRate = "9600")
        {
            // Port and baud form the key: "COM3" with "9600" gives "COM3_9600", so another baud on
            // the same port gets a separate channel.
            string key = port + "_" + baudRate;
            CommunChannel ch = SystemContext.CommunBus.GetChannel(key);
            if (ch == null)
            {
                ConnectInfo con = new ConnectInfo();
                con.Name = port;
                con.Method = port;
                // A non-numeric baud makes Int32.Parse throw before any channel is added to the
                // bus.
                con.BaudRate = Int32.Parse(baudRate);
                ch = new SerialPortChannel(key, new SerialPortHandler(con));
                SystemContext.CommunBus.AddChannel(ch);
            }
            return ch;
        }

        public static CommunChannel UsbCan()
        {
            // The key is fixed, so every call after the first returns the same CAN channel.
            string key = "UsbCan_500K";
            CommunChannel ch = SystemContext.CommunBus.GetChannel(key);
            if (ch == null)
            {
                ConnectInfo con = new ConnectInfo();
                con.Method = "UsbCan";
                con.BaudRate = 500000;
                con.CanDevType = 4;
                con.CanDevId = 0;
                con.CanId = 0;
                ch = new CanbusChannel(key, new CanBusHandler(con));
                SystemContext.CommunBus.AddChannel(ch);
            }
            return ch;
        }
    }
}
