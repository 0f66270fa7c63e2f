// Stand-in for the PCLStorage package: files, on System.IO.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public interface IFile
    {
        string Name { get; }

        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);

        /// <summary>Synchronous open; not part of PCLStorage, added for LoggerFacade.WriteLog.</summary>
        Stream Open(FileAccess fileAccess);

        Task DeleteAsync(CancellationToken cancellationToken = default);

        Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists, CancellationToken cancellationToken = default);

        Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting, CancellationToken cancellationToken = default);
    }

    public class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; private set; }

        /// <summary>Read opens an existing file; ReadAndWrite opens it or creates it, at position 0.</summary>
        public Stream Open(FileAccess fileAccess)
        {
            return fileAccess == FileAccess.Read
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)
                : new FileStream(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(Open(fileAccess));
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("File not found", Path);
            }
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists, CancellationToken cancellationToken = default)
        {
            return MoveAsync(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), newName), collisionOption, cancellationToken);
        }

        /// <summary>Moves the file; this object then names the new path.</summary>
        public Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var target = System.IO.Path.GetFullPath(newPath);
            if (target != System.IO.Path.GetFullPath(Path))
            {
                if (File.Exists(target) && collisionOption == NameCollisionOption.GenerateUniqueName)
                {
                    target = FileSystemFolder.UniqueName(target);
                }
                else if (File.Exists(target) && collisionOption == NameCollisionOption.FailIfExists)
                {
                    throw new IOException("File already exists: " + target);
                }
                if (File.Exists(target))
                {
                    File.Replace(Path, target, null);
                }
                else
                {
                    File.Move(Path, target);
                }
                Path = target;
            }
            return Task.CompletedTask;
        }
    }
}
