/*
 * Pairs a process id and a memory figure with its Process. CompareTo orders by MemoryUsage
 * descending, so a sort lists the heaviest process first.
 */
#region using directives

using System;
using System.Diagnostics;

#endregion using directives

namespace MivoRia.Hawk.Synthetic.Library {

    public class BrowserProcessInfo : IComparable<BrowserProcessInfo> {
        public int Id {
            get;
            set;
        }

        public long MemoryUsage {
            get;
            set;
        }

        public Process Proc {
            get;
            set;
        }

        public BrowserProcessInfo(int id, long memoryUsage, Process proc) {
            Id = id;
            MemoryUsage = memoryUsage;
            Proc = proc;
        }


        public int CompareTo(BrowserProcessInfo other) {
            // Compares other to this, which reverses the natural order.
            int rc = other.MemoryUsage.CompareTo(MemoryUsage);

            return (rc);
        }

    }
}
