// Stand-in for the Xamarin.Essentials package (1.8.1): Launcher. The device stand-in has no other apps:
// each request prints "launcher: <uri or file>" to stdout and counts as opened.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => Launch(uri);

        public static Task OpenAsync(Uri uri) => Launch(uri.ToString());

        public static Task OpenAsync(OpenFileRequest request) => Launch(request.File.FullPath);

        public static Task<bool> TryOpenAsync(string uri) => Launch(uri);

        public static Task<bool> TryOpenAsync(Uri uri) => Launch(uri.ToString());

        private static Task<bool> Launch(string target)
        {
            Console.WriteLine("launcher: " + target);
            return Task.FromResult(true);
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    /// <summary>Type only: named by a `using static` in the core.</summary>
    public static class Permissions
    {
    }
}
