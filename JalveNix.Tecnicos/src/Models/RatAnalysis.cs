/*
 * Stores one analysis entry for a scheduling as a SQLite row. The typed constructor records the
 * ERatTypeInfo as its integer value and leaves LaborEstimate null unless one is passed.
 */
using JalveNix.Tecnicos.Enums;
using Newtonsoft.Json;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    public class RatAnalysis
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int SchedulingId { get; set; }

        public int TypeInfoId { get; set; }

        public string LaborEstimate { get; set; }

        public string Observation { get; set; }

        public RatAnalysis()
        {
        }

        public RatAnalysis(int schedulingId, ERatTypeInfo typeInfo, string observation, string laborEstimate = null)
        {
            SchedulingId = schedulingId;
            TypeInfoId = (int)typeInfo;
            Observation = observation;
            LaborEstimate = laborEstimate;
        }
    }
}
