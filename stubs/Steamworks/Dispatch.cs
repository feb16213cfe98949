// Stand-in for Steamworks.NET's Callback<T> and CallResult<T> (the Steam client is not available here): results that
// the in-memory client queues are delivered on the next SteamAPI.RunCallbacks, in the order they were queued.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public sealed class Callback<T>
    {
        Action<T> func;

        public static Callback<T> Create(Action<T> func)
        {
            SteamDispatch.Listen(typeof(T), func, data => func((T)data));
            return new Callback<T> { func = func };
        }

        public void Unregister() => SteamDispatch.StopListening(typeof(T), func);
    }

    public sealed class CallResult<T>
    {
        Action<T, bool> func;
        ulong call;

        public void Set(SteamAPICall_t hAPICall, Action<T, bool> func)
        {
            Cancel();
            this.func = func;
            call = hAPICall.m_SteamAPICall;
            if (call != 0) SteamDispatch.Await(this, call, Dispatch);
        }

        public bool IsActive() => call != 0;

        public void Cancel()
        {
            if (call != 0) SteamDispatch.StopAwaiting(this);
            call = 0;
        }

        void Dispatch(object result, bool ioFailure)
        {
            call = 0;
            if (result is T value) func?.Invoke(value, ioFailure);
            else func?.Invoke(default, true);
        }
    }

    // The in-memory client's queue: call results by SteamAPICall_t and broadcast callbacks by type.
    internal static class SteamDispatch
    {
        class Waiter { public object owner; public ulong call; public Action<object, bool> dispatch; }
        class Listener { public Type type; public Delegate key; public Action<object> invoke; }

        static List<Action> queue = new List<Action>();
        static readonly List<Waiter> waiters = new List<Waiter>();
        static readonly List<Listener> listeners = new List<Listener>();
        static readonly HashSet<ulong> completed = new HashSet<ulong>();
        static readonly HashSet<ulong> issued = new HashSet<ulong>();
        static ulong lastCall;

        static SteamDispatch() { Host.OnReset += Reset; }

        static void Reset()
        {
            queue.Clear(); waiters.Clear(); listeners.Clear(); completed.Clear(); issued.Clear();
            lastCall = 0;
        }

        internal static SteamAPICall_t Call<T>(T result, bool ioFailure = false)
        {
            ulong id = ++lastCall;
            issued.Add(id);
            queue.Add(() =>
            {
                completed.Add(id);
                foreach (Waiter w in waiters.ToArray())
                {
                    if (w.call != id || !waiters.Remove(w)) continue;
                    Guard(() => w.dispatch(result, ioFailure));
                }
            });
            return new SteamAPICall_t(id);
        }

        internal static void Post<T>(T data)
        {
            queue.Add(() =>
            {
                listeners.RemoveAll(l => l.key.Target is UnityEngine.Object o && o == null);
                foreach (Listener l in listeners.ToArray())
                    if (l.type == typeof(T)) Guard(() => l.invoke(data));
            });
        }

        internal static void Run()
        {
            List<Action> due = queue;
            queue = new List<Action>();
            foreach (Action a in due) a();
        }

        // A handler registered again (a component that re-creates its callback) replaces its earlier registration.
        internal static void Listen(Type type, Delegate key, Action<object> invoke)
        {
            listeners.RemoveAll(l => l.type == type && l.key.Equals(key));
            listeners.Add(new Listener { type = type, key = key, invoke = invoke });
        }

        internal static void StopListening(Type type, Delegate key) =>
            listeners.RemoveAll(l => l.type == type && l.key.Equals(key));

        internal static void Await(object owner, ulong call, Action<object, bool> dispatch) =>
            waiters.Add(new Waiter { owner = owner, call = call, dispatch = dispatch });

        internal static void StopAwaiting(object owner) => waiters.RemoveAll(w => w.owner == owner);

        internal static bool IsCompleted(ulong call) => completed.Contains(call);

        internal static bool IsKnown(ulong call) => issued.Contains(call);

        static void Guard(Action handler)
        {
            try { handler(); }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }
}
