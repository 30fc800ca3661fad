// Stand-in for the Windows Runtime's XAML controls (Windows.UI.Xaml.Controls and .Controls.Primitives:
// buttons, toggles, text, panels, borders, popups, sliders, menus, command bars; Windows.UI.Xaml.Media's
// brushes), written for this project: no Windows runtime exists on Linux. Only what the project calls;
// the controls are property holders with the events the project uses. The lists are in Controls.Lists.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Media
{
    public class Brush : DependencyObject
    {
        internal Brush()
        {
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }

    public interface ICommandBarElement
    {
    }

    public sealed class TextChangedEventArgs : RoutedEventArgs
    {
        internal TextChangedEventArgs()
        {
        }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class Button : ButtonBase
    {
        private FlyoutBase flyout;

        public Button()
        {
        }

        public FlyoutBase Flyout
        {
            get { return flyout; }
            set { flyout = value; }
        }

        internal override IEnumerable<object> StandInChildren()
        {
            IEnumerable<object> items = flyout is MenuFlyout menu ? menu.Items : Enumerable.Empty<object>();
            return base.StandInChildren().Concat(items);
        }

        /// <summary>
        /// A tap in this stub raises Tapped and Click but never shows the attached Flyout, unlike
        /// Windows, where clicking a Button opens its Flyout. Here the items of a MenuFlyout are
        /// reached as the button's children through StandInChildren instead.
        /// </summary>
        internal override void StandInTap()
        {
            RaiseTapped();
            RaiseClick();
        }
    }

    public class AppBarButton : Button, ICommandBarElement
    {
        public AppBarButton()
        {
        }

        public string Label { get; set; } = "";

        internal override string StandInCaption()
        {
            return Label;
        }
    }

    public class AppBarToggleButton : ToggleButton, ICommandBarElement
    {
        public AppBarToggleButton()
        {
        }

        public string Label { get; set; } = "";

        internal override string StandInCaption()
        {
            return Label;
        }
    }

    public class CheckBox : ToggleButton
    {
        public CheckBox()
        {
        }
    }

    // Checking one radio button unchecks the others of its group: the same GroupName under the same root,
    // or, without a GroupName, the same parent.
    public class RadioButton : ToggleButton
    {
        public RadioButton()
        {
        }

        public string GroupName { get; set; } = "";

        internal override void StandInToggle()
        {
            IsChecked = true;
        }

        internal override void StandInChecked()
        {
            IEnumerable<RadioButton> group;
            if (string.IsNullOrEmpty(GroupName))
            {
                group = Parent is FrameworkElement parent
                    ? parent.StandInChildren().OfType<RadioButton>().Where(button => string.IsNullOrEmpty(button.GroupName))
                    : Enumerable.Empty<RadioButton>();
            }
            else
            {
                FrameworkElement root = this;
                while (root.Parent is FrameworkElement parent)
                    root = parent;
                group = StandIn.ElementText.Descendants(root).OfType<RadioButton>().Where(button => button.GroupName == GroupName);
            }
            foreach (RadioButton button in group.ToList())
            {
                if (button != this)
                    button.IsChecked = false;
            }
        }
    }

    public sealed class TextBlock : FrameworkElement
    {
        private string text = "";

        public TextBlock()
        {
        }

        public double FontSize { get; set; } = 14;
        public FontWeight FontWeight { get; set; } = FontWeights.Normal;
        public Brush Foreground { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public Thickness Padding { get; set; }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        internal override string StandInShow()
        {
            return StandIn.ElementText.Line(text) + StandIn.ElementText.State(this);
        }
    }

    // Setting Text raises TextChanged when it changes and puts the caret at the start; setting SelectedText
    // replaces the selection and selects the new text. A selection that changes raises SelectionChanged.
    public class TextBox : Control
    {
        private string text = "";
        private int selectionStart;
        private int selectionLength;

        public TextBox()
        {
        }

        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;

        public bool AcceptsReturn { get; set; }
        public bool IsReadOnly { get; set; }
        public object Header { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

        public string Text
        {
            get { return text; }
            set
            {
                string newText = (value ?? "").Replace("\r\n", "\r").Replace('\n', '\r'); // line ends are \r, as in Windows
                if (newText != text)
                    Change(newText, 0, 0);
            }
        }

        public int SelectionStart
        {
            get { return selectionStart; }
            set
            {
                int start = Math.Clamp(value, 0, text.Length);
                Change(text, start, Math.Min(selectionLength, text.Length - start));
            }
        }

        public int SelectionLength
        {
            get { return selectionLength; }
            set { Change(text, selectionStart, Math.Clamp(value, 0, text.Length - selectionStart)); }
        }

        public string SelectedText
        {
            get { return text.Substring(selectionStart, selectionLength); }
            set
            {
                string inserted = value ?? "";
                Change(text.Remove(selectionStart, selectionLength).Insert(selectionStart, inserted), selectionStart, inserted.Length);
            }
        }

        private void Change(string newText, int start, int length)
        {
            bool textChanged = newText != text;
            bool selectionChanged = start != selectionStart || length != selectionLength;
            text = newText;
            selectionStart = start;
            selectionLength = length;
            if (textChanged)
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            if (selectionChanged)
                SelectionChanged?.Invoke(this, new RoutedEventArgs());
        }

        // The user's typing: the text replaces the box's text, the caret ends after it
        internal override void StandInType(string typed)
        {
            if (IsReadOnly)
            {
                StandIn.Output.WriteLine($"{Name} is read-only.");
                return;
            }
            RaiseGotFocus();
            Change(typed, typed.Length, 0);
            RaiseLostFocus();
        }

        // The user's selecting: the first occurrence of the text becomes the selection
        internal override void StandInSelect(string item)
        {
            int start = text.IndexOf(item.Replace("\\n", "\r"), StringComparison.Ordinal);
            if (start < 0)
            {
                StandIn.Output.WriteLine($"{Name} does not hold '{item}'.");
                return;
            }
            Change(text, start, item.Replace("\\n", "\r").Length);
        }

        internal override string StandInShow()
        {
            string red = Background is SolidColorBrush brush && brush.Color.Equals(Colors.Tomato) ? " (red)" : "";
            return StandIn.ElementText.Line(text) + (IsReadOnly ? " (read-only)" : "") + red + StandIn.ElementText.State(this);
        }
    }

    public sealed class Border : FrameworkElement
    {
        private UIElement child;

        public Border()
        {
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }

        public UIElement Child
        {
            get { return child; }
            set { child = Adopt(value); }
        }

        internal override IEnumerable<object> StandInChildren()
        {
            if (child != null)
                yield return child;
        }
    }

    public class Panel : FrameworkElement
    {
        internal Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; }

        internal override IEnumerable<object> StandInChildren()
        {
            return Children;
        }

        internal override object StandInItem(int index)
        {
            return index >= 0 && index < Children.Count ? Children[index] : null;
        }
    }

    public class StackPanel : Panel
    {
        public StackPanel()
        {
        }

        public Orientation Orientation { get; set; }
    }

    public class Grid : Panel
    {
        public Grid()
        {
        }
    }

    public sealed class UIElementCollection : IList<UIElement>
    {
        private readonly StandIn.ElementCollection<UIElement> elements;

        internal UIElementCollection(FrameworkElement owner)
        {
            elements = new StandIn.ElementCollection<UIElement>(owner);
        }

        public UIElement this[int index]
        {
            get { return elements[index]; }
            set { elements[index] = value; }
        }

        public int Count => elements.Count;
        public bool IsReadOnly => false;

        public void Add(UIElement item) => elements.Add(item);
        public void Clear() => elements.Clear();
        public bool Contains(UIElement item) => elements.Contains(item);
        public void CopyTo(UIElement[] array, int arrayIndex) => elements.CopyTo(array, arrayIndex);
        public IEnumerator<UIElement> GetEnumerator() => elements.GetEnumerator();
        public int IndexOf(UIElement item) => elements.IndexOf(item);
        public void Insert(int index, UIElement item) => elements.Insert(index, item);
        public bool Remove(UIElement item) => elements.Remove(item);
        public void RemoveAt(int index) => elements.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => elements.GetEnumerator();
    }

    public sealed class ScrollViewer : ContentControl
    {
        public ScrollViewer()
        {
        }

        // Nothing scrolls here: the view is always where it is asked to be
        public bool ChangeView(double? horizontalOffset, double? verticalOffset, float? zoomFactor)
        {
            return true;
        }

        // The console reaches a list inside the viewer through the viewer's name
        internal override object StandInItem(int index)
        {
            return (Content as FrameworkElement)?.StandInItem(index);
        }

        internal override string StandInShow()
        {
            return Content is FrameworkElement element ? element.StandInShow() : base.StandInShow();
        }
    }

    public class AppBar : ContentControl
    {
        internal AppBar()
        {
        }

        // A tap on the bar lands on the innermost element of its content
        internal override void StandInTap()
        {
            (Content is FrameworkElement element ? StandInInnermost(element) : this).RaiseTapped();
        }

        internal override string StandInShow()
        {
            return Content is FrameworkElement element ? StandInInnermost(element).StandInShow() : base.StandInShow();
        }

        private static FrameworkElement StandInInnermost(FrameworkElement element)
        {
            return element.StandInChildren().FirstOrDefault() is FrameworkElement inner ? StandInInnermost(inner) : element;
        }
    }

    public class CommandBar : AppBar
    {
        public CommandBar()
        {
            PrimaryCommands = new StandIn.ElementCollection<ICommandBarElement>(this);
            SecondaryCommands = new StandIn.ElementCollection<ICommandBarElement>(this);
        }

        public IObservableVector<ICommandBarElement> PrimaryCommands { get; }
        public IObservableVector<ICommandBarElement> SecondaryCommands { get; }

        internal override IEnumerable<object> StandInChildren()
        {
            return base.StandInChildren().Concat(PrimaryCommands).Concat(SecondaryCommands);
        }
    }

    public class MenuFlyout : FlyoutBase
    {
        public MenuFlyout()
        {
        }

        public IList<MenuFlyoutItemBase> Items { get; } = new StandIn.ElementCollection<MenuFlyoutItemBase>(null);
    }

    public class MenuFlyoutItemBase : Control
    {
        internal MenuFlyoutItemBase()
        {
        }
    }

    public class MenuFlyoutItem : MenuFlyoutItemBase
    {
        public MenuFlyoutItem()
        {
        }

        public event RoutedEventHandler Click;

        public string Text { get; set; } = "";

        internal override void StandInTap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }

        internal override string StandInShow()
        {
            return Text + StandIn.ElementText.State(this);
        }
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            Maximum = 100;
        }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        internal ButtonBase()
        {
        }

        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }

        // What the button says: its content, or an app bar button's label
        internal virtual string StandInCaption()
        {
            return StandIn.ElementText.Of(Content);
        }

        internal override string StandInShow()
        {
            return StandInCaption() + StandIn.ElementText.State(this);
        }
    }

    // Setting IsChecked raises Checked or Unchecked when it changes; a tap toggles it, then raises Tapped
    // and Click.
    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;

        internal ToggleButton()
        {
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                // Setting IsChecked to null raises no event in this stub, unlike Windows, whose
                // ToggleButton raises Indeterminate when IsChecked becomes null.
                if (value == true)
                {
                    StandInChecked();
                    Checked?.Invoke(this, new RoutedEventArgs());
                }
                else if (value == false)
                {
                    Unchecked?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        internal virtual void StandInToggle()
        {
            IsChecked = IsChecked != true;
        }

        internal virtual void StandInChecked()
        {
        }

        internal override void StandInTap()
        {
            StandInToggle();
            RaiseTapped();
            RaiseClick();
        }

        internal override string StandInShow()
        {
            return (isChecked == true ? "[x] " : "[ ] ") + base.StandInShow();
        }
    }

    public class FlyoutBase : DependencyObject
    {
        internal FlyoutBase()
        {
        }
    }

    // Closing the popup raises Closed (queued on the UI thread, as Windows raises it after the change).
    public sealed class Popup : FrameworkElement
    {
        private UIElement child;
        private bool isOpen;

        public Popup()
        {
        }

        public event EventHandler<object> Closed;

        public UIElement Child
        {
            get { return child; }
            set { child = Adopt(value); }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                    return;
                isOpen = value;
                // Opening raises nothing in this stub, unlike Windows, whose Popup raises Opened;
                // only closing raises an event here.
                if (!value)
                    StandIn.UiThread.Enqueue(() => Closed?.Invoke(this, null));
            }
        }

        internal override IEnumerable<object> StandInChildren()
        {
            if (child != null)
                yield return child;
        }

        internal override string StandInShow()
        {
            return isOpen ? "open" : "closed";
        }
    }

    /// <summary>
    /// These args carry no OldValue or NewValue in this stub, unlike Windows, whose ValueChanged
    /// args give both values.
    /// </summary>
    public sealed class RangeBaseValueChangedEventArgs : RoutedEventArgs
    {
        internal RangeBaseValueChangedEventArgs()
        {
        }
    }

    public delegate void RangeBaseValueChangedEventHandler(object sender, RangeBaseValueChangedEventArgs e);

    // Value stays within Minimum..Maximum; a change raises ValueChanged.
    public class RangeBase : Control
    {
        private double minimum;
        private double maximum = 1;
        private double value;

        internal RangeBase()
        {
        }

        public event RangeBaseValueChangedEventHandler ValueChanged;

        public double Minimum
        {
            get { return minimum; }
            set
            {
                minimum = value;
                maximum = Math.Max(maximum, minimum);
                Value = this.value;
            }
        }

        public double Maximum
        {
            get { return maximum; }
            set
            {
                maximum = Math.Max(value, minimum);
                Value = this.value;
            }
        }

        public double Value
        {
            get { return value; }
            set
            {
                double coerced = Math.Min(Math.Max(value, minimum), maximum);
                if (coerced == this.value)
                    return;
                this.value = coerced;
                ValueChanged?.Invoke(this, new RangeBaseValueChangedEventArgs());
            }
        }

        internal override void StandInSlide(double slid)
        {
            Value = slid;
        }

        internal override string StandInShow()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1}..{2})", value, minimum, maximum) + StandIn.ElementText.State(this);
        }
    }
}

namespace StandIn
{
    // The elements of a panel, a list, a command bar or a menu: a list that makes the elements put into it
    // its owner's children (and lets go of those taken out), and tells the owner of each change.
    internal sealed class ElementCollection<T> : Collection<T>, IObservableVector<T>
    {
        private readonly FrameworkElement owner;
        private readonly Action changed;

        public ElementCollection(FrameworkElement owner, Action changed = null)
        {
            this.owner = owner;
            this.changed = changed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner?.Adopt<object>(item);
            changed?.Invoke();
        }

        protected override void SetItem(int index, T item)
        {
            Release(this[index]);
            base.SetItem(index, item);
            owner?.Adopt<object>(item);
            changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            Release(this[index]);
            base.RemoveItem(index);
            changed?.Invoke();
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                Release(item);
            base.ClearItems();
            changed?.Invoke();
        }

        private void Release(T item)
        {
            if (owner != null && item is FrameworkElement element && element.Parent == owner)
                element.Parent = null;
        }
    }

    // The readable text of elements and items, as the console shows them and matches them.
    internal static class ElementText
    {
        // The text an item shows: a string, a TextBlock's or TextBox's text, a control's content, the texts
        // inside a panel; with marks, a toggle's state too.
        public static string Of(object item, bool marks = false)
        {
            switch (item)
            {
                case null:
                    return "";
                case TextBlock block:
                    return block.Text;
                case TextBox box:
                    return box.Text;
                case ToggleButton toggle when marks:
                    return ((toggle.IsChecked == true ? "[x] " : "[ ] ") + Of(toggle.Content, marks)).Trim();
                case ContentControl control:
                    return Of(control.Content, marks);
                case FrameworkElement element:
                    return string.Join(" ", element.StandInChildren().Select(child => Of(child, marks)).Where(text => text.Length > 0));
                default:
                    return Convert.ToString(item, CultureInfo.InvariantCulture);
            }
        }

        // The text on one line: line ends shown as \n, as the console's "type" command takes them
        public static string Line(string text)
        {
            return text.Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n");
        }

        public static string State(FrameworkElement element)
        {
            string state = element is Control control && !control.IsEnabled ? " (disabled)" : "";
            return element.Visibility == Visibility.Collapsed ? state + " (collapsed)" : state;
        }

        public static IEnumerable<FrameworkElement> Descendants(FrameworkElement root)
        {
            yield return root;
            foreach (FrameworkElement child in root.StandInChildren().OfType<FrameworkElement>())
            {
                foreach (FrameworkElement descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }
}
