/*
 * Stores catalogue parts and part categories as SQLite rows and builds the colored labels a part
 * shows. Part maps a PartServiceModel field by field, and the overload taking a stored row reuses
 * that mapping and then restores the local Id. Coverages splits the comma-separated coverage text,
 * and PartsInfo turns the category plus each coverage into PartInfo labels whose hex colors are
 * converted on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveNix.Tecnicos.ServiceModels;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;



namespace JalveNix.Tecnicos.Models
{
    public class Part
    {
        public Part()
        {
        }


        public Part(PartServiceModel item) 
        {
            PartId = item.Id;
            Name = item.Name;
            CodeTotvs = item.CodigoTotvs;
            Description = item.Description;
            Unit = item.Unit;
            CategoryName = item.CategoryName;
            Coverage = item.CoverageFormat;
            // The service Info field is stored as the old code.
            OldCodeTotvs = item.Info;
            IsArchive = item.IsArchive;
        }

        public Part(Part itemDB, PartServiceModel item) : this(item)
        {
            Id = itemDB.Id;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int PartId { get; set; }
        public string Name { get; set; }
        public string CodeTotvs { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string CategoryName { get; set; }
        public string Coverage { get; set; }
        public string OldCodeTotvs { get; set; }
        public bool IsArchive { get; set; }
        public bool Selected { get; set; }


        /// <summary>
        /// Pairs the code with Description, not Name.
        /// </summary>
        public string CodeWithName => $"{CodeTotvs} - {Description}";



        public List<string> Coverages
        {
            get 
            {
                if (!string.IsNullOrEmpty(Coverage))
                {
                    // Pieces are not trimmed and empty ones are kept: "A, B" gives "A" and " B",
                    // and "A,,B" gives three items.
                    return Coverage.Split(',').ToList();
                }
                return new List<string>();
            }
        }

      

        public List<PartInfo> PartsInfo 
        {
            get 
            {
                // The category label always comes first, followed by one green label per coverage
                // entry, trimmed. With no coverage the list holds only the category.
                var list = new List<PartInfo>
                {
                    new PartInfo{ Info = CategoryName, BackgroundColor = "#F1F5F7", TextColor= "#4C5667"}
                };
                if (!string.IsNullOrEmpty(Coverage))
                {
                    foreach (var item in Coverages)
                    {
                        list.Add(new PartInfo { Info = item.Trim(), BackgroundColor = "#CCE3C2", TextColor = "#10654D" });
                    }
                }


                return list;
            }
        }
    }


    public class PartInfo
    {
        public string Info { get; set; }
        public string TextColor { get; set; }
        public string BackgroundColor { get; set; }
        /// <summary>
        /// Each read converts the stored hex text to a color and returns it boxed as object.
        /// </summary>
        public object TextColorFormat => ColorConverters.FromHex(TextColor);
        public object BackgroundColorFormat => ColorConverters.FromHex(BackgroundColor);

    }



    public class PartCategory
    {
        public PartCategory()
        {
        }

        public PartCategory(string item)
        {
            Title = item;
        }

        /// <summary>
        /// Like Part, this reuses the title constructor and then keeps the stored row's Id.
        /// </summary>
        public PartCategory(PartCategory itemDB, string item): this(item)
        {
            Id = itemDB.Id;
        }


        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Title { get; set; }
        public bool Selected { get; set; }
    }


   
}
