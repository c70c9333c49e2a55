/*
 * Runs actions queued from any thread on Unity's main thread. Enqueue adds to a static queue under
 * a lock, and each Update drains it under the same lock. Instance returns an existing dispatcher
 * or creates a persistent one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static readonly Queue<Action> _executionQueue = new Queue<Action>();
    private static UnityMainThreadDispatcher _instance = null;

    public static UnityMainThreadDispatcher Instance()
    {
        if (_instance == null)
        {
            // Instance not initialized, find existing instance or create a new one
            _instance = FindFirstObjectByType<UnityMainThreadDispatcher>();
            if (_instance == null)
            {
                GameObject dispatcherObject = new GameObject("UnityMainThreadDispatcher");
                _instance = dispatcherObject.AddComponent<UnityMainThreadDispatcher>();
                DontDestroyOnLoad(dispatcherObject);
            }
        }
        return _instance;
    }

    public void Update()
    {
        lock (_executionQueue)
        {
            while (_executionQueue.Count > 0)
            {
                // The lock stays held while actions run, so other threads calling Enqueue wait. An
                // action that enqueues here re-enters the lock, and its new action runs in this
                // same pass.
                _executionQueue.Dequeue().Invoke();
            }
        }
    }

    public void Enqueue(Action action)
    {
        lock (_executionQueue)
        {
            _executionQueue.Enqueue(action);
        }
    }
}
