/*
 * Reads a whole file into a byte array, from the folder passed in or, when none is given, from the
 * app's local storage through PCLStorage.
 */
using PCLStorage;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace JalveNix.Tecnicos.Helpers
{
    public static class ImageHelper
    {
        public static async Task<byte[]> LoadImage(string fileName, IFolder rootFolder = null)
        {
            var storage = rootFolder ?? FileSystem.Current.LocalStorage;
            var file = await storage.GetFileAsync(fileName, CancellationToken.None);

            using (var stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                // The array is sized from the stream length cast to int; if the stream ends early,
                // the remaining bytes stay zero.
                var streamLength = (int)stream.Length;
                var bytes = new byte[streamLength];

                // Reads until the array is full or the stream ends, as one Read may return fewer
                // bytes than asked.
                int read = 0, count;
                while (read < streamLength && (count = stream.Read(bytes, read, streamLength - read)) > 0)
                {
                    read += count;
                }
                return bytes;
            }
        }
    }
}
