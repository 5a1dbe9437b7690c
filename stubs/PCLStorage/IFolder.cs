// Stands in for PCLStorage.IFolder, ExistenceCheckResult and CreationCollisionOption, with the
// folder on disk behind them. Names are combined with the folder's path as Path.Combine does, so an
// absolute name stands for itself.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult
    {
        NotFound = 0,
        FileExists = 1,
        FolderExists = 2
    }

    /// <summary>
    /// The package also offers GenerateUniqueName (0) and FailIfExists (2). This stub has only
    /// these two.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
        OpenIfExists = 3
    }

    /// <summary>
    /// The package's IFolder also has Name, GetFilesAsync, GetFoldersAsync and DeleteAsync, and
    /// each of its calls takes a cancellation token. Here only GetFileAsync does.
    /// </summary>
    public interface IFolder
    {
        string Path { get; }

        Task<ExistenceCheckResult> CheckExistsAsync(string name);

        Task<IFolder> GetFolderAsync(string name);

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);

        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);
    }

    class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        string Child(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = Child(name);
            if (File.Exists(path))
            {
                return Task.FromResult(ExistenceCheckResult.FileExists);
            }
            if (Directory.Exists(path))
            {
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            }
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = Child(name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Directory does not exist: " + path);
            }
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = Child(desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = Child(desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
            {
                using (File.Create(path))
                {
                }
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var path = Child(name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File does not exist: " + path, path);
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }
    }
}
