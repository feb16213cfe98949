// Stand-in for Rewired's utility classes (the Rewired input library is not available here): math, array, string, guid
// and input helpers, the logger, and the small pooled-list and empty-list helpers, written from what they are for.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using Rewired.Config;
using UnityEngine;

namespace Rewired
{
    public static class Logger
    {
        public static void LogError(object message) => Debug.LogError(message);
    }
}

namespace Rewired.Utils
{
    public static class MathTools
    {
        public static int Abs(int value) => value < 0 ? -value : value;
        public static float Abs(float value) => value < 0f ? -value : value;
        public static int Sign(int value) => value > 0 ? 1 : value < 0 ? -1 : 0;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);

        public static int ValueInNewRange(int value, int min, int max, int newMin, int newMax) =>
            max == min ? newMin : (int)(newMin + (long)(value - min) * (newMax - newMin) / (max - min));
    }

    public static class ArrayTools
    {
        public static void Fill<T>(T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++) array[i] = value;
        }

        public static int IndexOf<T>(T[] array, T value) => Array.IndexOf(array, value);
    }

    public static class MiscTools
    {
        public static Guid CreateGuidHashSHA1(string text) => FirstBytes(SHA1.HashData(Encoding.UTF8.GetBytes(text ?? "")));
        public static Guid CreateGuidHashSHA256(string text) => FirstBytes(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? "")));

        static Guid FirstBytes(byte[] hash) => new Guid(new ReadOnlySpan<byte>(hash, 0, 16));
    }

    public static class StringTools
    {
        public static string SanitizeDeviceString(string text) => text == null ? string.Empty : text.Replace("\0", "").Trim();
    }

    public static class UnityTools
    {
        public static bool isEditor => Application.isEditor;
    }

    public static class InputTools
    {
        public static string FormatHardwareIdentifierString(string identifier) => identifier ?? string.Empty;

        // Maps a raw value to -1..1 around its zero (by its min/max range when applyRangeCalibration), then applies the
        // dead zone (rescaling what is left), inversion and sensitivity.
        public static float GetCalibratedAxisValueClamped(float value, float zero, float min, float max, float deadZone, bool invert,
            bool applyRangeCalibration, AxisSensitivityType sensitivityType, float sensitivity, AnimationCurve sensitivityCurve)
        {
            float v = value - zero;
            if (applyRangeCalibration) v = v >= 0f ? (max - zero != 0f ? v / (max - zero) : 0f) : (zero - min != 0f ? v / (zero - min) : 0f);
            v = MathTools.Clamp(v, -1f, 1f);
            float magnitude = MathTools.Abs(v);
            if (magnitude <= deadZone) return 0f;
            if (deadZone > 0f) v = Math.Sign(v) * (magnitude - deadZone) / (1f - deadZone);
            if (invert) v = -v;
            v = sensitivityCurve != null ? Math.Sign(v) * sensitivityCurve.Evaluate(MathTools.Abs(v)) : v * sensitivity;
            return MathTools.Clamp(v, -1f, 1f);
        }

        // Four-way hats are not forced on unknown controllers here, so every direction is checked as the hat reports it.
        public static bool HandleForced4WayHatsOnUnknownControllers(int direction, ref HatType hatType) => true;
    }

    public static class EnumConverter
    {
        public static void ToUpdateLoopTypes(UpdateLoopSetting setting, List<UpdateLoopType> results)
        {
            results.Clear();
            if ((setting & UpdateLoopSetting.Update) != 0) results.Add(UpdateLoopType.Update);
            if ((setting & UpdateLoopSetting.FixedUpdate) != 0) results.Add(UpdateLoopType.FixedUpdate);
            if ((setting & UpdateLoopSetting.OnGUI) != 0) results.Add(UpdateLoopType.OnGUI);
        }
    }

    public static class TempListPool
    {
        public static TList<T> GetTList<T>(int capacity) => new TList<T>(capacity);

        public sealed class TList<T> : IDisposable
        {
            public readonly List<T> list;

            internal TList(int capacity) { list = new List<T>(capacity); }

            public void Dispose() => list.Clear();
        }
    }

    public static class EmptyObjects<T>
    {
        public static readonly IList<T> EmptyReadOnlyIListT = new ReadOnlyCollection<T>(new T[0]);
    }
}
