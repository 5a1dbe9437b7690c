// Stands in for SignaturePad.Forms.SignatureImageFormat of the SignaturePad package.
namespace SignaturePad.Forms
{
    /// <summary>
    /// The file format GetImageStreamAsync writes.
    /// </summary>
    public enum SignatureImageFormat
    {
        Png
    }
}
