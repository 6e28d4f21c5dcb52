/*
 * Runs queued callbacks on a bounded set of background threads. Each enqueue claims an idle worker
 * by decrementing the available count. A negative result starts a new thread, up to
 * MaxThreadPoolSize, and the semaphore release then wakes one worker. Workers mark themselves idle
 * before each wait, run one item, and log any exception so their loop keeps going.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace sydeTix.Logger
{
	[Serializable]
	public class ThreadWatcherParams
	{
		public int CheckInterval = 10 * 1000;

		public double ReportableCpuRatio = 0.1;

		public double MaxCpuRatio = 0.2;
	}

	// The minimalist thread pool freebie.
	public static class ManagedThreadPool
	{
		public const int MaxThreadPoolSize = 64;

		private static readonly AppLog _log = new AppLog("`ThreadPool: ", true);

		private static readonly Queue _workItems = Queue.Synchronized(new Queue());
		private static readonly Semaphore _workItemsAvailable = new Semaphore(0, Int32.MaxValue);

		private static int _threadPoolAvailable = 0; // 可用线程数量
		private static int _threadPoolSize = 0; // 现有线程数量（包括已创建和未创建）

		public static void QueueUserWorkItem(WaitCallback callback, object state = null)
		{
			if (callback == null) {
				throw new ArgumentNullException("callback");
			}

			// Going below zero means no worker is waiting, so one more is started; with 64 threads
			// already created, the item waits in the queue instead.
			if (Interlocked.Decrement(ref _threadPoolAvailable) < 0) {
				// 试着创建新的线程
				TryGrowThreadPool();
			}
			_workItems.Enqueue(new WorkItem { Callback = callback, State = state });
			_workItemsAvailable.Release();
		}

		private static bool TryGrowThreadPool()
		{
			bool success = false;
			// The size is reserved before the check, so concurrent callers cannot pass the limit;
			// a 65th increment is rolled back.
			int count = Interlocked.Increment(ref _threadPoolSize);
			if (count > MaxThreadPoolSize) {
				Interlocked.Decrement(ref _threadPoolSize);
			} else {
				var thread = ManagedThread.CreateThread("ThreadPool #" + count, ProcessWorkItems);
				thread.IsBackground = true;
				thread.Start();
				success = true;
			}
			return success;
		}

		private static void ProcessWorkItems()
		{
			while (true) {
				Interlocked.Increment(ref _threadPoolAvailable); // 空闲线程数 + 1
				// Each Release pairs with one WaitOne, so the Dequeue below finds an item.
				_workItemsAvailable.WaitOne();
				try {
					var item = (WorkItem)_workItems.Dequeue();
					item.Callback(item.State);
				} catch (Exception ex) {
					Logic.Fail(ex.Message);
					_log.Error(ex);
				}
			}
		}

		private class WorkItem
		{
			public WaitCallback Callback { get; set; }
			public object State { get; set; }
		}
	}
}
