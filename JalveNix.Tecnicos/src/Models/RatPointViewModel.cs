/*
 * Extends RatPoint with part description fields and display strings built from them. It declares
 * no constructor, so the extra fields and the ClassificationFormat and ReasonFormat labels must be
 * set by whoever fills the object.
 */
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace JalveNix.Tecnicos.Models
{
    public class RatPointViewModel : RatPoint
    {
        public string PDescription { get; set; }

        public string PCodeTotvs { get; set; }

        public string PCategoryName { get; set; }

        public string PCoverage { get; set; }

        /// <summary>
        /// Order of preference: code with description, then name with the helper-formatted price
        /// after "R$ ", then the bare name, then empty text. A price without a name is ignored.
        /// </summary>
        public string PartFormat
        {
            get
            {
                if (!string.IsNullOrEmpty(PDescription))
                    return PCodeTotvs + " - " + PDescription;

                else if (!string.IsNullOrEmpty(PartName) && PartPrice.HasValue)
                    return PartName + " - R$ " + DoubleHelperCore.ToStringN2(PartPrice.Value);

                else if (!string.IsNullOrEmpty(PartName))
                    return PartName;

                return string.Empty;
            }
        }

        /// <summary>
        /// Splits on commas without trimming or dropping empty entries, so "A, B" gives "A" and "
        /// B". A new list is built on every read.
        /// </summary>
        public List<string> Coverages
        {
            get
            {
                if (!string.IsNullOrEmpty(PCoverage))
                    return PCoverage.Split(',').ToList();

                return new List<string>();
            }
        }

        /// <summary>
        /// Compares against the default label, so it stays empty until a caller replaces
        /// ClassificationFormat, and it is always empty for a non-Aplicação point.
        /// </summary>
        public string ClassificationConference
        {
            get
            {
                if (ClassificationFormat != "Sem classificação" && TypeInfoId == (int)ERatTypeInfo.Aplicação)
                    return "Classif.: " + ClassificationFormat;

                return string.Empty;
            }
        }

        public string ReasonConference
        {
            get
            {
                if (ReasonFormat != "Sem motivo")
                    return "Motivo.: " + ReasonFormat;

                return string.Empty;
            }
        }

        /// <summary>
        /// These defaults serve as the "not set" markers that the two conference properties above
        /// test for.
        /// </summary>
        public string ClassificationFormat { get; set; } = "Sem classificação";

        public string ReasonFormat { get; set; } = "Sem motivo";
    }
}
