/*
 * Builds the parts filter page in code: a header with a back arrow and title, three tabs, three
 * lists, and a bar with clear and filter actions. The view model sizes the list rows so that only
 * one list shows. Texts come from translation keys through Translate, and every list, command and
 * colour binds by path to the page's BindingContext. The helpers return elements with their grid
 * row or column already set, so InitializeComponent only has to add them.
 */
using System.Linq;
using JalveNix.Tecnicos.Converters;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class RatFilterParts : ContentPage
    {
        /// <summary>
        /// Holds this page and is set in InitializeComponent before the item templates, which
        /// receive the page through their root field.
        /// </summary>
        private RatFilterParts RatListPart;

        /// <summary>
        /// Root rows, in order: header (auto), tabs (36), three list rows sized by IndicationBarOn1
        /// to IndicationBarOn3, then actions (auto). List rows 2 to 4 and actions row 5 depend on
        /// this order. Resources read through Application.Current.Resources, such as the back arrow
        /// image, are looked up once and throw if the key is missing.
        /// </summary>
        private void InitializeComponent()
        {
            RatListPart = this;

            var rowNullToVisibilityConverter = new RowNullToVisibilityConverter();
            Resources = new ResourceDictionary();
            Resources.Add("RowNullToVisibilityConverter", rowNullToVisibilityConverter);

            SetDynamicResource(BackgroundColorProperty, "AccentColor");

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });
            rootGrid.RowDefinitions.Add(CreateIndicationRow("IndicationBarOn1", rowNullToVisibilityConverter));
            rootGrid.RowDefinitions.Add(CreateIndicationRow("IndicationBarOn2", rowNullToVisibilityConverter));
            rootGrid.RowDefinitions.Add(CreateIndicationRow("IndicationBarOn3", rowNullToVisibilityConverter));
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header with back arrow and title
            var headerGrid = new Grid { HeightRequest = 64 };
            headerGrid.SetDynamicResource(BackgroundColorProperty, "DarkAccentColor");
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var backImage = new CachedImage
            {
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(0, 0, 0, 12),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                CacheType = CacheType.All,
                FadeAnimationEnabled = false,
                Opacity = 1,
                Source = (ImageSource)Application.Current.Resources["BackArrowWhite"],
                Aspect = Aspect.AspectFit
            };
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateBackCommand"));
            backImage.GestureRecognizers.Add(backTap);
            Grid.SetColumn(backImage, 0);
            headerGrid.Children.Add(backImage);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(5, 0, 0, 10),
                FontSize = 20,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, Translate("TextFilter"));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "BaseTextColor");
            Grid.SetColumn(titleLabel, 1);
            headerGrid.Children.Add(titleLabel);

            Grid.SetRow(headerGrid, 0);
            rootGrid.Children.Add(headerGrid);

            // Tabs
            var tabsGrid = new Grid { ColumnSpacing = 0 };
            tabsGrid.SetDynamicResource(BackgroundColorProperty, "DarkAccentColor");
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabsGrid.Children.Add(CreateTab(0, "StringPickACategory", "FilterListCategoriesCommand", "IndicationBarTap1"));
            tabsGrid.Children.Add(CreateTab(1, "StringPickAnEquipment", "FilterListEquipmentsCommand", "IndicationBarTap2"));
            tabsGrid.Children.Add(CreateTab(2, "TextCoverage", "FilterListCoveragesCommand", "IndicationBarTap3"));
            Grid.SetRow(tabsGrid, 1);
            rootGrid.Children.Add(tabsGrid);

            // Lists
            rootGrid.Children.Add(CreateList(2, "ListCategories", CreateCategoryItemTemplate()));
            rootGrid.Children.Add(CreateList(3, "ListEquipments", CreateEquipmentTemplate()));
            rootGrid.Children.Add(CreateList(4, "ListCoverages", CreateCoverageTemplate()));

            // Actions
            var actionsGrid = new Grid
            {
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 64
            };
            actionsGrid.SetDynamicResource(BackgroundColorProperty, "RatBackgroundButtonActions");
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.Children.Add(CreateActionLabel(0, "TextClear", TextAlignment.Center, "ActionClearAndRedirectPageFilterCommand"));
            actionsGrid.Children.Add(CreateActionLabel(1, "TextFilter", TextAlignment.End, "ActionFilterCommand"));
            Grid.SetRow(actionsGrid, 5);
            rootGrid.Children.Add(actionsGrid);

            Content = rootGrid;
        }

        /// <summary>
        /// Each call makes a new TranslateExtension, so every label gets its own binding.
        /// </summary>
        private static BindingBase Translate(string key)
        {
            var extension = new UXDivers.Artina.Shared.TranslateExtension { Key = key };
            // ProvideValue receives a null service provider, so this works only while the
            // extension's ProvideValue does not read it.
            return ((IMarkupExtension<Binding>)extension).ProvideValue(null);
        }

        private static RowDefinition CreateIndicationRow(string path, IValueConverter converter)
        {
            var row = new RowDefinition();
            // The row height comes from the bound value through RowNullToVisibilityConverter, so
            // each list row in rootGrid is sized by its IndicationBarOn flag in the view model,
            // which is how only the selected tab's list takes up space.
            row.SetBinding(RowDefinition.HeightProperty, new Binding(path, converter: converter));
            // The row is returned unattached, and its index comes from the order in which
            // InitializeComponent adds it.
            return row;
        }

        /// <summary>
        /// The column must be 0 to 2 to match the three star columns of the tabs grid; the command
        /// and indication paths are resolved against the page's BindingContext.
        /// </summary>
        private static Grid CreateTab(int column, string textKey, string commandPath, string indicationPath)
        {
            var tabGrid = new Grid();
            tabGrid.SetDynamicResource(BackgroundColorProperty, "DarkAccentColor");
            tabGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The star row holds the label, and the 3-unit row below it holds the underline.
            tabGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13
            };
            label.SetBinding(Label.TextProperty, Translate(textKey));
            label.SetDynamicResource(Label.TextColorProperty, "CustomNavBarTextColor");
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The tap sits only on the label, so taps on the underline run no command.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
            label.GestureRecognizers.Add(tap);
            Grid.SetRow(label, 0);
            tabGrid.Children.Add(label);

            var indicator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The underline color is bound to IndicationBarTap1 to IndicationBarTap3 in the view
            // model, so which tab looks selected depends on those values and not on this page.
            indicator.SetBinding(BackgroundColorProperty, new Binding(indicationPath));
            Grid.SetRow(indicator, 1);
            tabGrid.Children.Add(indicator);

            // Row 0 is the tabs grid's only row, since that grid defines no rows.
            Grid.SetRow(tabGrid, 0);
            Grid.SetColumn(tabGrid, column);
            return tabGrid;
        }

        /// <summary>
        /// The row must be 2 to 4, one of the three rows whose height is bound through
        /// CreateIndicationRow.
        /// </summary>
        private static StackLayout CreateList(int row, string itemsPath, DataTemplate itemTemplate)
        {
            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.White,
                Padding = new Thickness(0)
            };

            // RecycleElement reuses cells while scrolling, so the item templates must bind all
            // their state rather than setting it once when a cell is created.
            var listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                RowHeight = 45,
                HasUnevenRows = true,
                ItemTemplate = itemTemplate
            };
            // itemsPath names the view model's collection, such as ListCategories for row 2.
            listView.SetBinding(ListView.ItemsSourceProperty, new Binding(itemsPath));
            // This is a dynamic resource, so the separator follows later changes to
            // ServiceOrderInfoTitleColor.
            listView.SetDynamicResource(ListView.SeparatorColorProperty, "ServiceOrderInfoTitleColor");
            layout.Children.Add(listView);

            Grid.SetRow(layout, row);
            return layout;
        }

        /// <summary>
        /// The column must be 0 or 1, one of the actions grid's two star columns, and row 0 is that
        /// grid's only row. The command paths resolve against the page's BindingContext, like the
        /// tab commands.
        /// </summary>
        private static Label CreateActionLabel(int column, string textKey, TextAlignment horizontalTextAlignment, string commandPath)
        {
            var label = new Label
            {
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalTextAlignment = horizontalTextAlignment,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Color.White,
                FontFamily = (string)Application.Current.Resources["RobotoMonoBold"]
            };
            label.SetBinding(Label.TextProperty, Translate(textKey));
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
            label.GestureRecognizers.Add(tap);
            Grid.SetColumn(label, column);
            Grid.SetRow(label, 0);
            return label;
        }
    }
}
