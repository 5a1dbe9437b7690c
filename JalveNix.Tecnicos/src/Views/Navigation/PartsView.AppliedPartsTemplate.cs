/*
 * Builds in code a Xamarin.Forms Grid for a parts section of the page: header rows, two bound
 * ListViews for applied and additional parts, a tappable label that runs a navigation command, and
 * an observation editor. LoadDataTemplate sets up fourteen rows and two columns, then puts each
 * child in its row by index. BoundRow, Separator and HeaderLabel hold the repeated setup. Styles
 * and converters are looked up on the owning PartsView first and then on the application, so root
 * must be assigned before LoadDataTemplate is called.
 */
using System;
using JalveNix.Tecnicos.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class PartsView : ContentPage
    {
        private sealed partial class AppliedPartsTemplate
        {
            /// <summary>
            /// Owning page. It supplies page-level resources and the ItemTapped handler. If it is
            /// null, FindResource and the handler wiring throw.
            /// </summary>
            internal PartsView root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent
                };

                // Rows 0 to 2 hold the top separator, the first header pair and the second
                // separator, each sized to its content.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Row 3 holds appliedPartsList, so the list is as tall as the converter makes
                // HeightAppliedParts. Row indices in later Grid.SetRow calls depend on this order,
                // and inserting a row shifts all of them.
                grid.RowDefinitions.Add(BoundRow("HeightAppliedParts", "RowHeightCountRowsConverter"));
                // Row 4 is fixed at zero height, so the separator placed in it takes no space.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
                // Rows 5 and 6 hold the second header pair and its separator. Their heights come
                // from HasAppliedParts through the converter, which decides whether they show.
                grid.RowDefinitions.Add(BoundRow("HasAppliedParts", "RowNullToVisibilityConverter"));
                grid.RowDefinitions.Add(BoundRow("HasAppliedParts", "RowNullToVisibilityConverter"));
                // Row 7 holds additionalPartsList, sized from HeightAppliedAdditionalParts.
                grid.RowDefinitions.Add(BoundRow("HeightAppliedAdditionalParts", "RowHeightCountRowsConverter"));
                // Row 8 is zero high like row 4, so its separator is collapsed too.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
                // Rows 9 to 11 hold the add-parts label, a separator and the observation label.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Row 12 holds the editor. Its height is bound to the same property as the
                // editor's text, so the converter can size the row from what is typed.
                grid.RowDefinitions.Add(BoundRow("RegisterObsPartsAdd", "RowHeightEditorConverter"));
                // Row 13 holds the closing form separator.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Column 0 sizes to its content and column 1 takes the rest. Only the header
                // labels use a single column, and every other child spans both.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                grid.Children.Add(Separator(0, new Thickness(0, 10), "BoxViewSeparatorGray"));
                grid.Children.Add(HeaderLabel(1, 0, "TextPartsForApplication", LayoutOptions.Start));
                grid.Children.Add(HeaderLabel(1, 1, "TextApplied", LayoutOptions.End));
                grid.Children.Add(Separator(2, new Thickness(0, 10, 0, 0), "BoxViewSeparatorGray"));

                var appliedPartsList = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    Margin = new Thickness(0),
                    SeparatorVisibility = SeparatorVisibility.Default,
                    RowHeight = 25,
                    SeparatorColor = Color.FromHex("#DFDFDF"),
                    HasUnevenRows = true,
                    ItemTemplate = CreatePointsApplyTemplate()
                };
                Grid.SetColumnSpan(appliedPartsList, 2);
                Grid.SetRow(appliedPartsList, 3);
                // Items come from AppliedParts on the binding context. Unlike the additional list,
                // taps here have no handler.
                appliedPartsList.SetBinding(ListView.ItemsSourceProperty, "AppliedParts");
                grid.Children.Add(appliedPartsList);

                grid.Children.Add(Separator(4, new Thickness(0, 10), "BoxViewSeparatorGray"));
                grid.Children.Add(HeaderLabel(5, 0, "TextPartsForApplication", LayoutOptions.Start));
                grid.Children.Add(HeaderLabel(5, 1, "TextApplied", LayoutOptions.End));
                grid.Children.Add(Separator(6, new Thickness(0, 10, 0, 0), "BoxViewSeparatorGray"));

                var additionalPartsList = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    SeparatorVisibility = SeparatorVisibility.Default,
                    RowHeight = 35,
                    SeparatorColor = Color.FromHex("#DFDFDF"),
                    HasUnevenRows = true,
                    ItemTemplate = CreatePointsInfoTemplate()
                };
                Grid.SetColumnSpan(additionalPartsList, 2);
                Grid.SetRow(additionalPartsList, 7);
                additionalPartsList.SetBinding(ListView.ItemsSourceProperty, "AppliedAdditionalParts");
                // The handler is attached directly to the page method, not through a command
                // binding.
                additionalPartsList.ItemTapped += root.PointSettingsTapped;
                grid.Children.Add(additionalPartsList);

                grid.Children.Add(Separator(8, new Thickness(0, 10), "BoxViewSeparatorGray"));

                var addPartsLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    FontFamily = (string)FindResource("RobotoMonoBold"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextTransform = TextTransform.Uppercase
                };
                Grid.SetRow(addPartsLabel, 9);
                Grid.SetColumn(addPartsLabel, 0);
                Grid.SetColumnSpan(addPartsLabel, 2);
                addPartsLabel.SetBinding(Label.TextProperty, Translate("TxtAddAppliedParts"));
                addPartsLabel.SetDynamicResource(Label.TextColorProperty, "NavigateToAddressButtonColor");
                // The string "3" is passed as the parameter each time NavigateListPartCommand runs
                // on a tap.
                var addPartsTap = new TapGestureRecognizer { CommandParameter = "3" };
                addPartsTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateListPartCommand");
                addPartsLabel.GestureRecognizers.Add(addPartsTap);
                grid.Children.Add(addPartsLabel);

                grid.Children.Add(Separator(10, new Thickness(0, 10, 0, 0), "BoxViewSeparatorGray"));

                var observationLabel = new Label
                {
                    Style = (Style)FindResource("RatLabelBasicGray")
                };
                Grid.SetRow(observationLabel, 11);
                Grid.SetColumn(observationLabel, 0);
                Grid.SetColumnSpan(observationLabel, 2);
                observationLabel.SetBinding(Label.TextProperty, Translate("TxtObservationAppliedParts"));
                grid.Children.Add(observationLabel);

                var observationEditor = new Editor
                {
                    Style = (Style)FindResource("RatEditorObservation"),
                    AutoSize = EditorAutoSizeOption.TextChanges
                };
                Grid.SetRow(observationEditor, 12);
                Grid.SetColumn(observationEditor, 0);
                Grid.SetColumnSpan(observationEditor, 2);
                // RegisterObsPartsAdd also drives row 12's height, so the row follows the text
                // along with AutoSize.
                observationEditor.SetBinding(Editor.TextProperty, "RegisterObsPartsAdd");
                observationEditor.SetBinding(Editor.PlaceholderProperty, Translate("TxtPlaceholderObservation"));
                grid.Children.Add(observationEditor);

                var formSeparator = new BoxView
                {
                    Style = (Style)FindResource("BoxViewSeparatorFormGray")
                };
                Grid.SetRow(formSeparator, 13);
                Grid.SetColumn(formSeparator, 0);
                Grid.SetColumnSpan(formSeparator, 2);
                grid.Children.Add(formSeparator);

                return grid;
            }

            /// <summary>
            /// Creates a row whose Height is bound to path through the converter stored under
            /// converterKey. If that resource is not an IValueConverter, the cast throws.
            /// </summary>
            private RowDefinition BoundRow(string path, string converterKey)
            {
                var row = new RowDefinition();
                row.SetBinding(RowDefinition.HeightProperty, new Binding(path, converter: (IValueConverter)FindResource(converterKey)));
                return row;
            }

            /// <summary>
            /// Returns a styled BoxView placed in the given row and spanning both columns.
            /// </summary>
            private BoxView Separator(int row, Thickness margin, string styleKey)
            {
                var separator = new BoxView
                {
                    Margin = margin,
                    Style = (Style)FindResource(styleKey)
                };
                Grid.SetRow(separator, row);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                return separator;
            }

            /// <summary>
            /// Returns a bold header label in one cell, with its text bound to the translated key.
            /// </summary>
            private Label HeaderLabel(int row, int column, string textKey, LayoutOptions horizontalOptions)
            {
                var label = new Label
                {
                    HorizontalOptions = horizontalOptions,
                    Style = (Style)FindResource("RatLabelBoldGray")
                };
                Grid.SetColumn(label, column);
                Grid.SetRow(label, row);
                label.SetBinding(Label.TextProperty, Translate(textKey));
                return label;
            }

            /// <summary>
            /// Calls ProvideValue with a null service provider to get the Binding the extension
            /// builds for the key. Code then gets the same binding a XAML Translate markup would
            /// give.
            /// </summary>
            private static BindingBase Translate(string key)
            {
                return ((IMarkupExtension<Binding>)new UXDivers.Artina.Shared.TranslateExtension { Key = key }).ProvideValue(null);
            }

            /// <summary>
            /// Checks the page's own dictionary first, so a page entry wins over an application
            /// entry with the same key. If neither has the key, the application dictionary's
            /// indexer throws KeyNotFoundException.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
