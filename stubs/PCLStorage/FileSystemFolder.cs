// Stand-in for the PCLStorage package: folders, on System.IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public interface IFolder
    {
        string Name { get; }

        string Path { get; }

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);

        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);

        Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default);

        Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default);

        Task<IList<IFolder>> GetFoldersAsync(CancellationToken cancellationToken = default);

        Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default);

        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// A folder on disk. Names may hold sub-paths (combined with Path.Combine). Folders made with the
    /// constructor cannot be deleted unless canDelete is given; those returned by its methods can.
    /// </summary>
    public class FileSystemFolder : IFolder
    {
        private readonly bool canDelete;

        public FileSystemFolder(string path, bool canDelete = false)
        {
            Path = path;
            this.canDelete = canDelete;
        }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));

        public string Path { get; }

        /// <summary>
        /// Runs on the caller's thread and returns a task that has already finished, whereas
        /// PCLStorage first moves the work off the calling thread before it touches the disk, so a
        /// slow disk blocks the caller here.
        /// </summary>
        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, desiredName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            if (File.Exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.OpenIfExists:
                        return Task.FromResult<IFile>(new FileSystemFile(path));
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("File already exists: " + path);
                    case CreationCollisionOption.GenerateUniqueName:
                        path = UniqueName(path);
                        break;
                }
            }
            File.Create(path).Dispose();
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path))
            {
                switch (option)
                {
                    case CreationCollisionOption.ReplaceExisting:
                        Directory.Delete(path, true);
                        break;
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("Folder already exists: " + path);
                    case CreationCollisionOption.GenerateUniqueName:
                        path = UniqueName(path);
                        break;
                }
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path, true));
        }

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Folder not found: " + path);
            }
            return Task.FromResult<IFolder>(new FileSystemFolder(path, true));
        }

        public Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IList<IFile> files = Directory.GetFiles(Path).Select(f => (IFile)new FileSystemFile(f)).ToList();
            return Task.FromResult(files);
        }

        public Task<IList<IFolder>> GetFoldersAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IList<IFolder> folders = Directory.GetDirectories(Path).Select(d => (IFolder)new FileSystemFolder(d, true)).ToList();
            return Task.FromResult(folders);
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = System.IO.Path.Combine(Path, name);
            var result = File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists
                : ExistenceCheckResult.NotFound;
            return Task.FromResult(result);
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!canDelete)
            {
                throw new IOException("This folder cannot be deleted: " + Path);
            }
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }

        /// <summary>"name (2).ext", "name (3).ext", ... : the first that does not exist.</summary>
        internal static string UniqueName(string path)
        {
            var folder = System.IO.Path.GetDirectoryName(path);
            var stem = System.IO.Path.GetFileNameWithoutExtension(path);
            var extension = System.IO.Path.GetExtension(path);
            var number = 2;
            while (File.Exists(path) || Directory.Exists(path))
            {
                path = System.IO.Path.Combine(folder, $"{stem} ({number++}){extension}");
            }
            return path;
        }
    }
}
