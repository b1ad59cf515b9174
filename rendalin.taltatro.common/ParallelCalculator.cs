using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace rendalin.taltatro.common
{
    public class ParallelCalculator<TInput, TResult>
    {
        /// <summary>
        /// The number of calculations admitted at once equals the processor count.
        /// </summary>
        public readonly int MAX_TASKS;

        protected Semaphore             m_tEnqueueSemaphore;
        private Task                    m_tLastTask;
        private Func<TInput, TResult>   m_tCalculation;
        private Object                  m_tLocker;
        /// <summary>
        /// Only derived classes can create instances. Note that a null calculation is rejected with
        /// NullReferenceException, not ArgumentNullException.
        /// </summary>
        protected ParallelCalculator(Func<TInput, TResult> aCalculation)
        {
            if (aCalculation == null)
            {
                throw new NullReferenceException("The calculation function cannot be null");
            }
            m_tLocker = new Object();
            MAX_TASKS = System.Environment.ProcessorCount;
            m_tLastTask = CompletedTask.Task;
            m_tEnqueueSemaphore = new Semaphore(MAX_TASKS, MAX_TASKS);
            m_tCalculation = aCalculation;
        }
        /// <summary>
        /// Enqueues the calculation of the incoming samples
        /// </summary>
        /// <param name="aInput">The input values to be processed</param>
        /// <param name="aResultHandler">(Optional) result handler to be called after each calculated item - results are
        /// handed over in the original enqueue order</param>
        public bool EnqueueCalculation(TInput aInput, int aWaitMilliseconds, Action<TResult> aResultHandler = null)
        {
            // respect upper bounds of concurrently running calculations
            if (m_tEnqueueSemaphore.WaitOne(aWaitMilliseconds) == false)
            {
                // false means no slot was free within the wait time, so nothing was queued and the
                // handler will never be called.
                return false;
            }

            // The lock makes reading and replacing m_tLastTask a single step, so each task waits
            // on exactly the task queued before it.
            lock (m_tLocker)
            {
                var l_PrecedingTask = m_tLastTask;

                m_tLastTask = Task.Factory.StartNew(() => {
                    // this is a task based method - callers may enqueue from threads
                    // without setting the correct culture beforehand 
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

                    // compute current
                    TResult lRes = default(TResult);
                    try
                    {
                        lRes = m_tCalculation(aInput);
                    }
                    finally
                    {
                        // make sure we do not post the results in any other order than the original one
                        try
                        {
                            // Waiting on the previous task keeps the handlers in enqueue order. A
                            // failure in the previous task is ignored so that the chain keeps going.
                            l_PrecedingTask.Wait();
                        }
                        catch
                        {
                        }

                        // make sure max concurrent task count is respected, also when the
                        // calculation throws
                        m_tEnqueueSemaphore.Release();
                    }

                    if (aResultHandler != null)
                    {
                        aResultHandler(lRes);
                    }

                });
            }

            return true;
        }
        /// <summary>
        /// Waits until all pending tasks have finished before going on
        /// </summary>
        public void WaitAllPendingTaks()
        {
            try
            {
                // Only the most recently queued task is awaited. Because of the chain, it cannot
                // finish before all earlier tasks have finished.
                m_tLastTask.Wait();
            }
            catch
            {
            }
        }
    }
}
