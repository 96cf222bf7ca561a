// Stand-in for Ralmeto-UpdateVerifier.exe, the maker's update verifier, which can't be had here.
// Run as `"<manifest>" "<download>"`, it exits 0 only when the download's length and SHA-256 equal
// those in the manifest's payload. The real verifier also checks the maker's signature on the
// manifest, which this stand-in can't.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

static class Program
{
    static int Main(string[] args)
    {
        try
        {
            var serializer = new JavaScriptSerializer();
            var envelope = serializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(args[0]));
            var latest = serializer.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(envelope["payload"]))));
            var download = new FileInfo(args[1]);
            string hash;
            using (var stream = download.OpenRead()) using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            return download.Length == Convert.ToInt64(latest["size"]) && string.Equals(hash, Convert.ToString(latest["sha256"]), StringComparison.OrdinalIgnoreCase) ? 0 : 1;
        }
        catch (Exception exception)
        {
            Console.Error.WriteLine(exception.Message);
            return 2;
        }
    }
}
