/*
 * Runs a subclass's ThreadFunction either on a new thread or inline. Threaded starts count
 * themselves in a static per-category array shared by all instances. When the work ends, Run
 * releases that count and sets IsDone, and callers poll Update or yield WaitFor from a coroutine.
 * TryToStart, unlike Start, refuses when the category already holds ProcessorCount threads.
 */
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace GLib
{
	public class ThreadedJob
	{
		public const int THREAD_CATEGORY_PATHFINDING = 0;
		public const int THREAD_CATEGORY_LIGHTING = 1;

		/// <summary>
		/// Indexed by category, so only 0 and 1 are valid.
		/// </summary>
		public static int[] sm_threadCount = new int[2];

		private static readonly object sm_countLock = new object();

		private readonly object m_lock = new object();
		private int m_category;
		private bool m_isDone;
		private bool m_isRunning;
		private int THREAD_COUNT = Environment.ProcessorCount;


		private Thread m_thread;

		public bool IsDone
		{
			get
			{
				bool tmp;
				lock (m_lock)
				{
					tmp = m_isDone;
				}
				return tmp;
			}
			set
			{
				lock (m_lock)
				{
					m_isDone = value;
				}
			}
		}

		public bool IsRunning
		{
			get
			{
				bool tmp;
				lock (m_lock)
				{
					tmp = m_isRunning;
				}
				return tmp;
			}
		}

		public void TryToStart(int category, bool threaded = true)
		{
			m_category = category;

			if (threaded == false)
			{
				// The inline path skips the counter, and exceptions from ThreadFunction reach the
				// caller.
				ThreadFunction();

				IsDone = true;
				m_isRunning = false;
			}
			else
			{
				// Locks are always taken m_lock then sm_countLock, the same order Start and Run
				// use.
				lock (m_lock)
				{
					lock (sm_countLock)
					{
						// At the limit nothing starts and IsRunning and IsDone are left unchanged,
						// so the caller has to try again.
						if (sm_threadCount[m_category] < THREAD_COUNT)
						{
							m_isRunning = true;
							m_thread = new Thread(Run);
							sm_threadCount[m_category]++;
							m_thread.Start();
						}
					}
				}
			}
		}

		public virtual void Start(int category, bool threaded = true)
		{
			m_category = category;

			if (threaded == false)
			{
				ThreadFunction();

				IsDone = true;
				m_isRunning = false;
			}
			else
			{
				m_thread = new Thread(Run);
				lock (m_lock)
				{
					lock (sm_countLock)
					{
						sm_threadCount[m_category]++;
					}
					m_isRunning = true;
				}
				m_thread.Start();
			}
		}

		public virtual void Abort()
		{
			// A finished thread needs no abort (this runtime throws on any Thread.Abort).
			if (m_thread != null && m_thread.IsAlive)
			{
				m_thread.Abort();
			}
		}

		protected virtual void ThreadFunction()
		{
		}

		public virtual bool Update()
		{
			if (IsDone)
			{
				return true;
			}
			return false;
		}

		public IEnumerator WaitFor()
		{
			while (!Update())
			{
				yield return null;
			}
		}

		private void Run()
		{
			try
			{
				ThreadFunction();
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
			finally
			{
				// Releases the category slot even when ThreadFunction throws; the IsDone setter
				// re-enters m_lock, which Monitor allows on the same thread.
				lock (m_lock)
				{
					lock (sm_countLock)
					{
						sm_threadCount[m_category]--;
					}
					m_isRunning = false;
					IsDone = true;
				}
			}
		}
	}
}
