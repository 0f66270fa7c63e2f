// Stand-in for the Syncfusion.Buttons.XForms package (Syncfusion.XForms.Buttons.SfChipGroup and
// the event arguments the app names as Syncfusion.Buttons.XForms.SfChip.*), written from the
// app's callers.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using ChipArgs = Syncfusion.Buttons.XForms.SfChip;

namespace Syncfusion.Buttons.XForms
{
    public static class SfChip
    {
        public class SelectionChangingEventArgs : EventArgs
        {
            public SelectionChangingEventArgs(object addedItem, object removedItem)
            {
                AddedItem = addedItem;
                RemovedItem = removedItem;
            }

            public object AddedItem { get; }
            public object RemovedItem { get; }
            public bool Cancel { get; set; }
        }

        public class SelectionChangedEventArgs : EventArgs
        {
            public SelectionChangedEventArgs(object addedItem, object removedItem)
            {
                AddedItem = addedItem;
                RemovedItem = removedItem;
            }

            public object AddedItem { get; }
            public object RemovedItem { get; }
        }
    }
}

namespace Syncfusion.XForms.Buttons
{
    public enum SfChipsType
    {
        Input,
        Choice,
        Filter,
        Action
    }

    /// <summary>
    /// A group of chips, one per ItemsSource item (from ItemTemplate, or an SfChip showing
    /// DisplayMemberPath), laid out in ChipLayout. A tap on a chip (its TapGestureRecognizer, or
    /// SendChipTapped) selects or deselects the item: Choice keeps one SelectedItem; Filter, or
    /// any group with SelectedItems set, toggles the item in SelectedItems. SelectionChanging
    /// (which may cancel) comes before the change, SelectionChanged after it.
    /// </summary>
    public class SfChipGroup : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = CreateChipsProperty(nameof(ItemsSource), typeof(IEnumerable), null);
        public static readonly BindableProperty ItemTemplateProperty = CreateChipsProperty(nameof(ItemTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty DisplayMemberPathProperty = CreateChipsProperty(nameof(DisplayMemberPath), typeof(string), null);
        public static readonly BindableProperty ChipLayoutProperty = CreateChipsProperty(nameof(ChipLayout), typeof(Layout<View>), null);
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(SfChipsType), typeof(SfChipGroup), SfChipsType.Input);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfChipGroup), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfChipGroup)b).UpdateChips());
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList), typeof(SfChipGroup), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfChipGroup)b).OnSelectedItemsChanged((IList)o, (IList)n));
        /// <summary>
        /// ChipPadding and SelectionIndicatorColor are only stored in this stub and no chip uses
        /// them, while the package pads its chips and draws the selection indicator in that colour.
        /// </summary>
        public static readonly BindableProperty ChipPaddingProperty = BindableProperty.Create(nameof(ChipPadding), typeof(Thickness), typeof(SfChipGroup), default(Thickness));
        public static readonly BindableProperty SelectedChipBackgroundColorProperty = BindableProperty.Create(nameof(SelectedChipBackgroundColor), typeof(Color), typeof(SfChipGroup), Color.Default);
        public static readonly BindableProperty SelectedChipTextColorProperty = BindableProperty.Create(nameof(SelectedChipTextColor), typeof(Color), typeof(SfChipGroup), Color.Default);
        public static readonly BindableProperty SelectionIndicatorColorProperty = BindableProperty.Create(nameof(SelectionIndicatorColor), typeof(Color), typeof(SfChipGroup), Color.Default);

        public SfChipGroup()
        {
            BuildChips();
        }

        public event EventHandler<ChipArgs.SelectionChangingEventArgs> SelectionChanging;
        public event EventHandler<ChipArgs.SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public Layout<View> ChipLayout { get => (Layout<View>)GetValue(ChipLayoutProperty); set => SetValue(ChipLayoutProperty, value); }
        public SfChipsType Type { get => (SfChipsType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public Thickness ChipPadding { get => (Thickness)GetValue(ChipPaddingProperty); set => SetValue(ChipPaddingProperty, value); }
        public Color SelectedChipBackgroundColor { get => (Color)GetValue(SelectedChipBackgroundColorProperty); set => SetValue(SelectedChipBackgroundColorProperty, value); }
        public Color SelectedChipTextColor { get => (Color)GetValue(SelectedChipTextColorProperty); set => SetValue(SelectedChipTextColorProperty, value); }
        public Color SelectionIndicatorColor { get => (Color)GetValue(SelectionIndicatorColorProperty); set => SetValue(SelectionIndicatorColorProperty, value); }

        /// <summary>Device stand-in hook: a tap on the chip of an item.</summary>
        public void SendChipTapped(object item)
        {
            // Setting SelectedItems makes a group of any Type toggle items in it here, whereas the
            // package keeps multiple selection for Filter groups.
            bool multiple = Type == SfChipsType.Filter || SelectedItems != null;
            // Without SelectedItems, Input and Action chips ignore a tap in this stub, while the
            // package's Input chips carry a close button that removes their item and its Action
            // chips run the group's Command.
            if (!multiple && Type != SfChipsType.Choice)
            {
                return;
            }
            bool selected = multiple ? SelectedItems.Contains(item) : Equals(SelectedItem, item);
            object added = selected ? null : item;
            object removed = selected ? item : (multiple ? null : SelectedItem);
            var changing = new ChipArgs.SelectionChangingEventArgs(added, removed);
            SelectionChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                return;
            }
            if (multiple)
            {
                if (selected)
                {
                    SelectedItems.Remove(item);
                }
                else
                {
                    SelectedItems.Add(item);
                }
            }
            else
            {
                SelectedItem = added;
            }
            UpdateChips();
            SelectionChanged?.Invoke(this, new ChipArgs.SelectionChangedEventArgs(added, removed));
        }

        static BindableProperty CreateChipsProperty(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(SfChipGroup), defaultValue, propertyChanged: (b, o, n) =>
            {
                var group = (SfChipGroup)b;
                if (name == nameof(ItemsSource))
                {
                    if (o is INotifyCollectionChanged oldItems)
                    {
                        oldItems.CollectionChanged -= group.OnItemsChanged;
                    }
                    if (n is INotifyCollectionChanged newItems)
                    {
                        newItems.CollectionChanged += group.OnItemsChanged;
                    }
                }
                group.BuildChips();
            });
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildChips();
        }

        void OnSelectedItemsChanged(IList oldItems, IList newItems)
        {
            if (oldItems is INotifyCollectionChanged oldNotifier)
            {
                oldNotifier.CollectionChanged -= OnSelectionCollectionChanged;
            }
            if (newItems is INotifyCollectionChanged newNotifier)
            {
                newNotifier.CollectionChanged += OnSelectionCollectionChanged;
            }
            UpdateChips();
        }

        void OnSelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateChips();
        }

        void BuildChips()
        {
            var layout = ChipLayout ?? new FlexLayout { Wrap = Xamarin.Forms.FlexWrap.Wrap, Direction = FlexDirection.Row };
            layout.Children.Clear();
            Content = layout;
            if (ItemsSource == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var content = (ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate)?.CreateContent();
                var chip = content as View ?? (content as ViewCell)?.View ?? new Syncfusion.XForms.Buttons.SfChip { Text = DisplayText(item) };
                chip.BindingContext = item;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => SendChipTapped(item);
                chip.GestureRecognizers.Add(tap);
                layout.Children.Add(chip);
            }
            UpdateChips();
        }

        string DisplayText(object item)
        {
            if (item != null && !string.IsNullOrEmpty(DisplayMemberPath))
            {
                return item.GetType().GetRuntimeProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
            }
            return item?.ToString();
        }

        /// <summary>Marks the chips this group made itself as checked when their item is selected.</summary>
        void UpdateChips()
        {
            if (!(Content is Layout<View> layout) || ItemTemplate != null)
            {
                return;
            }
            foreach (var chip in layout.Children.OfType<Syncfusion.XForms.Buttons.SfChip>())
            {
                bool selected = SelectedItems != null ? SelectedItems.Contains(chip.BindingContext) : Equals(SelectedItem, chip.BindingContext);
                chip.IsChecked = selected;
                chip.BackgroundColor = selected ? SelectedChipBackgroundColor : Color.Default;
                chip.TextColor = selected ? SelectedChipTextColor : Color.Default;
            }
        }
    }
}
