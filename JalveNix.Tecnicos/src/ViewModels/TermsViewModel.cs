/*
 * Gives the terms-of-use page its fixed Portuguese text and a command that returns to the previous
 * page. As a BindableObject, it serves as a binding source for that page.
 */
using System.Windows.Input;
using JalveNix.Tecnicos.Helpers;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class TermsViewModel : BindableObject
    {
        /// <summary>
        /// This is an expression body, so each read of the property creates a new Command.
        /// </summary>
        public ICommand NavigateBackCommand => new Command(NavigateBack);

        /// <summary>
        /// Texto dos termos de uso
        /// </summary>
        public string TermsText { get; } =
            "Este aplicativo é de uso exclusivo dos técnicos credenciados.\n\n" +
            "Para registrar os atendimentos, o aplicativo envia ao servidor da empresa os dados das ordens de serviço, " +
            "as fotos, as assinaturas e a localização do aparelho, além de informações do aparelho.\n\n" +
            "O acesso é pessoal: o técnico é responsável pelas informações registradas com o seu usuário.";

        /// <summary>
        /// Voltar para a página anterior
        /// </summary>
        public void NavigateBack()
        {
            NavigationHelper.NavigateBackAsync();
        }
    }
}
