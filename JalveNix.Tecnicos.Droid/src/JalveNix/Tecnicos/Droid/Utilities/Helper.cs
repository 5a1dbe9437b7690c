using System.IO;

namespace JalveNix.Tecnicos.Droid.Utilities
{
    public class Helper
    {
        /// <summary>
        /// Reads the stream from its current position to the end and returns the bytes read.
        /// </summary>
        public byte[] ReadFully(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
