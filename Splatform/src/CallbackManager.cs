/*
 * Marshals actions onto one thread: the thread that constructs the instance becomes the main
 * thread, other threads queue actions through InvokeOnMainThread, and Update, called on that main
 * thread, runs them in arrival order. A single static Mutex guards the static instance and its
 * queue, so enqueuing and draining never interleave. Only one instance is registered at a time;
 * Dispose runs anything still queued and then unregisters it, after which InvokeOnMainThread logs
 * an error and drops the action.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Splatform
{
    public class CallbackManager : IDisposable
    {
        private static Mutex m_mutex = new Mutex();
        private const string c_logHeader = "CallbackManager -";

        private static CallbackManager s_instance;
        private Queue<Action> m_callbackQueue;
        private int m_mainThreadId;

        internal CallbackManager()
        {
            m_mutex.WaitOne();

            // Recorded as the main thread even if registration below does not happen.
            m_mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            try
            {
                // A second instance is not registered and keeps a null queue.
                if (s_instance != null)
                {
                    Logger.LogError($"{ c_logHeader} Instance was null!");
                    return;
                }

                m_callbackQueue = new Queue<Action>();

                s_instance = this;
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        public void Dispose()
        {
            m_mutex.WaitOne();
            try
            {
                // Empty the callback queue...
                while (m_callbackQueue.Count > 0)
                {
                    Action callback = m_callbackQueue.Dequeue();
                    // Callbacks run while the mutex is held, so other threads calling
                    // InvokeOnMainThread block until they return.
                    callback();
                }

                m_callbackQueue = null;

                if (s_instance == this)
                {
                    s_instance = null;
                }
                else
                {
                    Logger.LogError($"{c_logHeader} Instance was not this!");
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        public static void InvokeOnMainThread(Action toInvoke)
        {
            m_mutex.WaitOne();
            try
            {
                if (s_instance == null)
                {
                    Logger.LogError($"{c_logHeader} Instance was null!");
                    return;
                }

                // If we're on the main thread, there's no need to queue the callback...
                if (s_instance.m_mainThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId)
                {
                    Logger.LogError($"{c_logHeader} This is already being run on the main thread! Invoking immediately.");
                    // Runs synchronously while the mutex is held; nothing is queued.
                    toInvoke();
                    return;
                }

                s_instance.m_callbackQueue.Enqueue(toInvoke);
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        internal void Update()
        {
            m_mutex.WaitOne();
            try
            {
                // Drains the whole queue on each call, in first-in, first-out order.
                while (m_callbackQueue.Count > 0)
                {
                    Action callback = m_callbackQueue.Dequeue();
                    callback();
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }
    }
}
