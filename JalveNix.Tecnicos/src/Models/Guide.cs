/*
 * Holds one downloadable guide document as a SQLite row, built from a GuideFileServiceModel and
 * linked to its group through GuideGroup_ID. The first model constructor makes a new row, while
 * the second also copies the local ID so the result refers to a row already stored. Read-only
 * properties format the file name, date and guide type for display.
 */
using System;
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.ServiceModels;

using SQLite;

namespace JalveNix.Tecnicos.Models
{
    public class Guide
    {
        public Guide()
        {
        }

        public Guide(GuideFileServiceModel item, int guideGroupID)
        {
            Name = item.Name;
            CodigoTovts = item.CodigoTotvs;
            GuideGroup_ID = guideGroupID;
            FileName = item.FileName;
            FileBase64 = item.FileBase64;
            // The timestamp must match the pattern exactly, and the result is unwrapped with
            // .Value, so a result without a value throws here rather than giving a default date.
            Date = DateHelperCore.TryParseDateNull(item.Update_at, "yyyy-MM-dd HH:mm:ss").Value;
        }

        /// <summary>
        /// Only ID comes from the stored row; every other mapped field is replaced by service
        /// values. Neither constructor sets Size, GuideType or Extension.
        /// </summary>
        public Guide(GuideFileServiceModel item, Guide itemDB, int guideGroupID)
        {
            ID = itemDB.ID;
            Name = item.Name;
            CodigoTovts = item.CodigoTotvs;
            GuideGroup_ID = guideGroupID;
            FileName = item.FileName;
            FileBase64 = item.FileBase64;
            Date = DateHelperCore.TryParseDateNull(item.Update_at, "yyyy-MM-dd HH:mm:ss").Value;
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Name { get; set; }
        public string Size { get; set; }
        public string CodigoTovts { get; set; }
        public int GuideGroup_ID { get; set; }
        public string FileName { get; set; }
        public string FileBase64 { get; set; }
        public GuideType GuideType { get; set; }
        public GuideExtension Extension { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Removes every case-sensitive ".pdf" occurrence, so "manual.pdf" becomes "manual" while
        /// "manual.PDF" is unchanged.
        /// </summary>
        public string FileNameFormat => FileName.Replace(".pdf", "");
        public string DateFormat => Date.ToString("dd/MM/yyyy HH:mm");
        public string GuideTypeString
        {
            get
            {
                switch (GuideType)
                {
                    case GuideType.InstructionManual:
                        return "Manual de Instruções";
                    case GuideType.QuickGuide:
                        return "Guia Rápido";
                    case GuideType.TechnicalInstruction:
                        return "Instrução Técnica";
                    default:
                        return "Manual de Instruções";
                }
            }
        }

    }
}
