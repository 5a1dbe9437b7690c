// Stands in for FFImageLoading.Cache.CacheType of the FFImageLoading package.
namespace FFImageLoading.Cache
{
    /// <summary>
    /// Where a loaded image is kept.
    /// </summary>
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}
