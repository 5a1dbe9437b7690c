/*
 * Represents a stored group of guides and decides, when a group arrives from the service, whether
 * its files must be fetched. A brand-new group always asks for a download, while a known group
 * keeps its local Id and compares dates and stored guides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalveNix.FXCore.Helper;
using JalveNix.Tecnicos.ServiceModels;
using SQLite;

namespace JalveNix.Tecnicos.Models
{
    public class GuideGroup
    {
        public ObservableCollection<Guide> GuidesList;
        public GuideGroup()
        {

        }

        public GuideGroup(GuideServiceModel item) 
        {
            Name = item.Name;
            CodigoTovts = item.CodigoTotvs;
            Date = DateHelperCore.TryParseDateNull(item.Update_at, "yyyy-MM-dd HH:mm:ss").Value;
            DownloadFile = true;
        }
        public GuideGroup(GuideGroup itemDB, GuideServiceModel item, List<Guide> listGuideDB)
        {
            Id = itemDB.Id;
            Name = item.Name;
            CodigoTovts = item.CodigoTotvs;
            Date = DateHelperCore.TryParseDateNull(item.Update_at, "yyyy-MM-dd HH:mm:ss").Value;
            // Counts stored guides whose code matches this group; three matching rows give 3.
            NumberOfGuides = listGuideDB.Where(x => x.CodigoTovts == CodigoTovts).ToList().Count;

            // A changed service date forces a download. With an equal date, the download happens
            // only when no stored guide carries this code, so a group whose guides were never
            // saved is fetched again.
            if (itemDB.Date != Date)
            {
                DownloadFile = true;
                return;
            }
            DownloadFile = !listGuideDB.Exists(x => x.CodigoTovts == CodigoTovts);
        }


        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }

        public string CodigoTovts { get; set; }

        public DateTime Date { get; set; }

        public string Size { get; set; }

        public bool DownloadFile { get; set; }

        public int NumberOfGuides { get; set; }
    }
}
