/*
 * Builds the row template for a list of coverage items: each row is a view cell whose check box is
 * bound to the item's Selected and whose label shows its Name. Every check change goes to
 * Coverage_CheckedChanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalveNix.Tecnicos.ViewModels;
using JalveNix.Tecnicos.Models;

namespace JalveNix.Tecnicos.Views.Navigation {
	public partial class RatFilterParts : ContentPage {
		/// <summary>
		/// Each row the template creates gets its own new grid, check box and label, so no controls
		/// are shared between rows.
		/// </summary>
		DataTemplate CreateCoverageTemplate() {
			return new DataTemplate(() => {
				var grid = new Grid();
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				// The fixed 6 and 3 rows act as top and bottom spacers around the auto-sized
				// content row.
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });

				var check = new CheckBox {
					Margin = new Thickness(10, 0, 0, 0),
					HeightRequest = 16,
					WidthRequest = 16
				};
				Grid.SetColumn(check, 0);
				Grid.SetRow(check, 1);
				// Even though it spans both columns, the check box ends near 26 (10 margin plus 16
				// wide), before the label, which starts at 40 plus a 15 margin.
				Grid.SetColumnSpan(check, 2);
				// The check box's automation id takes the item's Name, the same text the label
				// shows.
				check.SetBinding(Element.AutomationIdProperty, "Name");
				check.SetBinding(CheckBox.IsCheckedProperty, "Selected");
				check.SetDynamicResource(CheckBox.ColorProperty, "RatActionButtonColor");
				// The handler is attached to each created cell, so one handler receives changes
				// from every row.
				check.CheckedChanged += Coverage_CheckedChanged;
				grid.Children.Add(check);

				var label = new Label {
					Margin = new Thickness(15, 0, 0, 0),
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					FontSize = 14,
					TextColor = Color.Black
				};
				Grid.SetColumn(label, 1);
				Grid.SetRow(label, 1);
				label.SetBinding(Label.TextProperty, "Name");
				label.FontFamily = (string)FindStaticResource("RobotoMonoRegular");
				grid.Children.Add(label);

				return new ViewCell { View = grid };
			});
		}
	}
}
