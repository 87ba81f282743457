using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    /// <summary>
    /// Pool that fills itself with MaxParallelJobs new TJob instances on first initialization; the
    /// new() constraint lets it build them without outside help.
    /// </summary>
    public class JobPool<TJob> : JobPool
        where TJob : Job, new()
    {
        public JobPool()
            : base()
        {
        }

        public JobPool(string name)
            : base(name)
        {
        }

        public JobPool(int maxParallelJobs)
            : base(null, maxParallelJobs)
        {
        }

        public JobPool(string name, int maxParallelJobs)
            : base(name, maxParallelJobs)
        {
        }


        public JobPool(int maxParallelJobs, string connectionString)
            : base(null, maxParallelJobs, connectionString)
        {
        }

        public JobPool(string name, int maxParallelJobs, string connectionString)
            : base(name, maxParallelJobs, connectionString)
        {
        }

        public JobPool(string name, int maxParallelJobs, string connectionString, DatabaseKind databaseKind)
            : base(name, maxParallelJobs, connectionString, databaseKind)
        {
        }


        /// <summary>
        /// Blocked so the job count always equals MaxParallelJobs; the pool's own jobs go through
        /// base.Add instead.
        /// </summary>
        public override void Add(Job job)
        {
            throw new System.InvalidOperationException("The 'JobPool<T>.Add' method cannot be called.  You must use the constructor to specify how many parallel jobs to run.");
        }


        /// <summary>
        /// Jobs are created only when the pool is empty, so initializing again never adds a second
        /// set, e.g. 4 parallel jobs stay 4. Base initialization runs after the jobs exist.
        /// </summary>
        protected override void Initialize()
        {
            // Is this the first time we're initializing?
            if (this.CountJobs == 0)
            {
                // How many parallel jobs will we run?
                int maxJobs = this.MaxParallelJobs;


                TJob j = null;


                // Pre-create our jobs and add them to our pending list.
                for (int index = 0; index < maxJobs; index++)
                {
                    // Create the job.
                    j = new TJob();

                    // Add this job to the pending list.
                    base.Add(j);
                }
            }

            // Perform all of the regular initialization.
            base.Initialize();
        }
    }
}
