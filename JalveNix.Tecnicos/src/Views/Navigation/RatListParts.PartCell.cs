/*
 * Builds the visual row for one part in the list: a check box bound to the item's Selected flag, a
 * monospaced label showing CodeWithName, and a wrapping strip of info tags drawn from PartsInfo
 * with the template from CreateInfoTagTemplate. All values come by binding from the row's item,
 * and check changes go to CheckBox_CheckedChanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
	public partial class RatListParts : ContentPage
	{
		private ViewCell CreatePartCell()
		{
			var grid = new Grid();
			// Two columns: a fixed 40-unit slot for the box, then the label column sized to its
			// content.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			// Rows are a 6-unit top spacer, the label row, the tag row and a 3-unit bottom spacer.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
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
			// The box keeps to the 40-unit first column, as the select-all box above the list
			// does, and leaves the label column to the label.
			Grid.SetColumnSpan(checkBox, 1);
			// Binding AutomationId to PartId gives each box an identifier tied to its part.
			checkBox.SetBinding(AutomationIdProperty, "PartId");
			checkBox.SetBinding(CheckBox.IsCheckedProperty, "Selected");
			// The handler hears every IsChecked change, including ones the Selected binding pushes
			// in, not only taps.
			checkBox.CheckedChanged += CheckBox_CheckedChanged;
			checkBox.SetDynamicResource(CheckBox.ColorProperty, "RatActionButtonColor");
			grid.Children.Add(checkBox);

			var label = new Label
			{
				Margin = new Thickness(15, 0, 0, 0),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = 14,
				TextColor = Color.Black
			};
			Grid.SetColumn(label, 1);
			Grid.SetRow(label, 1);
			label.SetBinding(Label.TextProperty, "CodeWithName");
			// The page's own resources are checked first, then the application-wide dictionary.
			label.FontFamily = (string)(Resources.TryGetValue("RobotoMonoRegular", out var fontFamily)
				? fontFamily
				: Application.Current.Resources["RobotoMonoRegular"]);
			grid.Children.Add(label);

			var partsInfo = new FlexLayout
			{
				Wrap = FlexWrap.Wrap,
				Direction = FlexDirection.Column,
				Margin = new Thickness(17, 0, 0, 0),
				JustifyContent = FlexJustify.Center,
				AlignItems = FlexAlignItems.Center,
				AlignContent = FlexAlignContent.Start
			};
			Grid.SetRow(partsInfo, 2);
			Grid.SetColumn(partsInfo, 1);
			Grid.SetColumnSpan(partsInfo, 3);
			partsInfo.SetBinding(BindableLayout.ItemsSourceProperty, "PartsInfo");
			BindableLayout.SetItemTemplate(partsInfo, CreateInfoTagTemplate());
			grid.Children.Add(partsInfo);

			return new ViewCell { View = grid };
		}
	}
}
