using JalveNix.Tecnicos.Services.API;
using Plugin.Connectivity;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Models
{
    /// <summary>
    /// Technician account stored in the local SQLite table. IdKey is the local key; Id is the login
    /// ID from the API.
    /// </summary>
    public class User
    {
        /// <summary>
        /// ID INTERNO NO APP
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int IdKey { get; set; } //SQLite Only

        /// <summary>
        /// ID do login
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// nome do tecnico
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// email 
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// numero de telefone
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// cpf do tecnico 
        /// </summary>
        public string CPF { get; set; }
        /// <summary>
        /// categoria - no hd e um tipo de tecnico
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// nome de usuario
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// identificador da empresa
        /// </summary>
        public string Company_ID { get; set; }
        /// <summary>
        /// true para ativo
        /// </summary>
        public bool Status { get; set; }
        /// <summary>
        /// id do grupo relacionado a empresa atual
        /// </summary>
        public int GroipId { get; set; }
        /// <summary>
        /// token do tecnico 
        /// </summary>
        public string UserToken { get; set; }
        /// <summary>
        /// fala se o aplicativo ja foi aberto
        /// </summary>
        public bool IsKnowApp { get; set; }
        /// <summary>
        /// PERMISSAO PARA PEDIDO DE PECAS
        /// </summary>
        public string AllowPartOrders { get; set; }

    }

    /// <summary>
    /// Local store of the last mileage the user entered, kept as text so it can be offered again on
    /// the next order.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// ID INTERNO NO APP
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; } //SQLite Only

        /// <summary>
        /// ultimo km inserido pelo usuario na ultima OS
        /// </summary>
        public string LastKM { get; set; }
    }
}
