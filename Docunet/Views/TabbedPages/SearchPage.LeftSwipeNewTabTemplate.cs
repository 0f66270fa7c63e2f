/*
 * Builds the view shown behind a swiped search result: a grid filled with the "swipeOpen" color
 * resource, split into three rows whose middle, auto-sized row holds a centered 32 by 32 icon,
 * with a tap recognizer on the whole grid. The tap command and the icon source are both bound
 * through the element named "SearchGrid", so they read that element's BindingContext instead of
 * the row's own item, while the command parameter is the row item itself. Each resource or name
 * lookup gets a service provider whose target chain starts at the objects being built and
 * continues into parentValues, so lookups can climb past the new grid into the page. parentValues
 * must be set before LoadDataTemplate is called, and every call returns a new grid with its own
 * name scope.
 */
#pragma warning disable CS0105
using Docunet.Behaviours;
using Flex.Controls;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Timers;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities;
using Docunet.Utilities;
using Syncfusion.XForms.Buttons;
using Docunet.Views.Custom;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages {
    public partial class SearchPage : global::Xamarin.Forms.ContentPage, global::Docunet.Behaviours.IActiveAware, global::Prism.Navigation.IDestructible {
        private sealed partial class LeftSwipeNewTabTemplateLoader {
            /// <summary>
            /// Ancestor objects of the template, appended after the template's own objects in every
            /// target chain below so resource and reference lookups can reach the page; it must not
            /// be null, because Enumerable.Concat throws ArgumentNullException on a null sequence.
            /// </summary>
            internal object[] parentValues;
            internal SearchPage root;

            /// <summary>
            /// Creates all objects first, then sets them up in dependency order: each markup
            /// extension gets its Key or Name before its value is requested, and each binding gets
            /// its Source and Path before it is turned into a BindingBase. The grid is returned as
            /// object.
            /// </summary>
            internal object LoadDataTemplate() {
                global::Xamarin.Forms.Xaml.StaticResourceExtension swipeOpenResource;
                // The static resource extension starts empty and gets its key later. Each
                // RegisterSourceInfo call only links an object to a position in SearchPage.xaml
                // for visual diagnostics; it has no effect on layout or behavior.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(swipeOpenResource = new global::Xamarin.Forms.Xaml.StaticResourceExtension(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 428, 29);
                global::Xamarin.Forms.RowDefinition topRow;
                // Three rows are made: the top and bottom rows take star heights and the middle
                // row is Auto, which keeps the icon vertically centered.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(topRow = new global::Xamarin.Forms.RowDefinition(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 432, 34);
                global::Xamarin.Forms.RowDefinition iconRow;
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(iconRow = new global::Xamarin.Forms.RowDefinition(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 433, 34);
                global::Xamarin.Forms.RowDefinition bottomRow;
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(bottomRow = new global::Xamarin.Forms.RowDefinition(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 434, 34);
                global::Xamarin.Forms.Xaml.ReferenceExtension commandSourceReference;
                // A reference extension and a binding extension form a pair: the reference
                // resolves the named element, and that element becomes the binding's Source.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(commandSourceReference = new global::Xamarin.Forms.Xaml.ReferenceExtension(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 445, 55);
                global::Xamarin.Forms.Xaml.BindingExtension commandBinding;
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(commandBinding = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 445, 55);
                global::Xamarin.Forms.Xaml.BindingExtension commandParameterBinding;
                // This binding never gets a Source, so it resolves against the tap recognizer's
                // own inherited BindingContext, which is the swiped row's item.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(commandParameterBinding = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 445, 147);
                global::Xamarin.Forms.TapGestureRecognizer swipeTap;
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(swipeTap = new global::Xamarin.Forms.TapGestureRecognizer(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 445, 34);
                global::Xamarin.Forms.Xaml.ReferenceExtension imageSourceReference;
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(imageSourceReference = new global::Xamarin.Forms.Xaml.ReferenceExtension(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 441, 33);
                global::Xamarin.Forms.Xaml.BindingExtension imageSourceBinding;
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(imageSourceBinding = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 441, 33);
                global::Xamarin.Forms.Image newTabIcon;
                // The image is sized and placed later and bound to a property of the named
                // element's context.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(newTabIcon = new global::Xamarin.Forms.Image(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 436, 30);
                global::Xamarin.Forms.Grid swipeGrid;
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(swipeGrid = new global::Xamarin.Forms.Grid(), new global::System.Uri(@"Views/TabbedPages/SearchPage.xaml" + ";assembly=" + @"Docunet", System.UriKind.RelativeOrAbsolute), 427, 26);
                // The scope is attached to the grid before any lookup, and the same instance goes
                // into every target provider below, so all three lookups in one call search the
                // same scope.
                var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(swipeGrid, nameScope);
                // The key has to be set before ProvideValue is called on this extension further
                // down.
                swipeOpenResource.Key = "swipeOpen";
                var __valueProvider4 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                // Target chain: the grid first, then the ancestors. The resource lookup walks this
                // chain, so "swipeOpen" may be defined on the grid's resources or on any
                // ancestor's. If no element in the chain defines it, ProvideValue fails.
                var __valueProvider4_IProvideValueTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { swipeGrid }.Concat(parentValues).ToArray(), global::Xamarin.Forms.VisualElement.BackgroundColorProperty, nameScope);
                __valueProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __valueProvider4_IProvideValueTarget);
                // The same provider is registered under both interfaces, so name lookups made
                // through it use the same object chain and name scope.
                __valueProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __valueProvider4_IProvideValueTarget);
                var __namespaceResolver4 = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
                // Prefix-to-namespace map used by the type resolver. An identical map is built for
                // each of the three lookups, so a change to the prefixes has to be repeated in all
                // three.
                __namespaceResolver4.Add("", "http://xamarin.com/schemas/2014/forms");
                __namespaceResolver4.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                __namespaceResolver4.Add("b", "clr-namespace:Prism.Behaviors;assembly=Prism.Forms");
                __namespaceResolver4.Add("behaviours", "clr-namespace:Docunet.Behaviours;assembly=Docunet");
                __namespaceResolver4.Add("converters", "clr-namespace:Docunet.Converters");
                __namespaceResolver4.Add("custom", "clr-namespace:Docunet.Views.Custom;assembly=Docunet");
                __namespaceResolver4.Add("extensions", "clr-namespace:Dordetro.Core.Extensions;assembly=Dordetro.Core");
                __namespaceResolver4.Add("flex", "clr-namespace:Flex.Controls;assembly=Flex");
                __namespaceResolver4.Add("fu", "clr-namespace:Dordetro.Core.Utilities.Fonts;assembly=Dordetro.Core");
                __namespaceResolver4.Add("inputLayout", "clr-namespace:Syncfusion.XForms.TextInputLayout;assembly=Syncfusion.Core.XForms");
                __namespaceResolver4.Add("ios", "clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core");
                __namespaceResolver4.Add("prism", "clr-namespace:Prism.Mvvm;assembly=Prism.Forms");
                __namespaceResolver4.Add("selectors", "clr-namespace:Docunet.Selectors");
                __namespaceResolver4.Add("sfl", "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                __namespaceResolver4.Add("sfs", "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                __namespaceResolver4.Add("syncEffectsView", "clr-namespace:Syncfusion.XForms.EffectsView;assembly=Syncfusion.Core.XForms");
                __namespaceResolver4.Add("vcc", "clr-namespace:Dordetro.Core.Converters;assembly=Dordetro.Core");
                // Entries without an assembly, such as "converters" and "selectors", are resolved
                // in the assembly that contains this loader class.
                var __typeResolver4 = new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__namespaceResolver4, typeof(SearchPage.LeftSwipeNewTabTemplateLoader).GetTypeInfo().Assembly);
                __valueProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), __typeResolver4);
                // Gives error messages from this lookup a position in the source markup.
                __valueProvider4.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(428, 29)));
                // The resource is cast to Color, so a "swipeOpen" entry of any other type throws
                // InvalidCastException.
                swipeGrid.BackgroundColor = (global::Xamarin.Forms.Color)swipeOpenResource.ProvideValue(__valueProvider4);
                // Fill on both axes makes the grid cover all the space the swipe reveals.
                swipeGrid.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                swipeGrid.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                // Top and bottom rows share the leftover height equally. For example, with 80
                // units of height and a 32-unit icon row, each star row gets (80 − 32) / 2 = 24.
                topRow.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)swipeGrid.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty)).Add(topRow);
                // The Auto height follows the icon's 32-unit height request.
                iconRow.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)swipeGrid.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty)).Add(iconRow);
                bottomRow.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)swipeGrid.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty)).Add(bottomRow);
                // The named element is looked up through the grid's scope and the ancestors in
                // parentValues.
                commandSourceReference.Name = "SearchGrid";
                var __valueProvider3 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                // The chain starts with the binding, then the tap recognizer, then the grid, then
                // the ancestors. The target property is the binding's Source.
                var __valueProvider3_IProvideValueTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { commandBinding, swipeTap, swipeGrid }.Concat(parentValues).ToArray(), typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Source"), nameScope);
                __valueProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __valueProvider3_IProvideValueTarget);
                __valueProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __valueProvider3_IProvideValueTarget);
                var __namespaceResolver3 = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
                __namespaceResolver3.Add("", "http://xamarin.com/schemas/2014/forms");
                __namespaceResolver3.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                __namespaceResolver3.Add("b", "clr-namespace:Prism.Behaviors;assembly=Prism.Forms");
                __namespaceResolver3.Add("behaviours", "clr-namespace:Docunet.Behaviours;assembly=Docunet");
                __namespaceResolver3.Add("converters", "clr-namespace:Docunet.Converters");
                __namespaceResolver3.Add("custom", "clr-namespace:Docunet.Views.Custom;assembly=Docunet");
                __namespaceResolver3.Add("extensions", "clr-namespace:Dordetro.Core.Extensions;assembly=Dordetro.Core");
                __namespaceResolver3.Add("flex", "clr-namespace:Flex.Controls;assembly=Flex");
                __namespaceResolver3.Add("fu", "clr-namespace:Dordetro.Core.Utilities.Fonts;assembly=Dordetro.Core");
                __namespaceResolver3.Add("inputLayout", "clr-namespace:Syncfusion.XForms.TextInputLayout;assembly=Syncfusion.Core.XForms");
                __namespaceResolver3.Add("ios", "clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core");
                __namespaceResolver3.Add("prism", "clr-namespace:Prism.Mvvm;assembly=Prism.Forms");
                __namespaceResolver3.Add("selectors", "clr-namespace:Docunet.Selectors");
                __namespaceResolver3.Add("sfl", "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                __namespaceResolver3.Add("sfs", "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                __namespaceResolver3.Add("syncEffectsView", "clr-namespace:Syncfusion.XForms.EffectsView;assembly=Syncfusion.Core.XForms");
                __namespaceResolver3.Add("vcc", "clr-namespace:Dordetro.Core.Converters;assembly=Dordetro.Core");
                var __typeResolver3 = new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__namespaceResolver3, typeof(SearchPage.LeftSwipeNewTabTemplateLoader).GetTypeInfo().Assembly);
                __valueProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), __typeResolver3);
                __valueProvider3.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(445, 55)));
                // Source and Path must both be set before the BindingBase is created below,
                // because that object is built from the values present at that moment.
                commandBinding.Source = ((global::Xamarin.Forms.Xaml.IMarkupExtension)commandSourceReference).ProvideValue(__valueProvider3);
                // The path goes through the named element's BindingContext, so the command comes
                // from that context and not from the row item, which usually has no such command.
                commandBinding.Path = "BindingContext.SearchItemSwipedCommand";
                // ProvideValue is called with a null provider here; the Source already set above
                // takes the place of any further lookup.
                swipeTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)commandBinding).ProvideValue(null));
                // A "." path binds to the whole BindingContext, so the command receives the swiped
                // row's item as its parameter.
                commandParameterBinding.Path = ".";
                swipeTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)commandParameterBinding).ProvideValue(null));
                // The recognizer sits on the grid, not on the icon, so a tap anywhere in the
                // revealed area runs the command.
                swipeGrid.GestureRecognizers.Add(swipeTap);
                // Row 1 is the middle, auto-sized row, between the two equal star rows.
                newTabIcon.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
                // A transparent background lets the grid's "swipeOpen" color show around the icon.
                newTabIcon.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
                // Together with the width request further down, this makes the icon a 32 by 32
                // square.
                newTabIcon.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, (Double)32);
                // Centered horizontally within the full-width grid.
                newTabIcon.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                // Same name as the command's source, so the icon and the command read the same
                // BindingContext.
                imageSourceReference.Name = "SearchGrid";
                var __valueProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                // Chain for the icon's source: the binding, the image, the grid, then the
                // ancestors.
                var __valueProvider_IProvideValueTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { imageSourceBinding, newTabIcon, swipeGrid }.Concat(parentValues).ToArray(), typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Source"), nameScope);
                __valueProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), __valueProvider_IProvideValueTarget);
                __valueProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __valueProvider_IProvideValueTarget);
                var __namespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
                __namespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
                __namespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                __namespaceResolver.Add("b", "clr-namespace:Prism.Behaviors;assembly=Prism.Forms");
                __namespaceResolver.Add("behaviours", "clr-namespace:Docunet.Behaviours;assembly=Docunet");
                __namespaceResolver.Add("converters", "clr-namespace:Docunet.Converters");
                __namespaceResolver.Add("custom", "clr-namespace:Docunet.Views.Custom;assembly=Docunet");
                __namespaceResolver.Add("extensions", "clr-namespace:Dordetro.Core.Extensions;assembly=Dordetro.Core");
                __namespaceResolver.Add("flex", "clr-namespace:Flex.Controls;assembly=Flex");
                __namespaceResolver.Add("fu", "clr-namespace:Dordetro.Core.Utilities.Fonts;assembly=Dordetro.Core");
                __namespaceResolver.Add("inputLayout", "clr-namespace:Syncfusion.XForms.TextInputLayout;assembly=Syncfusion.Core.XForms");
                __namespaceResolver.Add("ios", "clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core");
                __namespaceResolver.Add("prism", "clr-namespace:Prism.Mvvm;assembly=Prism.Forms");
                __namespaceResolver.Add("selectors", "clr-namespace:Docunet.Selectors");
                __namespaceResolver.Add("sfl", "clr-namespace:Syncfusion.ListView.XForms;assembly=Syncfusion.SfListView.XForms");
                __namespaceResolver.Add("sfs", "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                __namespaceResolver.Add("syncEffectsView", "clr-namespace:Syncfusion.XForms.EffectsView;assembly=Syncfusion.Core.XForms");
                __namespaceResolver.Add("vcc", "clr-namespace:Dordetro.Core.Converters;assembly=Dordetro.Core");
                var __typeResolver = new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__namespaceResolver, typeof(SearchPage.LeftSwipeNewTabTemplateLoader).GetTypeInfo().Assembly);
                __valueProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), __typeResolver);
                // Error messages from the icon's source lookup point to its own position in the
                // markup.
                __valueProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(441, 33)));
                imageSourceBinding.Source = ((global::Xamarin.Forms.Xaml.IMarkupExtension)imageSourceReference).ProvideValue(__valueProvider);
                // The image source comes from the named element's context, so changing that
                // property updates the icon in every swiped row that uses this template.
                imageSourceBinding.Path = "BindingContext.OpenInNewTabImage";
                newTabIcon.SetBinding(global::Xamarin.Forms.Image.SourceProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)imageSourceBinding).ProvideValue(null));
                // Vertical centering applies within the Auto row, which is only as tall as the
                // icon.
                newTabIcon.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                newTabIcon.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, (Double)32);
                // The icon is the grid's only child.
                swipeGrid.Children.Add(newTabIcon);
                // The new grid goes back to the caller as the root of the template's content.
                return swipeGrid;
            }
        }
    }
}
