/*
 * Picks the start page from the last stored user credentials, wraps it in a white-text
 * NavigationPage, and exposes that page's navigation and a lazily created local database through
 * static properties. On start it begins App Center analytics and crash reporting and subscribes to
 * the "SucessoLogin" message, which runs the "SyncGuides" background job and opens the
 * walkthrough. It then reads the local log list. Exceptions thrown during construction or start
 * are reported to Crashes instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalveNix.Tecnicos.Database;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Views.Navigation;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        private static INavigation _navigationService;
        private static MainDatabase _mainDatabase;

        public App()
        {
            InitializeComponent();

            try
            {
                // The constructor cannot await, so GetMainPage runs on a worker thread and Result
                // blocks until the page is chosen. If it throws, MainPage stays unset and the
                // error is only tracked.
                MainPage = new NavigationPage(Task.Run(async () =>await GetMainPage()).Result);
                MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
                // Kept static so code without a page reference can navigate.
                NavigationService = MainPage.Navigation;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            try
            {
                AppCenter.Start("android=00000000-0000-0000-0000-000000000000;",
                    typeof(Analytics), typeof(Crashes)
                    );

                // The null sender filter accepts a User published by any sender.
                MessagingCenter.Subscribe<User>(this,"SucessoLogin", usuario =>
                {
                    ShinyHost.Resolve<IJobManager>().Run("SyncGuides");

                    NavigationHelper.NavigateAsync(new WalkthroughView());
                }, null);

                StartServices();


                Settings.showModalPendent = true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resume
        }

        private void StartServices()
        {
            // Start Requests

            Task<List<Log>> taskLogList = Task.Run(async () => await MainDatabase.GetLocalLogListAsync());
            JsonConvert.SerializeObject(taskLogList.Result);

        }
        /* Define se o App irá entrar na área de login ou de navegação */
        public async Task<Page> GetMainPage()
        {
            // With no stored user the login page is shown. A user with IsKnowApp goes straight
            // home, and any other user sees the walkthrough first.
            User user = await MainDatabase.GetLastUserCredentialsAsync();

            if (user != null)
            {
                return user.IsKnowApp ? new HomeView() : new WalkthroughView();
            }

            return new LoginView();
        }

        public static INavigation NavigationService
        {
            get { return _navigationService; }
            set { _navigationService = value; }
        }



        public static MainDatabase MainDatabase
        {
            get
            {
                // Built on first access from the platform-specific path for "JalveNix.db3", and
                // later calls reuse the same instance.
                if (_mainDatabase == null)
                {
                    _mainDatabase = new MainDatabase(DependencyService.Get<ILocalFilePathHelper>().GetLocalFilePath("JalveNix.db3"));
                }

                return _mainDatabase;
            }
        }
    }
}
