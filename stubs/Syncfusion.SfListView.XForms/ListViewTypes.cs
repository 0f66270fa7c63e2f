// Stand-in for the Syncfusion.SfListView.XForms package (Syncfusion.ListView.XForms): the
// enumerations, event arguments and helper types of SfListView, written from the app's callers.
using System;
using System.Collections.Generic;
using Syncfusion.DataSource.Extensions;
using Syncfusion.GridCommon.ScrollAxis;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End
    }

    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public enum TouchGesture
    {
        OnTap,
        OnDoubleTap,
        OnHold
    }

    public enum DragAction
    {
        Start,
        Dragging,
        Drop
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemHoldingEventArgs : EventArgs
    {
        public ItemHoldingEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public ItemAppearingEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemDisappearingEventArgs : EventArgs
    {
        public ItemDisappearingEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public ItemDraggingEventArgs(DragAction action, object itemData, int oldIndex, int newIndex)
        {
            Action = action;
            ItemData = itemData;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public DragAction Action { get; }
        public object ItemData { get; }
        public int OldIndex { get; }
        public int NewIndex { get; }
        public bool Handled { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public class GroupExpandCollapseChangedEventArgs : EventArgs
    {
        public GroupExpandCollapseChangedEventArgs(IList<GroupResult> groups)
        {
            Groups = groups;
        }

        public IList<GroupResult> Groups { get; }
    }

    /// <summary>Asks for the size of one row; set ItemSize (Size is the same value) and Handled.</summary>
    public class QueryItemSizeEventArgs : EventArgs
    {
        public QueryItemSizeEventArgs(object itemData, int rowIndex, double itemSize)
        {
            ItemData = itemData;
            RowIndex = rowIndex;
            ItemSize = itemSize;
        }

        public object ItemData { get; }
        public object DataItem => ItemData;
        public int RowIndex { get; }
        public double ItemSize { get; set; }
        public double Size { get => ItemSize; set => ItemSize = value; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Scrolls the list to a row. There is no viewport here: every row is always present, so a
    /// scroll changes nothing that can be seen.
    /// </summary>
    public class LayoutBase
    {
        public void ScrollToRowIndex(int rowIndex, bool disableAnimation = false)
        {
        }

        public void ScrollToRowIndex(int rowIndex, ScrollToPosition position, bool disableAnimation = false)
        {
        }
    }

    /// <summary>The row container of a list; ScrollRows is its row scroll axis.</summary>
    public class VisualContainer
    {
        internal PixelScrollAxis ScrollRows { get; } = new PixelScrollAxis();
    }

    /// <summary>Computes a row's size: the list's ItemSize.</summary>
    public class BaseAutoFit
    {
        readonly SfListView listView;

        internal BaseAutoFit(SfListView listView)
        {
            this.listView = listView;
        }

        public double CalculateItemSize(object item, int rowIndex, bool isMeasured, bool isHeader)
        {
            return listView.ItemSize;
        }
    }

    /// <summary>A scroll view that reports its vertical offset (ScrollY, Scrolled).</summary>
    public class ExtendedScrollView : ScrollView
    {
    }
}

namespace Syncfusion.XForms.ListView
{
    /// <summary>The text of a group header; styled through TextSize.</summary>
    public class GroupHeaderTextView : Label
    {
        public static readonly BindableProperty TextSizeProperty = BindableProperty.Create(nameof(TextSize), typeof(double), typeof(GroupHeaderTextView), 14d,
            propertyChanged: (b, o, n) => ((GroupHeaderTextView)b).FontSize = (double)n);

        public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }
    }
}
