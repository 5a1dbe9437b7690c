using SQLite;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Last catalogue versions synced, one row per Title ("Rat").
    /// </summary>
    public class ConfigVersion
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string VersionSetup { get; set; }
    }
}
