/*
 * A BackgroundWorker that remembers which thread runs its DoWork handlers, so Abort can stop that
 * thread. An abort raised inside the handlers ends as a cancelled run and does not propagate.
 */
using System.ComponentModel;
using System.Threading;

namespace SelsaTro
{
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Captured before the handlers run, so Abort targets the thread that executes them.
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true; //We must set Cancel property to true!
                Thread.ResetAbort(); //Prevents ThreadAbortException propagation
            }
        }

        public void Abort()
        {
            if (workerThread != null)
            {
                workerThread.Abort();
                workerThread = null;
            }
        }
    }
}
