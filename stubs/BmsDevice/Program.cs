// Stand-in for one or several BMS packs on the far end of a serial line (a COM port, a pty end,
// or the pty that the ControlCAN stand-in opens). It keeps each pack's state (settings table, MOS
// states, device id, SN, restart count, boot loader, the firmware image received) and answers the
// tool's requests from it, framed as the library's own code writes and reads frames.
// Usage: BmsDevice <port> [id ...]   (no id: a single pack answering id-less requests)
using System;
using System.Threading;

namespace BmsDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BmsDevice <port> [id ...]");
                return 2;
            }
            string[] ids = new string[args.Length - 1];
            Array.Copy(args, 1, ids, 0, ids.Length);
            using (var line = new PackPort(args[0], ids))
            {
                Console.WriteLine("packs answering on " + args[0] + (ids.Length == 0 ? "" : ": " + string.Join(" ", ids)));
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
