/*
 * Builds the budget parts section of PartsView in code and returns it as a grid. The grid holds a
 * header, a list of parts, a tappable "add part" label, a labor estimate entry and an observation
 * editor. Every path binding resolves against the BindingContext the grid inherits. Styles,
 * converters and fonts are looked up once by key, first in root's resources and then in the
 * application's. Caption texts come from translation bindings built by Translate. The root field
 * must be set before LoadDataTemplate runs, because resource lookup and the list's tap handler
 * both go through it.
 */
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalveNix.Tecnicos.Views.Navigation
{
    public partial class PartsView : ContentPage
    {
        #region TEMPLATES

        private sealed partial class BudgetPartsTemplate
        {
            /// <summary>
            /// Page that owns this section: its resources are searched first and its
            /// PointSettingsTapped receives list taps. If it is null, LoadDataTemplate throws on
            /// the first FindResource call.
            /// </summary>
            internal PartsView root;

            /// <summary>
            /// Each call builds a new, independent grid of thirteen rows (0 to 12) and two columns,
            /// and returns it as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = Color.Transparent
                };

                // Rows 0 to 2 hold the top separator, the two column titles and the separator
                // under them.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Row 3 holds the parts list. Its height is not measured from the list; it comes
                // from the bound HeightBudgetParts value passed through
                // RowHeightCountRowsConverter, so the view model controls how tall the list area
                // is.
                RowDefinition partsRow = new RowDefinition();
                partsRow.SetBinding(RowDefinition.HeightProperty, new Binding("HeightBudgetParts", converter: (IValueConverter)FindResource("RowHeightCountRowsConverter")));
                grid.RowDefinitions.Add(partsRow);

                // Row 4 is fixed at zero height, so the separator placed in it takes no vertical
                // space.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
                // Rows 5 to 10 size to their content: add label, separator, labor caption, labor
                // entry, separator and observation caption.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Row 11 holds the observation editor. Its height is bound to the same
                // RegisterObsPartsBudget text that the editor edits, converted by
                // RowHeightEditorConverter, so the row follows the text as it changes.
                RowDefinition observationRow = new RowDefinition();
                observationRow.SetBinding(RowDefinition.HeightProperty, new Binding("RegisterObsPartsBudget", converter: (IValueConverter)FindResource("RowHeightEditorConverter")));
                grid.RowDefinitions.Add(observationRow);

                // Row 12 holds the last separator under the editor.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Column 0 takes the width of its content and column 1 takes the rest. As a
                // result, the End-aligned quantity title sits at the right edge while the parts
                // title stays at the left.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Header
                BoxView topSeparator = new BoxView
                {
                    Margin = new Thickness(0, 10),
                    Style = (Style)FindResource("BoxViewSeparatorGray")
                };
                // Full-width elements span both columns so separators and inputs run edge to edge.
                Grid.SetRow(topSeparator, 0);
                Grid.SetColumn(topSeparator, 0);
                Grid.SetColumnSpan(topSeparator, 2);
                grid.Children.Add(topSeparator);

                Label partsLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Style = (Style)FindResource("RatLabelBoldGray")
                };
                Grid.SetColumn(partsLabel, 0);
                Grid.SetRow(partsLabel, 1);
                // Translate returns a binding rather than a fixed string, so the caption is set
                // through SetBinding like the data-bound properties.
                partsLabel.SetBinding(Label.TextProperty, Translate("TextPartsForBudget"));
                grid.Children.Add(partsLabel);

                Label quantityLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Style = (Style)FindResource("RatLabelBoldGray")
                };
                Grid.SetColumn(quantityLabel, 1);
                Grid.SetRow(quantityLabel, 1);
                quantityLabel.SetBinding(Label.TextProperty, Translate("TextQuantity"));
                grid.Children.Add(quantityLabel);

                BoxView headerSeparator = new BoxView
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Style = (Style)FindResource("BoxViewSeparatorGray")
                };
                Grid.SetRow(headerSeparator, 2);
                Grid.SetColumn(headerSeparator, 0);
                Grid.SetColumnSpan(headerSeparator, 2);
                grid.Children.Add(headerSeparator);

                // Parts list
                ListView partsList = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    SeparatorVisibility = SeparatorVisibility.Default,
                    RowHeight = 35,
                    SeparatorColor = Color.FromHex("#DFDFDF"),
                    HasUnevenRows = true
                };
                Grid.SetColumnSpan(partsList, 2);
                Grid.SetRow(partsList, 3);
                // Items come from the BudgetParts property of the inherited binding context.
                partsList.SetBinding(ListView.ItemsSourceProperty, "BudgetParts");
                // A tap opens the part's settings popup (see PointSettingsTapped).
                partsList.ItemTapped += root.PointSettingsTapped;
                // Each row's look is built by CreatePointsInfoTemplate on PartsView.
                partsList.ItemTemplate = CreatePointsInfoTemplate();
                grid.Children.Add(partsList);

                BoxView listSeparator = new BoxView
                {
                    Margin = new Thickness(0, 10),
                    Style = (Style)FindResource("BoxViewSeparatorGray")
                };
                Grid.SetRow(listSeparator, 4);
                Grid.SetColumn(listSeparator, 0);
                Grid.SetColumnSpan(listSeparator, 2);
                grid.Children.Add(listSeparator);

                // Add part
                Label addPartLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    FontFamily = (string)FindResource("RobotoMonoBold"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextTransform = TextTransform.Uppercase
                };
                // Spans both columns so the centered text is centered across the whole grid width.
                Grid.SetRow(addPartLabel, 5);
                Grid.SetColumn(addPartLabel, 0);
                Grid.SetColumnSpan(addPartLabel, 2);
                addPartLabel.SetBinding(Label.TextProperty, Translate("TxtAddBudgetParts"));
                // A dynamic resource updates the color if the NavigateToAddressButtonColor entry
                // is replaced later, unlike the one-time FindResource lookups used elsewhere.
                addPartLabel.SetDynamicResource(Label.TextColorProperty, "NavigateToAddressButtonColor");

                // The string "2" is passed unchanged as the parameter of NavigateListPartCommand
                // whenever the label is tapped.
                TapGestureRecognizer addPartTap = new TapGestureRecognizer
                {
                    CommandParameter = "2"
                };
                // The command is taken from the binding context; if that context has no
                // NavigateListPartCommand, tapping does nothing.
                addPartTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateListPartCommand");
                addPartLabel.GestureRecognizers.Add(addPartTap);
                grid.Children.Add(addPartLabel);

                BoxView addPartSeparator = new BoxView
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Style = (Style)FindResource("BoxViewSeparatorGray")
                };
                Grid.SetRow(addPartSeparator, 6);
                Grid.SetColumn(addPartSeparator, 0);
                Grid.SetColumnSpan(addPartSeparator, 2);
                grid.Children.Add(addPartSeparator);

                // Labor estimate
                Label laborLabel = new Label
                {
                    Style = (Style)FindResource("RatLabelBasicGray")
                };
                Grid.SetRow(laborLabel, 7);
                Grid.SetColumn(laborLabel, 0);
                Grid.SetColumnSpan(laborLabel, 2);
                laborLabel.SetBinding(Label.TextProperty, Translate("TxtLaborEstimate"));
                grid.Children.Add(laborLabel);

                Entry laborEntry = new Entry
                {
                    Style = (Style)FindResource("RatLabelPartSemiBlack")
                };
                Grid.SetRow(laborEntry, 8);
                Grid.SetColumn(laborEntry, 0);
                Grid.SetColumnSpan(laborEntry, 2);
                // Entry.Text binds two-way by default, so typed text is written back to
                // RegisterLaborPartsBudget.
                laborEntry.SetBinding(Entry.TextProperty, "RegisterLaborPartsBudget");
                grid.Children.Add(laborEntry);

                BoxView laborSeparator = new BoxView
                {
                    Style = (Style)FindResource("BoxViewSeparatorFormGray")
                };
                Grid.SetRow(laborSeparator, 9);
                Grid.SetColumn(laborSeparator, 0);
                Grid.SetColumnSpan(laborSeparator, 2);
                grid.Children.Add(laborSeparator);

                // Observation
                Label observationLabel = new Label
                {
                    Style = (Style)FindResource("RatLabelBasicGray")
                };
                Grid.SetRow(observationLabel, 10);
                Grid.SetColumn(observationLabel, 0);
                Grid.SetColumnSpan(observationLabel, 2);
                observationLabel.SetBinding(Label.TextProperty, Translate("TxtObservationBudgetParts"));
                grid.Children.Add(observationLabel);

                // With TextChanges auto-sizing, the editor grows as lines are added, and row 11's
                // bound height lets the grid follow it.
                Editor observationEditor = new Editor
                {
                    Style = (Style)FindResource("RatEditorObservation"),
                    AutoSize = EditorAutoSizeOption.TextChanges
                };
                Grid.SetRow(observationEditor, 11);
                Grid.SetColumn(observationEditor, 0);
                Grid.SetColumnSpan(observationEditor, 2);
                // Two-way by default, so edits update RegisterObsPartsBudget, which in turn drives
                // row 11's height binding.
                observationEditor.SetBinding(Editor.TextProperty, "RegisterObsPartsBudget");
                observationEditor.SetBinding(Editor.PlaceholderProperty, Translate("TxtPlaceholderObservation"));
                grid.Children.Add(observationEditor);

                BoxView observationSeparator = new BoxView
                {
                    Style = (Style)FindResource("BoxViewSeparatorFormGray")
                };
                Grid.SetRow(observationSeparator, 12);
                Grid.SetColumn(observationSeparator, 0);
                Grid.SetColumnSpan(observationSeparator, 2);
                grid.Children.Add(observationSeparator);

                return grid;
            }

            /// <summary>
            /// Looks in root's own resources first, then falls back to the application dictionary,
            /// whose indexer throws if the key is found in neither. The caller's cast to Style,
            /// IValueConverter or string throws if the entry has another type.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
                    return value;

                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Builds the translation extension for the key and asks it directly for its Binding,
            /// passing no service provider. The result is then applied with SetBinding.
            /// </summary>
            private static BindingBase Translate(string key)
            {
                UXDivers.Artina.Shared.TranslateExtension extension = new UXDivers.Artina.Shared.TranslateExtension { Key = key };
                return ((IMarkupExtension<Binding>)extension).ProvideValue(null);
            }
        }

        #endregion
    }
}
