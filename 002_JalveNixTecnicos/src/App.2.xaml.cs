using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Shiny;
using Shiny.Jobs;
using Shiny.Notifications;
using Xamarin.Forms;
using FXEssentials.Shared.Service;
using JalveNix.FXCore.Service.Interfaces;
using JalveNix.FXCore.Controls;
using FXEssentials.Shared.NuGet;
using JalveNix.Tecnicos.Services.Behavior;
using JalveNix.Tecnicos.Services.API;
using JalveNix.Tecnicos.ViewModels.MenuPlantilla;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Services;
using JalveNix.Tecnicos.DAL.Helpers;

namespace JalveNix.Tecnicos
{
    public partial class App : Application
    {		
        public App()
        {
            InitializeComponent();
        }

        protected override void OnStart()
        {
            StartupLogger();
            LoadService();
            StartUpPathHelper();
            AppCenter.Start("ios=" + StaticConfig.AppCenterKeyIos + ";" +
                  "android=" + StaticConfig.AppCenterKeyAndroid,
                  typeof(Analytics), typeof(Crashes));            
            Bootstrap();            
        }       

        async void Bootstrap()
        {
            // Configurando Shiny para implementaciones
            var jobManager = Shiny.ShinyHost.Resolve<IJobManager>();
            var job = jobManager.GetJob(StaticConfig.SyncJobIdentifier);
            if (job == null)
                await jobManager.Register(new JobInfo()
                {
                    Identifier = StaticConfig.SyncJobIdentifier,
                    PeriodicTime = TimeSpan.FromSeconds(StaticConfig.SyncJobPeriodicTime),
                    Repeat = true,
                    RequiredInternetAccess = InternetAccess.Any,
                    RunSystemStartup = true,
                    DeviceCharging = false,
                });
        }

        private void StartupLogger()
        {
            CachedImageRenderer.Init(true);
            var x = new Controls.Telerik.TelerikInit();
            new Controls.Syncfusion.SyncfusionInit();            
        }

        private async void LoadService()
        {
            DependencyService.Register<JalveNix.FXCore.Service.MessagingCenterService>();

            DependencyService.Register<FXEssentials.Shared.Service.NuGet.PopupService>();
            DependencyService.Register<FXEssentials.Shared.Service.AzureStorageBlobService>();
            DependencyService.Register<FXEssentials.Shared.Service.TelerikControlService>();
            DependencyService.Register<ILogService, DAL.Service.LogService>();
            
            DependencyService.Get<IPopupService>().Model = new Models.CustomPopUp
            {
                CancelEventTitle = "",
                ConfirmEventTitle = "",
                OkiEventTitle = "",
                DisModal = false,
                OkiPhoto = false,
                OkiCancel = false,
                OkiConfirm = false,
            };
            
            await LoginProcess(false);
        }

        public async Task<bool> LoginProcess(bool loginPage)
        {
            bool loginResult = false;
            try
            {
                DependencyService.Get<ILogService>().Size = 0;

                var loginRouteName = "login";
                var geoAuthRouteName = "geo";
                if (loginPage)
                {
                    DependencyService.Get<IPopupService>().UpdateEvent();
                    await BaseGeographicalAuthentication.GetInstance().ExecuteRestrictionBehavior();
                    if (BaseGeographicalAuthentication.IsGeographicalAuthenticationPass)
                        await Current.MainPage.Navigation.PushAsync(new Views.LoginView());
                    return true;
                }
                
                var settings = DependencyService.Get<DAL.Service.SettingsService>().ListSettings();
                if (Validations.IsNotEmpty(settings) && settings.LoDe)
                {
                    var logList = await DependencyService.Get<DAL.Service.LogService>().ListLog();
                    var userLog = Validations.IsNotEmpty(logList) ? logList[0] : null;

                    var response = (await DependencyService.Get<ApiServices>().KeepAlive(
                        KeepAliveRequest.Create(userLog.Identifier, userLog.PassWord, settings.Imei, DependencyService.Get<JalveNix.Tecnicos.Service.IUtil>().GetKey())))[0];
                    switch (response.Resp[0].Resultado)
                    {
                        case StaticConfig.SessionKeepAliveUpdateRequired:
                            if (Validations.isAndroid)
                                DependencyService.Get<JalveNix.Tecnicos.Service.IUtil>().InstallUpdateApkAndroid(response.Resp[0].Descrip);
                            else
                                await new WarningMessageView("Actualiza tu version") { IsUpdateRequired = true, BindingContext = response }.Navigate(true);
                            loginResult = false;
                            break;
                        case StaticConfig.SessionKeepAliveSuccess:
                            DependencyService.Get<SessionService>().Login(response.Resp[0]);
                            var loginPop = Validations.GetApplicationMainPage().PopToRoot();
                            var geoPop = Validations.GetApplicationMainPage().PopToRoot();
                            await Current.MainPage.Navigation.PopAsync();
                            await Current.MainPage.Navigation.PushAsync(new Views.DashboardView());
                            DependencyService.Get<JalveNix.Tecnicos.Service.IUtil>().HideKeyBoard();
                            
                            if (loginPop.Any(page => page.GetType().BaseType.Name == loginRouteName))
                                Validations.GetApplicationMainPage().RemovePage(loginPop.Single(page => page.GetType().BaseType.Name == loginRouteName));
                            if (geoPop.Any(page => page.GetType().BaseType.Name == geoAuthRouteName))
                                Validations.GetApplicationMainPage().RemovePage(geoPop.Single(page => page.GetType().BaseType.Name == geoAuthRouteName));
                            
                            loginResult = true;
                            break;
                    }
                }
                else
                    Validations.GetApplicationMainPage().RemovePage(this.MainPage);
            }
            catch (ApiException apiException)
            {
                DependencyService.Get<ILogService>().Write(apiException);
                loginResult = false;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().Write(ex);
                loginResult = false;
            }
            finally
            {                
                if (!loginResult)
                {
                    await Current.MainPage.Navigation.PopAsync();
                    await Current.MainPage.Navigation.PushAsync(new Views.LoginView());
                }
            }
            return loginResult;
        }        

        private void StartUpPathHelper()
        {
            Validations.LocalPath = DependencyService.Get<DAL.Service.SQLiteService>().GetPath();
        }
    }
}
