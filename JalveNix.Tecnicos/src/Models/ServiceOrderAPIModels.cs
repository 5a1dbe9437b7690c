/*
 * Result shapes for attendant API calls: each carries Error and Message, with ResultBaseAttendant
 * adding an ID and ResultPartAttendant adding DanfeNumber and PV.
 */
namespace JalveNix.Tecnicos.Models
{
    public class ResultAttendantAPI
    {
        public bool Error { get; set; }
        public string Message { get; set; }

        public ResultAttendantAPI()
        {
        }
    }

    public class ResultBaseAttendant : ResultAttendantAPI
    {
        public int ID { get; set; }

        public ResultBaseAttendant()
        {
        }
    }

    public class ResultPartAttendant : ResultAttendantAPI
    {
        public string DanfeNumber { get; set; }
        public string PV { get; set; }

        public ResultPartAttendant()
        {
        }
    }
}
