/*
 * File extensions without explicit values, so PDF is zero.
 */
namespace JalveNix.Tecnicos.Enums
{
    public enum GuideExtension
    {
        PDF,
        JPG,
        DOC
    }
}
