// Stands in for PCLStorage.IFile, FileAccess and the package's FileExtensions
// (ReadAllTextAsync, WriteAllTextAsync), with the file on disk behind them.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess
    {
        Read = 0,
        ReadAndWrite = 1
    }

    /// <summary>
    /// The package's IFile also has Name, RenameAsync and MoveAsync, and its OpenAsync and
    /// DeleteAsync take a cancellation token. This stub has neither.
    /// </summary>
    public interface IFile
    {
        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess);

        Task DeleteAsync();
    }

    class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            if (fileAccess == FileAccess.Read)
            {
                return Task.FromResult<Stream>(File.OpenRead(Path));
            }
            return Task.FromResult<Stream>(File.Open(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("File does not exist: " + Path, Path);
            }
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }

    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using (var stream = await file.OpenAsync(FileAccess.Read))
            using (var reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }

        public static async Task WriteAllTextAsync(this IFile file, string contents)
        {
            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                stream.SetLength(0);
                using (var writer = new StreamWriter(stream))
                {
                    await writer.WriteAsync(contents);
                }
            }
        }
    }
}
