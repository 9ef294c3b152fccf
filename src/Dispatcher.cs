/*
 * Queues work either onto the .NET thread pool or onto Unity's main thread. Other threads call
 * RunOnMainThread, which appends to a locked backlog and raises a flag. A single persistent
 * component, created before the first scene loads, checks that flag in each Update, swaps the
 * backlog for a second list under the lock, and then runs the swapped-out actions outside the lock
 * in the order they were queued.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace SaberFactory
{
    public class Dispatcher : MonoBehaviour
    {
        /// <summary>
        /// Update reads this without the lock, so frames with nothing queued skip locking; volatile
        /// keeps that read current across threads.
        /// </summary>
        private static volatile bool _queued = false;
        private static List<Action> _backlog = new List<Action>(8);
        private static List<Action> _actions = new List<Action>(8);

        public static void RunAsync(Action action)
        {
            ThreadPool.QueueUserWorkItem(o => action());
        }
        
        public static void RunAsync(Action<object> action, object state)
        {
            ThreadPool.QueueUserWorkItem(o => action(state), state);
        }
        
        public static void RunOnMainThread(Action action)
        {
            lock (_backlog)
            {
                _backlog.Add(action);
                _queued = true;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Initialize()
        {
            if (_instance == null)
            {
                _instance = new GameObject(nameof(Dispatcher)).AddComponent<Dispatcher>();
                DontDestroyOnLoad(_instance.gameObject);
            }
        }

        public static Dispatcher _instance;

        private void Update()
        {
            if (_queued)
            {
                lock (_backlog)
                {
                    // Swapping instead of copying means actions queued while this batch runs land
                    // in the other list and run on the next frame.
                    var tmp = _actions;
                    _actions = _backlog;
                    _backlog = tmp;
                    _queued = false;
                }

                // Cleared even when an action throws, so no action runs twice.
                try
                {
                    foreach (var action in _actions)
                        action();
                }
                finally
                {
                    _actions.Clear();
                }
            }
        }
    }
}
