using SQLite;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Contract coverage level (Ouro, Prata, Bronze) used as a parts filter.
    /// </summary>
    public class Coverage
    {
        public Coverage()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}
