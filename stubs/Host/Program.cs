// Device stand-in (program DocunetHost): plays MainActivity's part — sets up the platform, registers the platform's
// services, starts the app — and is the screen and the finger: it reads typed commands on stdin and prints what is
// on screen. Commands: screen, tap NAME|TEXT|@N, hold NAME|TEXT|@N, type NAME TEXT, select NAME INDEX|TEXT,
// drag NAME FROM TO, toggle NAME, back, answer BUTTON, js MESSAGE, jsresult VALUE, push, sleep, resume, wait SECONDS, quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Docunet.Droid.Externals;
using Docunet.External;
using Docunet.Internal;
using Docunet.Native;
using Docunet.Services;
using Docunet.Utilities.UriScheme;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Host
{
    public static class Program
    {
        private static MainThreadDispatcher main;
        private static App app;
        private static AlertArguments alert;
        private static ActionSheetArguments actionSheet;
        private static List<Element> onScreen = new List<Element>();

        public static int Main(string[] args)
        {
            main = MainThreadDispatcher.StartThread();
            HeadlessPlatformServices.Install(main);
            RegisterPlatformServices();
            main.Invoke(Start(args));
            var input = Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }

        /// <summary>The platform's implementations, as the Android project registers them.</summary>
        public static void RegisterPlatformServices()
        {
            DependencyService.RegisterSingleton<Docunet.Services.IAppService>(new HostAppService());
            DependencyService.RegisterSingleton<Dordetro.Core.Services.Interfaces.IAppService>(new HostAppService());
            DependencyService.RegisterSingleton<IPermissionsService>(new HostPermissionsService());
            DependencyService.RegisterSingleton<ISearch>(new Search());
            DependencyService.RegisterSingleton<IAnnotate>(new Annotate());
            DependencyService.RegisterSingleton<IAssemblyDependency>(new HostAssemblyDependency());
            DependencyService.RegisterSingleton<IDisplayConfiguration>(new HostDisplayConfiguration());
            DependencyService.RegisterSingleton<IOrientationHandler>(new HostOrientationHandler());
            DependencyService.RegisterSingleton<IDocunetImportAdapter>(new HostImportAdapter());
            DependencyService.RegisterSingleton<INoSleepService>(new HostNoSleepService());
        }

        private static Action Start(string[] args)
        {
            return () =>
            {
                var display = DeviceDisplay.MainDisplayInfo;
                App.NavigationBarHeight = 0;
                App.ScreenWidth = (int)(display.Width / display.Density);
                App.ScreenHeight = (int)(display.Height / display.Density);
                var link = args.SkipWhile(a => a != "--link").Skip(1).FirstOrDefault();
                if (link != null && Uri.TryCreate(link, UriKind.Absolute, out var linkUri))
                {
                    URISchemeSingleton.GetInstance().UriScheme = linkUri;
                }
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Program), Page.AlertSignalName, (page, arguments) => alert = arguments);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Program), Page.ActionSheetSignalName, (page, arguments) => actionSheet = arguments);
                app = new App();
                app.PageAppearing += (sender, page) => EnablePlatform(page);
                app.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(app.MainPage); };
                app.ModalPushed += (sender, e) => Show(e.Modal);
                app.ModalPopped += (sender, e) => e.Modal.SendDisappearing();
                PopupNavigation.Instance.Pushed += (sender, e) => EnablePlatform(e.Page);
                Show(app.MainPage);
                app.SendStart();
            };
        }

        private static readonly HashSet<NavigationPage> navigationPages = new HashSet<NavigationPage>();
        private static readonly HashSet<TabbedPage> tabbedPages = new HashSet<TabbedPage>();

        /// <summary>
        /// What the renderers do when they show a page: it and its visible children appear; a tab switch makes the old
        /// tab disappear and the new one appear; a push or pop in a navigation page does the same for its pages.
        /// </summary>
        private static void Show(Page page)
        {
            if (page == null)
            {
                return;
            }
            EnablePlatform(page);
            if (page is TabbedPage tabs && tabbedPages.Add(tabs))
            {
                tabs.PropertyChanging += (sender, e) => { if (e.PropertyName == nameof(TabbedPage.CurrentPage)) tabs.CurrentPage?.SendDisappearing(); };
                tabs.CurrentPageChanged += (sender, e) => tabs.CurrentPage?.SendAppearing();
            }
            if (page is NavigationPage navigation && navigationPages.Add(navigation))
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                    {
                        stack[stack.Count - 2].SendDisappearing();
                    }
                    EnablePlatform(e.Page);
                    e.Page.SendAppearing();
                };
                navigation.Popped += (sender, e) => { e.Page.SendDisappearing(); navigation.CurrentPage?.SendAppearing(); };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                    {
                        popped.SendDisappearing();
                    }
                    navigation.CurrentPage?.SendAppearing();
                };
            }
            page.SendAppearing();
            if (page is MasterDetailPage masterDetail)
            {
                Show(masterDetail.Master);
                Show(masterDetail.Detail);
            }
        }

        private static void Run(string line)
        {
            main.Invoke(() => Pages().ToList().ForEach(EnablePlatform));
            var parts = line.Split(' ', 2);
            var argument = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "screen":
                    main.Invoke(() => Console.Write(Screen()));
                    break;
                case "tap":
                    main.Invoke(() => Tap(Find(argument)));
                    break;
                case "hold":
                    main.Invoke(() => Hold(Find(argument)));
                    break;
                case "type":
                    var typed = argument.Split(' ', 2);
                    main.Invoke(() => Type(Find(typed[0]), typed.Length > 1 ? typed[1] : ""));
                    break;
                case "select":
                    var selected = argument.Split(' ', 2);
                    main.Invoke(() => Select(Find(selected[0]), selected.Length > 1 ? selected[1] : "0"));
                    break;
                case "drag":
                    var dragged = argument.Split(' ');
                    main.Invoke(() => Drag(Find(dragged[0]), int.Parse(dragged[1]), int.Parse(dragged[2])));
                    break;
                case "toggle":
                    main.Invoke(() => Toggle(Find(argument)));
                    break;
                case "back":
                    main.Invoke(Back);
                    break;
                case "answer":
                    main.Invoke(() => Answer(argument));
                    break;
                case "js":
                    main.Invoke(() => WebView().SendScriptMessage(argument));
                    break;
                case "jsresult":
                    main.Invoke(() => WebView().QueueScriptResult(argument));
                    break;
                case "push":
                    // As the messaging service does: on its own thread, not the main thread.
                    app.MessageRecieved();
                    break;
                case "sleep":
                    main.Invoke(app.SendSleep);
                    break;
                case "resume":
                    main.Invoke(app.SendResume);
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                default:
                    throw new ArgumentException("unknown command " + parts[0]);
            }
        }

        /// <summary>The pages on screen, bottom first: the main page, modal pages, popups.</summary>
        private static IEnumerable<Page> Pages()
        {
            if (app.MainPage == null)
            {
                yield break;
            }
            yield return app.MainPage;
            foreach (var modal in app.MainPage.Navigation.ModalStack)
            {
                yield return modal;
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                yield return popup;
            }
        }

        private static Page TopPage => Pages().LastOrDefault();

        private static string Screen()
        {
            var text = new System.Text.StringBuilder();
            onScreen = new List<Element>();
            foreach (var page in Pages())
            {
                text.AppendLine($"[{page.GetType().Name}] {page.Title}");
                Describe(page, Names(page), 1, text);
            }
            if (alert != null)
            {
                text.AppendLine($"[alert] {alert.Title}: {alert.Message} | {alert.Accept} | {alert.Cancel}");
            }
            if (actionSheet != null)
            {
                text.AppendLine($"[action sheet] {actionSheet.Title}: {string.Join(" | ", actionSheet.Buttons)} | {actionSheet.Cancel}");
            }
            return text.ToString();
        }

        private static void Describe(Element element, Dictionary<Element, string> names, int depth, System.Text.StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var shown = Shown(element);
            names.TryGetValue(element, out var name);
            if (shown != null || name != null)
            {
                onScreen.Add(element);
                text.AppendLine($"{new string(' ', depth * 2)}@{onScreen.Count - 1} {element.GetType().Name}{(name != null ? " #" + name : "")}{(shown != null ? ": " + shown : "")}");
            }
            if (element is TabbedPage tabs)
            {
                text.AppendLine($"{new string(' ', depth * 2 + 2)}tabs: {string.Join(" | ", tabs.Children.Select(t => (string.IsNullOrEmpty(t.Title) ? $"<{t.GetType().Name}>" : t.Title) + (t == tabs.CurrentPage ? "*" : "") + Badge(t)))}");
            }
            if (element is Page page && !(element is ContentPage))
            {
                foreach (var child in CurrentChildren(page))
                {
                    Describe(child, child is Page ? Names(child) : names, depth + 1, text);
                }
                return;
            }
            foreach (var child in Children(element))
            {
                Describe(child, child is Page ? Names(child) : MergeNames(names, child), depth + 1, text);
            }
        }

        /// <summary>An element's children; a list view's rows are the cells the renderer would create.</summary>
        private static List<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list:
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    return Enumerable.Range(0, cells.Count).Select(i => (Element)cells[i]).ToList();
                case ViewCell cell:
                    return new List<Element> { cell.View }.Where(v => v != null).ToList();
                default:
                    return ((IElementController)element).LogicalChildren.ToList();
            }
        }

        private static IEnumerable<Element> CurrentChildren(Page page)
        {
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    return new Element[] { masterDetail.IsPresented || masterDetail.MasterBehavior == MasterBehavior.Split ? masterDetail.Master : null, masterDetail.Detail }.Where(p => p != null);
                case NavigationPage navigation:
                    return new Element[] { navigation.CurrentPage }.Where(p => p != null);
                case TabbedPage tabbed:
                    return new Element[] { tabbed.CurrentPage }.Where(p => p != null);
                default:
                    return ((IElementController)page).LogicalChildren;
            }
        }

        private static string Badge(Page tab)
        {
            var badge = tab.GetValue(Docunet.Views.Badge.TabBadge.BadgeTextProperty) as string;
            return string.IsNullOrEmpty(badge) ? "" : $" ({badge})";
        }

        /// <summary>What a person sees of an element: its text or value.</summary>
        private static string Shown(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text;
                case Button button:
                    return "[" + (string.IsNullOrEmpty(button.Text) ? (button.ImageSource as FileImageSource)?.File : button.Text) + "]";
                case Entry entry:
                    return $"'{entry.Text}' ({entry.Placeholder})";
                case Editor editor:
                    return $"'{editor.Text}'";
                case SearchBar search:
                    return $"'{search.Text}' ({search.Placeholder})";
                case Switch toggle:
                    return toggle.IsToggled ? "on" : "off";
                case CheckBox check:
                    return check.IsChecked ? "checked" : "unchecked";
                case Picker picker:
                    return $"{(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(none)")} of {picker.Items.Count}: {string.Join(" | ", picker.Items)}";
                case Slider slider:
                    return slider.Value.ToString();
                case Image image:
                    return image.Source?.ToString();
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "busy" : null;
                case WebView.FormsWebView web:
                    return $"web view {web.LoadedSource ?? web.Source}";
            }
            var type = element.GetType();
            foreach (var property in new[] { "Text", "IsOn", "Value", "Progress", "BadgeText", "ItemsSource" })
            {
                var info = type.GetProperty(property);
                if (info != null && type.Namespace != "Xamarin.Forms")
                {
                    var value = info.GetValue(element);
                    return property == "ItemsSource" ? (value is IEnumerable items ? items.Cast<object>().Count() + " items" : null) : value?.ToString();
                }
            }
            return null;
        }

        /// <summary>x:Name fields of a page or templated view.</summary>
        private static Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            for (var type = root.GetType(); type != null && IsAppType(type); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(root) is Element element && !names.ContainsKey(element))
                    {
                        names[element] = field.Name;
                    }
                }
            }
            return names;
        }

        private static bool IsAppType(Type type) => type.Assembly.GetName().Name == "Docunet" || type.Assembly.GetName().Name == "Dordetro.Core";

        private static Dictionary<Element, string> MergeNames(Dictionary<Element, string> names, Element child)
        {
            if (child is ContentView && IsAppType(child.GetType()))
            {
                foreach (var pair in Names(child))
                {
                    names.TryAdd(pair.Key, pair.Value);
                }
            }
            return names;
        }

        private static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            var children = element is Page page && !(element is ContentPage) ? CurrentChildren(page) : Children(element);
            foreach (var child in children.ToList())
            {
                foreach (var descendant in Visible(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>The element named so, or showing that text, on the top page first; @N is the element at position N of `screen`.</summary>
        private static Element Find(string nameOrText)
        {
            if (nameOrText.StartsWith("@") && int.TryParse(nameOrText.Substring(1), out var position))
            {
                Screen();
                return position < onScreen.Count ? onScreen[position] : throw new ArgumentException("nothing on screen at " + nameOrText);
            }
            foreach (var page in Pages().Reverse())
            {
                var names = new Dictionary<Element, string>();
                foreach (var element in Visible(page))
                {
                    foreach (var pair in Names(element))
                    {
                        names.TryAdd(pair.Key, pair.Value);
                    }
                }
                var found = Visible(page).FirstOrDefault(e => names.TryGetValue(e, out var n) && n == nameOrText)
                    ?? Visible(page).OfType<TabbedPage>().SelectMany(t => t.Children).FirstOrDefault(t => t.Title == nameOrText || t.GetType().Name == nameOrText)
                    ?? Visible(page).FirstOrDefault(e => Shown(e)?.Trim('[', ']') == nameOrText)
                    ?? Visible(page).FirstOrDefault(e => Shown(e)?.Contains(nameOrText) == true)
                    ?? Visible(page).FirstOrDefault(e => (e as Page)?.Title == nameOrText);
                if (found != null)
                {
                    return found;
                }
            }
            throw new ArgumentException("nothing on screen is named or shows " + nameOrText);
        }

        /// <summary>The view a finger touches at the element's place: a later sibling in the same grid cell that takes touches.</summary>
        private static Element OnTop(Element element)
        {
            for (var current = element; current?.Parent != null; current = current.Parent)
            {
                if (current.Parent is Grid grid && current is View view)
                {
                    var siblings = grid.Children.ToList();
                    int row = Grid.GetRow(view), column = Grid.GetColumn(view);
                    // Only a later sibling sharing a Grid cell can cover the element here, whereas
                    // Android hit-tests every view drawn over the touch point.
                    var over = siblings.Skip(siblings.IndexOf(view) + 1).FirstOrDefault(o => o.IsVisible && !o.InputTransparent
                        && (o.GestureRecognizers.Count > 0 || o.GetType().GetMethod("SendLongPress") != null)
                        && Grid.GetRow(o) <= row && row < Grid.GetRow(o) + Grid.GetRowSpan(o) && Grid.GetColumn(o) <= column && column < Grid.GetColumn(o) + Grid.GetColumnSpan(o));
                    if (over != null)
                    {
                        return over;
                    }
                }
            }
            return element;
        }

        private static void Tap(Element element)
        {
            element = OnTop(element);
            if (element is Page tab && tab.Parent is TabbedPage tabs)
            {
                tabs.CurrentPage = tab;
                return;
            }
            if (element is Button button)
            {
                // Raises Clicked alone; a finger on Android's button also raises Pressed before it
                // and Released after it.
                button.SendClicked();
                return;
            }
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is View view)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                    {
                        // Every tap recognizer of the view fires, whatever its
                        // NumberOfTapsRequired, whereas on Android one that needs two taps fires
                        // only on a double tap.
                        taps.ForEach(tap => tap.SendTapped(view));
                        return;
                    }
                }
                if (current is ListView rows)
                {
                    var cells = ((ITemplatedItemsView<Cell>)rows).TemplatedItems;
                    // The row is found by matching BindingContext, so when two rows are bound to
                    // one item the first of them is tapped, whereas Android's renderer passes the
                    // position that was touched.
                    var index = Enumerable.Range(0, cells.Count).First(i => cells[i].BindingContext == element.BindingContext);
                    rows.NotifyRowTapped(index, cells[index]);
                    return;
                }
                if (InvokeHook(current, "SendItemTapped", element.BindingContext))
                {
                    return;
                }
            }
            throw new ArgumentException("nothing to tap there");
        }

        private static void Hold(Element element)
        {
            element = OnTop(element);
            for (var current = element; current != null; current = current.Parent)
            {
                if (InvokeHook(current, "SendLongPress", null) || InvokeHook(current, "SendLongPressed", null) || InvokeHook(current, "SendItemHolding", element.BindingContext))
                {
                    return;
                }
            }
            throw new ArgumentException("nothing to hold there");
        }

        /// <summary>Calls a control's stand-in hook (a list's SendItemTapped, a view's SendLongPress, ...).</summary>
        private static bool InvokeHook(Element element, string hook, object item)
        {
            var method = element.GetType().GetMethods().FirstOrDefault(m => m.Name == hook && m.GetParameters().Length == (item == null && hook.StartsWith("SendLong") ? 0 : 1));
            if (method == null)
            {
                return false;
            }
            method.Invoke(element, method.GetParameters().Length == 0 ? null : new[] { item });
            return true;
        }

        private static void Type(Element element, string text)
        {
            switch (element)
            {
                // The whole text lands in one change and Completed follows at once, whereas on
                // Android each keystroke changes Text and Completed comes only from the keyboard's
                // done key.
                case Entry entry:
                    entry.Text = text;
                    entry.SendCompleted();
                    break;
                case SearchBar search:
                    search.Text = text;
                    search.OnSearchButtonPressed();
                    break;
                case InputView input:
                    input.Text = text;
                    break;
                case Slider slider:
                    slider.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    var value = element.GetType().GetProperty("Value");
                    if (value != null && value.PropertyType == typeof(double))
                    {
                        value.SetValue(element, double.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    }
                    var inner = Visible(element).OfType<InputView>().FirstOrDefault() ?? throw new ArgumentException("nothing to type into");
                    Type(inner, text);
                    break;
            }
        }

        private static void Select(Element element, string choice)
        {
            if (element is Picker picker)
            {
                // A text that is not among Items gives -1 and clears the selection, which the
                // Android picker dialog cannot do.
                picker.SelectedIndex = int.TryParse(choice, out var index) ? index : picker.Items.IndexOf(choice);
                return;
            }
            var items = (element.GetType().GetProperty("ItemsSource")?.GetValue(element) as IEnumerable)?.Cast<object>().ToList()
                ?? throw new ArgumentException("nothing to select from");
            var item = int.TryParse(choice, out var position) ? items[position] : items.First(i => i.ToString() == choice);
            if (!InvokeHook(element, "SendItemTapped", item))
            {
                throw new ArgumentException("nothing to select from");
            }
        }

        /// <summary>A list's row dragged from one displayed position and dropped at another.</summary>
        private static void Drag(Element element, int from, int to)
        {
            var list = element as Syncfusion.ListView.XForms.SfListView;
            if (list?.AllowDragAndDrop != true)
            {
                throw new ArgumentException("nothing to drag in");
            }
            list.SendItemDragged(list.DataSource.DisplayItems[from], to);
        }

        private static void Toggle(Element element)
        {
            switch (element)
            {
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    break;
                default:
                    var isOn = element.GetType().GetProperty("IsOn") ?? element.GetType().GetProperty("IsToggled") ?? throw new ArgumentException("nothing to toggle");
                    isOn.SetValue(element, !(isOn.GetValue(element) as bool? ?? false));
                    break;
            }
        }

        /// <summary>The back button: the top popup, modal page or page handles it, else the platform pops, else the app goes home.</summary>
        private static async void Back()
        {
            var top = TopPage;
            if (top != null && PopupNavigation.Instance.PopupStack.Contains(top))
            {
                // The popup is popped without being asked through SendBackButtonPressed, whereas
                // Rg.Plugins.Popup on Android first lets the popup page keep itself open.
                await PopupNavigation.Instance.PopAsync();
                return;
            }
            if (top == null || top.SendBackButtonPressed())
            {
                return;
            }
            if (app.MainPage.Navigation.ModalStack.Contains(top))
            {
                await app.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                Console.WriteLine("home: the app is in the background");
                app.SendSleep();
            }
        }

        private static void Answer(string button)
        {
            if (alert != null)
            {
                var answered = alert;
                alert = null;
                // Any text other than Accept answers false, whereas Android's dialog offers only
                // its two buttons.
                answered.SetResult(button == answered.Accept);
            }
            else if (actionSheet != null)
            {
                var answered = actionSheet;
                actionSheet = null;
                // Any text is handed back, even one that is not a listed button, whereas Android's
                // sheet returns only a listed button or Cancel.
                answered.SetResult(button);
            }
            else
            {
                throw new ArgumentException("no alert is open");
            }
        }

        private static WebView.FormsWebView WebView()
        {
            return Pages().Reverse().SelectMany(Visible).OfType<WebView.FormsWebView>().FirstOrDefault() ?? throw new ArgumentException("no web view on screen");
        }

        /// <summary>The renderer marks what it shows as live (alerts wait for it).</summary>
        private static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                EnablePlatform(child);
            }
        }
    }
}
