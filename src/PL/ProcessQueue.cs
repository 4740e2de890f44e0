/*
 * Runs queued tasks one at a time on a single worker thread, while producers add tasks and the
 * backlog is bounded by the sum of task Size values. Two auto-reset events coordinate it: one
 * admits producers and one wakes the worker. A null task tells the worker to exit. A worker
 * exception ends the loop and reaches callers through TestError.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Quest.LogReader.SqlServer.PL
{
	public class ProcessQueue
	{
		private object m_syncObject = new object();
		/// <summary>
		/// Producers block once the queued task sizes reach 4 MiB.
		/// </summary>
		private const int MaxQueueSize = 4*1024*1024;
		private Queue<ProcessQueueTask> m_queue;
		private AutoResetEvent m_writeLocker;
		private AutoResetEvent m_readLocker;
		private Thread m_workThread;
		private Exception m_exception;
		private int m_queueSize;

		public void Start()
		{
			lock (m_syncObject)
			{
                // Restarting discards any previous worker and queue.
                Stop();
                try
                {
                    m_exception = null;
                    m_queue = new Queue<ProcessQueueTask>();
                    m_queueSize = 0;
                    m_writeLocker = new AutoResetEvent(true);
                    m_readLocker = new AutoResetEvent(false);
                    m_workThread = new Thread(processQueue);
                    m_workThread.Start();
                }
                catch
                {
                    Stop();
                    throw;
                }
			}
		}

		public void Stop()
		{
			Stop(false);
		}
		public void TestError()
		{
			if (m_exception != null)
				throw m_exception;
		}

		/// <summary>
		/// With terminateProcess, pending tasks are dropped. Otherwise the null marker is queued
		/// behind them, so they run before the worker exits.
		/// </summary>
		public void Stop(bool terminateProcess)
		{
			lock (m_syncObject)
			{
				try
				{
					if (m_workThread != null)
					{
						if (terminateProcess)
							clean();
						else
							enqueueRecord(null);
						// Polls until the worker has consumed the null marker and left its loop.
						while (m_workThread.IsAlive)
							Thread.Sleep(50);
					}
					if (m_writeLocker != null)
						m_writeLocker.Close();
					if (m_readLocker != null)
						m_readLocker.Close();
				}
				catch
				{
				}
				finally
				{
					m_writeLocker = null;
					m_readLocker = null;
					m_queue = null;
					m_queueSize = 0;
					m_workThread = null;
				}
			}
		}

		public void AddTask(ProcessQueueTask task)
		{
			TestError();
			enqueueRecord(task);
		}

		public void WaitEmpty()
		{
			TestError();
			while (true)
			{
				lock (m_queue)
				{
					// Empty means the last task was taken from the queue, not that it has finished
					// executing. A failed worker takes no more tasks, so its error ends the wait too.
					if (m_queue.Count == 0 || m_exception != null)
					{
						TestError();
						break;
					}
				}
				Thread.Sleep(50);
			}
		}

		private void clean()
		{
			lock (m_queue)
			{
				m_queue.Clear();
				m_queueSize = 0;
				m_queue.Enqueue(null);
				m_readLocker.Set();
			}
		}
		private void enqueueRecord(ProcessQueueTask task)
		{
			// One producer passes per signal. The gate reopens only while the total stays under
			// the limit, so one task can push it over. Example: at 3.9 MiB a 0.5 MiB task is
			// accepted, leaving 4.4 MiB and the gate closed until a dequeue brings it under.
			m_writeLocker.WaitOne();
			lock (m_queue)
			{
				m_queue.Enqueue(task);
				m_readLocker.Set();
				int taskSize;
				if (task == null)
					taskSize = 0;
				else
					taskSize = task.Size;
				m_queueSize += taskSize;
				if (m_queueSize < MaxQueueSize)
					m_writeLocker.Set();
			}
		}
		private ProcessQueueTask dequeueRecord()
		{
			m_readLocker.WaitOne();
			ProcessQueueTask task;
			int taskSize;
			lock (m_queue)
			{
				task = m_queue.Dequeue();
				if (task == null)
					taskSize = 0;
				else
					taskSize = task.Size;
				m_queueSize -= taskSize;
				if (m_queueSize < MaxQueueSize)
					m_writeLocker.Set();
				// Several Sets on an auto-reset event collapse into one wake-up, so the worker
				// re-signals while items remain.
				if (m_queue.Count > 0)
					m_readLocker.Set();
			}
			return task;
		}

        private void processQueue()
        {
            try
            {
                while (true)
                {
                    ProcessQueueTask task = dequeueRecord();
                    if (task==null)
                        break;
                    task.Execute();
                }
            }
            catch (Exception ex)
            {
                // The worker takes no more tasks. The stored error surfaces at the next AddTask or
                // WaitEmpty.
                m_exception = ex;
            }
        }
	}
}
