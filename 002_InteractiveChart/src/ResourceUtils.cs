/*
 * Static helpers that load text from Resources or over HTTP, copy downloaded or existing textures
 * into new readable textures, and wrap textures as sprites. The IEnumerator methods run as
 * coroutines and deliver results through a target list, an Image or callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class ResourceUtils {
    public static string LoadJsonText(string path) {
        // Resources paths carry no file extension, so every ".json" in the path is removed before
        // loading.
        return LoadText(path.Replace(".json", ""));
    }

    public static string LoadText(string path) {
        var txt = Resources.Load<TextAsset>(path);
        if (!txt) {
            Debug.LogErrorFormat("Could not load text from resources: {0}", path);
        }

        // A missing asset is logged first, and whitespace around the loaded text is trimmed.
        return txt.text.Trim();
    }

    // this might ruin determinism, in a future build we should use the non-async text parsing
    public static IEnumerator LoadTextLinesAsync(string filename, List<string> target) {
        var txtReq = Resources.LoadAsync<TextAsset>(filename);
        while (!txtReq.isDone) {
            yield return null;
        }

        var txt = (TextAsset)txtReq.asset;
        // Lines are appended to target without clearing it, in random order, because each line is
        // sorted by a fresh Random.value.
        target.AddRange(TextUtils.SplitIntoLines(txt.text).OrderBy(s => UnityEngine.Random.value));
    }

    // https://forum.unity.com/threads/generating-sprites-dynamically-from-png-or-jpeg-files-in-c.343735/#post-3153437
    // https://forum.unity.com/threads/save-dynamically-loaded-sprite-as-png-file.831917/
    public static Texture2D DownloadedTexture(UnityWebRequest req, bool useMipMaps = true) {
        var dh = (DownloadHandlerTexture)req.downloadHandler;
        var tex = dh.texture;
        // The copy has mipmaps only if useMipMaps is set, and it uses Clamp wrapping; GetPixels
        // and SetPixels copy on the CPU, and Apply uploads the result.
        var newTexture = new Texture2D(tex.width, tex.height, tex.format, useMipMaps);
        newTexture.wrapMode = TextureWrapMode.Clamp;
        newTexture.SetPixels(tex.GetPixels());
        newTexture.Apply();

        return newTexture;
    }

    // copy a texture into another, still readable, with no mipmaps
    public static Texture2D CopyTextureNotMipMapped(Texture2D input) {
        // An unreadable input is only logged, and the copy is still attempted.
        if (!input.isReadable) {
            Debug.LogErrorFormat("Texture not readable, cannot copy! {0}", input.name);
        }

        var newTex = new Texture2D(input.width, input.height, input.format, false);
        newTex.wrapMode = TextureWrapMode.Clamp;
        newTex.name = input.name;
        newTex.SetPixels(input.GetPixels());
        newTex.Apply();

        return newTex;
    }

    public static Texture2D CopyTextureMipMapped(Texture2D input) {
        if (!input.isReadable) {
            Debug.LogErrorFormat("Texture not readable, cannot copy! {0}", input.name);
        }

        var newTex = new Texture2D(input.width, input.height, input.format, true);
        newTex.wrapMode = TextureWrapMode.Clamp;
        newTex.name = input.name;

        try {
            // very slow
            newTex.SetPixels(input.GetPixels());
            newTex.Apply();
        } catch (System.Exception e) {
            Debug.LogErrorFormat("Cannot copy texture {0} to mipmapped because of format {2}: {1}", input.name, e.Message, input.format);
            // When the copy throws, the input itself is returned, so callers may get back the same
            // texture without mipmaps.
            return input;
        }

        return newTex;
    }

    public static Sprite CopySpriteMipMapped(Sprite input) {
        // The pivot is reset to the center rather than taken from the input, while rect and
        // pixelsPerUnit are kept.
        var newSprite = Sprite.Create(CopyTextureMipMapped(input.texture), input.rect, new Vector2(0.5f, 0.5f), input.pixelsPerUnit, 0, SpriteMeshType.FullRect, Vector4.zero, false);  
        newSprite.name = input.name;

        return newSprite;
    }

    // https://answers.unity.com/questions/1218726/create-sprite-and-rect-from-texture2d-by-code.html
    public static Sprite TextureToSprite(Texture2D tex, int dpi = 100) {
        // Covers the whole texture with a centered pivot. dpi is pixels per world unit, so a
        // 200x100 texture at 100 becomes 2x1 units.
        return Sprite.Create(
            tex, 
            new Rect(0, 0, tex.width, tex.height), 
            new Vector2(0.5f, 0.5f), 
            dpi, 
            0, /* extrude */
            SpriteMeshType.FullRect,
            new Vector4(0, 0, 0, 0), /* border*/
            false
        );
    }

    // target image is the unity ui image you want to set
    public static IEnumerator SetStreamingSpriteFullPath(Image targetImage, string fullPath, int dpi) {
        var url = MiscUtils.FixUrl(fullPath);
        var req = UnityWebRequestTexture.GetTexture(url);
        
        yield return req.SendWebRequest();
        // Yielding the send already waits for the request in a coroutine, so this loop runs only
        // if the request is still pending, and it stops early on an error.
        while (!req.isDone && !req.isNetworkError && !req.isHttpError) {
            yield return null;
        }

        if (req.isNetworkError || req.isHttpError) {
            Debug.LogWarning("Failed getting url: " + url);
            Debug.LogWarning(req.error);
            // On failure the Image keeps its current sprite.
            yield break;
        }

        var tex = ((DownloadHandlerTexture)req.downloadHandler).texture;
        yield return null;

        // store _again_ as mipmap
        var newTex = new Texture2D(tex.width, tex.height, tex.format, true);
        newTex.wrapMode = TextureWrapMode.Clamp;
        newTex.SetPixels(tex.GetPixels());
        yield return null;
        newTex.Apply();
        yield return null;

        targetImage.sprite = TextureToSprite(newTex, dpi);
        yield return null;
    }

    public static IEnumerator LoadUrlAsText(string url, Action<string> callback, Action<UnityWebRequest> failCallback) {
        url = MiscUtils.FixUrl(url);
        Debug.LogFormat("Downloading text: {0}", url);
        var req = UnityWebRequest.Get(url);
        req.timeout = 5;
        req.redirectLimit = 2;

        yield return req.SendWebRequest();
        
        int iterator = 0;
        while (!req.isDone && !req.isNetworkError && !req.isHttpError) {
            // Caps the wait at 10,000 frames, about 167 seconds at 60 fps, and reports it through
            // failCallback.
            if (iterator++ > 10_000) {
                Debug.LogError("Could not download url for 10k yields: " + url);
                failCallback(req);
                yield break;
            }

            yield return null;
        }
        
        // Each outcome ends the coroutine; failCallback gets the request itself so the caller can
        // read its error or status.
        if (req.isNetworkError || req.isHttpError) {
            Debug.LogWarningFormat("Failed loading versdion: {0}. Error: {1}", url, req.error);

            // call the fail with the 'target' object that we know about
            failCallback(req);
            yield break;
        }

        Debug.LogFormat("Downloaded text successfully, now calling callback for url: {0}", url);
        callback(req.downloadHandler.text);
    }
}
