/*
 * Static helpers that wrap calls on the local database held in App.MainDatabase, most of them
 * forwarding a single call and returning its result. Parts, part categories, equipments and
 * coverages each carry a Selected flag on their stored records. The filter methods set those flags
 * one record at a time, and ListPartsSetupByFilterAsync reads the three flagged filter sets back
 * to narrow the part list. AddPartsInRat turns whatever parts are flagged at that moment into new
 * RatPoint records for a service order, so parts must be selected before it runs. A small region
 * also reads, adds and updates the stored UserInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Enums;
using JalveNix.FXCore.Helper;

namespace JalveNix.Tecnicos.Repository
{
    /// <summary>
    /// Has no instance state; every member is static and goes through App.MainDatabase, so that
    /// database must be set up before any call.
    /// </summary>
    public class RatRequest

    {
        #region Peças

        public static async Task UpdatePartsSelectedAsync(List<Part> parts)
        {
            await App.MainDatabase.UpdateLocalListPartsAsync(parts);
        }

        public static async Task<List<Part>> ListPartsIsSelectedAsync()
        {
            return await App.MainDatabase.ListSelectedPartsAsync();
        }

        public static async Task<List<Part>> ListPartsByPartIdsAsync(List<int> ids)
        {
            return await App.MainDatabase.ListPartsByPartIdsAsync(ids);
        }

        public static async Task ClearPartsSelectedAsync()
        {
            await App.MainDatabase.ClearLocalPartsSelectedAsync();
        }

        public static async Task<List<RatPointViewModel>> ListPointPartsBySchedulingIdAsync(int schedulingId)
        {
            return await App.MainDatabase.ListLocalPointsBySchedulingIdAsync(schedulingId);
        }

        public static async Task<RatPointViewModel> GetPointPartsByPointIdAsync(int pointId)
        {
            return await App.MainDatabase.ListLocalPointPartByPointIdAsync(pointId);
        }

        public static async Task<RatPoint> GetPointByPointIdAsync(int pointId)
        {
            return await App.MainDatabase.GetLocalRatPointByIdAsync(pointId);
        }

        public static async Task<List<RatAnalysis>> ListAnalysisBySchedulingIdAsync(int schedulingId)
        {
            return await App.MainDatabase.ListLocalAnalysisBySchedulingIdAsync(schedulingId);
        }

        public static async Task<List<RatPointOSPart>> ListPointOSBySchedulingIdAsync(int schedulingId)
        {
            // Selects service-order point parts by passing the scheduling id together with the
            // OrdemDeServiços data type, converted to its int value.
            return await App.MainDatabase.ListLocalPointOSByDataIdAndTypeAsync(schedulingId, (int)ERatTypeData.OrdemDeServiços);
        }

        public static async Task UpdatePartPointAsync(RatPoint point)
        {
            await App.MainDatabase.UpdateLocalPointAsync(point);
        }

        public static async Task RemovePointAsync(int pointId)
        {
            await App.MainDatabase.RemoveLocalRatPointAsync(pointId);
        }

        public static async Task<int> AddPointPartsInRat(List<RatPoint> ratPoints)
        {
            return await App.MainDatabase.AddLocalPointPartsInRat(ratPoints);
        }

        public static async Task<ObservableCollection<PartCategory>> ListPartCategoriesAsync()
        {
            return await App.MainDatabase.ListLocalPartCategoriesAsync(true);
        }

        public static async Task<ObservableCollection<Equipment>> ListEquipmentsAsync()
        {
            return await App.MainDatabase.ListLocalEquipmentsAsync(true);
        }

        public static async Task<ObservableCollection<Coverage>> ListCoveragesAsync()
        {
            return await App.MainDatabase.ListLocalCoveragesAsync(true);
        }

        public static async Task AddRegisterAttachment(int scheduleId, string path)
        {
            // Stores one attachment record that links the file path to the schedule id.
            await App.MainDatabase.AddLocalAttachmentRat(new RatAttachment(scheduleId, path));
        }

        public static async Task ClearPointsInPointBySchedulingIdAsync(int schedulingId)
        {
            await App.MainDatabase.RemoveLocalPointsInPointBySchedulingIdAsync(schedulingId);
        }

        #endregion Peças

        #region User

        public static async Task<UserInfo> GetInfoUser()
        {
            return await App.MainDatabase.ListLocalInfoUserAsync();
        }

        public static async Task AddInfoUser(UserInfo data)
        {
            await App.MainDatabase.AddLocalInfoUser(data);
        }

        public static async Task UpdateInfoUser(UserInfo data)
        {
            await App.MainDatabase.UpdateLocalInfoUser(data);
        }


        #endregion User

        #region Filtros - Peças

        public static async Task AddCoverages()
        {
            // Seeds three coverage tiers by name. Later lookups in UpdateCoverageSelectedIdAsync
            // find coverages by these same names.
            await App.MainDatabase.AddLocalCoverageAsync(new List<Coverage>
            {
                new Coverage
                {
                    Name = "Ouro"
                },
                new Coverage
                {
                    Name = "Prata"
                },
                new Coverage
                {
                    Name = "Bronze"
                }
            });
        }

        public static async Task<ObservableCollection<Part>> ListPartsSetupByFilterAsync(string keyword, int? equipmentId = null)
        {
            // The three selected filter sets are read one after another and passed unchanged,
            // together with the keyword and the optional equipment id, to the database query.
            var categories = await App.MainDatabase.ListSelectedCategoriesAsync();
            var equipments = await App.MainDatabase.ListSelectedEquipmentsAsync();
            var coverages = await App.MainDatabase.ListSelectedCoveragesAsync();

            return await App.MainDatabase.ListLocalPartsSetupByFilterAsync(keyword, equipmentId, categories, equipments, coverages);
        }
        
        public static async Task<string> UpdatePartSelectedIdAsync(int partId, bool isSelected)
        {
            // Assumes the part exists locally. It is saved back through the list update method as
            // a one-item list.
            var part = await App.MainDatabase.GetLocalPartByPartIdAsync(partId);
            part.Selected = isSelected;
            await App.MainDatabase.UpdateLocalListPartsAsync(new List<Part> { part });

            // Returns the refreshed selection count, so the caller gets the new total right after
            // the change.
            return await FormatMessageSelectedItens();
        }

        public static async Task<string> FormatMessageSelectedItens()
        {
            var selectedParts = await ListPartsIsSelectedAsync();

            // For example, three flagged parts give "Itens selecionados: 3".
            return $"Itens selecionados: {selectedParts.Count}";
        }

        /// <summary>
        /// Builds one point per selected part, each with quantity 1, on the service's schedule. It
        /// alerts the user when the resulting type differs from the requested ratTypeInfo, then
        /// saves all points. It returns the alert text, or an empty string when every type matches.
        /// </summary>
        public static async Task<string> AddPartsInRat(ServiceOrder service, int ratTypeInfo)
        {
            var ratSvc = new RatServices();
            var partsSelecteds = await ListPartsIsSelectedAsync();
            var points = new List<RatPoint>();
            var msg = string.Empty;

            foreach (var item in partsSelecteds)
            {
                var point = new RatPoint
                {
                    SchedulingId = service.ScheduleId,
                    TypeInfoId = ratSvc.SetTypeInfoForCoverageAndWarranty(EnumHelperCore.ToEnum<ERatTypeInfo>(ratTypeInfo), service, item),
                    PartId = item.PartId,
                    Quantity = 1
                };

                // Points whose final type is a requisition or a quote are classified as a
                // requisition. All other points keep their default classification.
                if (point.TypeInfoId == (int)ERatTypeInfo.Requisição || point.TypeInfoId == (int)ERatTypeInfo.Orçamento)
                {
                    point.ClassificationId = (int)ERatClassification.Requisição;
                }

                points.Add(point);
            }

            // For example, if Requisição is requested for two parts and the service reassigns one
            // of them, there is one differing point, and the singular message names that part and
            // the description of its new type.
            if (points.Exists(x => x.TypeInfoId != ratTypeInfo))
            {
                var differentePoints = points
                                        .Where(x => x.TypeInfoId != ratTypeInfo)
                                        .ToList();

                var parts = await ListPartsByPartIdsAsync(differentePoints
                                                            .Where(x => x.PartId.HasValue)
                                                            .Select(x => x.PartId.Value)
                                                            .ToList());

                if (differentePoints.Count == 1)
                {
                    // The type named in both messages is taken from the first differing point
                    // only.
                    msg = $"A peça {parts.First().CodeWithName} foi adicionada em {EnumHelperCore.ToEnum<ERatTypeInfo>(differentePoints.First().TypeInfoId).ToDescriptionString()}";
                }
                else if (differentePoints.Count > 1)
                {
                    msg = $"As peças {string.Join(", ", parts.Select(x => x.CodeWithName))} foram adicionadas em {EnumHelperCore.ToEnum<ERatTypeInfo>(differentePoints.First().TypeInfoId).ToDescriptionString()}";
                }

                // The alert is shown on the page at the bottom of the navigation stack and
                // awaited. Saving only happens after it is dismissed.
                await App.NavigationService.NavigationStack[0].DisplayAlert("Atenção", msg, "OK");
            }

            // Points are saved whether or not an alert was shown.
            await App.MainDatabase.AddLocalPointsAsync(points);

            return msg;
        }

        public static async Task UpdateCategorySelectedIdAsync(string itemKey, bool isSelected)
        {
            // Categories are looked up by name, so itemKey must match a stored category name.
            var category = await App.MainDatabase.GetLocalPartCategoryByNameAsync(itemKey);
            category.Selected = isSelected;
            await App.MainDatabase.ConnectionAsync.UpdateAsync(category);
        }
        
        public static async Task UpdateEquipmentSelectedIdAsync(string itemKey, bool isSelected)
        {
            // Unlike the category and coverage methods, equipments are keyed by id, so itemKey
            // must be the numeric id as text, or int.Parse throws.
            var equipment = await App.MainDatabase.GetLocalEquipmentByEquipmentIdAsync(int.Parse(itemKey));
            equipment.Selected = isSelected;
            // The changed record is written straight through the connection rather than through a
            // list update helper.
            await App.MainDatabase.ConnectionAsync.UpdateAsync(equipment);
        }

        public static async Task UpdateCoverageSelectedIdAsync(string itemKey, bool isSelected)
        {
            var coverage = await App.MainDatabase.GetLocalCoverageByNameAsync(itemKey);
            coverage.Selected = isSelected;
            await App.MainDatabase.ConnectionAsync.UpdateAsync(coverage);
        }

        /// <summary>
        /// Resets all three filter sets used by ListPartsSetupByFilterAsync, in sequence.
        /// </summary>
        public static async Task ClearFilterSelectedAsync()
        {
            await App.MainDatabase.ClearLocalPartCategoriesSelectedAsync();
            await App.MainDatabase.ClearLocalEquipmentsSelectedAsync();
            await App.MainDatabase.ClearLocalCoveragesSelectedAsync();
        }

        #endregion Filtros - Peças
    }
}
