/*
 * Runs one background thread that keeps asking a factory delegate for the next work operation and
 * runs it, pausing 10 ms after a job and 200 ms when the factory returns null. StartThread creates
 * the thread only when no thread is held. EndThread first interrupts the thread and waits up to 10
 * s; if that fails, it aborts the thread and waits up to 10 s more. The reference is dropped only
 * once the thread is dead. The workerThread field is the only state these calls share, so a later
 * StartThread can create a new thread only after the old one is gone.
 */
using System.Threading;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
    /// <summary>
    /// The GenericWorkerThread class contains (a) WorkOperation(s)
    /// and the method to drive the thread execution.
    /// Typical usage: operationFactory is set to take one request from the
    /// event queue, finds and returns the correct operation depending
    /// on the type of event, and the Invoke method executes it.
    /// </summary>
    internal class GenericWorkerThread
    {
        /// <summary>
        /// Invoked on the worker thread on every loop pass; a null result means there is no work
        /// yet.
        /// </summary>
        private readonly WorkOperationFactory operationFactory;
        /// <summary>
        /// Null before the first start and after a stop that succeeded; it stays set if the thread
        /// outlived both waits in EndThread.
        /// </summary>
        private Thread workerThread;

        public GenericWorkerThread(WorkOperationFactory operationFactory)
        {
            this.operationFactory = operationFactory;
            workerThread = null;
        }

        /// <summary>
        /// False when a thread object is held but has already finished, for example after an
        /// operation threw.
        /// </summary>
        public bool IsThreadRunning()
        {
            return workerThread != null && workerThread.IsAlive;
        }

        public void StartThread()
        {
            Logger.Instance().WriteLog(LogLevels.VERBOSE, "GenericWorkerThread.StartThread() called ...");

            // The test is on the reference, not on liveness, so a held thread that has already
            // died is not replaced; the call only logs "already started".
            if (workerThread == null)
            {
                bool success = DoStartThread();
                Logger.Instance().WriteLog(LogLevels.VERBOSE,
                    string.Format("GenericWorkerThread.StartThread() - worker thread started: isAlive={0}, success={1}", IsThreadRunning(), success));
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.VERBOSE,
                    string.Format("GenericWorkerThread.StartThread() - worker thread was already started: isAlive={0}", IsThreadRunning()));
            }
            return;
        }

        public void EndThread()
        {
            Logger.Instance().WriteLog(LogLevels.VERBOSE, "GenericWorkerThread.EndThread() called ...");

            // signal the thread to exit
            if (workerThread != null)
            {
                bool success = DoEndThread();

                Logger.Instance().WriteLog(LogLevels.VERBOSE,
                    string.Format("GenericWorkerThread.EndThread() - worker thread stopped: isAlive={0}, success={1}", IsThreadRunning(), success));

                // The reference is kept when both joins timed out, so EndThread can be called
                // again and StartThread will not start a second thread.
                if (!workerThread.IsAlive)
                {
                    workerThread = null;
                }
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.VERBOSE, "GenericWorkerThread.EndThread() - worker thread was already stopped!");
            }
        }

        private bool DoStartThread()
        {
            workerThread = new Thread(MyThreadProc);
            workerThread.Start();

            // Polls IsAlive up to 100 times with 1 ms sleeps. The loop ends at the first pass that
            // sees the thread running.
            for (int i = 0; i < 100; i++)		// wait max 100ms till thread is started
            {
                if (workerThread.IsAlive)
                    break;
                Thread.Sleep(1);
            }

            // False means the thread was not seen alive within the polling window; it may still be
            // starting, or it may already have ended.
            return workerThread.IsAlive;
        }

        /// <summary>
        /// Interrupt only takes effect when the thread blocks, as in the Sleep calls of
        /// MyThreadProc. An operation that runs for a long time without blocking delays the exit
        /// until it returns.
        /// </summary>
        private bool DoEndThread()
        {
            // signal thread to exit
            workerThread.Interrupt();

            // wait till thread exited (max 10s)
            bool success = workerThread.Join(10 * 1000);
            if (success)
                return true;

            // thread seems to be not interrupted, try to abort it
            Logger.Instance().WriteLog(LogLevels.DEBUG, "GenericWorkerThread.DoEndThread() - interrupt failed, trying abort ...");

            // Fallback for a thread that did not end within the first 10 s; MyThreadProc catches
            // the abort and returns.
            workerThread.Abort();

            return workerThread.Join(10 * 1000);
        }

        /// <summary>
        /// The loop has no exit condition; it ends only through the two catch blocks below. Other
        /// exceptions thrown by an operation are not caught here.
        /// </summary>
        private void MyThreadProc()
        {
            try
            {
                while (true)
                {
                    WorkOperation op = operationFactory.Invoke();
                    if (op != null)
                    {
                        op.Invoke();
                        // The short pause after each operation is also a point where a pending
                        // interrupt is delivered.
                        Thread.Sleep(10);
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            catch (ThreadInterruptedException ex)
            {
                Logger.Instance().WriteLog(LogLevels.WARN, "GenericWorkerThread.MyThreadProc() - thread iterrupted");
            }
            catch (ThreadAbortException ex)
            {
                // ResetAbort stops the runtime from rethrowing the abort at the end of this catch,
                // so the thread returns normally after logging.
                Thread.ResetAbort();
                Logger.Instance().WriteLog(LogLevels.DEBUG, "GenericWorkerThread.MyThreadProc() - thread ABORTED");
            }
        }
    }
}
