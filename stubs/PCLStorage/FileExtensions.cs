// Stand-in for the PCLStorage package: text helpers on IFile.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using (var reader = new StreamReader(await file.OpenAsync(FileAccess.Read).ConfigureAwait(false)))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        /// <summary>Replaces the file's content with the text.</summary>
        public static async Task WriteAllTextAsync(this IFile file, string contents)
        {
            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite).ConfigureAwait(false))
            {
                stream.SetLength(0);
                using (var writer = new StreamWriter(stream))
                {
                    await writer.WriteAsync(contents).ConfigureAwait(false);
                }
            }
        }
    }
}
