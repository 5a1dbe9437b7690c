/*
 * Extension methods over PCLStorage that check for, create, read, write and delete files and
 * folders by name, using the app's local storage whenever no root folder is passed. Create and
 * write calls replace any existing item of the same name, while SaveFile keeps an existing folder
 * and replaces only the file. ReadAllTextAsync and DeleteFile check that the file exists before
 * opening it, so a missing file gives an empty string or false. LoadFile and GetFullPathFile
 * resolve the folder and then the file with no such check.
 */
using PCLStorage;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Helpers
{
    public static class PCLHelper
    {
        #region Files

        /// <summary>
        /// True only when the name is a file; a folder with the same name gives false.
        /// </summary>
        public async static Task<bool> HasFileAsync(this string nomeArquivo, IFolder folderRoot = null)
        {
            if (await (folderRoot ?? FileSystem.Current.LocalStorage).CheckExistsAsync(nomeArquivo) == ExistenceCheckResult.FileExists)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Any exception, such as a missing folder, is caught and reported as false.
        /// </summary>
        public async static Task<bool> HasFileInFolderAsync(this string nomeArquivo, string folderName, IFolder folderRoot = null)
        {
            try
            {
                if (await (folderRoot ?? FileSystem.Current.LocalStorage).GetFolderAsync(folderName).Result.CheckExistsAsync(nomeArquivo) == ExistenceCheckResult.FileExists)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Folders

        /// <summary>
        /// Checks for a folder only, so a file with this name gives false.
        /// </summary>
        public async static Task<bool> HasFolderAsync(this string name, IFolder folderRoot = null)
        {
            if (await (folderRoot ?? FileSystem.Current.LocalStorage).CheckExistsAsync(name) == ExistenceCheckResult.FolderExists)
                return true;
            else
                return false;
        }

        /// <summary>
        /// ReplaceExisting replaces an existing folder of this name rather than opening it, unlike
        /// SaveFile, which uses OpenIfExists.
        /// </summary>
        public async static Task<IFolder> CreateFolderAsync(this string name, IFolder folderRoot = null)
        {
            return await (folderRoot ?? FileSystem.Current.LocalStorage).CreateFolderAsync(name, CreationCollisionOption.ReplaceExisting);
        }

        #endregion

        #region IFiles

        /// <summary>
        /// ReplaceExisting overwrites any existing file of this name.
        /// </summary>
        public async static Task<IFile> CreateFileAsync(this string name, IFolder folderRoot = null)
        {
            return await (folderRoot ?? FileSystem.Current.LocalStorage).CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
        }

        /// <summary>
        /// The file is created through CreateFileAsync, so earlier content is discarded before the
        /// new text is written; errors propagate and true is returned only after the write.
        /// </summary>
        public async static Task<bool> WriteTextAllAsync(this string name, string content = "", IFolder folderRoot = null)
        {
            await (await CreateFileAsync(name, folderRoot)).WriteAllTextAsync(content);
            return true;
        }

        /// <summary>
        /// If the file is absent, this returns the initial empty content without trying to read.
        /// </summary>
        public async static Task<string> ReadAllTextAsync(this string name, IFolder folderRoot = null)
        {
            var content = "";
            var folder = folderRoot ?? FileSystem.Current.LocalStorage;

            if (await name.HasFileAsync(folder))
            {
                try
                {
                    content = await (await folder.GetFileAsync(name)).ReadAllTextAsync();
                }
                catch
                {
                    // Any read error is replaced by an Exception with a fixed message, so the
                    // original exception is not passed to the caller.
                    throw new Exception("Erro ao ler arquivo.");
                }
            }
            return content;
        }

        /// <summary>
        /// Gives false when no file of that name exists, and true once the file is deleted.
        /// </summary>
        public async static Task<bool> DeleteFile(this string name, IFolder folderRoot = null)
        {
            var folder = folderRoot ?? FileSystem.Current.LocalStorage;

            if (await name.HasFileAsync(folder))
            {
                await (await folder.GetFileAsync(name)).DeleteAsync();
                return true;
            }

            else
                return false;
        }

        /// <summary>
        /// The folder is opened or created, so its other files are kept, and the named file is then
        /// replaced with the byte contents. A null folder or file shows an alert on the bottom page
        /// of the navigation stack instead of throwing.
        /// </summary>
        public static async Task SaveFile(this byte[] byteArray, string fileName, string folderName, IFolder folderRoot = null)
        {
            var folderManual = await (folderRoot ?? FileSystem.Current.LocalStorage).CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);

            if (folderManual != null)
            {
                var file = await folderManual.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

                if (file != null)
                {
                    using System.IO.Stream streamWrite = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);
                    {
                        // Writes the whole array from offset zero into the new file.
                        streamWrite.Write(byteArray, 0, byteArray.Length);
                    }
                }
                else
                {
                    var error = $"Não foi possível abrir o arquivo:\n{fileName}\n Por favor, tente novamente.";
                    await App.NavigationService.NavigationStack[0].DisplayAlert("Arquivo Não Encontrada!", error, "OK");
                }
            }
            else
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Pasta Não Encontrada!", "Não foi possível abrir a pasta Alfa Manuais.\n Por favor, tente novamente.", "OK");
            }
        }

        public static async Task<IFolder> GetFolderAsync(this string name, IFolder folderRoot = null)
        {
            return await (folderRoot ?? FileSystem.Current.LocalStorage).GetFolderAsync(name);
        }

        /// <summary>
        /// Not an extension method, unlike most here, so it is called as PCLHelper.LoadFile; the
        /// buffer size comes from the stream's length.
        /// </summary>
        public static async Task<byte[]> LoadFile(string fileName, string folderName, IFolder folderRoot = null)
        {
            using System.IO.Stream streamRead = await (await (await GetFolderAsync(folderName, folderRoot)).GetFileAsync(fileName)).OpenAsync(PCLStorage.FileAccess.ReadAndWrite);
            var fileSize = streamRead.Length;
            var byteArray = new byte[fileSize];

            streamRead.Read(byteArray, 0, (int)fileSize);

            return byteArray;
        }

        /// <summary>
        /// Resolves the folder under the root and then the file, and returns the file's platform
        /// path.
        /// </summary>
        public static async Task<string> GetFullPathFile(string fileName, string folderName, IFolder folderRoot = null)
        {
            var file = await (await GetFolderAsync(folderName, folderRoot)).GetFileAsync(fileName);
            return file.Path;
        }
        #endregion
    }
}
