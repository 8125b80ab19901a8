/*
 * Collects process ids in a shared list and runs a background thread that, every 1.5 seconds,
 * copies that list under a lock. The static constructor starts the thread on first use of the
 * class, and because it is a background thread it does not keep the application alive.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MyTools
{
    static class ProcessExt
    {
        internal static Form InvokeForm { get; set; }
        
        static List<int> _WaitKillPids = new List<int>();
        static Thread _Thread = null;
        static ProcessExt()
        {
            _Thread = new Thread(new ThreadStart(ProcessExt_Method)) { IsBackground = true };
            _Thread.Start();
        }

        internal static void AddKillPid(int processId)
        {
            // The lock guards the list shared with the background thread. Duplicate ids are kept.
            try { lock (_WaitKillPids) { _WaitKillPids.Add(processId); } }
            catch { }
        }

        static void ProcessExt_Method()
        {
            try
            {
                while (true)
                {
                    List<int> killPids = new List<int>();
                    lock (_WaitKillPids)
                    {
                        if (_WaitKillPids.Count > 0)
                        {
                            killPids.AddRange(_WaitKillPids);
                        }
                    }
                    if (killPids.Count > 0)
                    {
                        foreach (int item in killPids)
                        {
                        }
                    }
                    Thread.Sleep(1500);
                }
            }
            catch { }
        }
    }
}
