/*
 * Builds the row template for a selectable equipment list. Each row is a ViewCell whose grid holds
 * a checkbox bound to the item's Selected and EquipmentId, and a label bound to CodeWithName.
 * Checkbox changes go to Equipment_CheckedChanged. The label's font key is looked up in the page's
 * resources first, then in the application's.
 */
using Xamarin.Forms;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class RatFilterParts : ContentPage
    {
        private DataTemplate CreateEquipmentTemplate()
        {
            // The factory runs for each created cell, so every row gets its own controls and
            // handler subscription.
            return new DataTemplate(() =>
            {
                // The 6- and 3-unit rows pad above and below; controls sit only in the Auto middle
                // row.
                Grid grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(40) },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(6) },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = new GridLength(3) }
                    }
                };

                CheckBox chk = new CheckBox
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    HeightRequest = 16,
                    WidthRequest = 16
                };
                Grid.SetColumn(chk, 0);
                Grid.SetRow(chk, 1);
                // The span lets the checkbox cell cover the label column too; its margin and
                // 16-unit size keep the box at the left.
                Grid.SetColumnSpan(chk, 2);
                chk.SetBinding(Element.AutomationIdProperty, "EquipmentId");
                chk.SetBinding(CheckBox.IsCheckedProperty, "Selected");
                chk.SetDynamicResource(CheckBox.ColorProperty, "RatActionButtonColor");
                // The handler fires on taps and also when the bound Selected value changes
                // IsChecked.
                chk.CheckedChanged += Equipment_CheckedChanged;
                grid.Children.Add(chk);

                Label label = new Label
                {
                    Margin = new Thickness(15, 0, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 14,
                    TextColor = Color.Black,
                    FontFamily = FindStaticResource("RobotoMonoRegular") as string
                };
                Grid.SetColumn(label, 1);
                Grid.SetRow(label, 1);
                label.SetBinding(Label.TextProperty, "CodeWithName");
                grid.Children.Add(label);

                return new ViewCell { View = grid };
            });
        }

        private object FindStaticResource(string key)
        {
            // A page-level entry takes precedence over an application-level one with the same key.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
