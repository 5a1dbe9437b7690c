using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace JalveNix.Tecnicos.ViewModels
{
    public class ContactUsViewModel
    {
        #region Commands
        public ICommand SendMessageCommand
        {
            get { return new Command(SendMessage); }
        }
        #endregion Commands

        #region Properties
        public User LoggedUser { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        #endregion

        /// <summary>
        /// The signed-in technician, read before the page binds: the form's labels and the
        /// thank-you alert show it.
        /// </summary>
        public ContactUsViewModel()
        {
            LoggedUser = Task.Run(async () => await App.MainDatabase.GetLastUserCredentialsAsync()).Result;
        }

        #region Methods

        /// <summary>
        /// The subject and the message go to the server's message endpoint, then the thanks.
        /// This is async void, so an exception from the alert is not returned to the command.
        /// </summary>
        public async void SendMessage()
        {
           await new ServiceOrdersService().SendAPITest($"[Fale conosco] {Subject} | {Message}");
           await App.NavigationService.NavigationStack[0].DisplayAlert($"{LoggedUser.Name}", $"Obrigado por entrar em contato com a JalveNix.\n Sua mensagem foi enviada e será analisada por nossa equipe.\n Em breve você será contatado por e-mail ou telefone.\n Obrigado, JalveNix." , "OK");
        }

        #endregion Methods
    }
}
