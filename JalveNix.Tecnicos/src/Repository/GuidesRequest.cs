/*
 * Supplies guide screens with fixed option lists, and with guide, guide-group and equipment-part
 * data read through App.MainDatabase. Most methods forward straight to the database. The search
 * method merges groups with duplicate names and re-sorts them, and FormatListEquipmentParts
 * flattens parts into a header-then-items list for grouped display. Both order parameters follow
 * one rule: 0 means ascending and any other value means descending.
 */
using System.Linq;
using System.Threading.Tasks;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Enums;
using JalveNix.Tecnicos.Helpers;

namespace JalveNix.Tecnicos.Repository
{
    public class GuidesRequest
    {

        public static List<string> GetCategories()
        {
            return new List<string>() { "Alfa Pressure", "Aspiradores", "Enceradeiras", "Hiper", "Máquinas" };
        }

        public static List<string> GetSortingTypes()
        {
            return new List<string>() { "A a Z ↓", "Z a A ↑" };
        }

        public static List<string> GetEquipments()
        {
            return new List<string>() { "Brava", "Twister", "A500" };
        }

        public static List<string> GetGuideTypes()
        {
            return new List<string>() { "Manual", "Instrução Técnica", "Guia Rápido" };
        }

        /// <summary>
        /// Names come from the GuideType enum in declaration order and pass through
        /// StringHelpers.SplitCamelCase, so this list follows the enum, not the fixed list in
        /// GetGuideTypes.
        /// </summary>
        public static List<string> GetGuideTypesFromEnum()
        {
            return System.Enum.GetNames(typeof(GuideType)).Select(b => StringHelpers.SplitCamelCase(b)).ToList();
        }

        public async static Task<ObservableCollection<GuideGroup>> GetAllGuideGroupListAsync(int order = 0)
        {
            var isOrderAsc = order == 0;
            return await App.MainDatabase.GetLocalGuideAsync(isOrderAsc);
        }

        public async static Task<ObservableCollection<GuideGroup>> GetGuideGroupSearchListAsync(string keyword, int order = 0)
        {
            bool orderAsc = order == 0;

            // The full list is always loaded first. It is kept only when keyword is null or empty;
            // otherwise the keyword search result replaces it.
            ObservableCollection<GuideGroup> Guides = await App.MainDatabase.GetLocalGuideAsync(orderAsc);
            List<GuideGroup> data = new List<GuideGroup>();
            if (!string.IsNullOrEmpty(keyword))
            {
                Guides = await App.MainDatabase.GetGuideGroupSearchListAsync(keyword, orderAsc);
            }

            // Keeps the first group for each Name and drops later ones, so names A, B, A yield A
            // then B. Each item is checked against everything kept so far, so the scan grows
            // quadratically with the number of groups.
            foreach (var item in Guides)
            {
                if (data.Where(x => x.Name == item.Name).Any() == false)
                {
                    data.Add(item);
                }
            }

            // Sorting runs after merging, so the returned order does not depend on the order the
            // database produced.
            if (orderAsc)
            {
                data = data.OrderBy(x => x.Name).ToList();
            }
            else
            {
                data = data.OrderByDescending(x => x.Name).ToList();
            }

            return new ObservableCollection<GuideGroup>(data);
        }

        public async static Task<ObservableCollection<GuideGroup>> GetGuideGroupDownloadListAsync()
        {
            return await App.MainDatabase.GetLocalGuideDownloadAsync();
        }

        public async static Task<ObservableCollection<Guide>> GetGuidesListByCodeAsync(string codigoTovts)
        {
            return await App.MainDatabase.GetGuidesListByCodeAsync(codigoTovts);
        }

        public async static Task<ObservableCollection<EquipmentParts>> ListEquipmentsParts(string keyword)
        {
            return await App.MainDatabase.ListEquipmentPartsByKeywordAsync(keyword);
        }

        public async static Task<ObservableCollection<EquipmentParts>> ListEquipmentsPartsByKeywordAndEquipment(string keyword, string equipmentName)
        {
            return await App.MainDatabase.ListEquipmentPartsByKeywordAndEquipmentNameAsync(keyword, equipmentName);
        }

        public static ObservableCollection<EquipmentPartsVM> FormatListEquipmentParts(List<EquipmentParts> equipmentParts)
        {
            List<EquipmentPartsVM> data = new List<EquipmentPartsVM>();

            // Yields one entry per distinct Tipo, sorted by Tipo. Each entry becomes a header
            // followed by every part of that Tipo in input order. For example, parts X, Y, Z with
            // Tipo b, a, b give: header a, Y, header b, X, Z.
            foreach (var item in equipmentParts.GroupBy(x => x.Tipo).Select(x => x.First()).OrderBy(x=> x.Tipo).ToList())
            {
                data.Add(new EquipmentPartsVM(item.Tipo));
                foreach (var eqp in equipmentParts.Where(x => x.Tipo == item.Tipo))
                {
                    data.Add(new EquipmentPartsVM(eqp));
                }
            }

            return new ObservableCollection<EquipmentPartsVM>(data);
        } 
    }
}
