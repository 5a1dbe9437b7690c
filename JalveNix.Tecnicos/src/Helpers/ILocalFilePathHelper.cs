/*
 * Declares the local file operations needed by this code: building file and default paths, opening
 * a local PDF or the guide PDF, and saving PDF bytes or picture streams into a PCLStorage IFolder.
 * It also locates the guides folder and removes pictures.
 */
using PCLStorage;
using System.IO;
using System.Threading.Tasks;

namespace JalveNix.Tecnicos.Helpers
{
    public interface ILocalFilePathHelper
    {
        string GetLocalFilePath(string filename);
        string GetDefaultPath();
        bool LoadLocalPDF(string filePath, bool pathComplete);
        bool LoadLocalPDFGuide();
        bool SavePDF(string fileName, byte[] fileBytes, IFolder defaultFolder);
        Task<string> SavePictureFile(string fileName, Stream stream, IFolder defaultFolder);
        string GetFolderGuides();
        void RemovePictures();
    }
}
