#pragma warning disable
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace JalveNix.Tecnicos.Views.Navigation {

    public partial class ChangePasswordView : ContentPage {

        private void InitializeComponent() {
            SetDynamicResource(VisualElement.BackgroundColorProperty, "AccentColor");

            var rootGrid = new Grid { TranslationX = -3d };
            var sideMenuColumn = new ColumnDefinition();
            sideMenuColumn.SetBinding(ColumnDefinition.WidthProperty, "SideMenuColumnWidth");
            rootGrid.ColumnDefinitions.Add(sideMenuColumn);
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.Children.Add(new global::JalveNix.Tecnicos.Views.Templates.SideMenuTemplate());

            var mainGrid = new Grid { RowSpacing = 0d, BackgroundColor = Color.White };
            Grid.SetColumn(mainGrid, 1);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header bar
            var headerGrid = new Grid { HeightRequest = 64d };
            Grid.SetRow(headerGrid, 0);
            headerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "DarkAccentColor");
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40d) });

            headerGrid.Children.Add(CreateNavigationIcon("HomeIcon", new Thickness(5d, 0d, 0d, 12d), 0, 22d, "NavigateToHomeCommand"));

            var titleLabel = new Label {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0d, 0d, 0d, 10d),
                FontSize = 20d,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, Translate("StringMyAccount", titleLabel, Label.TextProperty));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "BaseTextColor");
            headerGrid.Children.Add(titleLabel);

            headerGrid.Children.Add(CreateNavigationIcon("ServiceOrderIcon", new Thickness(0d, 0d, 0d, 12d), 2, 20d, "NavigateToServiceOrderCommand"));
            headerGrid.Children.Add(CreateNavigationIcon("NotificationIconNavBar", new Thickness(0d, 0d, 10d, 12d), 3, 20d, "NavigateToNotificationsCommand"));
            mainGrid.Children.Add(headerGrid);

            // Form
            var scrollView = new ScrollView {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(scrollView, 1);
            Grid.SetRowSpan(scrollView, 1);
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            scrollView.Padding = (Thickness)StaticResource("MainWrapperPadding");

            var formGrid = new Grid { RowSpacing = 10d, Padding = new Thickness(10d, 20d, 10d, 0d) };
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var changeAccountLabel = new Label {
                Margin = new Thickness(0d, 20d, 0d, 5d),
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12d
            };
            Grid.SetRow(changeAccountLabel, 0);
            changeAccountLabel.SetBinding(Label.TextProperty, Translate("StringChangeAccount", changeAccountLabel, Label.TextProperty));
            formGrid.Children.Add(changeAccountLabel);

            var fieldsFrame = new Frame { BorderColor = Color.Gray };
            Grid.SetRow(fieldsFrame, 1);

            var fieldsGrid = new Grid { RowSpacing = 10d, Padding = new Thickness(0d) };
            fieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            fieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            fieldsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            fieldsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            fieldsGrid.Children.Add(CreatePasswordField(0, "FieldCurrentPassword", "CurrentPasswordValue"));
            fieldsGrid.Children.Add(CreatePasswordField(1, "FieldNewPassword", "NewPasswordValue"));
            fieldsGrid.Children.Add(CreatePasswordField(2, "FieldNewConfirmPassword", "NewConfirmValue"));

            fieldsFrame.Content = fieldsGrid;
            formGrid.Children.Add(fieldsFrame);
            scrollView.Content = formGrid;
            mainGrid.Children.Add(scrollView);

            // Message and action
            var actionGrid = new Grid {
                RowSpacing = 10d,
                ColumnSpacing = 0d,
                BackgroundColor = Color.White,
                Padding = new Thickness(5d, 15d, 25d, 15d)
            };
            Grid.SetRow(actionGrid, 2);
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var messageLabel = new Label {
                FontSize = 12d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumnSpan(messageLabel, 2);
            Grid.SetRow(messageLabel, 0);
            messageLabel.SetBinding(Label.TextProperty, "MessageChangePassword");
            messageLabel.SetDynamicResource(Label.TextColorProperty, "ServiceOrderInfoTitleColor");
            actionGrid.Children.Add(messageLabel);

            var changePasswordButton = new global::UXDivers.Artina.Shared.Button();
            Grid.SetColumn(changePasswordButton, 1);
            changePasswordButton.SetValue(View.MarginProperty, new Thickness(0d));
            Grid.SetRow(changePasswordButton, 2);
            changePasswordButton.SetValue(Xamarin.Forms.Button.CornerRadiusProperty, 16);
            changePasswordButton.SetValue(VisualElement.HeightRequestProperty, 35d);
            changePasswordButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "NavigateToAddressButtonColor");
            changePasswordButton.SetValue(Xamarin.Forms.Button.FontSizeProperty, 13d);
            changePasswordButton.SetValue(Xamarin.Forms.Button.FontAttributesProperty, FontAttributes.Bold);
            changePasswordButton.SetValue(VisualElement.StyleProperty, (Style)StaticResource("PrimaryActionButtonStyle"));
            changePasswordButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
            changePasswordButton.SetBinding(Xamarin.Forms.Button.TextProperty, Translate("ButtonPassword", changePasswordButton, Xamarin.Forms.Button.TextProperty));
            changePasswordButton.SetValue(VisualElement.WidthRequestProperty, 200d);
            changePasswordButton.SetBinding(Xamarin.Forms.Button.CommandProperty, "ChangePasswordCommand");
            actionGrid.Children.Add(changePasswordButton);

            mainGrid.Children.Add(actionGrid);
            rootGrid.Children.Add(mainGrid);

            // Side menu swipe area
            var swipeGrid = new Grid {
                WidthRequest = 15d,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(swipeGrid, 1);
            swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var swipeArea = new BoxView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            var swipeRight = new SwipeGestureRecognizer { Direction = SwipeDirection.Right, Threshold = 5u };
            swipeRight.SetBinding(SwipeGestureRecognizer.CommandProperty, "ShowSideMenuCommand");
            swipeArea.GestureRecognizers.Add(swipeRight);
            var swipeLeft = new SwipeGestureRecognizer { Direction = SwipeDirection.Left, Threshold = 5u };
            swipeLeft.SetBinding(SwipeGestureRecognizer.CommandProperty, "HideSideMenuCommand");
            swipeArea.GestureRecognizers.Add(swipeLeft);
            swipeGrid.Children.Add(swipeArea);
            rootGrid.Children.Add(swipeGrid);

            Content = rootGrid;
        }

        private FFImageLoading.Forms.CachedImage CreateNavigationIcon(string sourceKey, Thickness margin, int column, double size, string commandPath) {
            var icon = new FFImageLoading.Forms.CachedImage {
                Margin = margin,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = size,
                HeightRequest = size,
                FadeAnimationEnabled = false,
                Opacity = 1d,
                Source = (ImageSource)StaticResource(sourceKey),
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(icon, column);
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            icon.GestureRecognizers.Add(tap);
            return icon;
        }

        private Grid CreatePasswordField(int row, string captionKey, string valuePath) {
            var fieldGrid = new Grid {
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(fieldGrid, row);
            fieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            fieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            fieldGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            fieldGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var caption = new Label {
                FontSize = 12d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(caption, 0);
            caption.SetBinding(Label.TextProperty, Translate(captionKey, caption, Label.TextProperty));
            caption.SetDynamicResource(Label.TextColorProperty, "ServiceOrderInfoTitleColor");
            fieldGrid.Children.Add(caption);

            var entry = new Entry {
                IsPassword = true,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(entry, 1);
            entry.SetBinding(Entry.TextProperty, valuePath);
            entry.SetDynamicResource(Entry.TextColorProperty, "ServiceOrderInfoValueColor");
            fieldGrid.Children.Add(entry);

            var separator = new BoxView {
                HeightRequest = 1d,
                Opacity = 0.6d,
                Color = new Color(0.6078431606292725, 0.6078431606292725, 0.6078431606292725, 1d)
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumn(separator, 0);
            Grid.SetColumnSpan(separator, 2);
            fieldGrid.Children.Add(separator);

            return fieldGrid;
        }

        private Binding Translate(string key, BindableObject target, BindableProperty property) {
            var serviceProvider = new XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { target, this }, property, null));
            var translation = new global::UXDivers.Artina.Shared.TranslateExtension { Key = key };
            return ((IMarkupExtension<Binding>)translation).ProvideValue(serviceProvider);
        }

        private static object StaticResource(string key) {
            return Application.Current.Resources[key];
        }
    }
}
#pragma warning restore
