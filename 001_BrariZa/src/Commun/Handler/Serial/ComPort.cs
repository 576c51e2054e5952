/*
 * Keeps a registry of serial ports and their state. ComPortManager stores ComPort records in a
 * dictionary keyed by port name and hands out a shared instance created on the first request, and
 * ComPortStatus supplies the integer codes that GetIdlePort compares against ComPort.Status.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrariZa.Commun.Handler.Serial
{
   public class ComPort
    {
        public string Name { get; set; }
        public int BaudRate { get; set; }
        public bool Open { get; set; }
        public int Status { get; set; }
        public int ConDevType { get; set; }
        public string ConDevVer { get; set; }
    }
    class ComPortManager
    {

        static ComPortManager mgr;
        public static ComPortManager GetInstance()
        {
            if (mgr == null)
            {
                mgr = new ComPortManager();
            }
            return mgr;
        }
        Dictionary<string, ComPort> portMap = new Dictionary<string, ComPort>();
        public ComPortManager()
        {
        }
        public string[] PortNames
        {
            get
            {
                return portMap.Keys.ToArray();
            }
        }
        public void AddPort(ComPort port)
        {
            // Registering a port whose Name already exists replaces the earlier record.
            portMap[port.Name] = port;
        }
        public ComPort GetPort(string portName)
        {
            if (portName == null)
            {
                return null;
            }
            if (portMap.ContainsKey(portName))
            {
                return portMap[portName];
            }
            return null;
        }
        /// <summary>
        /// Returns the first port whose Status equals ComPortStatus.IDLE in dictionary enumeration
        /// order, or null when no port is idle.
        /// </summary>
        public ComPort GetIdlePort()
        {
            foreach (string name in this.portMap.Keys)
            {
                if (portMap[name].Status == ComPortStatus.IDLE)
                {
                    return portMap[name];
                }
            }
            return null;
        }
    }

    class ComPortScanner
    {

    }

    class ComPortStatus
    {
        public static int IDLE = 0;
        //自己正在使用中
        public static int USING = 1;

        //被自己之外的其他应用在使用
        public static int OTHER_APP_USING = 2;
    }
}
