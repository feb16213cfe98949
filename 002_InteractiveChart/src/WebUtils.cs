/*
 * Sends JSON by HTTP POST in coroutines. PostToDiscord serialises a DiscordMessage with
 * JsonUtility and hands it to HttpPostJson, which uploads it as UTF-8 with a five-second timeout.
 * Failures are only logged and are never reported to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class WebUtils {
    // https://forum.unity.com/threads/send-a-discorrd-message-to-a-channel-using-a-webhook-with-a-discord-hook.392846/
    public static IEnumerator PostToDiscord(string webhook, DiscordMessage dm) {
        yield return HttpPostJson(webhook, JsonUtility.ToJson(dm));
    }

    public static IEnumerator HttpPostJson(string url, string json) {
        Debug.LogFormat("Posting json to url: {0} -> {1}", RedactUrl(url), json);

        var req = new UnityWebRequest(url, "POST"); // unity 2018.3.11 f1
        req.timeout = 5;
        var uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json));
        req.uploadHandler = uploadHandler;
        req.SetRequestHeader("Content-Type", "application/json");
        
        yield return req.SendWebRequest();
        while (!req.isDone) {
            yield return null;
        }

        // Network and HTTP errors are checked separately, and the logs show only the redacted
        // host.
        if (req.isNetworkError) {
            Debug.LogErrorFormat("Network error while executing post json web request to: {0}", RedactUrl(url));
        }

        if (req.isHttpError) {
            Debug.LogErrorFormat("HTTP error {1} while executing post json web request to: {0}", RedactUrl(url), req.responseCode);
        }
    }

    // webhook urls carry their token in the path, so only the host is logged
    private static string RedactUrl(string url) {
        System.Uri uri;
        if (System.Uri.TryCreate(url, System.UriKind.Absolute, out uri)) {
            // Keeps only the scheme, host and port and drops the path and query; a string that is
            // not an absolute URI is logged as a fixed placeholder.
            return uri.GetLeftPart(System.UriPartial.Authority);
        }

        return "[redacted]";
    }

    /// <summary>
    /// The public fields become the JSON keys content and username.
    /// </summary>
    public struct DiscordMessage {
        public string content;
        public string username;
    }
}
