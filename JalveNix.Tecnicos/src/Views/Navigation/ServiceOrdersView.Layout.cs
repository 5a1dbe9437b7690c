/*
 * Builds the service order list page in code: a side menu column whose width the view model binds,
 * and a body with a navigation bar, three filter tabs, a search box and a refreshable list. Texts,
 * commands, the search text and the loading flag bind by path to the page's BindingContext.
 * Loading drives both the spinner and the pull-to-refresh state. Rows come from
 * LoadServiceOrderTemplate, and tapping one calls ServiceOrderSelected. The static helpers return
 * elements with their grid row and column already set.
 */
using JalveNix.Tecnicos.Views.Templates;
using FFImageLoading.Forms;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    [XamlFilePath("Views\\Navigation\\ServiceOrdersView.xaml")]
    public partial class ServiceOrdersView : ContentPage
    {
        private static object StaticResource(string key)
        {
            // This is a one-time lookup, so later resource changes do not update the value, unlike
            // SetDynamicResource. A missing key throws KeyNotFoundException.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Runs whenever the list needs a new cell, so every cell gets its own
        /// ServiceOrderItemTemplate.
        /// </summary>
        private static object LoadServiceOrderTemplate()
        {
            return new ViewCell { View = new ServiceOrderItemTemplate() };
        }

        private static BindingBase Translate(string key)
        {
            // The result is a binding, so callers attach it with SetBinding rather than assigning
            // it as a plain value.
            return ((IMarkupExtension<Binding>)new TranslateExtension { Key = key }).ProvideValue(null);
        }

        /// <summary>
        /// Used for every tap in the navigation bar and the tabs.
        /// </summary>
        private static TapGestureRecognizer CommandTap(string commandPath, bool singleTap)
        {
            var tap = new TapGestureRecognizer();
            // The command path resolves against the BindingContext that the element inherits from
            // the page.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // With false, the recognizer keeps its default tap count; the home and notification
            // icons use this.
            if (singleTap)
            {
                tap.NumberOfTapsRequired = 1;
            }
            return tap;
        }

        /// <summary>
        /// The side menu sits in column 0, whose width is bound to the view model. The page body
        /// and the swipe strip share column 1, so the strip overlays the body's left edge.
        /// </summary>
        private void InitializeComponent()
        {
            SetDynamicResource(BackgroundColorProperty, "AccentColor");

            var rootGrid = new Grid { TranslationX = -3d };
            var sideMenuColumn = new ColumnDefinition();
            sideMenuColumn.SetBinding(ColumnDefinition.WidthProperty, "SideMenuColumnWidth");
            rootGrid.ColumnDefinitions.Add(sideMenuColumn);
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            rootGrid.Children.Add(new SideMenuTemplate());

            var mainGrid = new Grid
            {
                RowSpacing = 0d,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(mainGrid, 1);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Navigation bar
            var navBar = new Grid { HeightRequest = 64d };
            Grid.SetRow(navBar, 0);
            navBar.SetDynamicResource(BackgroundColorProperty, "DarkAccentColor");
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var homeIcon = new CachedImage
            {
                Margin = new Thickness(5, 0, 0, 12),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 22d,
                HeightRequest = 22d,
                FadeAnimationEnabled = false,
                Opacity = 1d,
                Source = (ImageSource)StaticResource("HomeIcon"),
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(homeIcon, 0);
            homeIcon.GestureRecognizers.Add(CommandTap("NavigateToHomeCommand", false));
            navBar.Children.Add(homeIcon);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(20, 0, 0, 10),
                FontSize = 20d,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, Translate("StringServiceOrders"));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "BaseTextColor");
            navBar.Children.Add(titleLabel);

            var notificationIcon = new CachedImage
            {
                Margin = new Thickness(0, 0, 0, 12),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 20d,
                HeightRequest = 20d,
                FadeAnimationEnabled = false,
                Opacity = 1d,
                Source = (ImageSource)StaticResource("NotificationIconNavBar"),
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(notificationIcon, 2);
            notificationIcon.GestureRecognizers.Add(CommandTap("NavigateToNotificationsCommand", false));
            navBar.Children.Add(notificationIcon);

            var settingsIcon = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 12),
                VerticalOptions = LayoutOptions.End,
                Text = "\uE8B8",
                FontSize = 22d
            };
            Grid.SetColumn(settingsIcon, 3);
            settingsIcon.SetDynamicResource(Label.TextColorProperty, "CustomNavBarTextColor");
            settingsIcon.Style = (Style)StaticResource("FontIcon");
            settingsIcon.GestureRecognizers.Add(CommandTap("NavigateToSettingsCommand", true));
            navBar.Children.Add(settingsIcon);

            mainGrid.Children.Add(navBar);

            // Filter tabs
            var tabsGrid = new Grid { ColumnSpacing = 0d };
            Grid.SetRow(tabsGrid, 1);
            tabsGrid.SetDynamicResource(BackgroundColorProperty, "DarkAccentColor");
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var allTab = CreateTabGrid(0);
            var allLabel = CreateTabLabel("Todas", "GetAllServiceOrderCommand");
            allLabel.HorizontalOptions = LayoutOptions.Center;
            Grid.SetRow(allLabel, 0);
            allTab.Children.Add(allLabel);
            allTab.Children.Add(CreateIndicationBar("IndicationBarTap1"));
            tabsGrid.Children.Add(allTab);

            var pendingTab = CreateTabGrid(1);
            pendingTab.Children.Add(CreateIconTabContent("RoundPendingOrderIcon", "Pendentes", "GetPendingServiceOrderCommand"));
            pendingTab.Children.Add(CreateIndicationBar("IndicationBarTap2"));
            tabsGrid.Children.Add(pendingTab);

            var inProgressTab = CreateTabGrid(2);
            inProgressTab.Children.Add(CreateIconTabContent("RoundInProgressOrderIcon", "Em Andamento", "GetProgressServiceOrderCommand"));
            inProgressTab.Children.Add(CreateIndicationBar("IndicationBarTap3"));
            tabsGrid.Children.Add(inProgressTab);

            mainGrid.Children.Add(tabsGrid);

            // Search
            var searchGrid = new Grid { ColumnSpacing = 0d };
            Grid.SetRow(searchGrid, 2);
            searchGrid.SetDynamicResource(BackgroundColorProperty, "GraySearchColor");
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var searchIcon = new CircleImage
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 15d,
                WidthRequest = 15d,
                Source = (ImageSource)StaticResource("SearchIcon"),
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                Style = (Style)StaticResource("Avatar"),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(searchIcon, 0);
            Grid.SetRow(searchIcon, 0);
            searchGrid.Children.Add(searchIcon);

            var searchEntry = new Entry
            {
                WidthRequest = 200d,
                FontSize = 14d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(searchEntry, 1);
            Grid.SetRow(searchEntry, 0);
            searchEntry.SetDynamicResource(Entry.PlaceholderColorProperty, "PlaceholderColorBlackEntry");
            searchEntry.SetBinding(Entry.PlaceholderProperty, Translate("SearchTextPlaceHolder"));
            searchEntry.SetDynamicResource(Entry.TextColorProperty, "ServiceOrderInfoValueColor");
            searchEntry.SetBinding(Entry.TextProperty, "SearchText");
            searchGrid.Children.Add(searchEntry);

            mainGrid.Children.Add(searchGrid);

            // Service order list
            var listContainer = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(listContainer, 3);
            AbsoluteLayout.SetLayoutBounds(listContainer, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listContainer, AbsoluteLayoutFlags.All);

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Loading");
            loadingIndicator.SetBinding(IsVisibleProperty, "Loading");
            listContainer.Children.Add(loadingIndicator);

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "Loading");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

            var serviceOrdersList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                RowHeight = 85,
                SeparatorColor = Color.FromHex("#DFDFDF"),
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(LoadServiceOrderTemplate)
            };
            serviceOrdersList.ItemTapped += ServiceOrderSelected;
            serviceOrdersList.SetBinding(ListView.ItemsSourceProperty, "ServiceOrders");

            refreshView.Content = serviceOrdersList;
            listContainer.Children.Add(refreshView);

            mainGrid.Children.Add(listContainer);

            rootGrid.Children.Add(mainGrid);

            // Side menu swipe area
            var swipeGrid = new Grid
            {
                WidthRequest = 15d,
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

            var showMenuSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right, Threshold = 5 };
            showMenuSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "ShowSideMenuCommand");
            swipeArea.GestureRecognizers.Add(showMenuSwipe);

            var hideMenuSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left, Threshold = 5 };
            hideMenuSwipe.SetBinding(SwipeGestureRecognizer.CommandProperty, "HideSideMenuCommand");
            swipeArea.GestureRecognizers.Add(hideMenuSwipe);

            swipeGrid.Children.Add(swipeArea);
            rootGrid.Children.Add(swipeGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// The column must be 0 to 2, one of the tabs grid's three star columns.
        /// </summary>
        private static Grid CreateTabGrid(int column)
        {
            var tab = new Grid();
            Grid.SetRow(tab, 0);
            Grid.SetColumn(tab, column);
            tab.SetDynamicResource(BackgroundColorProperty, "DarkAccentColor");
            // Row 0 holds the tab's label or icon. The 3-unit row below it holds the indication
            // bar.
            tab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tab.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });
            return tab;
        }

        /// <summary>
        /// The text is shown as given and not translated, unlike the title, which is bound through
        /// Translate.
        /// </summary>
        private static Label CreateTabLabel(string text, string commandPath)
        {
            var label = new Label
            {
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Text = text,
                FontSize = 13d
            };
            // Uses the same colour resource as the settings icon, so tab text and that icon change
            // colour together.
            label.SetDynamicResource(Label.TextColorProperty, "CustomNavBarTextColor");
            label.GestureRecognizers.Add(CommandTap(commandPath, true));
            return label;
        }

        /// <summary>
        /// An auto column holds the icon and a star column the label. The whole grid is centred in
        /// the tab, in row 0 above the indication bar.
        /// </summary>
        private static Grid CreateIconTabContent(string iconKey, string text, string commandPath)
        {
            var content = new Grid
            {
                ColumnSpacing = 5d,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(content, 0);
            content.SetDynamicResource(BackgroundColorProperty, "DarkAccentColor");
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var icon = new CircleImage
            {
                HeightRequest = 15d,
                WidthRequest = 15d,
                Source = (ImageSource)StaticResource(iconKey),
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                Style = (Style)StaticResource("Avatar"),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(icon, 0);
            content.Children.Add(icon);

            // Only the label gets the tap recognizer, so tapping the icon does not run the
            // command.
            var label = CreateTabLabel(text, commandPath);
            // Start alignment keeps the label next to the icon rather than centred in its column.
            label.HorizontalOptions = LayoutOptions.Start;
            Grid.SetColumn(label, 1);
            content.Children.Add(label);

            return content;
        }

        private static BoxView CreateIndicationBar(string colorPath)
        {
            var bar = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Row 1 is the 3-unit row set up by CreateTabGrid.
            Grid.SetRow(bar, 1);
            // The colour is bound for each tab, so the view model decides which tab appears
            // active.
            bar.SetBinding(BackgroundColorProperty, colorPath);
            return bar;
        }
    }
}
