/*
 * Response shapes returned by the integration endpoints, with no logic of their own. Each class is
 * a set of settable properties: version info, equipment and part catalog entries,
 * equipment-to-part pairings, selectable record summaries and parts used at a point. Unset
 * reference properties stay null and value properties take their defaults.
 */
using JalveNix.Tecnicos.Models;

#region RETORNOS ENDPOINTS SISTEMA INTEGRAÇÃO

namespace JalveNix.Tecnicos.ServiceModels
{
    public class LastVersion
    {
        public string Version { get; set; }
        public string VersionSetup { get; set; }
    }

    public class EquipmentServiceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CodigoTotvs { get; set; }
    }

    public class PartServiceModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CodigoTotvs { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string CategoryName { get; set; }
        public string CoverageFormat { get; set; } // null = Toda vida útil do equipamento / 'Número de meses' = Expira x meses após garantia.
		public string Info { get; set; } // Observação interna do produto
		/// <summary>
		/// Defaults to false when the response leaves it out.
		/// </summary>
		public bool IsArchive { get; set; }
    }

    /// <summary>
    /// Each instance holds one pairing of two ids, so equipment with several parts needs one
    /// instance per part.
    /// </summary>
    public class EquipmentPartSetupServiceModel
    {
        public int EquipmentId { get; set; }
        public int PartId { get; set; }
    }

	public class BasicRatInfo
	{
		public int Id { get; set; }
		public string Title { get; set; }
		/// <summary>
		/// A settable flag stored next to the Id and Title.
		/// </summary>
		public bool IsSelected { get; set; }
	}

	public class RatPointPartServiceModel
	{
		public int PointPartOSId { get; set; }
		public int EquipmentPartId { get; set; }
		public string EquipmentPartCode { get; set; }
		public string EquipmentPartDescription { get; set; }
		/// <summary>
		/// Stored as a double, so fractional quantities such as 2.5 are kept as given.
		/// </summary>
		public double Quantity { get; set; }
		public string CodeService { get; set; }
	}
}

#endregion
