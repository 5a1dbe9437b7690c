/*
 * Implements ILocalFilePathHelper for Android and registers it with the Xamarin.Forms
 * DependencyService through the assembly attribute below. PDFs are written to Download/Alfa
 * Manuais and pictures to Pictures/AppTecnicos on external storage. Each file is deleted and
 * recreated before being written. LoadLocalPDF opens a saved file in another app through a content
 * URI. LoadLocalPDFGuide chains the bundled guide asset through SavePDF and then LoadLocalPDF, so
 * both must agree on the Download/Alfa Manuais folder. RemovePictures prunes the picture folder of
 * files older than a month.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using JalveNix.Tecnicos.Droid.Utilities;
using JalveNix.Tecnicos.Helpers;
using AndroidX.Core.Content;
using File = Java.IO.File;

[assembly: Xamarin.Forms.Dependency(typeof(JalveNix.Tecnicos.Droid.LocalFilePathHelper))]
namespace JalveNix.Tecnicos.Droid
{
	public class LocalFilePathHelper : ILocalFilePathHelper
	{
		/// <summary>
		/// Prefix for every log line this class writes, so its entries can be filtered in logcat.
		/// </summary>
		const string Tag = "[LocalFilePathHelper]";
		public string GetLocalFilePath(string filename)
		{
			// Path.Combine returns filename unchanged when it is already rooted, so an absolute
			// path passes straight through.
			string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			return System.IO.Path.Combine(path, filename);
		}

		public string GetDefaultPath()
		{
			return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
		}

		public string GetFolderGuides()
		{
			// Greater than Q means API 30 and above, where PDFs are written under Download by
			// CreateDirFile; the relative folder returned must match that location.
			if (Android.OS.Build.VERSION.SdkInt > BuildVersionCodes.Q)
			{
				return "Download/Alfa Manuais";
            }
			else
			{
				return "Alfa Manuais";
			}
        }

		File CreateDirFile(string fileName)
		{
            // Resolves to <external storage>/Download, with the Alfa Manuais folder inside it.
            var path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
            File folder = new Java.IO.File(path, "Alfa Manuais");
            // Mkdir creates only this one level and returns false instead of throwing when the
            // folder already exists; if it could not be made, CreateNewFile below throws and
            // SavePDF's catch handles it.
            folder.Mkdir();

            File file = new File(folder, fileName);
            if (file.Exists())
            {
                // Deleting any existing file of the same name means the caller always writes into
                // a fresh, empty file.
                file.Delete();
            }
            file.CreateNewFile();
            return file;
        }

        private async Task<string> CreateDirFileForMedia(string fileName, Stream stream)
        {
            // Same delete-then-create pattern as CreateDirFile, but in Pictures/AppTecnicos, the
            // folder RemovePictures later prunes. The method contains no await, so all work runs
            // synchronously on the caller's thread and any exception comes back through the
            // returned task.
            var path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryPictures);
			Helper helper = new Helper();
            File folder = new Java.IO.File(path, "AppTecnicos");
            folder.Mkdir();
            File file = new File(folder, fileName);
            if (file.Exists())
            {
                file.Delete();
            }
            file.CreateNewFile();
            var saveLocation = new Java.IO.FileOutputStream(file);
			// The whole stream is read into memory before a single Write call.
			var readContent = helper.ReadFully(stream);
			saveLocation.Write(readContent);
			saveLocation.Flush();
			saveLocation.Close();
			return file.AbsolutePath;
        }

        /// <summary>
        /// On API 30+ the bytes are written before returning; a failed write is logged and gives
        /// false. On older versions the save runs in a task that is not awaited, so the file may not
        /// exist yet when this returns true.
        /// </summary>
        public bool SavePDF(string fileName, byte[] fileBytes, PCLStorage.IFolder defaultFolder)
        {
            if (Android.OS.Build.VERSION.SdkInt > BuildVersionCodes.Q)
            {
                try
                {
                    File file = CreateDirFile(fileName);
                    // Passing false opens the stream in overwrite mode rather than append mode.
                    Java.IO.FileOutputStream saveLocation = new Java.IO.FileOutputStream(file, false);
                    saveLocation.Write(fileBytes);
                    saveLocation.Flush();
                    saveLocation.Close();
                }
                catch (Exception e)
                {
                    Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "erro");
                    Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.Message);
                    Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.StackTrace);
                    return false;
                }
            }
            else
            {
                // The save is started without being awaited, so any exception thrown by
                // PCLHelper.SaveFile stays inside this task and never reaches the caller.
                Task.Run(async () =>
                {
                    await PCLHelper.SaveFile(fileBytes, fileName, "Alfa Manuais", defaultFolder);
                });
            }
            // Also returned for a pending save.
            return true;
        }

		public async Task<string> SavePictureFile(string fileName, Stream stream, PCLStorage.IFolder defaultFolder)
		{
			try
			{
                // Awaiting here makes exceptions from CreateDirFileForMedia land in the catch
                // below instead of escaping to the caller.
                return await CreateDirFileForMedia(fileName, stream);
			}
			catch (Exception e)
			{
				Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "erro");
				Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.Message);
				Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.StackTrace);
			}
			// An empty string is how failure reaches the caller; a successful save returns the
			// absolute path of the written file.
			return string.Empty;
		}

		public bool LoadLocalPDF(string filePath, bool pathComplete)
		{
            try
            {
                string path;
                // When false, filePath is a bare file name resolved inside Download/Alfa Manuais,
                // the same folder CreateDirFile writes to; when true, it is used as a full path.
                if (pathComplete == false)
                {
                    path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "Alfa Manuais", filePath);
                }
                else
                {
                    path = filePath;
                }
                File file = new File(path);

                Android.Net.Uri contentUri = null;
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    // The authority must match a FileProvider declared for <package
                    // name>.fileprovider. GetUriForFile throws for a file outside that provider's
                    // configured paths, and the general catch below turns this into false.
                    contentUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", file);
                }
                else
                {
                    contentUri = Android.Net.Uri.FromFile(file);
                }
                Intent intent = new Intent(Intent.ActionView);
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument);

                var extension = Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(path);
                // For example, a path ending in guia.PDF gives the extension "PDF", which is
                // lowered to "pdf" and maps to application/pdf.
                var mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLower());

                // Lets the receiving viewer read the content URI, which it could not otherwise
                // open.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.SetDataAndType(contentUri, mimeType);
                Android.App.Application.Context.StartActivity(intent);
                return true;
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "erro");
                return false;
            }
            catch (Exception e)
            {
				Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "erro");
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.Message);
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.StackTrace);
                return false;
            }
        }

		/// <summary>
		/// A guide that was not saved is not opened and gives false, as does
		/// ActivityNotFoundException. Any other exception reaches the caller.
		/// </summary>
		public bool LoadLocalPDFGuide()
		{
            try
            {
				var helper = new Helper();
				using Stream stream = Android.App.Application.Context.Assets.Open("pecas_alfa_tennat_comp_rev8.pdf");
				byte[] bytes = helper.ReadFully(stream);

				// The && short-circuits, so the viewer is only launched when SavePDF reports
				// success. On versions below API 30 that success can come before the file is
				// written, so LoadLocalPDF may run ahead of the save.
				return SavePDF("pecas_alfa_tennat_comp_rev8.pdf", bytes, null)
					&& LoadLocalPDF("pecas_alfa_tennat_comp_rev8.pdf", false);
			}
			catch (ActivityNotFoundException)
			{
				return false;
			}
        }

		public void RemovePictures()
		{
            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "init");

            // The same folder CreateDirFileForMedia saves pictures into.
            var path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryPictures, "AppTecnicos");
            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "path: " + path);

            if (System.IO.Directory.Exists(path))
            {
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "exist");
                // AllDirectories also picks up files in subfolders.
                string[] filePaths = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
                // Cutoff of one month before now: a file created 40 days ago falls before it and
                // is deleted, while one created 10 days ago is kept.
                var maxDateTime = DateTime.Now.AddMonths(-1);
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, string.Format("total: {0}", filePaths.Length));
                foreach (var photo in filePaths)
                {
                    Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "photo: " + photo);

                    // Both this creation time and DateTime.Now are local times, so the comparison
                    // below uses the same clock.
                    DateTime createTime = System.IO.File.GetCreationTime(photo);

                    if (createTime < maxDateTime)
                    {
                        // Each delete has its own try, so one failing file is logged and the loop
                        // moves on to the rest.
                        try
                        {
                            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "delete");
                            System.IO.File.Delete(photo);
                        }
                        catch(Exception e)
                        {
                            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, "erro");
                            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.Message);
                            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, Tag, e.StackTrace);
                        }
                    }
                }
            }
        }
    }
}
