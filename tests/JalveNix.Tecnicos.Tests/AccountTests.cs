using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Content;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Views.Navigation;
using JalveNix.Tecnicos.Views.Templates;
using Shiny;
using Shiny.Jobs;
using Xamarin.Forms;
using Xunit;

namespace JalveNix.Tecnicos.Tests
{
    // Issue 7: start, login and the account screens, through MainActivity. The start itself
    // (LoginView, HomeView or WalkthroughView by the stored user) is StartTests' first test.
    public class AccountTests
    {
        static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        static void Type(Phone phone, Action typing) => phone.Device.RunOnMainSync(typing);

        static async Task<T> Open<T>(Phone phone, ICommand tile) where T : Page
        {
            await phone.Tap(tile);
            return await phone.WaitFor<T>();
        }

        // The device's Back button.
        static async Task<T> Back<T>(Phone phone) where T : Page
        {
            await phone.Tap(() => App.NavigationService.PopAsync());
            return await phone.WaitFor<T>();
        }

        static async Task<HomeView> SignIn(Phone phone, LoginView login, string password)
        {
            var vm = (LoginViewModel)login.BindingContext;
            Type(phone, () => { vm.Usuario = Phone.Email; vm.Senha = password; });
            await phone.Tap(vm.LoginCommand);
            var walkthrough = await phone.WaitFor<WalkthroughView>();
            // The walkthrough's button, on each of its three steps.
            for (var step = 0; step < 3; step++)
            {
                var button = Tree(walkthrough.CurrentPage).OfType<Button>().Single();
                await phone.Tap(button.Command);
                if (step < 2)
                {
                    Assert.Equal(step + 1, walkthrough.Children.IndexOf(walkthrough.CurrentPage));
                }
            }
            return await phone.WaitFor<HomeView>();
        }

        [Fact]
        public async Task LoginShowsTheRefusalLetsTheTechnicianRetryThenSignsInAndSyncsTheGuides()
        {
            var phone = await Phone.Fresh();
            var login = await phone.WaitFor<LoginView>();
            var vm = (LoginViewModel)login.BindingContext;
            var button = Tree(login).OfType<Button>().Single();
            Assert.False(button.IsEnabled);

            Type(phone, () => { vm.Usuario = Phone.Email; vm.Senha = "errada"; });
            Assert.True(button.IsEnabled);
            await phone.Tap(vm.LoginCommand);
            await phone.Until(() => phone.Alerts.Length > 0);
            Assert.Equal("Login|Senha inválida.", phone.Alerts.Single());
            Assert.True(button.IsEnabled);
            Assert.False(vm.IsLoading);

            Type(phone, () => vm.Senha = Phone.Password);
            await phone.Tap(vm.LoginCommand);
            await phone.WaitFor<WalkthroughView>();
            Assert.Equal("Carlos Pereira", (await App.MainDatabase.GetLastUserCredentialsAsync()).Name);
            await phone.Until(async () => await App.MainDatabase.ConnectionAsync.Table<Guide>().CountAsync() > 0);
        }

        [Fact]
        public async Task PasswordRecoveryShowsTheServersAnswer()
        {
            var phone = await Phone.Fresh();
            var login = await phone.WaitFor<LoginView>();
            var recovery = await Open<PasswordRecoveryView>(phone, ((LoginViewModel)login.BindingContext).NavigateToPasswordRecoveryCommand);
            var vm = (PasswordRecoveryViewModel)recovery.BindingContext;

            Type(phone, () => vm.Usuario = "ninguem@tecnicos.example");
            await phone.Tap(vm.RecoverPasswordCommand);
            Type(phone, () => vm.Usuario = Phone.Email);
            await phone.Tap(vm.RecoverPasswordCommand);

            await phone.Until(() => phone.Alerts.Length == 2);
            Assert.Equal(new[] { "Recuperar senha|E-mail não cadastrado.", "Recuperar senha|Enviamos as instruções para recuperar a senha para " + Phone.Email + "." }, phone.Alerts);
            Assert.Equal(new[] { Phone.Email }, phone.Server.Store.PasswordResets);
        }

        [Fact]
        public async Task HomeGreetsTheTechnicianEachTileOpensItsPageAndTheSideMenuShowsAndHides()
        {
            var phone = await Phone.SignedIn();
            var home = await phone.WaitFor<HomeView>();
            var vm = (HomeViewModel)home.BindingContext;
            Assert.Equal("Olá, Carlos", vm.WelcomeUserName);

            await Open<ServiceOrdersView>(phone, vm.NavigateToServiceOrdersCommand);
            await Back<HomeView>(phone);
            await Open<PartOrdersView>(phone, vm.NavigateToPartsOrdersCommand);
            await Back<HomeView>(phone);
            await Open<NotificationsView>(phone, vm.NavigateToNotificationsCommand);
            await Back<HomeView>(phone);
            await Open<MyAccountView>(phone, vm.NavigateToSettingsCommand);
            await Back<HomeView>(phone);
            await Open<GuidesView>(phone, vm.NavigateToGuidesCommand);
            await Back<HomeView>(phone);
            await Open<ListParts>(phone, vm.NavigateToListPartsCommand);
            await Back<HomeView>(phone);
            await phone.Tap(vm.NavigateToGuideCommand);
            var pdf = Context.StartedActivities.Last();
            Assert.EndsWith("/pecas_alfa_tennat_comp_rev8.pdf", pdf.Data.ToString());
            Assert.Equal("application/pdf", pdf.Type);

            await phone.Tap(vm.ShowSideMenuCommand);
            Assert.True(vm.IsSideMenuVisible);
            Assert.Equal(90, vm.SideMenuColumnWidth.Value);
            await phone.Tap(vm.HideSideMenuCommand);
            Assert.False(vm.IsSideMenuVisible);
            Assert.Equal(0, vm.SideMenuColumnWidth.Value);
        }
    }
}
