/*
 * Builds the list cell used for filter categories: a checkbox tied to each item's Selected flag
 * beside a label showing its Title, inside a grid with thin padding rows. Toggling a checkbox
 * reports to Category_CheckedChanged on the page. The label's font comes from FindResource, which
 * searches page resources before application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using FFImageLoading.Cache;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class RatFilterParts : ContentPage
    {
        private DataTemplate CreateCategoryItemTemplate()
        {
            // The factory runs once per realized cell, so each cell gets its own grid, controls
            // and event subscription.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // The fixed 6 and 3 unit rows pad the cell above and below, and row 1 holds both
                // controls.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });

                var checkBox = new CheckBox
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    HeightRequest = 16,
                    WidthRequest = 16
                };
                Grid.SetColumn(checkBox, 0);
                Grid.SetRow(checkBox, 1);
                // Spanning both columns lets the checkbox's cell extend under the label column.
                Grid.SetColumnSpan(checkBox, 2);
                checkBox.SetBinding(Element.AutomationIdProperty, "Title");
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "Selected");
                checkBox.SetDynamicResource(CheckBox.ColorProperty, "RatActionButtonColor");
                // The handler also fires when the binding pushes a changed Selected value into
                // IsChecked, not only on taps.
                checkBox.CheckedChanged += Category_CheckedChanged;
                grid.Children.Add(checkBox);

                var label = new Label
                {
                    Margin = new Thickness(15, 0, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 14,
                    TextColor = Color.Black,
                    FontFamily = FindResource("RobotoMonoRegular") as string
                };
                Grid.SetColumn(label, 1);
                Grid.SetRow(label, 1);
                label.SetBinding(Label.TextProperty, "Title");
                grid.Children.Add(label);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// A page entry shadows an application entry with the same key, and the result is null when
        /// neither has it.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
