/*
 * Installs, updates and removes a desktop launcher for the current user, reporting each stage as a
 * percentage and a text translated through SetupLanguage.T to a caller-supplied progress callback.
 * Install validates the target folder, may install the WebView runtime, then either downloads a
 * newer signed launcher or unpacks the bundled one, and swaps each file into place through a
 * temporary file. The install.xml marker, holding the product tag, folder, version and file
 * hashes, links install to uninstall, and so does the per-user uninstall registry entry. Uninstall
 * trusts a folder only when its marker matches, checks the hashes, removes shortcuts and registry
 * values that point into that folder, deletes only known files, and deletes user data only after
 * every data folder passes validation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace CalbeRix {
public static class Engine {
    /// <summary>
    /// Product tag stored in every marker; ReadMarker rejects any install.xml whose Product differs
    /// from this exact string.
    /// </summary>
    public const string Product = "Ralmeto.Launcher.8E6E8495-DB20-44FC-963E-567A8AC82181";
    /// <summary>
    /// Per-user uninstall key; Install writes it, InstalledPath reads InstallLocation back from it,
    /// and Uninstall deletes it only when that location matches the folder being removed.
    /// </summary>
    private const string RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Ralmeto";
    private const string UpdateManifestUrl = "https://updates.example/stable/latest.json";

    /// <summary>
    /// Mirrors the native version structure that RtlGetVersion fills: five 32-bit fields, then a
    /// fixed 128-character Unicode buffer. Size must be set before the call, as IsWindows11 does.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OSInfo {
        public uint Size, Major, Minor, Build, Platform;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string ServicePack;
    }
    [DllImport("ntdll.dll", CharSet = CharSet.Unicode)] private static extern int RtlGetVersion(ref OSInfo info);
    /// <summary>
    /// Fallback install folder under the user's local application data; it is also the folder
    /// suggested when the chosen one is not writable.
    /// </summary>
    public static string DefaultPath {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Ralmeto"); }
    }
    /// <summary>
    /// Uses the registered InstallLocation only when it is non-empty and still holds install.xml; a
    /// missing key, empty value or stale folder all yield DefaultPath.
    /// </summary>
    public static string InstalledPath {
        get {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath)) {
                string value = key == null ? "" : key.GetValue("InstallLocation", "").ToString();
                return !string.IsNullOrEmpty(value) && File.Exists(Path.Combine(value, "install.xml")) ? value : DefaultPath;
            }
        }
    }
    /// <summary>
    /// Tries each localized uninstall shortcut name, so a shortcut created under another interface
    /// language is found as well; RemoveShortcut deletes each one only if it points into root.
    /// </summary>
    private static void RemoveUninstallShortcuts(string menu, string root) {
        string[] names = { "Uninstall Ralmeto", "Удалить Ralmeto", "Видалити Ralmeto", "Desinstalar o Ralmeto", "Desinstalar Ralmeto" };
        for (int i = 0; i < names.Length; i++) RemoveShortcut(Path.Combine(menu, names[i] + ".lnk"), root);
    }
    /// <summary>
    /// Opens an embedded resource by name; a missing resource becomes an IOException naming it, so
    /// callers never get a null stream.
    /// </summary>
    public static Stream Resource(string name) {
        Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        if (stream == null) throw new IOException(SetupLanguage.T("Не найден компонент установщика: ") + name);
        return stream;
    }
    /// <summary>
    /// Returns the lowercase hex SHA-256 of the file, the same form as the Package hashes and the
    /// hashes stored in the marker, so plain string comparison works.
    /// </summary>
    public static string Hash(string path) {
        using (FileStream stream = File.OpenRead(path))
        using (SHA256 sha = SHA256.Create()) return Hex(sha.ComputeHash(stream));
    }
    /// <summary>
    /// BitConverter gives "AB-01" for bytes 0xAB, 0x01; removing dashes and lowercasing gives
    /// "ab01".
    /// </summary>
    private static string Hex(byte[] bytes) { return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant(); }
    /// <summary>
    /// Counts as true only when the native call succeeds (returns 0) and reports major version 10
    /// or higher with build 22000 or above.
    /// </summary>
    public static bool IsWindows11 {
        get {
            OSInfo info = new OSInfo(); info.Size = (uint)Marshal.SizeOf(typeof(OSInfo));
            return RtlGetVersion(ref info) == 0 && info.Major >= 10 && info.Build >= 22000;
        }
    }
    /// <summary>
    /// Checks four places, the per-user and machine hives each in both 32-bit and 64-bit views, and
    /// returns true at the first client key whose "pv" value parses as a version above 0.0.0.0.
    /// Empty or unparsable values count as absent.
    /// </summary>
    public static bool HasWebView() {
        foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
        foreach (RegistryView view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
        using (RegistryKey key = baseKey.OpenSubKey(@"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}")) {
            Version version;
            if (key != null && Version.TryParse(key.GetValue("pv", "").ToString(), out version) && version > new Version(0, 0, 0, 0)) return true;
        }
        return false;
    }
    /// <summary>
    /// Turns user input into a canonical absolute path: trimmed, environment variables expanded,
    /// made absolute, trailing separator removed. Empty input and input containing a quote are
    /// rejected first.
    /// </summary>
    public static string Normalize(string value) {
        if (string.IsNullOrWhiteSpace(value) || value.IndexOf('"') >= 0) throw new IOException(SetupLanguage.T("Выбери папку для установки."));
        string full = Path.GetFullPath(Environment.ExpandEnvironmentVariables(value.Trim())).TrimEnd(Path.DirectorySeparatorChar);
        string root = Path.GetPathRoot(full).TrimEnd(Path.DirectorySeparatorChar);
        // A bare drive is refused because root and full match after trimming: "C:\" becomes "C:"
        // on both sides. Paths longer than 200 characters are refused too.
        if (full.Length > 200 || string.Equals(full, root, StringComparison.OrdinalIgnoreCase)) throw new IOException(SetupLanguage.T("Выбери отдельную папку для Ralmeto."));
        // Checked after GetFullPath, so a network share path is caught in its final form.
        if (full.StartsWith(@"\\", StringComparison.Ordinal)) throw new IOException(SetupLanguage.T("Выбери папку на локальном диске."));
        return full;
    }
    /// <summary>
    /// Installs or updates into options.Directory. Folder checks run before any download or write,
    /// and the marker is written only after launcher, icon and uninstaller are in place. Temporary
    /// and downloaded files are cleaned up in the finally block on every outcome.
    /// </summary>
    public static void Install(InstallOptions options, Action<int, string> progress) {
        if (!Environment.Is64BitOperatingSystem || Environment.OSVersion.Version.Major < 10) throw new IOException(SetupLanguage.T("Для этой сборки нужна 64-битная Windows 10 или 11."));
        string root = Normalize(options.Directory);
        Directory.CreateDirectory(root);
        string marker = Path.Combine(root, "install.xml");
        Version installedVersion = null;
        // An existing marker means an update, and ReadMarker throws if it belongs to another
        // product or folder. Without a marker, any file with an installer-owned name means a
        // foreign folder, so nothing there is overwritten.
        if (File.Exists(marker)) Version.TryParse(ReadMarker(root).Version, out installedVersion);
        else foreach (string name in new[] { "Ralmeto-launcher.exe", "Ralmeto.ico", "Uninstall.exe" })
            if (File.Exists(Path.Combine(root, name))) throw new IOException(SetupLanguage.T("В этой папке уже есть файлы с такими именами. Выбери другую папку для Ralmeto."));
        // Creates and deletes a uniquely named file to find a missing write permission before any
        // work starts; only UnauthorizedAccessException becomes the message suggesting
        // DefaultPath.
        string probe = Path.Combine(root, ".ralmeto-write-" + Guid.NewGuid().ToString("N"));
        try { using (File.Create(probe)) {} } catch (UnauthorizedAccessException) { throw new IOException(SetupLanguage.T("Нет доступа к папке. Выбери другую, например ") + DefaultPath); }
        finally { if (File.Exists(probe)) File.Delete(probe); }
        progress(4, SetupLanguage.T("Проверяем компоненты"));
        // The WebView runtime is installed only when the user chose desktop integration and none
        // is registered yet.
        if (options.Integrate && !HasWebView()) InstallWebView(progress);
        // Returns null when the bundled version is requested, when there is no connection, or when
        // the remote version is not newer; in each case the embedded payload is unpacked instead.
        DownloadedRelease downloaded = options.UseBundledVersion ? null : DownloadLatestLauncher(root, progress);
        string launcher = Path.Combine(root, "Ralmeto-launcher.exe");
        // The temporary file sits inside the install folder, so File.Move and File.Replace into
        // the launcher path stay on one volume.
        string temporary = Path.Combine(root, ".ralmeto-" + Guid.NewGuid().ToString("N") + ".tmp");
        try {
            string installedVersionText = downloaded == null ? Package.Version : downloaded.Version;
            // Refuses to downgrade: an installed 2.1 with a new 2.0 throws. When the old marker
            // version did not parse, installedVersion stays null and the check is skipped.
            if (installedVersion != null && installedVersion > new Version(installedVersionText)) throw new IOException(SetupLanguage.T("A newer version of Ralmeto is already installed."));
            progress(60, SetupLanguage.T("Подготавливаем лаунчер"));
            if (downloaded != null) {
                // The download was already checked by the external verifier, so it is only moved;
                // the embedded payload below is hash-checked instead.
                File.Move(downloaded.Path, temporary);
                progress(88, SetupLanguage.T("Проверенная версия Ralmeto готова"));
            } else {
            // Decompresses the gzip payload in 64 KB blocks straight into the temporary file;
            // CreateNew fails rather than reuse an existing file.
            using (Stream payload = Resource("payload"))
            using (GZipStream gzip = new GZipStream(payload, CompressionMode.Decompress))
            using (FileStream output = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 64 * 1024, FileOptions.WriteThrough)) {
                byte[] buffer = new byte[64 * 1024];
                long total = 0; int read;
                while ((read = gzip.Read(buffer, 0, buffer.Length)) > 0) {
                    output.Write(buffer, 0, read); total += read;
                    // Progress runs from 60 toward 88 as total approaches Package.LauncherSize. For
                    // example, half of it gives 60 + 14 = 74.
                    progress(60 + (int)(total * 28 / Package.LauncherSize), SetupLanguage.T("Распаковываем лаунчер"));
                }
                // Forces the bytes to disk before the file is hashed and swapped in.
                output.Flush(true);
            }
                if (Hash(temporary) != Package.LauncherHash) throw new IOException(SetupLanguage.T("Установщик повреждён. Скопируй его заново."));
            }
            // Swaps the launcher in only after it is fully written and checked; if the old
            // launcher is locked, Replace reports that the user should close it.
            Replace(temporary, launcher);
            progress(89, SetupLanguage.T("Сохраняем версию ") + installedVersionText);
            // UninstallerHash starts empty and is filled once Uninstall.exe exists; both hashes
            // are what Uninstall later compares against.
            InstallMarker itemMarker = new InstallMarker { Directory = root, LauncherHash = Hash(launcher), UninstallerHash = "", Version = installedVersionText };
            progress(90, SetupLanguage.T("Добавляем компоненты Ralmeto"));
            WriteResource("icon", Path.Combine(root, "Ralmeto.ico"));
            string uninstaller = Path.Combine(root, "Uninstall.exe");
            // The running installer copies its own executable as Uninstall.exe, which the shortcut
            // and registry entries start with --uninstall.
            CopyAtomic(Assembly.GetExecutingAssembly().Location, uninstaller);
            itemMarker.UninstallerHash = Hash(uninstaller);
            // Written last among the files so a marker exists only when launcher, icon and
            // uninstaller are in place.
            WriteMarker(root, itemMarker);
            if (options.Integrate) {
                progress(95, SetupLanguage.T("Создаём ярлыки"));
                string menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Ralmeto");
                Directory.CreateDirectory(menu);
                Shortcut(Path.Combine(menu, "Ralmeto.lnk"), launcher, root, "");
                // Deletes uninstall shortcuts for every known language that point into root, then
                // creates one under the current language name, so switching language leaves a
                // single shortcut.
                RemoveUninstallShortcuts(menu, root);
                Shortcut(Path.Combine(menu, SetupLanguage.T("Удалить Ralmeto") + ".lnk"), uninstaller, root, "--uninstall");
                if (options.Desktop) Shortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Ralmeto.lnk"), launcher, root, "");
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath)) {
                    key.SetValue("DisplayName", "Ralmeto");
                    key.SetValue("DisplayVersion", installedVersionText);
                    key.SetValue("Publisher", "Ralmeto");
                    key.SetValue("InstallLocation", root);
                    key.SetValue("DisplayIcon", Path.Combine(root, "Ralmeto.ico"));
                    key.SetValue("UninstallString", "\"" + uninstaller + "\" --uninstall");
                    key.SetValue("QuietUninstallString", "\"" + uninstaller + "\" --uninstall --silent");
                    key.SetValue("NoModify", 1); key.SetValue("NoRepair", 1);
                    // EstimatedSize is in kilobytes: the byte sizes of launcher and uninstaller
                    // summed and divided by 1024.
                    key.SetValue("EstimatedSize", (int)((new FileInfo(launcher).Length + new FileInfo(uninstaller).Length) / 1024));
                }
            }
            progress(100, SetupLanguage.T("Готово"));
        } finally {
            // Removes the unpacked file if it was never moved into place, and the downloaded file
            // if it was never moved to temporary.
            if (File.Exists(temporary)) File.Delete(temporary);
            if (downloaded != null && File.Exists(downloaded.Path)) File.Delete(downloaded.Path);
        }
    }

    /// <summary>
    /// Fetches the update manifest, downloads the named release into installRoot and has the
    /// embedded verifier check it. Returns the verified file, which the caller then owns, or null
    /// to fall back to the bundled launcher. Only WebException triggers that fallback; bad
    /// manifests, size mismatches and failed verification throw.
    /// </summary>
    private static DownloadedRelease DownloadLatestLauncher(string installRoot, Action<int, string> progress) {
        string manifest = null, verifier = null, partial = null;
        try {
            progress(15, SetupLanguage.T("Проверяем последнюю версию Ralmeto"));
            System.Net.HttpWebRequest manifestRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(UpdateManifestUrl);
            manifestRequest.Method = "GET"; manifestRequest.Timeout = 12000; manifestRequest.ReadWriteTimeout = 20000; manifestRequest.UserAgent = "CalbeRix/" + Package.Version;
            string json;
            using (System.Net.WebResponse response = manifestRequest.GetResponse()) {
                // ContentLength is -1 when the server sends no length, so this check can pass; the
                // length of the read text is checked again below.
                if (response.ContentLength > 65536) throw new IOException(SetupLanguage.T("Манифест обновления слишком большой."));
                using (Stream stream = response.GetResponseStream()) using (StreamReader reader = new StreamReader(stream)) json = reader.ReadToEnd();
            }
            if (json.Length > 65536) throw new IOException(SetupLanguage.T("Манифест обновления слишком большой."));
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> envelope = serializer.Deserialize<Dictionary<string, object>>(json);
            // The manifest is an envelope whose "payload" field is base64 of a second JSON object
            // carrying version, url, sha256 and size. Missing keys or bad base64 throw here and
            // are not caught as WebException.
            byte[] payload = Convert.FromBase64String(Convert.ToString(envelope["payload"]));
            Dictionary<string, object> latest = serializer.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(payload));
            string version = Convert.ToString(latest["version"]), url = Convert.ToString(latest["url"]), hash = Convert.ToString(latest["sha256"]);
            long size = Convert.ToInt64(latest["size"]);
            Version remote, current;
            // Returns null, meaning use the bundled launcher, when the remote version is not
            // strictly newer than Package.Version or either version fails to parse.
            if (!Version.TryParse(version, out remote) || !Version.TryParse(Package.Version, out current) || remote <= current) return null;
            Uri uri;
            // The URL must be https on the same host as the manifest, with the path built from the
            // version, e.g. version 1.4 needs "/stable/Ralmeto-1.4.exe". Size must be 1 byte to
            // 350 MiB (367001600 = 350 × 1048576), and sha256 must have 64 characters.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != "https" || uri.Host != "updates.example" || uri.AbsolutePath != "/stable/Ralmeto-" + version + ".exe" || size < 1 || size > 367001600 || hash.Length != 64) throw new IOException(SetupLanguage.T("Манифест Ralmeto содержит недопустимую версию."));
            manifest = Path.Combine(Path.GetTempPath(), "CalbeRix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(manifest);
            manifest = Path.Combine(manifest, "latest.json");
            // Manifest and verifier share one fresh temp folder, so the finally block removes both
            // with one recursive delete.
            verifier = Path.Combine(Path.GetDirectoryName(manifest), "Ralmeto-UpdateVerifier.exe");
            // The partial download goes into the install folder so the caller can later move it
            // onto the launcher path on the same volume.
            partial = Path.Combine(installRoot, ".ralmeto-latest-" + Guid.NewGuid().ToString("N") + ".tmp");
            // Saves the envelope exactly as received, without a byte order mark, so the verifier
            // reads the same bytes the server sent.
            File.WriteAllText(manifest, json, new UTF8Encoding(false));
            using (Stream source = Resource("updateVerifier"))
            using (FileStream target = File.Create(verifier)) source.CopyTo(target);
            progress(17, SetupLanguage.T("Скачиваем Ralmeto ") + version);
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
            request.Method = "GET"; request.Timeout = 20000; request.ReadWriteTimeout = 120000; request.UserAgent = "CalbeRix/" + Package.Version;
            using (System.Net.WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(partial, FileMode.CreateNew, FileAccess.Write, FileShare.None, 64*1024, FileOptions.WriteThrough)) {
                byte[] buffer = new byte[64*1024]; long total = 0; int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                    total += read;
                    // Stops as soon as the stream runs past the declared size, so an oversized
                    // response is never fully written.
                    if (total > size || total > 367001600) throw new IOException("Скачанный файл Ralmeto превышает размер из манифеста.");
                    output.Write(buffer, 0, read);
                    double downloadedMiB = total / (1024.0 * 1024.0), totalMiB = size / (1024.0 * 1024.0);
                    // Maps download progress onto 17 to 54 percent: half of the file gives 17 + 18
                    // = 35.
                    progress(17 + (int)(total * 37 / size), SetupLanguage.T("Скачиваем Ralmeto · ") + downloadedMiB.ToString("0.0", CultureInfo.InvariantCulture) + " / " + totalMiB.ToString("0.0", CultureInfo.InvariantCulture) + SetupLanguage.T(" МБ"));
                }
                output.Flush(true);
                // A short download is rejected here, just as an overlong one is rejected inside
                // the loop.
                if (total != size) throw new IOException(SetupLanguage.T("Размер скачанной версии Ralmeto не совпадает с манифестом."));
            }
            progress(55, SetupLanguage.T("Проверяем подпись и целостность Ralmeto"));
            // The verifier receives the saved manifest and the downloaded file, both quoted; exit
            // code 0 is the only passing result.
            ProcessStartInfo verifierInfo = new ProcessStartInfo(verifier, "\"" + manifest + "\" \"" + partial + "\"");
            verifierInfo.UseShellExecute = false; verifierInfo.CreateNoWindow = true; verifierInfo.WindowStyle = ProcessWindowStyle.Hidden;
            using (Process verification = Process.Start(verifierInfo)) {
            // Waits 30 seconds; on timeout the process is killed where possible, and any failure
            // to start or finish counts as failed verification.
            if (verification == null || !verification.WaitForExit(30000)) { if (verification != null) { try { verification.Kill(); } catch {} } throw new IOException(SetupLanguage.T("Не удалось проверить подпись новой версии Ralmeto.")); }
            if (verification.ExitCode != 0) throw new IOException(SetupLanguage.T("Новая версия Ralmeto не прошла проверку подписи и целостности."));
            }
            DownloadedRelease result = new DownloadedRelease { Path = partial, Version = version };
            // Clearing partial hands the file to the caller, so the finally block does not delete
            // it.
            partial = null;
            return result;
        } catch (System.Net.WebException) {
            progress(16, SetupLanguage.T("Нет соединения, используем версию из установщика"));
            return null;
        } finally {
            // Deletes the partial file on every exit that did not hand it over, and removes the
            // temp folder while ignoring errors.
            if (partial != null && File.Exists(partial)) File.Delete(partial);
            if (manifest != null) {
                string directory = Path.GetDirectoryName(manifest);
                try { if (Directory.Exists(directory)) Directory.Delete(directory, true); } catch {}
            }
        }
    }
    /// <summary>
    /// Extracts the embedded WebView bootstrapper into a fresh temp folder, checks its hash against
    /// Package.WebViewHash, runs it silently, then confirms through HasWebView that the runtime is
    /// registered.
    /// </summary>
    private static void InstallWebView(Action<int, string> progress) {
        progress(12, SetupLanguage.T("Загружаем Microsoft WebView2"));
        string directory = Path.Combine(Path.GetTempPath(), "Ralmeto-WebView-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory); string path = Path.Combine(directory, "MicrosoftEdgeWebview2Setup.exe");
        try {
            WriteResource("webview", path);
            if (Hash(path) != Package.WebViewHash) throw new IOException(SetupLanguage.T("Компонент Microsoft WebView2 повреждён."));
            ProcessStartInfo info = new ProcessStartInfo(path, "/silent /install") { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = directory };
            using (Process process = Process.Start(info)) {
                // Waits up to 12 minutes (720000 ms); a timeout throws with a message to wait and
                // run the installer again.
                if (!process.WaitForExit(720000)) throw new IOException(SetupLanguage.T("Microsoft WebView2 ещё устанавливается. Подожди и запусти установщик снова."));
                // Registration can appear after the setup process exits, so the registry is polled
                // up to 30 times at 300 ms, about 9 seconds, before the final check.
                for (int i = 0; i < 30 && !HasWebView(); i++) System.Threading.Thread.Sleep(300);
                if (!HasWebView()) throw new IOException(string.Format(SetupLanguage.T("Не удалось установить Microsoft WebView2 (код {0}). Проверь интернет и повтори установку."), process.ExitCode));
            }
        } finally {
            // Removes the bootstrapper and then the folder non-recursively; errors are ignored so
            // cleanup never masks the real result.
            try { if (File.Exists(path)) File.Delete(path); if (Directory.Exists(directory)) Directory.Delete(directory, false); } catch {}
        }
    }
    /// <summary>
    /// An existing destination is swapped through File.Replace with a uniquely named backup that is
    /// deleted afterward; without one, the source is just moved. Either way the source no longer
    /// exists on success.
    /// </summary>
    private static void Replace(string source, string destination) {
        if (File.Exists(destination)) {
            string backup = destination + ".previous-" + Guid.NewGuid().ToString("N");
            try { File.Replace(source, destination, backup, true); if (File.Exists(backup)) File.Delete(backup); }
            catch (IOException) { throw new IOException(SetupLanguage.T("Не удалось обновить файл. Закрой Ralmeto и повтори установку.")); }
        } else File.Move(source, destination);
    }
    /// <summary>
    /// Copies to a unique sibling temp file first, so the destination is only ever swapped whole;
    /// the finally block removes the temp file if Replace never consumed it.
    /// </summary>
    private static void CopyAtomic(string source, string destination) {
        string temp = destination + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try { File.Copy(source, temp, false); Replace(temp, destination); } finally { if (File.Exists(temp)) File.Delete(temp); }
    }
    /// <summary>
    /// Same write-then-swap pattern as CopyAtomic, but the source is an embedded resource flushed
    /// to disk before the swap.
    /// </summary>
    private static void WriteResource(string name, string path) {
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try { using (Stream stream = Resource(name)) using (FileStream output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None)) { stream.CopyTo(output); output.Flush(true); } Replace(temp, path); }
        finally { if (File.Exists(temp)) File.Delete(temp); }
    }
    private static void WriteMarker(string directory, InstallMarker marker) {
        // The fixed ".tmp" name is opened with FileMode.Create, so a stale leftover from an
        // interrupted run is overwritten rather than causing a failure.
        string target = Path.Combine(directory, "install.xml"), temporary = target + ".tmp";
        using (FileStream stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None)) { new XmlSerializer(typeof(InstallMarker)).Serialize(stream, marker); stream.Flush(true); }
        Replace(temporary, target);
    }
    public static InstallMarker ReadMarker(string directory) {
        // Normalizes the folder first so the comparison below works on canonical paths.
        string normalized = Normalize(directory), marker = Path.Combine(normalized, "install.xml");
        if (!File.Exists(marker)) throw new IOException(SetupLanguage.T("Не найден установленный Ralmeto."));
        // DTDs are prohibited and the document is capped at 16384 characters before XmlSerializer
        // reads it.
        InstallMarker item; using (XmlReader reader = XmlReader.Create(marker, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, MaxCharactersInDocument = 16384 })) item = (InstallMarker)new XmlSerializer(typeof(InstallMarker)).Deserialize(reader);
        // The stored Directory must normalize to the folder being read, so a marker copied from
        // another folder is rejected along with one from another product.
        if (item.Product != Product || !string.Equals(normalized, Normalize(item.Directory), StringComparison.OrdinalIgnoreCase)) throw new IOException(SetupLanguage.T("Некорректная папка Ralmeto."));
        return item;
    }
    /// <summary>
    /// Creates a .lnk through the WScript.Shell COM object by late binding; the icon is taken as
    /// Ralmeto.ico inside the working folder. Both COM objects are released in finally whether or
    /// not Save succeeds.
    /// </summary>
    private static void Shortcut(string path, string target, string working, string arguments) {
        object shell = null, shortcut = null;
        try { Type type = Type.GetTypeFromProgID("WScript.Shell"); shell = Activator.CreateInstance(type); shortcut = type.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path }); Type shortcutType = shortcut.GetType(); shortcutType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcut, new object[] { target }); shortcutType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, shortcut, new object[] { working }); shortcutType.InvokeMember("Arguments", BindingFlags.SetProperty, null, shortcut, new object[] { arguments }); shortcutType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, shortcut, new object[] { Path.Combine(working, "Ralmeto.ico") }); shortcutType.InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null); }
        finally { if (shortcut != null) Marshal.FinalReleaseComObject(shortcut); if (shell != null) Marshal.FinalReleaseComObject(shell); }
    }
    /// <summary>
    /// Deletes the shortcut only when its target's parent folder equals directory, ignoring case.
    /// With target "C:\Games\R\Ralmeto-launcher.exe" and directory "C:\Games\R" it is deleted; a
    /// same-named shortcut pointing elsewhere is kept.
    /// </summary>
    private static void RemoveShortcut(string path, string directory) {
        if (!File.Exists(path)) return;
        object shell = null, shortcut = null;
        try {
            Type type = Type.GetTypeFromProgID("WScript.Shell"); shell = Activator.CreateInstance(type); shortcut = type.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path }); string target = (string)shortcut.GetType().InvokeMember("TargetPath", BindingFlags.GetProperty, null, shortcut, null);
            if (string.Equals(Path.GetDirectoryName(Path.GetFullPath(target)), directory, StringComparison.OrdinalIgnoreCase)) File.Delete(path);
        } finally { if (shortcut != null) Marshal.FinalReleaseComObject(shortcut); if (shell != null) Marshal.FinalReleaseComObject(shell); }
    }
    /// <summary>
    /// Round-trips a shortcut in directory: creates one aimed at the launcher, then removes it
    /// through the target check, throwing if either step has no effect on disk.
    /// </summary>
    internal static void VerifyShortcut(string directory) {
        string shortcut = Path.Combine(directory, "shortcut-check.lnk");
        Shortcut(shortcut, Path.Combine(directory, "Ralmeto-launcher.exe"), directory, "");
        if (!File.Exists(shortcut)) throw new IOException("Shortcut was not created");
        RemoveShortcut(shortcut, directory);
        if (File.Exists(shortcut)) throw new IOException("Shortcut target verification failed");
    }
    /// <summary>
    /// Lists data folders to delete: always Documents\Ralmeto, plus the game folder named in its
    /// settings.json when that folder is set, lies outside Documents\Ralmeto and is not already
    /// listed.
    /// </summary>
    public static List<string> UserDataTargets() {
        string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        string launcherRoot = Path.GetFullPath(Path.Combine(personal, "Ralmeto"));
        List<string> targets = new List<string> { launcherRoot };
        string settingsPath = Path.Combine(launcherRoot, "settings.json");
        if (File.Exists(settingsPath)) {
            try {
                Dictionary<string, object> settings = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(settingsPath));
                string game; object value;
                if (settings != null && settings.TryGetValue("gameDirectory", out value)) game = value as string; else game = null;
                if (!string.IsNullOrWhiteSpace(game)) {
                    game = Path.GetFullPath(Environment.ExpandEnvironmentVariables(game));
                    // Any exception inside this try block, this one included, is rethrown by the
                    // catch as its single generic message.
                    if (game.StartsWith(@"\\", StringComparison.Ordinal)) throw new IOException(SetupLanguage.T("Сетевая папка игры не может быть удалена этим установщиком."));
                    if (!IsWithin(game, launcherRoot) && !targets.Exists(p => string.Equals(Path.GetFullPath(p), game, StringComparison.OrdinalIgnoreCase))) targets.Add(game);
                }
            } catch { throw new IOException(SetupLanguage.T("Не удалось безопасно прочитать папку Minecraft из настроек Ralmeto.")); }
        }
        return targets;
    }

    /// <summary>
    /// True when path equals parent or lies below it: "C:\A\B" is within "C:\A", but "C:\AB" is
    /// not, because a separator is appended before the prefix test.
    /// </summary>
    private static bool IsWithin(string path, string parent) {
        return string.Equals(path, parent, StringComparison.OrdinalIgnoreCase) || path.StartsWith(parent.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Throws before anything is deleted if a target is a drive root or exactly one of the listed
    /// user folders, or if it contains or lies inside the install folder. Subfolders of those user
    /// folders are allowed.
    /// </summary>
    private static void ValidateDataTargets(string install, List<string> targets) {
        string myDocuments = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal)).TrimEnd(Path.DirectorySeparatorChar);
        string profile = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)).TrimEnd(Path.DirectorySeparatorChar);
        string local = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).TrimEnd(Path.DirectorySeparatorChar);
        string roaming = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).TrimEnd(Path.DirectorySeparatorChar);
        string temp = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar);
        string desktop = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).TrimEnd(Path.DirectorySeparatorChar);
        // Built from the profile path rather than read from a shell folder setting, so only the
        // default Downloads location is matched.
        string downloads = Path.Combine(profile, "Downloads");
        foreach (string target in targets) {
            string full = Path.GetFullPath(target).TrimEnd(Path.DirectorySeparatorChar), root = Path.GetPathRoot(full).TrimEnd(Path.DirectorySeparatorChar);
            if (full.Length == root.Length || new[] { myDocuments, profile, local, roaming, temp, desktop, downloads }.Contains(full, StringComparer.OrdinalIgnoreCase)) throw new IOException(SetupLanguage.T("Настройки указывают на слишком широкую папку. Данные не удалены. Исправь папку игры в настройках и повтори."));
            if (IsWithin(install, full) || IsWithin(full, install)) throw new IOException(SetupLanguage.T("Папка игры пересекается с папкой установленного лаунчера. Удали или перемести лаунчер отдельно перед очисткой данных."));
        }
    }
    /// <summary>
    /// Deletes a tree without following links: a folder that is a reparse point loses only the link
    /// itself, and recursion checks each child folder the same way before the emptied folder is
    /// removed.
    /// </summary>
    private static void DeleteTreeWithoutFollowingLinks(string path) {
        if (!Directory.Exists(path)) return;
        DirectoryInfo directory = new DirectoryInfo(path);
        if ((directory.Attributes & FileAttributes.ReparsePoint) != 0) { Directory.Delete(path, false); return; }
        foreach (string file in Directory.GetFiles(path)) { FileInfo info = new FileInfo(file); if ((info.Attributes & FileAttributes.ReparsePoint) != 0) File.Delete(file); else File.Delete(file); }
        foreach (string child in Directory.GetDirectories(path)) DeleteTreeWithoutFollowingLinks(child);
        Directory.Delete(path, false);
    }
    /// <summary>
    /// Removes an install in a fixed order: validate the marker and data targets, check the hashes
    /// and that the launcher is not running, remove integration, delete the known files, then user
    /// data. Every refusal comes before the first deletion, so a refused uninstall leaves
    /// everything in place.
    /// </summary>
    public static void Uninstall(string directory, bool integrate, bool removeUserData, Action<int,string> progress) {
        string root = Normalize(directory); InstallMarker marker = ReadMarker(root);
        List<string> userTargets = removeUserData ? UserDataTargets() : new List<string>();
        if (removeUserData) ValidateDataTargets(root, userTargets);
        progress(20, SetupLanguage.T("Удаляем лаунчер"));
        string launcher = Path.Combine(root, "Ralmeto-launcher.exe"), uninstaller = Path.Combine(root, "Uninstall.exe");
        // Hashes must match the marker; a missing file is allowed, but a changed one stops the
        // uninstall.
        if (File.Exists(launcher) && Hash(launcher) != marker.LauncherHash) throw new IOException(SetupLanguage.T("Файл лаунчера изменён. Переустанови Ralmeto перед удалением."));
        if (File.Exists(uninstaller) && Hash(uninstaller) != marker.UninstallerHash) throw new IOException(SetupLanguage.T("Файл удаления изменён. Переустанови Ralmeto перед удалением."));
        if (File.Exists(launcher)) {
            // Opening the launcher exclusively fails while it is running, which is reported as a
            // request to close it.
            try { using (new FileStream(launcher, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {} }
            catch (IOException) { throw new IOException(SetupLanguage.T("Закрой Ralmeto перед удалением.")); }
            catch (UnauthorizedAccessException) { throw new IOException(SetupLanguage.T("Закрой Ralmeto перед удалением.")); }
        }
        if (integrate) {
            // Deletes the startup entry only if its command begins with this launcher's path,
            // either quoted or followed by a space, so an entry for another copy stays.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true)) if (run != null) { string command = run.GetValue("Ralmeto", "").ToString(); string quoted = "\"" + launcher + "\""; if (command.StartsWith(quoted, StringComparison.OrdinalIgnoreCase) || command.StartsWith(launcher + " ", StringComparison.OrdinalIgnoreCase)) run.DeleteValue("Ralmeto", false); }
            RemoveShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Ralmeto.lnk"), root);
            string menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Ralmeto");
            RemoveShortcut(Path.Combine(menu, "Ralmeto.lnk"), root);
            RemoveUninstallShortcuts(menu, root);
            // The Start menu folder is removed only when empty, so unrelated entries keep it
            // alive.
            if (Directory.Exists(menu) && Directory.GetFileSystemEntries(menu).Length == 0) Directory.Delete(menu, false);
            // The uninstall key is deleted only when its InstallLocation equals this root, so
            // uninstalling a second copy leaves the registered one's entry intact.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath)) if (key != null && string.Equals(key.GetValue("InstallLocation", "").ToString(), root, StringComparison.OrdinalIgnoreCase)) Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
        }
        progress(65, removeUserData ? SetupLanguage.T("Удаляем Minecraft и личные данные") : SetupLanguage.T("Сохраняем твои миры и профили"));
        // Deletes only the four files the installer creates; anything else in the folder keeps it
        // from being removed on the next line.
        foreach (string name in new[] { "Ralmeto-launcher.exe", "Ralmeto.ico", "Uninstall.exe", "install.xml" }) { string path = Path.Combine(root, name); if (File.Exists(path)) File.Delete(path); }
        if (Directory.GetFileSystemEntries(root).Length == 0) Directory.Delete(root, false);
        if (removeUserData) {
            // Targets were validated above, before any deletion began.
            foreach (string target in userTargets) DeleteTreeWithoutFollowingLinks(target);
        }
        progress(100, SetupLanguage.T("Готово"));
    }
    /// <summary>
    /// Hashes the decompressed launcher payload and the WebView bootstrapper straight from the
    /// resources, with no files written, and throws on the first mismatch.
    /// </summary>
    public static void VerifyPayload() {
        using (Stream stream = Resource("payload")) using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress)) using (SHA256 sha = SHA256.Create()) if (Hex(sha.ComputeHash(gzip)) != Package.LauncherHash) throw new IOException("Payload checksum failed");
        using (Stream stream = Resource("webview")) using (SHA256 sha = SHA256.Create()) if (Hex(sha.ComputeHash(stream)) != Package.WebViewHash) throw new IOException("WebView checksum failed");
    }
}
}
