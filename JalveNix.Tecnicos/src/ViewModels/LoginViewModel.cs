/*
 * Backs the login form: the user and password fields gate LoginCommand, which signs in through
 * UserServices. Each field setter re-evaluates the command's can-execute check, so the button is
 * enabled only when both fields are non-empty. When Sign returns a non-empty message, the command
 * broadcasts it as a LoginException under "FalhaLogin" and restores IsLoading and IsEnabled. With
 * an empty result it leaves both as they were set at the start.
 */
using System.Windows.Input;
using Xamarin.Forms;
using JalveNix.Tecnicos.Services;
using System;
using Microsoft.AppCenter.Crashes;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Helpers;

namespace JalveNix.Tecnicos.ViewModels
{
    public class LoginViewModel : BindableObject
    {
        private string usuario;
        private string senha;
        private bool isLoading;
        private bool isEnabled;
        /// <summary>
        /// Assigned once in the constructor; the field setters cast it to Command, so it must stay
        /// a Command.
        /// </summary>
        public ICommand LoginCommand { private set; get; }
        public ICommand NavigateToPasswordRecoveryCommand => new Command(NavigateToPasswordRecovery);
        public ICommand NavigateToTermCommand => new Command(NavigateToTerms);

        public string Usuario
        {
            get => this.usuario;

            // Raises no property change; only the command's can-execute check is refreshed.
            set
            {
                this.usuario = value;
                ((Command)LoginCommand).ChangeCanExecute();
            }
        }


        public string Senha
        {
            get => this.senha;

            set
            {
                this.senha = value;
                ((Command)LoginCommand).ChangeCanExecute();
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public LoginViewModel()
        {
            // The try covers building the command, not the sign-in that runs later when the
            // command executes.
            try
            {
                IsLoading = false;
                LoginCommand = new Command(async () =>
                {
                    IsEnabled = false;
                    IsLoading = true;

                    AppCenterServices.AppCenterAnalytics("clicou no botão de login");

                    UserServices userSvc = new UserServices();

                    // An empty or null result means the sign-in succeeded; any other text is the
                    // failure message.
                    string result = await userSvc.Sign(new Login(usuario, senha));

                    if (!string.IsNullOrEmpty(result)) {
                        MessagingCenter.Send(new LoginException(result), "FalhaLogin");
                        IsLoading = false;
                        IsEnabled = true;
                        return;
                    }
                }, () => {
                    // A user "a" with an empty password gives false, so the command cannot run.
                    return !String.IsNullOrEmpty(usuario) && !String.IsNullOrEmpty(senha);
                });
            }
            catch(Exception ex)
            {
                IsLoading = false;
                Crashes.TrackError(ex);
            }
        }

        public void NavigateToPasswordRecovery()
        {
            NavigationHelper.NavigateAsync(new PasswordRecoveryView());
        }

        public void NavigateToTerms()
        {
            NavigationHelper.NavigateAsync(new TermsView());
        }
    }
}
