// Stand-in for the Windows Runtime's XAML list controls (Windows.UI.Xaml.Controls' ItemsControl, ListView,
// GridView, ListBox, ComboBox and their items; Windows.UI.Xaml.Data's ItemIndexRange), written for this
// project: no Windows runtime exists on Linux. Only what the project calls; a list holds its items and its
// selection and raises SelectionChanged when the selection changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;

namespace Windows.UI.Xaml.Data
{
    public sealed class ItemIndexRange
    {
        public ItemIndexRange(int firstIndex, uint length)
        {
            FirstIndex = firstIndex;
            Length = length;
        }

        /// <summary>
        /// FirstIndex and Length are internal here and there is no LastIndex, unlike the Windows
        /// class, which exposes all three publicly.
        /// </summary>
        internal int FirstIndex { get; }
        internal uint Length { get; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public enum ListViewSelectionMode { None = 0, Single = 1, Multiple = 2, Extended = 3 }

    /// <summary>
    /// Carries no added or removed items, unlike the Windows class, whose AddedItems and
    /// RemovedItems list what the change added and removed; a handler here has to read SelectedItem
    /// or SelectedItems instead.
    /// </summary>
    public sealed class SelectionChangedEventArgs : RoutedEventArgs
    {
        internal SelectionChangedEventArgs()
        {
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Carries nothing, unlike the Windows class, which gives the dragged Items and the DropResult.
    /// </summary>
    public sealed class DragItemsCompletedEventArgs
    {
        internal DragItemsCompletedEventArgs()
        {
        }
    }

    // Setting ItemsSource fills Items from the enumerable.
    public class ItemsControl : Control
    {
        private object itemsSource;

        internal ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; }

        /// <summary>
        /// Copies the enumerable into Items once: later changes to the source collection are not
        /// seen, and Items stays writable, whereas the Windows control follows an observable source
        /// and makes Items read-only while ItemsSource is set.
        /// </summary>
        public object ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                Items.Clear();
                if (value is IEnumerable items)
                {
                    foreach (object item in items)
                        Items.Add(item);
                }
            }
        }

        // Called after each change of Items
        internal virtual void ItemsChanged()
        {
        }

        internal override IEnumerable<object> StandInChildren()
        {
            return Items.OfType<FrameworkElement>();
        }

        internal override object StandInItem(int index)
        {
            return index >= 0 && index < Items.Count ? Items[index] : null;
        }
    }

    public sealed class ItemCollection : IObservableVector<object>
    {
        private readonly StandIn.ElementCollection<object> items;

        internal ItemCollection(ItemsControl owner)
        {
            items = new StandIn.ElementCollection<object>(owner, owner.ItemsChanged);
        }

        public object this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;

        public void Add(object item) => items.Add(item);
        public void Clear() => items.Clear();
        public bool Contains(object item) => items.Contains(item);
        public void CopyTo(object[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<object> GetEnumerator() => items.GetEnumerator();
        public int IndexOf(object item) => items.IndexOf(item);
        public void Insert(int index, object item) => items.Insert(index, item);
        public bool Remove(object item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ListViewBase : Selector
    {
        internal ListViewBase()
        {
        }

        public event TypedEventHandler<ListViewBase, DragItemsCompletedEventArgs> DragItemsCompleted;

        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public bool CanReorderItems { get; set; }
        public IList<object> SelectedItems => Selection;

        internal override ListViewSelectionMode StandInSelectionMode => SelectionMode;

        // Nothing scrolls here
        public void ScrollIntoView(object item)
        {
        }

        // The user drags an item to another position (the console's "slide NAME[INDEX] POSITION")
        internal void StandInReorder(object item, int position)
        {
            if (!CanReorderItems)
            {
                StandIn.Output.WriteLine($"{Name} does not reorder its items.");
                return;
            }
            Items.Remove(item);
            Items.Insert(Math.Clamp(position, 0, Items.Count), item);
            DragItemsCompleted?.Invoke(this, new DragItemsCompletedEventArgs());
        }

        public void SelectRange(ItemIndexRange itemIndexRange)
        {
            int count = (int)Math.Min(itemIndexRange.Length, (uint)Math.Max(0, Items.Count - itemIndexRange.FirstIndex));
            Select(Selection.Concat(Items.Skip(itemIndexRange.FirstIndex).Take(count)));
        }
    }

    public class ListView : ListViewBase
    {
        public ListView()
        {
        }
    }

    public class GridView : ListViewBase
    {
        public GridView()
        {
        }
    }

    public class ListViewItem : SelectorItem
    {
        public ListViewItem()
        {
        }
    }

    public class GridViewItem : SelectorItem
    {
        public GridViewItem()
        {
        }
    }

    public class ListBox : Selector
    {
        public ListBox()
        {
        }
    }

    // The console's "select" chooses from the drop-down and closes it: DropDownClosed.
    public class ComboBox : Selector
    {
        private bool isDropDownOpen;

        public ComboBox()
        {
        }

        public event EventHandler<object> DropDownClosed;

        public object Header { get; set; }

        public bool IsDropDownOpen
        {
            get { return isDropDownOpen; }
            set
            {
                // Opening raises nothing here, while the Windows ComboBox raises DropDownOpened;
                // only closing raises an event, DropDownClosed, with null arguments.
                if (isDropDownOpen == value)
                    return;
                isDropDownOpen = value;
                if (!value)
                    DropDownClosed?.Invoke(this, null);
            }
        }

        internal override void StandInSelect(string item)
        {
            isDropDownOpen = true;
            base.StandInSelect(item);
            IsDropDownOpen = false;
        }

        internal override string StandInShow()
        {
            return (isDropDownOpen ? "(open) " : "") + base.StandInShow();
        }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    // The selection is a list of items (the first one is SelectedItem); each change of it updates the
    // items' IsSelected and raises SelectionChanged.
    public class Selector : ItemsControl
    {
        private object[] announced = new object[0];
        private bool updating;

        internal Selector()
        {
            Selection = new StandIn.ElementCollection<object>(null, SelectionUpdated);
        }

        public event SelectionChangedEventHandler SelectionChanged;

        // The selected items, in the order they were selected
        internal StandIn.ElementCollection<object> Selection { get; }

        internal virtual ListViewSelectionMode StandInSelectionMode => ListViewSelectionMode.Single;

        public object SelectedItem
        {
            get { return Selection.Count > 0 ? Selection[0] : null; }
            set
            {
                if (value == null)
                    Select(new object[0]);
                else if (Items.Contains(value))
                    Select(new[] { value });
            }
        }

        // An index outside the items selects nothing and changes nothing
        public int SelectedIndex
        {
            get { return Selection.Count > 0 ? Items.IndexOf(Selection[0]) : -1; }
            set
            {
                if (value == -1)
                    Select(new object[0]);
                else if (value >= 0 && value < Items.Count)
                    Select(new[] { Items[value] });
            }
        }

        internal void Select(IEnumerable<object> items)
        {
            List<object> selection = items.Distinct().ToList();
            updating = true;
            Selection.Clear();
            foreach (object item in selection)
                Selection.Add(item);
            updating = false;
            SelectionUpdated();
        }

        // An item's IsSelected set: in Single mode it replaces the selection, else it adds to it
        internal void SetItemSelected(object item, bool selected)
        {
            if (!selected)
                Select(Selection.Where(other => !Equals(other, item)));
            else if (StandInSelectionMode == ListViewSelectionMode.Multiple || StandInSelectionMode == ListViewSelectionMode.Extended)
                Select(Selection.Append(item));
            else
                Select(new[] { item });
        }

        // The user taps an item: Multiple mode toggles it, the other modes select only it
        internal void TapItem(object item)
        {
            if (StandInSelectionMode == ListViewSelectionMode.None)
                return;
            if (StandInSelectionMode == ListViewSelectionMode.Multiple)
                SetItemSelected(item, !Selection.Contains(item));
            else
                Select(new[] { item });
        }

        private void SelectionUpdated()
        {
            if (updating || Selection.SequenceEqual(announced))
                return;
            announced = Selection.ToArray();
            foreach (SelectorItem item in Items.OfType<SelectorItem>())
                item.Selected = Selection.Contains(item);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        // Items taken out of the list leave the selection
        internal override void ItemsChanged()
        {
            if (Selection.Any(item => !Items.Contains(item)))
                Select(Selection.Where(Items.Contains));
        }

        // Selects the item whose text is that (case-insensitive), else the item at that index; in a list that
        // selects several, "FIRST..LAST" selects those items, as a tap on the first and a shift-tap on the last do
        internal override void StandInSelect(string item)
        {
            string[] range = item.Split("..");
            if (range.Length == 2 && StandInSelectionMode is ListViewSelectionMode.Multiple or ListViewSelectionMode.Extended
                && int.TryParse(range[0], out int first) && int.TryParse(range[1], out int last))
            {
                Select(Items.Skip(first).Take(last - first + 1));
                return;
            }
            int index = -1;
            for (int i = 0; i < Items.Count && index < 0; i++)
            {
                if (string.Equals(StandIn.ElementText.Of(Items[i]), item, StringComparison.OrdinalIgnoreCase))
                    index = i;
            }
            if (index < 0 && int.TryParse(item, out int number) && number >= 0 && number < Items.Count)
                index = number;
            if (index < 0)
            {
                StandIn.Output.WriteLine($"{Name} has no item '{item}'.");
                return;
            }
            SelectedIndex = index;
        }

        internal override string StandInShow()
        {
            var lines = new List<string> { $"{Items.Count} items, {Selection.Count} selected{StandIn.ElementText.State(this)}" };
            for (int i = 0; i < Items.Count; i++)
            {
                string mark = Selection.Contains(Items[i]) ? "[x]" : "[ ]";
                lines.Add($"  {i} {mark} {StandIn.ElementText.Line(StandIn.ElementText.Of(Items[i], true))}");
            }
            return string.Join("\n", lines);
        }
    }

    // A tap selects the item in its list (Multiple mode: toggles it), then raises Tapped.
    public class SelectorItem : ContentControl
    {
        internal SelectorItem()
        {
        }

        public bool IsSelected
        {
            get { return Selected; }
            set
            {
                if (Parent is Selector list && list.Items.Contains(this))
                    list.SetItemSelected(this, value);
                else
                    Selected = value;
            }
        }

        internal bool Selected { get; set; }

        internal override void StandInTap()
        {
            if (Parent is Selector list && list.Items.Contains(this))
                list.TapItem(this);
            RaiseTapped();
        }

        internal override void StandInSlide(double value)
        {
            if (Parent is ListViewBase list && list.Items.Contains(this))
                list.StandInReorder(this, (int)value);
            else
                base.StandInSlide(value);
        }

        // A double tap is a tap, then the second tap
        internal override void StandInDoubleTap()
        {
            StandInTap();
            RaiseDoubleTapped();
        }

        internal override string StandInShow()
        {
            return (Selected ? "[x] " : "[ ] ") + StandIn.ElementText.Line(StandIn.ElementText.Of(Content, true)) + StandIn.ElementText.State(this);
        }
    }
}
