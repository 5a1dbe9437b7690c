/*
 * Resizes image bytes to a width and height, and reads an image path into bytes.
 */
using System.Threading.Tasks;

namespace JalveNix.Tecnicos.Services
{
    public interface IImageResize
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);


        Task<byte[]> ImageToArrayAsync(string path);
    }
}
