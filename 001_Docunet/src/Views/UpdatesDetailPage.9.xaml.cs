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
        ColumnDefinition columnDefinition1 = new ColumnDefinition();
        ((BindableObject) columnDefinition1).SetValue(ColumnDefinition.WidthProperty, (object) new GridLengthTypeConverter().ConvertFromInvariantString("22"));
        grid.ColumnDefinitions.Add(columnDefinition1);
        ColumnDefinition columnDefinition2 = new ColumnDefinition();
        ((BindableObject) columnDefinition2).SetValue(ColumnDefinition.WidthProperty, (object) new GridLengthTypeConverter().ConvertFromInvariantString("*"));
        grid.ColumnDefinitions.Add(columnDefinition2);
        ColumnDefinition columnDefinition3 = new ColumnDefinition();
        ((BindableObject) columnDefinition3).SetValue(ColumnDefinition.WidthProperty, (object) new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
        grid.ColumnDefinitions.Add(columnDefinition3);

        // The expand/collapse icon ignores input, so taps in the icon column fall through to
        // whatever lies beneath it.
        Label label1 = new Label();
        ((BindableObject) label1).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) label1).SetValue(Grid.ColumnProperty, (object) 0);
        ((BindableObject) label1).SetValue(View.MarginProperty, (object) new Thickness(0.0, 0.0, 0.0, 0.0));
        ((BindableObject) label1).SetValue(Label.FontFamilyProperty, (object) FontUtils.FontAwesome);
        ((BindableObject) label1).SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        ((BindableObject) label1).SetValue(Label.HorizontalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Start"));
        ((BindableObject) label1).SetValue(VisualElement.InputTransparentProperty, (object) true);
        ((BindableObject) label1).SetBinding(Label.TextProperty, new Binding("IsExpanded", converter: (IValueConverter) FindResource("CollapsedConverter2")));
        label1.SetDynamicResource(Label.TextColorProperty, "activeText");
        ((BindableObject) label1).SetValue(Label.VerticalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        grid.Children.Add((View) label1);

        Label label2 = new Label();
        ((BindableObject) label2).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) label2).SetValue(Grid.ColumnProperty, (object) 1);
        ((BindableObject) label2).SetValue(View.MarginProperty, (object) new Thickness(0.0, 8.0, 5.0, 8.0));
        ((BindableObject) label2).SetValue(Label.FontAttributesProperty, (object) new FontAttributesConverter().ConvertFromInvariantString("Bold"));
        ((BindableObject) label2).SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        ((BindableObject) label2).SetValue(Label.LineBreakModeProperty, (object) LineBreakMode.WordWrap);
        ((BindableObject) label2).SetBinding(Label.TextProperty, new Binding("BindingContext.Name", source: root));
        label2.SetDynamicResource(Label.TextColorProperty, "activeText");
        ((BindableObject) label2).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) label2).SetValue(Label.VerticalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        grid.Children.Add((View) label2);

        // This transparent BoxView spans the name and install columns and sits after the name
        // label, so it is drawn above the name and takes its taps. The install label is added
        // after it, so taps on that column still reach the install label.
        BoxView boxView = new BoxView();
        ((BindableObject) boxView).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) boxView).SetValue(Grid.ColumnProperty, (object) 1);
        ((BindableObject) boxView).SetValue(Grid.ColumnSpanProperty, (object) 2);
        // The full-width tap target exists only on phones; on tablet and desktop it is hidden, so
        // tapping the header there does nothing, and on an idiom OnIdiom does not cover it falls
        // back to false.
        OnIdiom<bool> onIdiom = new OnIdiom<bool>();
        onIdiom.Desktop = false;
        onIdiom.Phone = true;
        onIdiom.Tablet = false;
        ((BindableObject) boxView).SetValue(VisualElement.IsVisibleProperty, (object) (bool) onIdiom);
        TapGestureRecognizer tapGestureRecognizer1 = new TapGestureRecognizer();
        ((BindableObject) tapGestureRecognizer1).SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowMasterCommand", source: FindReference("DetailContainer")));
        boxView.GestureRecognizers.Add((IGestureRecognizer) tapGestureRecognizer1);
        grid.Children.Add((View) boxView);

        Label label3 = new Label();
        ((BindableObject) label3).SetValue(Grid.RowProperty, (object) 0);
        ((BindableObject) label3).SetValue(Grid.ColumnProperty, (object) 2);
        // Only iOS, Android and UWP set a margin here; on any other platform the install label
        // keeps the default margin of zero.
        switch (Device.RuntimePlatform)
        {
          case Device.iOS:
          case Device.Android:
            label3.Margin = new Thickness(0.0, 0.0, 5.0, 0.0);
            break;
          case Device.UWP:
            label3.Margin = new Thickness(0.0, 0.0, 15.0, 0.0);
            break;
        }
        ((BindableObject) label3).SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter) FindResource("GroupTextSizeConverter"), source: FindReference("DetailContainer")));
        ((BindableObject) label3).SetValue(View.HorizontalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) label3).SetValue(Label.HorizontalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("End"));
        ((BindableObject) label3).SetValue(Label.LineBreakModeProperty, (object) LineBreakMode.NoWrap);
        ((BindableObject) label3).SetValue(VisualElement.MinimumWidthRequestProperty, (object) 110.0);
        ((BindableObject) label3).SetBinding(Label.TextProperty, new Binding("BindingContext.UpdateGroupHeaderLabel", source: root));
        label3.SetDynamicResource(Label.TextColorProperty, "activeHighlight");
        ((BindableObject) label3).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.FillAndExpand);
        ((BindableObject) label3).SetValue(Label.VerticalTextAlignmentProperty, (object) new TextAlignmentConverter().ConvertFromInvariantString("Center"));
        // The command comes from the page's binding context, but the parameter is the group's own
        // binding context, so the command knows which group to install.
        TapGestureRecognizer tapGestureRecognizer2 = new TapGestureRecognizer();
        ((BindableObject) tapGestureRecognizer2).SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttemptInstallCommand", source: FindReference("DetailContainer")));
        ((BindableObject) tapGestureRecognizer2).SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: root));
        label3.GestureRecognizers.Add((IGestureRecognizer) tapGestureRecognizer2);
        // HandEffect is attached only to the install label, the one element in the template that
        // starts an action with a parameter.
        label3.Effects.Add((Xamarin.Forms.Effect) new HandEffect());
        grid.Children.Add((View) label3);
        root.Children.Add((View) grid);

        // The separator is one unit high at half opacity and uses the text colour, so it follows
        // the active theme.
        BoxView boxView1 = new BoxView();
        boxView1.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");
        ((BindableObject) boxView1).SetValue(VisualElement.HeightRequestProperty, (object) 1.0);
        ((BindableObject) boxView1).SetValue(VisualElement.OpacityProperty, (object) 0.5);
        root.Children.Add((View) boxView1);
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
