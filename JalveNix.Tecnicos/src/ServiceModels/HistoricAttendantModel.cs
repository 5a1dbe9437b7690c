/*
 * Data holder for one historic attendance attachment, with file content held as Base64 text.
 */
namespace JalveNix.Tecnicos.ServiceModels
{
    public class HistoricAttendantModel
    {
        public int Attendant_ID { get; set; }
        public int Attchament_ID { get; set; }
        public string TechnicianName { get; set; }
        public string FileName { get; set; }
        public string FileBase64 { get; set; }
    }
}
