using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrariZa.Commun;
using BrariZa.Dev;
using BrariZa.Ptcl;

namespace BrariZa.Tests.Support
{
    /// <summary>
    /// Records what SystemContext.CommunBus reports for one channel, as the view models receive it,
    /// and waits on it with a timeout.
    /// </summary>
    public sealed class BusEvents : CommunBusListener
    {
        readonly string channel;
        readonly List<(CommunBusStatus Status, Device Dev)> events = new List<(CommunBusStatus, Device)>();
        readonly List<EvbebexMsg> messages = new List<EvbebexMsg>();

        public BusEvents(CommunBus bus, string channel)
        {
            this.channel = channel;
            bus.AddCommunBusListener(this);
        }

        public void CommunBusChanged(CommunBusStatus busStatus, string channel, Device dev)
        {
            if (channel == this.channel)
            {
                lock (events)
                {
                    events.Add((busStatus, dev));
                    Monitor.PulseAll(events);
                }
            }
        }

        public void MessageReceived(string channel, EvbebexMsg msg)
        {
            if (channel == this.channel)
            {
                lock (events)
                {
                    messages.Add(msg);
                    Monitor.PulseAll(events);
                }
            }
        }

        public List<(CommunBusStatus Status, Device Dev)> Events
        {
            get { lock (events) { return events.ToList(); } }
        }

        /// <summary>Whether an event from index `from` on matches status (and dev) within the timeout.</summary>
        public bool WaitFor(CommunBusStatus status, int timeoutMs = 5000, int from = 0, Func<Device, bool> dev = null)
        {
            return Wait(() => events.FindIndex(from, x => x.Status == status && (dev == null || dev(x.Dev))) >= 0, timeoutMs);
        }

        /// <summary>The device of the first event from index `from` on with that status, or null on timeout.</summary>
        public Device WaitForDevice(CommunBusStatus status, int timeoutMs = 5000, int from = 0)
        {
            return WaitFor(status, timeoutMs, from, d => d != null) ? Events.Skip(from).First(x => x.Status == status && x.Dev != null).Dev : null;
        }

        /// <summary>The first message received after the call that matches, or null on timeout.</summary>
        public EvbebexMsg NextMessage(Func<EvbebexMsg, bool> match, int timeoutMs = 5000)
        {
            int from;
            lock (events)
            {
                from = messages.Count;
            }
            EvbebexMsg found = null;
            Wait(() => (found = messages.Skip(from).FirstOrDefault(match)) != null, timeoutMs);
            return found;
        }

        bool Wait(Func<bool> done, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (events)
            {
                while (!done())
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(events, left);
                }
                return true;
            }
        }
    }
}
