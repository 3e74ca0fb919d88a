// Stand-in for Syncfusion's SfListView (XForms): nothing is drawn; it keeps the bound items and the
// selection. Setting SelectedItem to a new item stands for a tap: SelectionChanged follows, once the
// two-way binding has passed the item to the source; a value the binding brings from the source does not.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum AutoFitMode
    {
        None,
        Height
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).DataSource.SetSource((IEnumerable)newValue));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                var oldItem = SelectedItem;
                SetValue(SelectedItemProperty, value);

                if (value != null && !Equals(value, oldItem))
                    SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
            }
        }

        public SelectionMode SelectionMode { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public Thickness ItemSpacing { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public DataSource DataSource { get; } = new DataSource();

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
    }
}
