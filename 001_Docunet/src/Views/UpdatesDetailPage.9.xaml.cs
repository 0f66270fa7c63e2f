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
      internal object[] parentValues;
      /// <summary>
      /// Builds one group header. The root carries its own name scope so the template's name
      /// resolves within each instance rather than clashing between rows.
      /// </summary>
      internal object LoadDataTemplate()
      {
        StackLayout root = new StackLayout();
        NameScope nameScope = new NameScope();
        NameScope.SetNameScope((BindableObject) root, (INameScope) nameScope);
        ((INameScope) nameScope).RegisterName("UpdateGroupTemplate", (object) root);
        // An existing StyleId is kept and not overwritten.
        if (root.StyleId == null)
          root.StyleId = "UpdateGroupTemplate";
        ((BindableObject) root).SetValue(View.HorizontalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) root).SetValue(StackLayout.SpacingProperty, (object) 0.0);
        ((BindableObject) root).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.FillAndExpand);

        Grid grid = new Grid();
        ((BindableObject) grid).SetValue(Xamarin.Forms.Layout.PaddingProperty, (object) new Thickness(5.0, 0.0, 5.0, 0.0));
        grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeBackground");
        ((BindableObject) grid).SetValue(Grid.ColumnSpacingProperty, (object) 0.0);
        ((BindableObject) grid).SetValue(View.HorizontalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) grid).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.FillAndExpand);

        RowDefinition rowDefinition = new RowDefinition();
        ((BindableObject) rowDefinition).SetValue(RowDefinition.HeightProperty, (object) new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
        grid.RowDefinitions.Add(rowDefinition);
        ColumnDefinition markerColumn = new ColumnDefinition();
        ((BindableObject) markerColumn).SetValue(ColumnDefinition.WidthProperty, (object) new GridLengthTypeConverter().ConvertFromInvariantString("22"));
        grid.ColumnDefinitions.Add(markerColumn);
        ColumnDefinition nameColumn = new ColumnDefinition();
        ((BindableObject) nameColumn).SetValue(ColumnDefinition.WidthProperty, (object) new GridLengthTypeConverter().ConvertFromInvariantString("*"));
        grid.ColumnDefinitions.Add(nameColumn);
        ColumnDefinition installColumn = new ColumnDefinition();
        ((BindableObject) installColumn).SetValue(ColumnDefinition.WidthProperty, (object) new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
        grid.ColumnDefinitions.Add(installColumn);

        // The expand/collapse icon ignores input, so taps in the icon column fall through to
        // whatever lies beneath it.
        Label expanderLabel = new Label();
        ((BindableObject) expanderLabel).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) expanderLabel).SetValue(Grid.ColumnProperty, (object) 0);
        ((BindableObject) expanderLabel).SetValue(View.MarginProperty, (object) new Thickness(0.0, 0.0, 0.0, 0.0));
        ((BindableObject) expanderLabel).SetValue(Label.FontFamilyProperty, (object) FontUtils.FontAwesome);
        ((BindableObject) expanderLabel).SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        ((BindableObject) expanderLabel).SetValue(Label.HorizontalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Start"));
        ((BindableObject) expanderLabel).SetValue(VisualElement.InputTransparentProperty, (object) true);
        ((BindableObject) expanderLabel).SetBinding(Label.TextProperty, new Binding("IsExpanded", converter: (IValueConverter) FindResource("CollapsedConverter2")));
        expanderLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
        ((BindableObject) expanderLabel).SetValue(Label.VerticalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        grid.Children.Add((View) expanderLabel);

        Label nameLabel = new Label();
        ((BindableObject) nameLabel).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) nameLabel).SetValue(Grid.ColumnProperty, (object) 1);
        ((BindableObject) nameLabel).SetValue(View.MarginProperty, (object) new Thickness(0.0, 8.0, 5.0, 8.0));
        ((BindableObject) nameLabel).SetValue(Label.FontAttributesProperty, (object) new FontAttributesConverter().ConvertFromInvariantString("Bold"));
        ((BindableObject) nameLabel).SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        ((BindableObject) nameLabel).SetValue(Label.LineBreakModeProperty, (object) LineBreakMode.WordWrap);
        ((BindableObject) nameLabel).SetBinding(Label.TextProperty, new Binding("BindingContext.Name", source: root));
        nameLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
        ((BindableObject) nameLabel).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) nameLabel).SetValue(Label.VerticalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        grid.Children.Add((View) nameLabel);

        // This transparent BoxView spans the name and install columns and sits after the name
        // label, so it is drawn above the name and takes its taps. The install label is added
        // after it, so taps on that column still reach the install label.
        BoxView phoneTapTarget = new BoxView();
        ((BindableObject) phoneTapTarget).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) phoneTapTarget).SetValue(Grid.ColumnProperty, (object) 1);
        ((BindableObject) phoneTapTarget).SetValue(Grid.ColumnSpanProperty, (object) 2);
        // The full-width tap target exists only on phones; on tablet and desktop it is hidden, so
        // tapping the header there does nothing, and on an idiom OnIdiom does not cover it falls
        // back to false.
        OnIdiom<bool> onIdiom = new OnIdiom<bool>();
        onIdiom.Desktop = false;
        onIdiom.Phone = true;
        onIdiom.Tablet = false;
        ((BindableObject) phoneTapTarget).SetValue(VisualElement.IsVisibleProperty, (object) (bool) onIdiom);
        TapGestureRecognizer showMasterTap = new TapGestureRecognizer();
        ((BindableObject) showMasterTap).SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowMasterCommand", source: FindReference("DetailContainer")));
        phoneTapTarget.GestureRecognizers.Add((IGestureRecognizer) showMasterTap);
        grid.Children.Add((View) phoneTapTarget);

        Label installLabel = new Label();
        ((BindableObject) installLabel).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) installLabel).SetValue(Grid.ColumnProperty, (object) 2);
        // Only iOS, Android and UWP set a margin here; on any other platform the install label
        // keeps the default margin of zero.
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
        ((BindableObject) installLabel).SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        ((BindableObject) installLabel).SetValue(View.HorizontalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) installLabel).SetValue(Label.HorizontalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("End"));
        ((BindableObject) installLabel).SetValue(Label.LineBreakModeProperty, (object) LineBreakMode.NoWrap);
        ((BindableObject) installLabel).SetValue(VisualElement.MinimumWidthRequestProperty, (object) 110.0);
        ((BindableObject) installLabel).SetBinding(Label.TextProperty, new Binding("BindingContext.UpdateGroupHeaderLabel", source: root));
        installLabel.SetDynamicResource(Label.TextColorProperty, "activeHighlight");
        ((BindableObject) installLabel).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) installLabel).SetValue(Label.VerticalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        // The command comes from the page's binding context, but the parameter is the group's own
        // binding context, so the command knows which group to install.
        TapGestureRecognizer installTap = new TapGestureRecognizer();
        ((BindableObject) installTap).SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttemptInstallCommand", source: FindReference("DetailContainer")));
        ((BindableObject) installTap).SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: root));
        installLabel.GestureRecognizers.Add((IGestureRecognizer) installTap);
        // HandEffect is attached only to the install label, the one element in the template that
        // starts an action with a parameter.
        installLabel.Effects.Add((Xamarin.Forms.Effect) new HandEffect());
        grid.Children.Add((View) installLabel);
        root.Children.Add((View) grid);

        // The separator is one unit high at half opacity and uses the text colour, so it follows
        // the active theme.
        BoxView separator = new BoxView();
        separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");
        ((BindableObject) separator).SetValue(VisualElement.HeightRequestProperty, (object) 1.0);
        ((BindableObject) separator).SetValue(VisualElement.OpacityProperty, (object) 0.5);
        root.Children.Add((View) separator);
        return (object) root;
      }

      /// <summary>
      /// Walks the enclosing objects in order and returns the first element registered under the
      /// name in any of their name scopes. Objects that are not bindable, or that have no name
      /// scope, are skipped. Returns null when nothing matches, which leaves bindings that use it
      /// as source without a source.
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
      /// Looks the key up in each enclosing resource provider in order, then in the application's
      /// resources. The first match wins, so a page-level entry hides an application-level one with
      /// the same key. Returns null when the key is found nowhere.
      /// </summary>
      private object FindResource(string key)
      {
        object value;
        foreach (object parentValue in parentValues)
        {
          VisualElement provider = parentValue as VisualElement;
          // Providers whose resource dictionary has not been created yet are skipped.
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
