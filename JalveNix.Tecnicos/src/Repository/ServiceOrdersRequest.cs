using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using JalveNix.Tecnicos.Models;
using Newtonsoft.Json;

namespace JalveNix.Tecnicos.Repository
{
    /// <summary>
    /// Thin static facade over App.MainDatabase for service orders and their visit history, plus
    /// the occurrence lists of the report, read from Occurrences.json shipped inside the app.
    /// </summary>
    public static class ServiceOrdersRequest
    {
        public async static Task<ObservableCollection<ServiceOrder>> GetServiceOrderListAsync()
        {
            return await App.MainDatabase.GetLocalServiceOrderListAsync();
        }

        public async static Task<ObservableCollection<ServiceOrder>> GetServiceOrderAllListAsync()
        {
            return await App.MainDatabase.GetLocalServiceOrderAllListAsync();
        }

        /// <summary>
        /// With no arguments every stored order is returned, whatever its Status.
        /// </summary>
        public async static Task<ObservableCollection<ServiceOrder>> ListServiceOrderBySearchAsync(string keyword = null, int? status = null)
        {
            return new ObservableCollection<ServiceOrder>(await App.MainDatabase.GetLocalServiceOrderSearchListAsync(keyword, status));
        }

        public async static Task<List<ServiceOrder>> ListServiceOrderCheckstatusAsync()
        {
            return await App.MainDatabase.ListLocalServiceOrderCheckStatusAsync();
        }

        /// <summary>
        /// Finished orders (Status 3) the server has not yet reported as synced.
        /// </summary>
        public async static Task<List<ServiceOrder>> ListServiceOrderPendents()
        {
            return await App.MainDatabase.ListLocalServiceOrderPendentsAsync();
        }

        public async static Task<ServiceOrder> GetServiceOrderItemAsync(int id)
        {
            return await App.MainDatabase.GetLocalServiceOrderItemAsync(id);
        }

        public async static Task<ServiceOrder> GetServiceOrderBySchedulingIDAsync(int schedulingID)
        {
            return await App.MainDatabase.GetLocalServiceOrderBySchedulingIDAsync(schedulingID);
        }

        public async static Task UpdateServiceOrderAsync(ServiceOrder serviceOrder)
        {
            await App.MainDatabase.UpdateLocalServiceOrderAsync(serviceOrder);
        }

        public async static Task DeleteServiceOrderAsync(ServiceOrder serviceOrder)
        {
            await App.MainDatabase.DeleteLocalServiceOrderAsync(serviceOrder);
        }

        public async static Task<List<HistoricAttendant>> GetHistoricAttendantListAsync()
        {
            return await App.MainDatabase.GetLocalHistoricAttendantListAsync();
        }

        public async static Task DeleteHistoricAttendantAsync(HistoricAttendant attendant)
        {
            await App.MainDatabase.DeleteLocalHistoricAttendantAsync(attendant);
        }

        /// <summary>
        /// Occurrences offered in the report: the common ones plus those of the equipment's contract
        /// type, ordered by their code ("NNN text").
        /// </summary>
        public static List<string> ListAllOccurences(string contractEquipmentType)
        {
            var occurrences = new List<string>(OccurrencesFile.Value.Occurrences);

            var byContract = OccurrencesFile.Value.ContractEquipmentTypes
                .FirstOrDefault(x => string.Equals(x.Key, contractEquipmentType, StringComparison.OrdinalIgnoreCase));
            if (byContract.Value != null)
            {
                occurrences.AddRange(byContract.Value);
            }

            return occurrences.OrderBy(x => x, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Reasons offered when the visit could not be made.
        /// </summary>
        public static List<string> ListSkipOccurences()
        {
            return new List<string>(OccurrencesFile.Value.SkipOccurrences);
        }

        /// <summary>
        /// Read once from the embedded resource and kept for the life of the process.
        /// </summary>
        private static readonly Lazy<OccurrencesData> OccurrencesFile = new Lazy<OccurrencesData>(() =>
        {
            var assembly = typeof(ServiceOrdersRequest).Assembly;
            using (var stream = assembly.GetManifestResourceStream("JalveNix.Tecnicos.Repository.Occurrences.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<OccurrencesData>(reader.ReadToEnd());
            }
        });

        private class OccurrencesData
        {
            public List<string> Occurrences { get; set; } = new List<string>();
            public Dictionary<string, List<string>> ContractEquipmentTypes { get; set; } = new Dictionary<string, List<string>>();
            public List<string> SkipOccurrences { get; set; } = new List<string>();
        }
    }
}
