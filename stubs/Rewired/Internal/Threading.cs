// Stand-in for Rewired's threading and timing helpers (the Rewired input library is not available here): a thread that
// runs its update event at a fixed rate, a real-time timer, a value computed on request (here at once, on the calling
// thread), the report queue between an input thread and the main thread, and per-update-loop button states.
using System;
using System.Collections.Generic;
using System.Threading;
using Rewired.Config;
using Rewired.Utils;

namespace Rewired.Utils.Classes.Utility
{
    public sealed class ThreadHelper : IDisposable
    {
        readonly bool highPriority;
        readonly int startDelayMs;
        readonly ManualResetEventSlim started = new ManualResetEventSlim();
        Thread thread;
        volatile bool running;
        volatile int fps;

        ThreadHelper(int fixedTimeStepFPS, bool highPriority, int startDelayMs)
        {
            fps = fixedTimeStepFPS;
            this.highPriority = highPriority;
            this.startDelayMs = startDelayMs;
        }

        public event Action ThreadUpdateEvent;

        public int fixedTimeStepFPS
        {
            get => fps;
            set => fps = value;
        }

        public static ThreadHelper CreateFixedTimeStep(int fixedTimeStepFPS, bool highPriority, int startDelayMs) =>
            new ThreadHelper(fixedTimeStepFPS, highPriority, startDelayMs);

        public void Start(bool waitUntilStarted)
        {
            if (thread != null) return;
            running = true;
            thread = new Thread(Run) { IsBackground = true, Priority = highPriority ? ThreadPriority.AboveNormal : ThreadPriority.Normal, Name = "Rewired input" };
            thread.Start();
            if (waitUntilStarted) started.Wait();
        }

        // Actions are not queued to this thread here, so there is never anything to wait for.
        public void WaitForActionQueueToFinish() { }

        public void Dispose()
        {
            running = false;
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
            thread = null;
        }

        void Run()
        {
            started.Set();
            if (startDelayMs > 0) Thread.Sleep(startDelayMs);
            while (running)
            {
                try { ThreadUpdateEvent?.Invoke(); }
                catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
                Thread.Sleep(Math.Max(1, 1000 / Math.Max(1, fps)));
            }
        }
    }

    public sealed class TimerRealTime
    {
        readonly float duration;
        float startTime;

        public TimerRealTime(float duration) { this.duration = duration; }

        public bool running { get; private set; }

        public void Start()
        {
            startTime = ReInput.realTime;
            running = true;
        }

        // True once the time is up, which also stops the timer.
        public bool Update()
        {
            if (!running || ReInput.realTime - startTime < duration) return false;
            running = false;
            return true;
        }
    }
}

namespace Rewired.Utils
{
    // A value computed when started; reading Value or Result hands it over and makes the value idle again.
    public sealed class DeferredValue<T>
    {
        readonly bool enabled;
        Func<T> function;
        T result;
        bool complete;

        public DeferredValue(bool enabled, Func<T> function)
        {
            this.enabled = enabled;
            this.function = function;
        }

        public bool IsRunning { get; private set; }
        public T Value => Take();
        public T Result => Take();

        public bool IsComplete() => complete;

        public void Start()
        {
            if (!enabled || function == null || IsRunning) return;
            IsRunning = true;
            try { result = function(); }
            catch (Exception ex) { UnityEngine.Debug.LogException(ex); result = default; }
            complete = true;
        }

        public void ResetState()
        {
            IsRunning = complete = false;
            result = default;
        }

        public void ReleaseResources()
        {
            ResetState();
            function = null;
        }

        T Take()
        {
            T value = result;
            ResetState();
            return value;
        }
    }
}

namespace Rewired.Utils.Platforms.Windows
{
    // Fixed-size records written by one thread and read by another: writes fill one ring (the oldest record is dropped
    // when full); StartRead swaps it with the reading ring, whose records Read then copies out one by one.
    public sealed class DualRingReportBuffer
    {
        readonly object sync = new object();
        readonly int recordSize, capacity;
        Queue<byte[]> writing = new Queue<byte[]>(), reading = new Queue<byte[]>();

        public DualRingReportBuffer(int recordSize, int capacity)
        {
            this.recordSize = recordSize;
            this.capacity = capacity;
            ReadBuffer = new byte[recordSize];
        }

        public byte[] ReadBuffer { get; }

        public void Write(byte[] data, int length)
        {
            var record = new byte[recordSize];
            Buffer.BlockCopy(data, 0, record, 0, Math.Min(length, recordSize));
            lock (sync)
            {
                if (writing.Count >= capacity) writing.Dequeue();
                writing.Enqueue(record);
            }
        }

        public int StartRead()
        {
            lock (sync)
            {
                reading.Clear();
                (reading, writing) = (writing, reading);
                return reading.Count * recordSize;
            }
        }

        public int Read()
        {
            lock (sync)
            {
                if (reading.Count == 0) return 0;
                Buffer.BlockCopy(reading.Dequeue(), 0, ReadBuffer, 0, recordSize);
                return recordSize;
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                writing.Clear();
                reading.Clear();
            }
        }
    }
}

namespace Rewired
{
    // Button states kept once per enabled update loop, so each loop sees its own presses: a button reads as pressed
    // (effectiveValue) while it is down or when it went down since that loop last cleared its flags.
    public sealed class ButtonLoopSet
    {
        readonly Dictionary<UpdateLoopType, LoopButtons> loops = new Dictionary<UpdateLoopType, LoopButtons>();

        public ButtonLoopSet(UpdateLoopSetting updateLoops, int buttonCount)
        {
            using (TempListPool.TList<UpdateLoopType> types = TempListPool.GetTList<UpdateLoopType>(3))
            {
                EnumConverter.ToUpdateLoopTypes(updateLoops, types.list);
                if (types.list.Count == 0) types.list.Add(UpdateLoopType.Update);
                foreach (UpdateLoopType type in types.list) loops[type] = new LoopButtons(buttonCount);
                Current = loops[types.list[0]];
            }
        }

        public LoopButtons Current { get; private set; }

        public void SetUpdateLoop(UpdateLoopType updateLoop)
        {
            if (loops.TryGetValue(updateLoop, out LoopButtons buttons)) Current = buttons;
        }

        public void SetValue(int index, bool value, float timestamp)
        {
            foreach (LoopButtons buttons in loops.Values) buttons.Set(index, value);
        }

        public void Import(ButtonLoopSet other)
        {
            foreach (KeyValuePair<UpdateLoopType, LoopButtons> pair in loops)
                if (other.loops.TryGetValue(pair.Key, out LoopButtons source)) pair.Value.CopyFrom(source);
        }

        public sealed class LoopButtons
        {
            readonly bool[] value, wasTrueThisFrame;

            internal LoopButtons(int count)
            {
                value = new bool[count];
                wasTrueThisFrame = new bool[count];
                effectiveValue = new bool[count];
            }

            public bool[] effectiveValue { get; }

            public void ClearWasTrueThisFrame()
            {
                Array.Clear(wasTrueThisFrame, 0, wasTrueThisFrame.Length);
                Array.Copy(value, effectiveValue, value.Length);
            }

            internal void Set(int index, bool down)
            {
                value[index] = down;
                if (down) wasTrueThisFrame[index] = true;
                effectiveValue[index] = down || wasTrueThisFrame[index];
            }

            internal void CopyFrom(LoopButtons other)
            {
                int count = Math.Min(value.Length, other.value.Length);
                Array.Copy(other.value, value, count);
                Array.Copy(other.wasTrueThisFrame, wasTrueThisFrame, count);
                Array.Copy(other.effectiveValue, effectiveValue, count);
            }
        }
    }
}
