/*
 * Plain data shapes for equipment guides: a guide entry, the same entry with its file content as
 * Base64 text, and a per-equipment list of parts. Update_at is held as text rather than as a
 * parsed date, so no date format is enforced here.
 */
using System.Collections.Generic;

namespace JalveNix.Tecnicos.ServiceModels
{
    public class GuideServiceModel
    {
        public string Name { get; set; }
        public string CodigoTotvs { get; set; }
        public string FileName { get; set; }
        public string Update_at { get; set; }
    }

    public class GuideFileServiceModel
    {
        public string Name { get; set; }
        public string CodigoTotvs { get; set; }
        public string FileName { get; set; }
        public string FileBase64 { get; set; }
        public string Update_at { get; set; }
    }

    public class GuideEquipmentPartServiceModel
    {
        public string Equipment { get; set; }
        public List<GuidePartServiceModel> Parts { get; set; }
    }

    public class GuidePartServiceModel
    {
        public string Codigo { get; set; }
        public string Description { get; set; }
        public string Tipo { get; set; }
    }
}
