using System.Threading;

namespace Utils
{
    public static class TormeraThreadPools
    {
        // enough pool threads for many parallel image downloads without waiting for the pool to grow
        private const int MinWorkerThreads = 32;

        private static readonly object syncRoot = new object();
        private static bool ensured;

        /// <summary>
        /// Raises the minimum number of worker threads of the thread pool (once).
        /// </summary>
        public static void EnsureEnoughWorkerThreads()
        {
            lock (syncRoot)
            {
                if (ensured)
                {
                    return;
                }

                int workerThreads;
                int completionPortThreads;
                ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
                if (workerThreads < MinWorkerThreads)
                {
                    ThreadPool.SetMinThreads(MinWorkerThreads, completionPortThreads);
                }
                ensured = true;
            }
        }
    }
}
