// Stand-in for the third-party UnityMainThreadDispatcher script: runs queued actions on the main thread in Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static UnityMainThreadDispatcher instance;
    readonly Queue<Action> queue = new Queue<Action>();

    /// <summary>
    /// Gives null before Awake here, while the real script throws when none exists.
    /// </summary>
    public static UnityMainThreadDispatcher Instance() => instance;

    void Awake() => instance = this;

    public void Enqueue(Action action)
    {
        lock (queue) queue.Enqueue(action);
    }

    void Update()
    {
        Action[] actions;
        lock (queue)
        {
            actions = queue.ToArray();
            queue.Clear();
        }
        foreach (var action in actions) action();
    }
}
