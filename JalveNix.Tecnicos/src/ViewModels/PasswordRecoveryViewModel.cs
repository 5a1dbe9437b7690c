/*
 * Drives the password-recovery screen. Setting Usuario re-checks whether the recovery command may
 * run. Running the command sends the typed user to UserServices.Forgot and shows the returned
 * message in an alert on the first page of the navigation stack. IsLoading and IsEnabled raise
 * change notifications so the bound view can follow the request's progress.
 */
using JalveNix.Tecnicos.Services;
using Microsoft.AppCenter.Crashes;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class PasswordRecoveryViewModel : BindableObject
    {
        /// <summary>
        /// This is assigned once, in the constructor, and has a private setter. The Usuario setter
        /// casts it to Command, so it must hold a Command before Usuario is first set.
        /// </summary>
        public ICommand RecoverPasswordCommand { get; private set; }
        string usuario;
        public string Usuario
        {
            get { return usuario; }
            set
            {
                // ChangeCanExecute makes the view query the command's predicate again. The button
                // turns on as soon as the field has text and turns off again when the field is
                // cleared.
                usuario = value;
                ((Command)RecoverPasswordCommand).ChangeCanExecute();
            }
        }

        private bool _isLoading;
        private bool _isEnabled;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public PasswordRecoveryViewModel()
        {
            try
            {
                IsLoading = false;
                // The second delegate is the CanExecute check, so a null or empty Usuario keeps
                // the command disabled. The first delegate turns IsEnabled off and IsLoading on
                // before the request and reverses both only after the alert is closed.
                RecoverPasswordCommand = new Command(
                        async () =>
                        {
                            this.IsEnabled = false;
                            this.IsLoading = true;
                            AppCenterServices.AppCenterAnalytics("clicou no botão para recuperar a senha");
                            UserServices userSvc = new UserServices();
                            // Whatever text the service returns is shown as is in the alert below,
                            // with the same alert whether recovery worked or not.
                            string responseMessage = await userSvc.Forgot(usuario);
                            await App.NavigationService.NavigationStack[0].DisplayAlert("Recuperar senha", responseMessage, "OK");
                            this.IsLoading = false;
                            this.IsEnabled = true;
                        },
                        () => !string.IsNullOrEmpty(usuario)
                    );
            }
            catch(Exception ex)
            {
                IsLoading = false;
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shows a fixed success alert on the first page of the stack and returns without awaiting
        /// it.
        /// </summary>
        public void SendMessage()
        {
            App.NavigationService.NavigationStack[0].DisplayAlert("Sucesso",
            $"Solicitação enviada com sucesso!\n",
            "OK");
        }
    }
}
