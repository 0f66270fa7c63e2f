/*
 * Builds a panel in code that shows five labelled document fields. It is a two-column grid in
 * which each row pairs a bold header label with a value label bound to a property of the current
 * binding context. The grid sits inside a padded vertical stack. Every label gets its small font
 * size from a custom named-size extension and its text colour from the "activeText" dynamic
 * resource. The method keeps no state, and each call creates a new view tree. The bindings show
 * data only once a BindingContext reaches the returned layout, either set on it directly or
 * inherited from a parent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, Docunet.Behaviours.IActiveAware, Prism.Navigation.IDestructible
    {
        /// <summary>
        /// Returns the outer StackLayout typed as object, so callers must cast it to use it as a
        /// view.
        /// </summary>
        private object LoadDocumentInfoTemplate()
        {
            // Used only as the StyleId of the outer layout, and nothing in this method reads it
            // back.
            const string shareToken = "DocumentInfoLayout";
            // Create the grid for the info layout
            Grid gridLayout = new Grid() {};
            // With GridUnitType.Auto the numeric value 0 is ignored, so each column sizes to its
            // widest label: column 0 holds the headers and column 1 the values.
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
            // One Auto row per field, five in all, matching rows 0 to 4 used below; adding a field
            // means adding a row here as well.
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });

            // This creates the main outer stack layout
            StackLayout documentInfoLayout = new StackLayout()
            {
                StyleId = shareToken,
                Padding = new Thickness(8),
                Orientation = StackOrientation.Vertical
            };

            // Title
            Label titleHeaderLabel = new Label() { Text = "Title", FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null), FontAttributes = FontAttributes.Bold };
            // Because it is a dynamic resource rather than a fixed colour, the text colour follows
            // later changes to the "activeText" entry in the resource dictionaries.
            titleHeaderLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            // Children.Add(view, left, top) takes the column first and then the row, so this
            // places the header at column 0, row 0.
            gridLayout.Children.Add(titleHeaderLabel, 0, 0);
            Label titleValueLabel = new Label() { FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null) };
            // The path is resolved against the label's BindingContext. If no such property exists
            // there, the label stays empty rather than throwing.
            titleValueLabel.SetBinding(Label.TextProperty, new Binding("DocumentTitle"));
            titleValueLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            // Column 1, row 0 puts the title value beside its header.
            gridLayout.Children.Add(titleValueLabel, 1, 0);
            // Revision
            Label revisionHeaderLabel = new Label() { Text = "Revision", FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null), FontAttributes = FontAttributes.Bold };
            revisionHeaderLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            // Row 1 holds the revision pair, directly under the title.
            gridLayout.Children.Add(revisionHeaderLabel, 0, 1);
            Label revisionValueLabel = new Label() { FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null) };
            // Binds to RevisionInfo, which is a different name from the "Revision" header text.
            revisionValueLabel.SetBinding(Label.TextProperty, new Binding("RevisionInfo"));
            revisionValueLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            gridLayout.Children.Add(revisionValueLabel, 1, 1);
            // Code
            Label codeHeaderLabel = new Label() { Text = "Code", FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null), FontAttributes = FontAttributes.Bold };
            codeHeaderLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            gridLayout.Children.Add(codeHeaderLabel, 0, 2);
            Label codeValueLabel = new Label() { FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null) };
            // Each field follows the same pattern: a header, a bound value, the same colour
            // resource, and the next row index.
            codeValueLabel.SetBinding(Label.TextProperty, new Binding("Code"));
            codeValueLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            gridLayout.Children.Add(codeValueLabel, 1, 2);
            // Update Reason
            Label updateReasonHeaderLabel = new Label() { Text = "Update Reason", FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null), FontAttributes = FontAttributes.Bold };
            updateReasonHeaderLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            gridLayout.Children.Add(updateReasonHeaderLabel, 0, 3);
            Label updateReasonLabel = new Label() { FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null) };
            // Binds to UpdateReason and shows it in row 3.
            updateReasonLabel.SetBinding(Label.TextProperty, new Binding("UpdateReason"));
            updateReasonLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            gridLayout.Children.Add(updateReasonLabel, 1, 3);
            // TAG
            Label tagHeaderLabel = new Label() { Text = "Tags", FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null), FontAttributes = FontAttributes.Bold };
            tagHeaderLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            gridLayout.Children.Add(tagHeaderLabel, 0, 4);
            Label tagValueContentLabel = new Label() { FontSize = (double)new Dordetro.Core.Extensions.CustomNamedSizeExtension() { NamedSize = Dordetro.Core.Extensions.DordetroNamedSize.Small, TargetType = "Label" }.ProvideValue(null) };
            // The header reads "Tags" but the binding path is the singular "Tag"; the path must
            // match the source property exactly.
            tagValueContentLabel.SetBinding(Label.TextProperty, new Binding("Tag"));
            tagValueContentLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            gridLayout.Children.Add(tagValueContentLabel, 1, 4);

            // The grid is the stack's only child, so the stack contributes just the padding of 8
            // on every side around it.
            documentInfoLayout.Children.Add(gridLayout);

            // Each call returns a newly built tree, so separate calls never share label instances.
            return documentInfoLayout;
        }
    }
}
