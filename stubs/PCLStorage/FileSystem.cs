// Stands in for PCLStorage.FileSystem. As in the package's Android build, the app's local storage is
// the Personal folder (the one the app's GetLocalFilePath uses too), which on the device stand-in
// lies in the app's private files folder, <device root>/data/files, where the device points HOME.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage
        {
            get
            {
                // On a device that folder is always there.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Directory.CreateDirectory(path);
                return new FileSystemFolder(path);
            }
        }

        /// <summary>
        /// Null when no folder exists at that path, as in the package.
        /// </summary>
        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            if (Directory.Exists(path))
            {
                return Task.FromResult<IFolder>(new FileSystemFolder(Path.GetFullPath(path)));
            }
            return Task.FromResult<IFolder>(null);
        }
    }
}
