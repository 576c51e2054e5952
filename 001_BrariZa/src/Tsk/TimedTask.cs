/*
 * Base class for periodic channel tasks. Run is called on every TaskCenter tick and calls DoTask
 * only once more than Gap milliseconds have passed since the last run. A new task starts paused
 * (runSts 1) and needs Start or Restart. Pause also calls Clear so subclasses reset their
 * position.
 */
using System;
using BrariZa.Commun;

namespace BrariZa.Tsk
{
    public abstract class TimedTask : Task
    {
        private CommunChannel _channel = null;

        private String _name;

        private long lastExecTime = 0;

        private int runSts = 1;

        //200ms-1s
        protected int Gap = 1000;

        protected TimedTask(CommunChannel channel, String name, int gap)
        {
            _channel = channel;
            _name = name;
            Gap = gap;
        }

        public CommunChannel Channel
        {
            get { return _channel; }
        }

        public String Name
        {
            get { return _name; }
        }

        public void Pause()
        {
            runSts = 1;

            Clear();
        }

        public void Restart()
        {
            runSts = 0;
        }

        public void Run(int mode)
        {
            if (runSts == 1) return;

            long tick = DateTime.Now.Ticks / 10000;

            // 请求间隔成立，执行请求
            if (tick - lastExecTime > Gap)
            {
                DoTask(mode);

                lastExecTime = tick;
            }
        }

        public void Start()
        {
            runSts = 0;
        }

        public abstract void DoTask(int mode);

        public abstract void Clear();

    }
}
