using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Reflection;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Analytics;


#if NETFX_CORE
using NativeWebSocket;
#endif

// Includes GLOBAL BS Functions

public static class MiscUtils {
    public static int DaysSinceLaunch { get { return ((int)(ServerTime - 1582156800) / 3600) / 24;} }
    public static Color Negative(this Color source) {
        return new Color(1-source.r, 1-source.g, 1-source.b, source.a);
    }

    public static long ServerTime {
        get {
            if(SteamManager.Initialized) {
                return Steamworks.SteamUtils.GetServerRealTime();
            } else {
                return MiscUtils.UnixTimestampNowUtc;
            }
        }
    }


    public static T CopyComponent<T>(T original, GameObject destination) where T : Component
    {
        System.Type type = original.GetType();
        var dst = destination.AddComponent(type) as T;
        var fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Default);
        foreach (var field in fields)
        {
            field.SetValue(dst, field.GetValue(original));
        }
        return dst;
    }



    public static bool IsDestroyed(GameObject gameObject)
    {
        // UnityEngine overloads the == opeator for the GameObject type
        // and returns null when the object has been destroyed, but 
        // actually the object is still there but has not been cleaned up yet
        // if we test both we can determine if the object has been destroyed.
        return gameObject == null && !ReferenceEquals(gameObject, null);
    }

    public static uint ParseUint(this string input)
    {
        uint output = 0;
        if (input != null)
            uint.TryParse(input, out output);
        return output;
    }

    public static T RandomEnum<T>() {
        var A = System.Enum.GetValues(typeof(T));
        int rnd = UnityEngine.Random.Range( 0, A.Length );
        return (T)A.GetValue(rnd);
    }


    // Urls vary from platform to platform
    public static string FixUrl(string url) {
        if(url.StartsWith("file:///") || url.StartsWith("http")) {
            return url;
        } else if(url.StartsWith("file://")) {
            return url.Replace("file://", "file:///");
        } else if(url.StartsWith("/")) {
            return "file://" + url;
        } else {
            return "file:///" + url;
        }
    }

    public static int ArrayHashCode<T>(T[] arr) {
        if(arr == null)
            return 13;
        int hash = 17;
        for(int i=0; i<arr.Length;i++) {
            if(arr[i] == null)
                hash *= 13;
            else
                hash *= (1+arr[i].GetHashCode());
        }
        return hash;
    }

    public static void LogAnalyticsEvent(string ev, Dictionary<string, object> data) {
        Analytics.CustomEvent(ev, data);
    }


    public static T RandomFrom<T>(T[] arr) {
        if(arr == null || arr.Length == 0) {
            return default(T);
        }
        return arr[UnityEngine.Random.Range(0, arr.Length)];
    }

    public static T RandomWeighted<T>(Dictionary<T, int> weights) {
        if(weights.Count == 0) {
            return default(T);
        }
        int sum = weights.Sum(e => e.Value);
        int randomNumber = UnityEngine.Random.Range(0, sum);
        int genSum = 0;
        foreach(var w in weights
                         .OrderBy(e => e.Value)
                         .ThenBy(x => UnityEngine.Random.value)) {
            if(randomNumber < genSum + w.Value) {
                return w.Key;
            }
            genSum += w.Value;
        }
        return default(T);
    }

    public static void CopyStream(Stream src, Stream dest) {
        var buffer = new byte[4096];
        int bytes;

        while((bytes = src.Read(buffer, 0, buffer.Length)) != 0) {
            dest.Write(buffer, 0, bytes);
        }
    }

    public static long UnixTimestampNowUtc {
        get {
            return (long)(DateTime.UtcNow
                            - new DateTime(1970, 1, 1, 0, 0, 0))
                              .TotalSeconds;
        }
    }


    public static DateTime Today(int addDays = 0) {
        DateTime today = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        today = today.AddSeconds(ServerTime);
        return today.AddDays(addDays);
    }

    public static string FormatDate(DateTime date) {
        return String.Format("{0:00}/{1:00}/{2:0000}", date.Date.Month, date.Date.Day, date.Date.Year);
    }



    public static byte[] Zip(this string str) {
        using (var outputStream = new MemoryStream(Encoding.UTF8.GetBytes(str))) {
            using (var memoryStream = new MemoryStream()) {
                using (var gzip = new GZipStream(memoryStream, CompressionMode.Compress)) {
                    CopyStream(outputStream, gzip);
                }
                return memoryStream.ToArray();
            }
        }
    }

    public static string Unzip(byte[] bytes) {
        using (var inputStream = new MemoryStream(bytes)) {
            using (var memoryStream = new MemoryStream()) {
                using (var gzip = new GZipStream(inputStream, CompressionMode.Decompress)) {
                    CopyStream(gzip, memoryStream);
                }
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }
    }
}
