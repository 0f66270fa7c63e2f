// Stand-in for the PCLStorage package: the entry point, path helpers and enums, on System.IO.
using System;
using System.IO;

namespace PCLStorage
{
    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public class FileSystem : IFileSystem
    {
        public static IFileSystem Current { get; } = new FileSystem();

        /// <summary>The folder Environment.SpecialFolder.LocalApplicationData, created if missing.</summary>
        public IFolder LocalStorage
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(path);
                return new FileSystemFolder(path);
            }
        }
    }

    public static class PortablePath
    {
        public static char DirectorySeparatorChar => Path.DirectorySeparatorChar;

        public static string Combine(params string[] paths) => Path.Combine(paths);
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public enum NameCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }
}
