/*
 * Drives the technician app end to end through its start, login, password recovery, home, account,
 * terms, contact and side-menu screens. Each test gets a Phone, either fresh or already signed in,
 * acts only by tapping commands or actions on it, and then waits for the page or state the app
 * should reach. Tree flattens an element's logical tree so tests can find buttons, labels and
 * entries by type. Type, Open and Back wrap the usual edit, tap-then-wait and pop steps, and
 * SignIn logs in through the walkthrough. Assertions read the app's database through
 * App.MainDatabase and the fake server's records through phone.Server.Store, so they depend on the
 * fixed account Phone.Email and Phone.Password and on seeded schedules such as 5001 and 5003.
 */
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
        /// <summary>
        /// Walks the tree in pre-order: the element first, then each logical child's subtree in
        /// turn. OfType&lt;T&gt;() on the result therefore finds every descendant of type T, and
        /// the root too if it matches.
        /// </summary>
        static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Field edits run on the device's main thread, as the UI's would. Tests assert right after
        /// this call, as on the login button's IsEnabled, so they rely on the edit having run when
        /// it returns.
        /// </summary>
        static void Type(Phone phone, Action typing) => phone.Device.RunOnMainSync(typing);

        /// <summary>
        /// Returns the page that the command led to, so the caller can reach its BindingContext.
        /// The type check in WaitFor also fails the test if the tap opened some other page.
        /// </summary>
        static async Task<T> Open<T>(Phone phone, ICommand tile) where T : Page
        {
            await phone.Tap(tile);
            return await phone.WaitFor<T>();
        }

        // The device's Back button.
        static async Task<T> Back<T>(Phone phone) where T : Page
        {
            // Pops through App.NavigationService, the same stack the tiles push onto. WaitFor<T>
            // then confirms which page ended up on top.
            await phone.Tap(() => App.NavigationService.PopAsync());
            return await phone.WaitFor<T>();
        }

        /// <summary>
        /// Logs in with the fixed account and the given password, then expects the walkthrough
        /// rather than the home page. The walkthrough has to be stepped through before HomeView
        /// appears.
        /// </summary>
        static async Task<HomeView> SignIn(Phone phone, LoginView login, string password)
        {
            var vm = (LoginViewModel)login.BindingContext;
            Type(phone, () => { vm.Usuario = Phone.Email; vm.Senha = password; });
            await phone.Tap(vm.LoginCommand);
            var walkthrough = await phone.WaitFor<WalkthroughView>();
            // The walkthrough's button, on each of its three steps.
            for (var step = 0; step < 3; step++)
            {
                // Single() requires each walkthrough step to show exactly one Button; none or
                // several throws and fails the test.
                var button = Tree(walkthrough.CurrentPage).OfType<Button>().Single();
                await phone.Tap(button.Command);
                // Taps on steps 0 and 1 must move the carousel to index 1 and then 2. The third
                // tap leaves the walkthrough, so no index is checked for it and HomeView is
                // awaited instead.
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
            // Both fields start empty, so the login button is disabled until Type fills them.
            Assert.False(button.IsEnabled);

            Type(phone, () => { vm.Usuario = Phone.Email; vm.Senha = "errada"; });
            Assert.True(button.IsEnabled);
            await phone.Tap(vm.LoginCommand);
            // The refusal arrives as an alert after the tap, so the test polls for it instead of
            // checking at once. Alerts read as title and message joined by "|".
            await phone.Until(() => phone.Alerts.Length > 0);
            Assert.Equal("Login|Senha inválida.", phone.Alerts.Single());
            // After a refusal the button is enabled again and IsLoading is false, which is what
            // lets the technician retry.
            Assert.True(button.IsEnabled);
            Assert.False(vm.IsLoading);

            Type(phone, () => vm.Senha = Phone.Password);
            await phone.Tap(vm.LoginCommand);
            await phone.WaitFor<WalkthroughView>();
            // A successful login stores the user's credentials in the local database before the
            // walkthrough shows.
            Assert.Equal("Carlos Pereira", (await App.MainDatabase.GetLastUserCredentialsAsync()).Name);
            // Guide rows appear some time after the walkthrough, so the count is polled rather
            // than checked once.
            await phone.Until(async () => await App.MainDatabase.ConnectionAsync.Table<Guide>().CountAsync() > 0);
        }

        [Fact]
        public async Task PasswordRecoveryShowsTheServersAnswer()
        {
            var phone = await Phone.Fresh();
            var login = await phone.WaitFor<LoginView>();
            var recovery = await Open<PasswordRecoveryView>(phone, ((LoginViewModel)login.BindingContext).NavigateToPasswordRecoveryCommand);
            var vm = (PasswordRecoveryViewModel)recovery.BindingContext;

            // An address the server does not know is sent first, then the account's own address.
            Type(phone, () => vm.Usuario = "ninguem@tecnicos.example");
            await phone.Tap(vm.RecoverPasswordCommand);
            Type(phone, () => vm.Usuario = Phone.Email);
            await phone.Tap(vm.RecoverPasswordCommand);

            // Waits for both answers, since the assertion compares the whole Alerts array in
            // order. Only the known address must be recorded in PasswordResets.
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
            // The greeting uses the stored user's first name only.
            Assert.Equal("Olá, Carlos", vm.WelcomeUserName);

            // Each tile is followed by Back, so every Open starts from HomeView again.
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
            // This tile opens no page; it starts an activity that views a PDF. The last intent in
            // Context.StartedActivities is checked for the file name and the application/pdf type.
            await phone.Tap(vm.NavigateToGuideCommand);
            var pdf = Context.StartedActivities.Last();
            Assert.EndsWith("/pecas_alfa_tennat_comp_rev8.pdf", pdf.Data.ToString());
            Assert.Equal("application/pdf", pdf.Type);

            await phone.Tap(vm.ShowSideMenuCommand);
            Assert.True(vm.IsSideMenuVisible);
            // The side menu's column is 90 wide while shown and 0 while hidden.
            Assert.Equal(90, vm.SideMenuColumnWidth.Value);
            await phone.Tap(vm.HideSideMenuCommand);
            Assert.False(vm.IsSideMenuVisible);
            Assert.Equal(0, vm.SideMenuColumnWidth.Value);
        }

        [Fact]
        public async Task MyAccountShowsTheUserAndLogoffClearsTheDataAndLeavesNoLoginBehindTheNextHome()
        {
            var phone = await Phone.SignedIn();
            var home = await phone.WaitFor<HomeView>();
            // Runs the SyncOS job so there are service orders in the database for the logoff to
            // clear.
            await ShinyHost.Resolve<IJobManager>().Run("SyncOS");
            var account = await Open<MyAccountView>(phone, ((HomeViewModel)home.BindingContext).NavigateToSettingsCommand);
            var vm = (MyAccountViewModel)account.BindingContext;
            await phone.Until(() => Tree(account).OfType<Label>().Any(l => l.Text == "Carlos Pereira"));
            Assert.Contains(Tree(account).OfType<Label>(), l => l.Text == Phone.Email);

            // Queues "Sim" as the answer to the logout confirmation before the tap that raises it.
            phone.WillAnswer("Sim");
            await phone.Tap(vm.LogoutCommand);
            var login = await phone.WaitFor<LoginView>();
            Assert.Null(await App.MainDatabase.GetLastUserCredentialsAsync());
            Assert.Equal(0, await App.MainDatabase.ConnectionAsync.Table<Guide>().CountAsync());
            // Orders with Status 3 are left out of the count, so the check allows those rows to
            // remain after logoff.
            Assert.Equal(0, await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().Where(o => o.Status != 3).CountAsync());

            await SignIn(phone, login, Phone.Password);
            // After signing in again the stack must hold only HomeView, so Back cannot return to
            // the login page.
            Assert.Equal(new[] { typeof(HomeView) }, App.NavigationService.NavigationStack.Select(p => p.GetType()));
        }

        [Fact]
        public async Task SendLogSendsTheStoredLogAndTheLocalData()
        {
            // The order list and a RAT's parts step have been shown (their icons are on screen).
            var (phone, _) = await RatTests.Started(5001);
            await phone.Tap(() => App.NavigationService.PopToRootAsync());
            var home = await phone.WaitFor<HomeView>();
            // The server cannot be reached for a while: the sync job's first report fails and
            // LogService keeps the error in the Log table.
            Environment.SetEnvironmentVariable("JALVENIX_SERVER_URL", "http://127.0.0.1:9");
            await ShinyHost.Resolve<IJobManager>().Run("SyncTecnicos");
            Environment.SetEnvironmentVariable("JALVENIX_SERVER_URL", phone.Server.Url);
            var log = await App.MainDatabase.ConnectionAsync.Table<Log>().FirstAsync();

            var account = await Open<MyAccountView>(phone, ((HomeViewModel)home.BindingContext).NavigateToSettingsCommand);
            await phone.Tap(((MyAccountViewModel)account.BindingContext).SendLogCommand);

            // The message containing "[attachments]" is taken as the sign that sending has
            // finished. The checks after it look for the log section and the local data sections,
            // including order 5001 from the RAT.
            await phone.Until(() => phone.Server.Store.ApiMessages.Any(m => m.ToString().Contains("[attachments]")));
            var sent = phone.Server.Store.ApiMessages.Select(m => m.ToString()).ToList();
            Assert.Contains(sent, m => m.Contains("[Send log]"));
            Assert.Contains(sent, m => m.Contains("[log]") && m.Contains(log.Title));
            Assert.Contains(sent, m => m.Contains("[os]") && m.Contains("5001"));
            Assert.Contains(sent, m => m.Contains("[analysis]"));
            Assert.Contains(sent, m => m.Contains("[points]"));
        }

        [Fact]
        public async Task ChangePasswordValidatesThenShowsTheServersAnswer()
        {
            var phone = await Phone.SignedIn();
            var home = await phone.WaitFor<HomeView>();
            var account = await Open<MyAccountView>(phone, ((HomeViewModel)home.BindingContext).NavigateToSettingsCommand);
            var page = await Open<ChangePasswordView>(phone, ((MyAccountViewModel)account.BindingContext).NavigateToChangePasswordCommand);
            var vm = (ChangePasswordViewModel)page.BindingContext;

            async Task Change(string current, string password, string confirmation)
            {
                Type(phone, () => { vm.CurrentPasswordValue = current; vm.NewPasswordValue = password; vm.NewConfirmValue = confirmation; });
                await phone.Tap(vm.ChangePasswordCommand);
            }
            // Three local validation cases, each answered by an "Ops!" alert. The new password is
            // empty in the first. In the second, "12345" has 5 characters, under the 6 the message
            // asks for. In the third, "123456" and "1234567" differ.
            await Change(Phone.Password, "", "");
            await Change(Phone.Password, "12345", "12345");
            await Change(Phone.Password, "123456", "1234567");
            await phone.Until(() => phone.Alerts.Length == 3);
            Assert.Equal(new[]
            {
                "Ops!|Preencha todos os dados para trocar a senha!",
                "Ops!|É necessário que a sua senha tenha ao menos 6 caracteres",
                "Ops!|A informação de nova senha e confirmação da nova senha estão diferentes"
            }, phone.Alerts);

            // Server-side answers appear in MessageChangePassword rather than as alerts. A wrong
            // current password is refused, and the right one updates the password held in the
            // server store.
            await Change("errada", "nova1234", "nova1234");
            await phone.Until(() => vm.MessageChangePassword == "A senha atual não confere.");
            await Change(Phone.Password, "nova1234", "nova1234");
            await phone.Until(() => vm.MessageChangePassword == "Senha alterada com sucesso.");
            Assert.Equal("nova1234", phone.Server.Store.Technicians.Single(t => t.Email == Phone.Email).Password);
        }

        [Fact]
        public async Task TermsOpenFromLoginAndFromMyAccountAndGoBack()
        {
            var phone = await Phone.Fresh();
            var login = await phone.WaitFor<LoginView>();
            // The terms page is reached from both the login page and My Account.
            // NavigateBackCommand must return to whichever page opened it.
            var terms = await Open<TermsView>(phone, ((LoginViewModel)login.BindingContext).NavigateToTermCommand);
            Assert.Contains(Tree(terms).OfType<Label>(), l => l.Text == ((TermsViewModel)terms.BindingContext).TermsText);
            await Open<LoginView>(phone, ((TermsViewModel)terms.BindingContext).NavigateBackCommand);

            // A new signed-in phone is used, so the second half starts from the home page.
            phone = await Phone.SignedIn();
            var home = await phone.WaitFor<HomeView>();
            var account = await Open<MyAccountView>(phone, ((HomeViewModel)home.BindingContext).NavigateToSettingsCommand);
            terms = await Open<TermsView>(phone, ((MyAccountViewModel)account.BindingContext).TermsCommand);
            await Open<MyAccountView>(phone, ((TermsViewModel)terms.BindingContext).NavigateBackCommand);
        }

        [Fact]
        public async Task ContactUsFromHomesBottomBarSendsTheMessageAndThanksTheTechnician()
        {
            var phone = await Phone.SignedIn();
            // The Contact Us entry lives on the home page's CustomBottomBar, which has its own
            // BottomBarViewModel.
            var bar = Tree(await phone.WaitFor<HomeView>()).OfType<CustomBottomBar>().Single();
            var contact = await Open<ContactUsView>(phone, ((BottomBarViewModel)bar.BindingContext).NavigateToContactUsCommand);
            Assert.Contains(Tree(contact).OfType<Label>(), l => l.Text == "Carlos Pereira");

            // Text is set on the Entry and the Editor themselves rather than on the view model, so
            // their bindings carry it to SendMessageCommand.
            Type(phone, () =>
            {
                Tree(contact).OfType<Entry>().Single().Text = "Peça trocada";
                Tree(contact).OfType<Editor>().Single().Text = "A DANFE 000123456 veio com a escova errada.";
            });
            await phone.Tap(((ContactUsViewModel)contact.BindingContext).SendMessageCommand);

            await phone.Until(() => phone.Alerts.Length == 1);
            Assert.StartsWith("Carlos Pereira|Obrigado por entrar em contato", phone.Alerts.Single());
            // The server's message must carry both the subject and the body in its "Msg" property.
            Assert.Contains(phone.Server.Store.ApiMessages, m => m.GetProperty("Msg").GetString().Contains("Peça trocada") && m.GetProperty("Msg").GetString().Contains("A DANFE 000123456 veio com a escova errada."));
        }

        [Fact]
        public async Task EveryPageAndTemplateOpensWithItsResources()
        {
            var phone = await Phone.SignedIn();
            await phone.WaitFor<HomeView>();
            // SyncOS provides order 5003. The inserted RatPoint gives constructors that take a
            // pointId a row that exists.
            await ShinyHost.Resolve<IJobManager>().Run("SyncOS");
            var order = await App.MainDatabase.ConnectionAsync.Table<ServiceOrder>().Where(o => o.ScheduleId == 5003).FirstAsync();
            var point = new RatPoint { SchedulingId = order.ScheduleId, TypeInfoId = 1, PartName = "Escova", Quantity = 1 };
            await App.MainDatabase.ConnectionAsync.InsertAsync(point);
            // Chooses a constructor argument by parameter type, and for int also by name. pointId
            // gets the point's Id, schedulingId gets 5003, and any other int gets the order's Id.
            // Strings get "1", bools get true and ImageSource gets a file image. Other parameters
            // get null. The optional type parameter only serves as a local set from
            // parameter.ParameterType.
            object Argument(System.Reflection.ParameterInfo parameter, Type type = null) =>
                (type = parameter.ParameterType) == typeof(ServiceOrder) ? order
                : type == typeof(int) ? (parameter.Name == "pointId" ? point.Id : parameter.Name == "schedulingId" ? order.ScheduleId : order.Id)
                : type == typeof(string) ? "1"
                : type == typeof(bool) ? true
                : type == typeof(ImageSource) ? ImageSource.FromFile("search_icon.png")
                : (object)null;
            // Takes every concrete VisualElement type in the app assembly that has a public
            // constructor, because GetConstructors() without flags returns public instance
            // constructors only.
            var views = typeof(App).Assembly.GetTypes()
                .Where(t => typeof(VisualElement).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructors().Length > 0)
                // Used by no page: its x:Reference names the list of NotificationsView, which holds its own copy.
                .Where(t => t != typeof(NotificationItemTemplate))
                .ToList();
            var output = new StringWriter();
            var console = Console.Out;
            var failures = new List<string>();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                foreach (var type in views)
                {
                    // Picks the constructor with the most parameters. When several tie, the last
                    // of them in GetConstructors order is used.
                    var constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).Last();
                    phone.Device.RunOnMainSync(() =>
                    {
                        try
                        {
                            constructor.Invoke(constructor.GetParameters().Select(p => Argument(p)).ToArray());
                        }
                        catch (Exception e)
                        {
                            // Failures are collected rather than thrown, so one run reports every
                            // broken view. Invoke wraps a constructor's exception, so the inner
                            // message is preferred.
                            failures.Add(type.Name + ": " + (e.InnerException ?? e).Message);
                        }
                    });
                }
            }
            finally
            {
                // The real console is restored even when the loop throws.
                Console.SetOut(console);
            }

            // A lower bound on the count keeps the test from passing with a filter that found
            // almost nothing.
            Assert.True(views.Count > 50, views.Count + " views");
            Assert.True(failures.Count == 0, string.Join("\n", failures));
            // "rror" matches both "Error" and "error".
            Assert.DoesNotContain("rror", output.ToString());
        }

        [Fact]
        public async Task TheSideMenuOpensTheGuidesOnEachPageWhoseViewModelOffersThem()
        {
            var phone = await Phone.SignedIn();
            // A null entry keeps the home page itself. The others build a page that is pushed
            // before its menu is tapped.
            var pages = new Func<Page>[]
            {
                () => null, () => new MyAccountView(), () => new ChangePasswordView(), () => new NotificationsView(),
                () => new ServiceOrdersView(true), () => new GuidesGroupDetailView { BindingContext = new GuidesViewModel() }
            };
            foreach (var create in pages)
            {
                Page page = await phone.WaitFor<HomeView>();
                // Pages are built on the main thread, as UI elements.
                phone.Device.RunOnMainSync(() => page = create() ?? page);
                if (!(page is HomeView))
                {
                    await phone.Tap(() => App.NavigationService.PushAsync(page));
                }
                // Each page must hold exactly one SideMenuTemplate.
                var menu = Tree(page).OfType<SideMenuTemplate>().Single();
                // The third TapGestureRecognizer in the menu's pre-order walk is taken as the
                // guides entry; if the menu's items are reordered, this picks another entry.
                var guides = Tree(menu).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().ElementAt(2);

                await phone.Tap(guides.Command);

                await phone.WaitFor<GuidesView>();
                // Returns to the home page so the next iteration starts from it.
                await phone.Tap(() => App.NavigationService.PopToRootAsync());
            }
        }
    }
}
