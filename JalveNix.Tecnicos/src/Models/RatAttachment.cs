/*
 * Links a file path to a scheduling id as a SQLite row whose Id SQLite assigns on insert.
 */
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    public class RatAttachment
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int SchedulingId { get; set; }

        public string FullPathName { get; set; }

        public RatAttachment()
        {
        }

        public RatAttachment(int scheduleId, string path)
        {
            SchedulingId = scheduleId;
            FullPathName = path;
        }
    }
}
