/*
 * Runs registered tasks from a 200 ms timer. On each tick, if started, it calls every task's Run
 * with the current Mode, and each task checks its own gap. Tasks are keyed by name, and StopTasks
 * and StartTasks pause or resume every task whose name contains the given text. StartUpdateMode
 * saves the current Mode, forces mode 0 and pauses that channel's loop task; StopUpdateMode
 * restores both.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace BrariZa.Tsk
{
    // 任务到期调度，默认每200ms调度一次，1秒任务在0-200ms之间执行
    // 200ms大于多数操作的代码执行时间
    // timer 200 task 1000  执行器任务
    public class TaskCenter
    {
        public int Mode { get; set; }

        private Timer timer = null;

        // 指尖上点击出现的任务请求不会立即执行
        //0-200ms的时间后才会执行
        private Dictionary<String, Task> tasks = new Dictionary<String, Task>();

        // 是否启动任务
        private bool started = false;

        public TaskCenter(int mode)
        {
            if (timer == null)
            {
                timer = new Timer();
                timer.Enabled = true; //是否执行Elapsed事件
                timer.AutoReset = true;//设置是执行一次（false）还是一直执行(true); 
                timer.Interval = 200; //执行间隔时间,单位为毫秒
                timer.Start();

                // Elapsed is raised on thread-pool threads. The lock on tasks in the handler makes
                // overlapping ticks wait instead of running tasks in parallel.
                timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            }
            Mode = mode;
        }

        /// <summary>
        /// Starts at 0, so calling StopUpdateMode without a prior StartUpdateMode sets Mode to 0.
        /// </summary>
        private int last_mode = 0;

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Ticks still fire while stopped; started only decides whether the tasks run.
            if (started)
            {
                lock (tasks)
                {
                    foreach (String key in tasks.Keys)
                    {
                        Task task = tasks[key];
                        task.Run(Mode);
                    }
                }
            }
        }

        public void Start()
        {
            started = true;
        }

        public void Stop()
        {
            started = false;
        }
        
        public void StartUpdateMode(String chl)
        {
            last_mode = Mode;
            Mode = 0;
            // Names are matched by substring, so pausing for channel "1" also pauses a task named
            // opt_loop_task_10.
            StopTasks("opt_loop_task_" + chl);
        }

        public void StopUpdateMode(String chl)
        {
            Mode = last_mode;
            StartTasks("opt_loop_task_" + chl);
        }

        #region 任务管理 

        /// <summary>
        /// 添加任务
        /// </summary>
        /// <param name="task">任务</param>
        public void AddTask(Task task)
        {
            lock (tasks)
            {
                // Dictionary.Add throws on a duplicate name, so every task needs a unique Name.
                tasks.Add(task.Name, task);
            }
        }

        public Task GetTask(String task)
        {
            if (tasks.ContainsKey(task))
            {
                return tasks[task];
            }
            return null;
        }

        /// <summary>
        /// 暂停任务
        /// </summary>
        /// <param name="id">连接通道</param>
        public void StopTasks(String id)
        {
            // Pause also calls the task's Clear, which resets its position, while Restart leaves
            // the position as it is.
            foreach (String key in tasks.Keys)
            {
                if (key.Contains(id))
                {
                    tasks[key].Pause();
                }
            }
        }

        /// <summary>
        /// 恢复任务
        /// </summary>
        /// <param name="id">连接通道</param>
        public void StartTasks(String id)
        {
            foreach (String key in tasks.Keys)
            {
                if (key.Contains(id))
                {
                    tasks[key].Restart();
                }
            }
        }


        /// <summary>
        /// 暂停全部任务
        /// </summary>
        public void StopAllTask()
        {
            foreach (String key in tasks.Keys)
            {
                tasks[key].Pause();
            }
        }

        /// <summary>
        /// 恢复全部任务
        /// </summary>
        public void RestartAllTask()
        {
            foreach (String key in tasks.Keys)
            {
                tasks[key].Restart();
            }
        }

        #endregion
    }
}
