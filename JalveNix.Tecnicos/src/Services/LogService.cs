using System;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Models;

namespace JalveNix.Tecnicos.Services
{
    /// <summary>
    /// Keeps errors in the local Log table, which "Enviar Log" sends to the server.
    /// </summary>
    public static class LogService
    {
        /// <summary>
        /// The Log table has no date column, so the time goes into Title.
        /// </summary>
        public static async Task InsertLogAsync(string message)
        {
            var log = new Log()
            {
                Title = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"),
                Message = message
            };

            await App.MainDatabase.ConnectionAsync.InsertAsync(log);
        }
    }
}
