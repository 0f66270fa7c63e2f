/*
 * Builds the visual tree for one group row of an update tree in code: a vertical stack holding a
 * three-column grid (expand marker, group name, install action) above a thin separator line.
 * LoadDataTemplate creates every element. Per-row values bind through the root's own
 * BindingContext. Page-level values and commands bind through an element named "DetailContainer",
 * which FindReference locates. Converters come from FindResource. Both helpers walk parentValues
 * in order, so that array must be assigned before LoadDataTemplate runs.
 */
using Prism.Navigation;
using Dordetro.Core.Effects;
using Dordetro.Core.Utilities.Fonts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Views
{
  public partial class UpdatesDetailPage : ContentPage, IDestructible
  {
    private sealed partial class UpdateTreeGroupTemplateLoader
    {
      /// <summary>
      /// Objects searched in order by both lookup helpers. Neither helper checks it for null, so it
      /// must be set before LoadDataTemplate is called.
      /// </summary>
      internal object[] parentValues;
      internal object LoadDataTemplate()
      {
        StackLayout root = new StackLayout();
        NameScope nameScope = new NameScope();
        // The root gets its own name scope and registers itself in it under "UpdateGroupTemplate".
        NameScope.SetNameScope(root, nameScope);
        ((INameScope) nameScope).RegisterName("UpdateGroupTemplate", root);
        // A StyleId that is already set is kept; only a null one is filled in.
        if (root.StyleId == null)
          root.StyleId = "UpdateGroupTemplate";
        root.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
        root.SetValue(StackLayout.SpacingProperty, 0.0);
        root.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);

        Grid grid = new Grid();
        grid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(5.0, 0.0, 5.0, 0.0));
        // A dynamic resource rather than a fixed value, so the background follows later changes to
        // "activeBackground".
        grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeBackground");
        grid.SetValue(Grid.ColumnSpacingProperty, 0.0);
        grid.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
        grid.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);

        RowDefinition rowDefinition = new RowDefinition();
        // The single row is Auto-sized, so it grows to the tallest child, for example a name that
        // wraps onto several lines.
        rowDefinition.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
        grid.RowDefinitions.Add(rowDefinition);
        ColumnDefinition markerColumn = new ColumnDefinition();
        // The marker column is a fixed 22 units wide and the name column "*" takes what is left.
        // The install column is Auto and sized by its label, which asks for at least 110 units.
        markerColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("22"));
        grid.ColumnDefinitions.Add(markerColumn);
        ColumnDefinition nameColumn = new ColumnDefinition();
        nameColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
        grid.ColumnDefinitions.Add(nameColumn);
        ColumnDefinition installColumn = new ColumnDefinition();
        installColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
        grid.ColumnDefinitions.Add(installColumn);

        Label expanderLabel = new Label();
        expanderLabel.SetValue(Grid.RowProperty, 0);
        expanderLabel.SetValue(Grid.ColumnProperty, 0);
        expanderLabel.SetValue(View.MarginProperty, new Thickness(0.0, 0.0, 0.0, 0.0));
        expanderLabel.SetValue(Label.FontFamilyProperty, FontUtils.FontAwesome);
        // Font size is the container's TextScaleFactor passed through GroupTextSizeConverter. The
        // install label uses the same binding, and the name label's binding matches it.
        expanderLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        expanderLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
        // The marker does not receive taps itself.
        expanderLabel.SetValue(VisualElement.InputTransparentProperty, true);
        // No explicit source, so this path resolves against the inherited BindingContext. The
        // converter's output is drawn in the FontAwesome font set above.
        expanderLabel.SetBinding(Label.TextProperty, new Binding("IsExpanded", converter: (IValueConverter) FindResource("CollapsedConverter2")));
        expanderLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
        expanderLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        grid.Children.Add(expanderLabel);

        Label nameLabel = new Label();
        nameLabel.SetValue(Grid.RowProperty, 0);
        nameLabel.SetValue(Grid.ColumnProperty, 1);
        nameLabel.SetValue(View.MarginProperty, new Thickness(0.0, 8.0, 5.0, 8.0));
        nameLabel.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
        nameLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        nameLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
        // Binds explicitly through the root's BindingContext, which is the group item for this
        // row.
        nameLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Name", source: root));
        nameLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
        nameLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
        nameLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        grid.Children.Add(nameLabel);

        // This box spans the name and install columns. It is added after the name label and before
        // the install label, so in child order it sits above the name and below the install label.
        BoxView phoneTapTarget = new BoxView();
        phoneTapTarget.SetValue(Grid.RowProperty, 0);
        phoneTapTarget.SetValue(Grid.ColumnProperty, 1);
        phoneTapTarget.SetValue(Grid.ColumnSpanProperty, 2);
        OnIdiom<bool> onIdiom = new OnIdiom<bool>();
        onIdiom.Desktop = false;
        onIdiom.Phone = true;
        onIdiom.Tablet = false;
        // Casting OnIdiom<bool> to bool selects the value for the current device idiom. Phone
        // gives true, while Desktop, Tablet and any idiom not set here give false, so only phones
        // show this tap target.
        phoneTapTarget.SetValue(VisualElement.IsVisibleProperty, (bool) onIdiom);
        TapGestureRecognizer showMasterTap = new TapGestureRecognizer();
        showMasterTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowMasterCommand", source: FindReference("DetailContainer")));
        phoneTapTarget.GestureRecognizers.Add(showMasterTap);
        grid.Children.Add(phoneTapTarget);

        Label installLabel = new Label();
        installLabel.SetValue(Grid.RowProperty, 0);
        installLabel.SetValue(Grid.ColumnProperty, 2);
        // Only the right margin differs by platform. A platform not listed keeps the default
        // margin.
        switch (Device.RuntimePlatform)
        {
          case Device.iOS:
          case Device.Android:
            installLabel.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
            break;
          case Device.UWP:
            installLabel.Margin = new Thickness(0.0, 0.0, 15.0, 0.0);
            break;
        }
        installLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        installLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
        installLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
        installLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
        // With the minimum width of 110, the Auto column keeps room for the header text even when
        // it is short.
        installLabel.SetValue(VisualElement.MinimumWidthRequestProperty, 110.0);
        installLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.UpdateGroupHeaderLabel", source: root));
        installLabel.SetDynamicResource(Label.TextColorProperty, "activeHighlight");
        installLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
        installLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        TapGestureRecognizer installTap = new TapGestureRecognizer();
        // The command comes from the page container, while the parameter on the next line is the
        // row's own BindingContext. The shared command therefore receives the group that was
        // tapped.
        installTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttemptInstallCommand", source: FindReference("DetailContainer")));
        installTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: root));
        installLabel.GestureRecognizers.Add(installTap);
        installLabel.Effects.Add(new HandEffect());
        grid.Children.Add(installLabel);
        root.Children.Add(grid);

        // The separator is 1 unit tall, drawn in the text color at half opacity, and placed below
        // the grid inside the stack.
        BoxView separator = new BoxView();
        separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");
        separator.SetValue(VisualElement.HeightRequestProperty, 1.0);
        separator.SetValue(VisualElement.OpacityProperty, 0.5);
        root.Children.Add(separator);
        return root;
      }

      /// <summary>
      /// Walks parentValues in order and skips entries that are not BindableObjects or have no name
      /// scope. It returns the first non-null match, so earlier entries win, and it returns null
      /// when nothing matches.
      /// </summary>
      private object FindReference(string name)
      {
        foreach (object parentValue in parentValues)
        {
          BindableObject bindable = parentValue as BindableObject;
          if (bindable == null)
            continue;
          INameScope scope = NameScope.GetNameScope(bindable);
          object value = scope?.FindByName(name);
          if (value != null)
            return value;
        }
        return null;
      }

      /// <summary>
      /// Checks the Resources of each VisualElement in parentValues in order, then
      /// application-level resources. It returns null if the key is found nowhere, and the callers'
      /// cast to IValueConverter then yields a null converter.
      /// </summary>
      private object FindResource(string key)
      {
        object value;
        foreach (object parentValue in parentValues)
        {
          VisualElement provider = parentValue as VisualElement;
          if (provider != null && provider.Resources != null && provider.Resources.TryGetValue(key, out value))
            return value;
        }
        if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
          return value;
        return null;
      }
    }
  }
}
