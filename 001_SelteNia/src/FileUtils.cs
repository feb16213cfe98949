using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using UnityEngine;

/// <summary>
/// File-system helpers for the player's data folder: plain and gzipped text files, folders of
/// custom tracks, cars, avatars and paint jobs. Paths are plain file-system paths.
/// </summary>
public static class FileUtils {
    /// <summary>
    /// Writes text as UTF-8, replacing the file. The parent folder is created when missing.
    /// </summary>
    public static void WriteText(string path, string text) {
        EnsureParentDir(path);
        File.WriteAllText(path, text ?? "");
    }

    /// <summary>
    /// Writes text gzipped (MiscUtils.Zip), replacing the file. The parent folder is created when missing.
    /// </summary>
    public static void WriteTextZipped(string path, string text) {
        EnsureParentDir(path);
        File.WriteAllBytes(path, MiscUtils.Zip(text ?? ""));
    }

    /// <summary>
    /// Reads a file written by WriteTextZipped. A file that is not gzipped (a legacy plain JSON
    /// track moved in by the track migration) is read as plain UTF-8 text; an empty file gives "".
    /// </summary>
    public static string ReadTextZipped(string path) {
        var bytes = File.ReadAllBytes(path);
        if (!IsGzip(bytes)) {
            return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        }
        return MiscUtils.Unzip(bytes);
    }

    /// <summary>
    /// Creates the folder (and its parents) when it does not exist yet.
    /// </summary>
    public static void EnsureDir(string path) {
        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Copies one file; the target's folder is created when missing. Without overwrite an
    /// existing target throws, as File.Copy does.
    /// </summary>
    public static void CopyFile(string source, string target, bool overwrite = false) {
        EnsureParentDir(target);
        File.Copy(source, target, overwrite);
    }

    /// <summary>
    /// Copies a folder with all its files and subfolders into target (created when missing).
    /// Files of the same name in target are overwritten.
    /// </summary>
    public static void CopyDirectory(string source, string target) {
        EnsureDir(target);
        foreach (var file in Directory.GetFiles(source)) {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        }
        foreach (var dir in Directory.GetDirectories(source)) {
            CopyDirectory(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }

    /// <summary>
    /// Deletes every file and subfolder inside the folder. With removeDirectory the folder itself
    /// goes too. A missing folder is left alone.
    /// </summary>
    public static void ClearDirectory(string path, bool removeDirectory = false) {
        if (!Directory.Exists(path)) {
            return;
        }

        var info = new DirectoryInfo(path);
        foreach (var file in info.GetFiles()) {
            file.Delete();
        }
        foreach (var dir in info.GetDirectories()) {
            dir.Delete(true);
        }

        if (removeDirectory) {
            info.Delete(true);
        }
    }

    /// <summary>
    /// Names (not paths) of the files in the folder that end with the extension (".jpg"), in
    /// ordinal order; with stripExtension the names come without it ("AliceF"). A missing folder
    /// gives an empty list.
    /// </summary>
    public static List<string> ListDirectoryFiles(string path, string extension, bool stripExtension = false) {
        var res = new List<string>();
        if (!Directory.Exists(path)) {
            return res;
        }

        foreach (var file in Directory.GetFiles(path).OrderBy(f => f, StringComparer.Ordinal)) {
            var name = Path.GetFileName(file);
            if (!name.EndsWith(extension, StringComparison.Ordinal)) {
                continue;
            }
            res.Add(stripExtension ? name.Substring(0, name.Length - extension.Length) : name);
        }
        return res;
    }

    /// <summary>
    /// The subfolders of the folder in ordinal order; a missing folder gives none.
    /// </summary>
    public static DirectoryInfo[] ListSubdirectories(string path) {
        if (!Directory.Exists(path)) {
            return new DirectoryInfo[0];
        }
        return new DirectoryInfo(path).GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).ToArray();
    }

    /// <summary>
    /// Checks that the folder holds only allowed entries. An allowed entry that starts with a dot
    /// is an extension (".png"), any other is a whole file name ("item.car"); case is ignored.
    /// Names of other files and of any subfolder come back in disallowed. True when there are none;
    /// a missing folder holds nothing and passes.
    /// </summary>
    public static bool ValidateDirectoryContents(string path, out List<string> disallowed, params string[] allowed) {
        disallowed = new List<string>();
        if (!Directory.Exists(path)) {
            return true;
        }

        foreach (var file in Directory.GetFiles(path).OrderBy(f => f, StringComparer.Ordinal)) {
            var name = Path.GetFileName(file);
            if (!IsAllowed(name, allowed)) {
                disallowed.Add(name);
            }
        }
        foreach (var dir in Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal)) {
            disallowed.Add(Path.GetFileName(dir));
        }
        return disallowed.Count == 0;
    }

    /// <summary>
    /// Shows the folder in the system's file browser.
    /// </summary>
    public static void OpenOSFolder(string path) {
        EnsureDir(path);
        Application.OpenURL(MiscUtils.FixUrl(Path.GetFullPath(path).Replace('\\', '/')));
    }

    static bool IsAllowed(string name, string[] allowed) {
        foreach (var a in allowed) {
            if (a.StartsWith(".")) {
                if (string.Equals(Path.GetExtension(name), a, StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            } else if (string.Equals(name, a, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
        }
        return false;
    }

    static void EnsureParentDir(string path) {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) {
            EnsureDir(dir);
        }
    }

    // gzip streams start with the bytes 1f 8b
    static bool IsGzip(byte[] bytes) {
        return bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b;
    }
}
