/*
 * Backs the change-password page. It holds the three password fields and a status message, and it
 * loads the last stored user credentials in the background when it is constructed. The change
 * command checks the fields, showing an alert for each problem, then passes the current and new
 * password to UserServices and shows the reply in MessageChangePassword. The side menu opens and
 * closes by setting IsSideMenuVisible together with the menu column's width, and each navigation
 * method closes the menu before it navigates.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.Views.Navigation;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class ChangePasswordViewModel : BindableObject
    {
        private bool _isSideMenuVisible;
        private string _currentPasswordValue;
        private string _newPasswordValue;
        private string _newConfirmValue;
        private string _messageChangePassword;
        /// <summary>
        /// Public field behind the User property; writing to it directly skips the change
        /// notification that the property raises.
        /// </summary>
        public User _user;

        #region Commands

        /// <summary>
        /// Each command getter creates a new Command around its method whenever it is read.
        /// </summary>
        public ICommand NavigateToHomeCommand
        {
            get { return new Command(NavigateToHome); }
        }
        public ICommand NavigateToNotificationsCommand
        {
            get { return new Command(NavigateToNotifications); }
        }
        public ICommand NavigateToServiceOrderCommand
        {
            get { return new Command(NavigateToServiceOrder); }
        }
        public ICommand NavigateToServiceOrdersCommand
        {
            get { return new Command(NavigateToServiceOrders); }
        }
        public ICommand NavigateToSettingsCommand
        {
            get { return new Command(NavigateToSettings); }
        }
        public ICommand NavigateToGuidesCommand
        {
            get { return new Command(NavigateToGuides); }
        }
        public ICommand ShowSideMenuCommand
        {
            get { return new Command(ShowSideMenu); }
        }
        public ICommand HideSideMenuCommand
        {
            get { return new Command(HideSideMenu); }
        }
        public ICommand ChangePasswordCommand
        {
            // The lambda awaits ChangePasswordButton, so the validation alerts and the service
            // call run in order within one asynchronous flow.
            get { return new Command(async () => await ChangePasswordButton()); }
        }

        #endregion Commands

        #region Propriedades

        public User User
        {
            get { return _user; }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        public string CurrentPasswordValue
        {
            get { return _currentPasswordValue; }
            set
            {
                _currentPasswordValue = value;
                OnPropertyChanged("CurrentPasswordValue");
            }
        }

        public string NewPasswordValue
        {
            get { return _newPasswordValue; }
            set
            {
                _newPasswordValue = value;
                OnPropertyChanged("NewPasswordValue");
            }
        }

        public string NewConfirmValue
        {
            get { return _newConfirmValue; }
            set
            {
                _newConfirmValue = value;
                OnPropertyChanged("NewConfirmValue");
            }
        }

        public string MessageChangePassword
        {
            get { return _messageChangePassword; }
            set
            {
                _messageChangePassword = value;
                OnPropertyChanged("MessageChangePassword");
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts at zero width so that the side menu column is collapsed, which matches the
        /// default false of IsSideMenuVisible.
        /// </summary>
        GridLength _sideMenuColumnWidth = new GridLength(0);

        public ChangePasswordViewModel()
        {
        

            try
            {
                // InitAsync runs on a thread-pool task that is not awaited, so the constructor
                // returns at once and User stays null until the stored credentials arrive.
                Task.Run(async () => await InitAsync());
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion Constructors

        #region Methods

        public async Task ChangePasswordButton()
        {
            var loginSVC = new UserServices();
            // Clearing the message first removes any reply from an earlier attempt while the new
            // input is checked.
            MessageChangePassword = "";
            if (await ValidatePassword())
            {
                MessageChangePassword = "Atualizando a senha. Aguarde...";
                // The waiting text is replaced by whatever string the service returns once the
                // request completes.
                MessageChangePassword = await loginSVC.ChangePassword(CurrentPasswordValue, NewPasswordValue);   
            }
        }

        public async Task<bool> ValidatePassword()
        {
            // The checks run in order and stop at the first failure, and each failure shows one
            // alert on the root page of the navigation stack. Example: with all fields filled, the
            // new password "abc12" fails the length check, while "abcdef" confirmed as "abcdeg"
            // passes the length check but fails the match.
            if (string.IsNullOrEmpty(CurrentPasswordValue) || string.IsNullOrEmpty(NewPasswordValue) || string.IsNullOrEmpty(NewConfirmValue))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!",
                    "Preencha todos os dados para trocar a senha!", "OK");
                return false;
            }

            if (NewPasswordValue.Length < 6)
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!",
                    "É necessário que a sua senha tenha ao menos 6 caracteres", "OK");
                return false;
            }
            // string.Equals is an ordinal, case-sensitive comparison here, so "Abcdef" and
            // "abcdef" count as different.
            if (!NewPasswordValue.Equals(NewConfirmValue))
            {
                await App.NavigationService.NavigationStack[0].DisplayAlert("Ops!",
                    "A informação de nova senha e confirmação da nova senha estão diferentes", "OK");
                return false;
            }

            return true;
        }

        public async Task InitAsync()
        {
            // Assigning through the property raises the User change notification, so bindings
            // update once the database read finishes.
            User = await App.MainDatabase.GetLastUserCredentialsAsync();
        }

        public void NavigateToHome()
        {
            // Each navigation method collapses the side menu first, then gives NavigationHelper a
            // new instance of its page.
            HideSideMenu();
            NavigationHelper.NavigateAsync(new HomeView());
        }

        public void NavigateToNotifications()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new NotificationsView());
        }

        public void NavigateToServiceOrder()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        public GridLength SideMenuColumnWidth
        {
            get { return _sideMenuColumnWidth; }
            set
            {
                _sideMenuColumnWidth = value;
                OnPropertyChanged("SideMenuColumnWidth");
            }
        }

        public bool IsSideMenuVisible
        {
            get { return _isSideMenuVisible; }
            set
            {
                _isSideMenuVisible = value;
                OnPropertyChanged("IsSideMenuVisible");
            }
        }

        public void NavigateToServiceOrders()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new ServiceOrdersView(true));
        }

        public void NavigateToSettings()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new MyAccountView());
        }

        public void NavigateToGuides()
        {
            HideSideMenu();
            NavigationHelper.NavigateAsync(new GuidesView());
        }

        public void ShowSideMenu()
        {
            IsSideMenuVisible = true;
            // A width of 90 opens the menu column and HideSideMenu sets it back to 0; both methods
            // set the visibility flag and the width together.
            SideMenuColumnWidth = new GridLength(90);
           
        }

        public void HideSideMenu()
        {
            IsSideMenuVisible = false;
            SideMenuColumnWidth = new GridLength(0);
        }
        #endregion Methods 
    }
}
