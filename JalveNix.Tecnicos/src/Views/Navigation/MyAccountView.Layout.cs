/*
 * Builds the account page's visual tree in code. A root grid holds a side menu column whose width
 * is bound, and a main column with a nav bar, a scrolling framed card of user details and a
 * two-by-two grid of action buttons. A thin transparent swipe strip sits over the main column's
 * left edge. Commands and user details bind by path, so behaviour comes from the page's
 * BindingContext. Images and styles come from application resources through GetResource.
 */
namespace JalveNix.Tecnicos.Views.Navigation
{
    using JalveNix.Tecnicos.Views.Templates;
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ArtinaButton = UXDivers.Artina.Shared.Button;
    using TranslateExtension = UXDivers.Artina.Shared.TranslateExtension;

    public partial class MyAccountView : ContentPage
    {
        /// <summary>
        /// The swipe grid is added after mainGrid in the same column, so it draws on top and
        /// receives swipes along the left edge instead of the content beneath.
        /// </summary>
        private void InitializeComponent()
        {
            var dividerColor = Color.FromRgb(155, 155, 155);

            SetDynamicResource(VisualElement.BackgroundColorProperty, "AccentColor");

            var rootGrid = new Grid { TranslationX = -3 };
            var sideMenuColumn = new ColumnDefinition();
            sideMenuColumn.SetBinding(ColumnDefinition.WidthProperty, "SideMenuColumnWidth");
            rootGrid.ColumnDefinitions.Add(sideMenuColumn);
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.Children.Add(new SideMenuTemplate());

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Color.White
            };
            Grid.SetColumn(mainGrid, 1);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Navigation bar
            var navBar = new Grid { HeightRequest = 64 };
            Grid.SetRow(navBar, 0);
            navBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "DarkAccentColor");
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            navBar.Children.Add(CreateNavBarIcon("HomeIcon", 0, new Thickness(5, 0, 0, 12), 22, "NavigateToHomeCommand"));

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = 20,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, Translate("StringMyAccount"));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "BaseTextColor");
            navBar.Children.Add(titleLabel);

            navBar.Children.Add(CreateNavBarIcon("ServiceOrderIcon", 2, new Thickness(0, 0, 0, 12), 20, "NavigateToServiceOrderCommand"));
            navBar.Children.Add(CreateNavBarIcon("NotificationIconNavBar", 3, new Thickness(0, 0, 10, 12), 20, "NavigateToNotificationsCommand"));
            mainGrid.Children.Add(navBar);

            // Account information
            var scrollView = new ScrollView
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = GetResource<Thickness>("MainWrapperPadding")
            };
            Grid.SetRow(scrollView, 1);
            Grid.SetRowSpan(scrollView, 1);
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            var contentGrid = new Grid
            {
                RowSpacing = 10,
                Padding = new Thickness(10, 20, 10, 0)
            };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var accountInfoLabel = CreateDetailLabel(0, 0, new Thickness(0, 20, 0, 5), Color.Black, 16);
            accountInfoLabel.SetBinding(Label.TextProperty, Translate("StringYourAccountInfo"));
            contentGrid.Children.Add(accountInfoLabel);

            var detailsGrid = new Grid
            {
                RowSpacing = 10,
                Padding = new Thickness(0)
            };
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Name
            var nameGrid = new Grid();
            Grid.SetRow(nameGrid, 0);
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            nameGrid.Children.Add(CreateDetailIcon("ProfileIconGray", 0, 0));
            var nameLabel = CreateDetailLabel(0, 1, new Thickness(10, 0, 0, 0), Color.Black, 16);
            nameLabel.SetBinding(Label.TextProperty, "User.Name");
            nameGrid.Children.Add(nameLabel);
            nameGrid.Children.Add(CreateDivider(1, 1, dividerColor));
            detailsGrid.Children.Add(nameGrid);

            // Phone
            var phoneGrid = new Grid();
            Grid.SetRow(phoneGrid, 1);
            phoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            phoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            phoneGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            phoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            phoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            phoneGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            phoneGrid.Children.Add(CreateDetailIcon("PhoneIconGray", 0, 0));
            var phoneLabel = CreateDetailLabel(0, 1, new Thickness(10, 0, 0, 0), Color.Black, 16);
            phoneLabel.MinimumWidthRequest = 200;
            phoneLabel.SetBinding(Label.TextProperty, "User.Phone");
            phoneGrid.Children.Add(phoneLabel);
            phoneGrid.Children.Add(CreateDetailIcon("WhatsappIconGray", 0, 2));
            var cellPhoneLabel = CreateDetailLabel(1, 1, new Thickness(0, 0, 0, 10), dividerColor, 14);
            cellPhoneLabel.SetBinding(Label.TextProperty, Translate("StringCellPhone"));
            phoneGrid.Children.Add(cellPhoneLabel);
            var phoneDivider = CreateDivider(2, 1, dividerColor);
            Grid.SetColumnSpan(phoneDivider, 3);
            phoneGrid.Children.Add(phoneDivider);
            detailsGrid.Children.Add(phoneGrid);

            // E-mail
            var emailGrid = new Grid();
            Grid.SetRow(emailGrid, 2);
            emailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            emailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            emailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            emailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            emailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            emailGrid.Children.Add(CreateDetailIcon("EmailIconGray", 0, 0));
            var emailLabel = CreateDetailLabel(0, 1, new Thickness(10, 0, 0, 0), Color.Black, 16);
            emailLabel.SetBinding(Label.TextProperty, "User.Email");
            emailGrid.Children.Add(emailLabel);
            var workLabel = CreateDetailLabel(1, 1, new Thickness(10, 0, 0, 0), dividerColor, 14);
            workLabel.SetBinding(Label.TextProperty, Translate("StringWork"));
            emailGrid.Children.Add(workLabel);
            emailGrid.Children.Add(CreateDivider(2, 1, dividerColor));
            detailsGrid.Children.Add(emailGrid);

            var detailsFrame = new Frame
            {
                BorderColor = Color.Gray,
                Content = detailsGrid
            };
            Grid.SetRow(detailsFrame, 1);
            contentGrid.Children.Add(detailsFrame);

            scrollView.Content = contentGrid;
            mainGrid.Children.Add(scrollView);

            // Actions
            var actionsGrid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 50,
                BackgroundColor = Color.White,
                Padding = new Thickness(25)
            };
            Grid.SetRow(actionsGrid, 2);
            actionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            actionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var logoutButton = CreateActionButton(0, 0, "LogoutCommand");
            logoutButton.SetBinding(Xamarin.Forms.Button.TextProperty, Translate("StringExitApp"));
            actionsGrid.Children.Add(logoutButton);

            var changePasswordButton = CreateActionButton(1, 0, "NavigateToChangePasswordCommand");
            changePasswordButton.SetBinding(Xamarin.Forms.Button.TextProperty, Translate("StringChangePassword"));
            actionsGrid.Children.Add(changePasswordButton);

            var termsButton = CreateActionButton(0, 1, "TermsCommand");
            termsButton.Text = "Termos";
            actionsGrid.Children.Add(termsButton);

            var sendLogButton = CreateActionButton(1, 1, "SendLogCommand");
            sendLogButton.Text = "Enviar Log";
            actionsGrid.Children.Add(sendLogButton);

            mainGrid.Children.Add(actionsGrid);
            rootGrid.Children.Add(mainGrid);

            // Side menu swipe area
            var swipeGrid = new Grid
            {
                WidthRequest = 15,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(swipeGrid, 1);
            swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var swipeArea = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            swipeArea.GestureRecognizers.Add(CreateSwipe(SwipeDirection.Right, "ShowSideMenuCommand"));
            swipeArea.GestureRecognizers.Add(CreateSwipe(SwipeDirection.Left, "HideSideMenuCommand"));
            swipeGrid.Children.Add(swipeArea);
            rootGrid.Children.Add(swipeGrid);

            Content = rootGrid;
        }

        private static T GetResource<T>(string key)
        {
            // A missing application or key yields default(T): null for ImageSource and Style, and
            // a zero Thickness for padding.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
            {
                // This cast throws if the stored resource is not of type T.
                return (T)value;
            }
            return default(T);
        }

        private static BindingBase Translate(string key)
        {
            // The translation extension is resolved here in code rather than from XAML, so the
            // binding it returns can be set on any bindable property.
            return ((IMarkupExtension<Binding>)new TranslateExtension { Key = key }).ProvideValue(null);
        }

        private static CachedImage CreateNavBarIcon(string resourceKey, int column, Thickness margin, double size, string commandPath)
        {
            // If the resource key is absent, Source is null and the icon shows nothing, but it
            // still takes its requested size and stays tappable.
            var icon = new CachedImage
            {
                Margin = margin,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = size,
                HeightRequest = size,
                FadeAnimationEnabled = false,
                Opacity = 1,
                Source = GetResource<ImageSource>(resourceKey),
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(icon, column);

            var tap = new TapGestureRecognizer();
            // The path resolves against the BindingContext the icon inherits from the page.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            icon.GestureRecognizers.Add(tap);
            return icon;
        }

        private static Image CreateDetailIcon(string resourceKey, int row, int column)
        {
            var icon = new Image
            {
                Source = GetResource<ImageSource>(resourceKey),
                HeightRequest = 15,
                WidthRequest = 15,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(icon, row);
            Grid.SetColumn(icon, column);
            return icon;
        }

        private static Label CreateDetailLabel(int row, int column, Thickness margin, Color textColor, double fontSize)
        {
            var label = new Label
            {
                Margin = margin,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = textColor,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = fontSize
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        private static BoxView CreateDivider(int row, int column, Color color)
        {
            // The top margin of 10 separates the line from the text above it, and opacity 0.6
            // lightens the given color further.
            var divider = new BoxView
            {
                Margin = new Thickness(10, 10, 0, 0),
                HeightRequest = 1,
                Opacity = 0.6,
                Color = color
            };
            Grid.SetRow(divider, row);
            Grid.SetColumn(divider, column);
            return divider;
        }

        /// <summary>
        /// Takes column before row, the reverse of CreateDetailLabel. For example, (1, 0) places
        /// change password in column 1 of row 0.
        /// </summary>
        private static ArtinaButton CreateActionButton(int column, int row, string commandPath)
        {
            var button = new ArtinaButton
            {
                Margin = new Thickness(0),
                CornerRadius = 16,
                HeightRequest = 35,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 200
            };
            Grid.SetColumn(button, column);
            Grid.SetRow(button, row);
            button.SetDynamicResource(VisualElement.BackgroundColorProperty, "NavigateToAddressButtonColor");
            // A missing key gives a null Style, which leaves the button unstyled.
            button.Style = GetResource<Style>("PrimaryActionButtonStyle");
            button.SetBinding(Xamarin.Forms.Button.CommandProperty, commandPath);
            return button;
        }

        private static SwipeGestureRecognizer CreateSwipe(SwipeDirection direction, string commandPath)
        {
            // A threshold of 5 lets short swipes register on the 15-unit-wide strip.
            var swipe = new SwipeGestureRecognizer
            {
                Direction = direction,
                Threshold = 5u
            };
            swipe.SetBinding(SwipeGestureRecognizer.CommandProperty, commandPath);
            return swipe;
        }
    }
}
