/*
 * Extends BackgroundWorker so that a running DoWork handler can be stopped by aborting its thread.
 * OnDoWork records that thread for Abort to use.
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
            finally
            {
                workerThread = null;
            }
        }


        /// <summary>
        /// Does nothing if work has not started, has finished or was already aborted, and clearing
        /// the field makes repeated calls do nothing.
        /// </summary>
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
