// Stand-in for the Telerik WPF controls (Telerik.Windows.Controls), which no package registry
// serves. Only the types and members that JalnoVio uses; each derives from the WPF control that
// does the same work.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class Label : System.Windows.Controls.Label { }

    public class RadComboBox : ComboBox { }

    public class RadComboBoxItem : ComboBoxItem { }

    public class RadTabControl : TabControl { }

    public class RadTabItem : TabItem { }

    public class RadMenuItem : MenuItem { }

    /// <summary>Raises ItemClick with the clicked item as the original source.</summary>
    public class RadMenu : Menu
    {
        public event EventHandler<RadRoutedEventArgs> ItemClick;

        /// <summary>
        /// This stub only stores IconColumnWidth and never uses it, unlike Telerik's RadMenu, which
        /// sizes the menu items' icon column from it.
        /// </summary>
        public double IconColumnWidth { get; set; }

        public RadMenu()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (ItemClick != null) ItemClick(this, new RadRoutedEventArgs(MenuItem.ClickEvent, e.OriginalSource));
            }));
        }
    }

    public class RadRangeBaseValueChangedEventArgs : RoutedEventArgs
    {
        public RadRangeBaseValueChangedEventArgs(double? newValue)
        {
            NewValue = newValue;
        }

        public double? NewValue { get; private set; }
    }

    /// <summary>A text box that holds a number between Minimum and Maximum; the arrow keys step it.</summary>
    public class RadNumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 100;
        public bool IsInteger { get; set; }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (RadNumericUpDown)d;
            var number = (double?)value;
            if (number == null) return null;
            var limited = Math.Max(box.Minimum, Math.Min(box.Maximum, number.Value));
            return box.IsInteger ? Math.Round(limited) : limited;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (RadNumericUpDown)d;
            var text = e.NewValue == null ? string.Empty : ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
            if (box.Text != text) box.Text = text;
            if (box.ValueChanged != null) box.ValueChanged(box, new RadRangeBaseValueChangedEventArgs((double?)e.NewValue));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double parsed;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed)) Value = parsed;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            Text = Value == null ? string.Empty : Value.Value.ToString(CultureInfo.CurrentCulture);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up) Value = (Value ?? Minimum) + 1;
            else if (e.Key == Key.Down) Value = (Value ?? Minimum) - 1;
        }
    }

    /// <summary>Shows a label and an editable text box for each public string property of Item.</summary>
    public class RadPropertyGrid : ContentControl
    {
        private object _item;

        /// <summary>
        /// Setting SearchBoxVisibility has no effect in this stub, because no search box exists.
        /// Telerik's RadPropertyGrid shows or hides its search box with it.
        /// </summary>
        public Visibility SearchBoxVisibility { get; set; }

        public object Item
        {
            get { return _item; }
            set
            {
                _item = value;
                var rows = new StackPanel();
                // This stub gives every public property, whatever its type, a plain two-way bound
                // TextBox. Telerik's RadPropertyGrid chooses an editor to suit each property's
                // type.
                foreach (PropertyInfo property in value.GetType().GetProperties())
                {
                    var row = new DockPanel { Margin = new Thickness(2) };
                    row.Children.Add(new TextBlock { Text = property.Name, Width = 150 });
                    var box = new TextBox();
                    box.SetBinding(TextBox.TextProperty, new Binding(property.Name) { Source = value, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                    row.Children.Add(box);
                    rows.Children.Add(row);
                }
                Content = rows;
            }
        }
    }

    /// <summary>A data grid whose sort descriptors, like the Telerik grid's, outlive a change of ItemsSource.</summary>
    public class RadGridView : DataGrid
    {
        public RadGridView()
        {
            SortDescriptors = new ObservableCollection<ColumnSortDescriptor>();
            SortDescriptors.CollectionChanged += (s, e) => ApplySort();
            base.SelectedCellsChanged += (s, e) =>
            {
                if (SelectedCellsChanged != null) SelectedCellsChanged(this, new GridViewSelectedCellsChangedEventArgs());
            };
        }

        public new event EventHandler<GridViewSelectedCellsChangedEventArgs> SelectedCellsChanged;

        public ObservableCollection<ColumnSortDescriptor> SortDescriptors { get; private set; }

        /// <summary>
        /// ShowGroupPanel is stored but never read in this stub, and no group panel is drawn. In
        /// Telerik's RadGridView it shows or hides the panel that columns are dragged onto for
        /// grouping.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        public void ScrollIndexIntoView(int index)
        {
            if (index >= 0 && index < Items.Count) ScrollIntoView(Items[index]);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplySort();
        }

        private void ApplySort()
        {
            Items.SortDescriptions.Clear();
            foreach (var descriptor in SortDescriptors)
            {
                Items.SortDescriptions.Add(new SortDescription(descriptor.Column.SortMemberPath, descriptor.SortDirection));
                descriptor.Column.SortDirection = descriptor.SortDirection;
            }
        }
    }

    public class GridViewDataColumn : DataGridTextColumn
    {
        public BindingBase DataMemberBinding
        {
            get { return Binding; }
            set { Binding = value; }
        }
    }

    public class ColumnSortDescriptor
    {
        public DataGridColumn Column { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest visual ancestor of the given type, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = element == null ? null : VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                var found = parent as T;
                if (found != null) return found;
            }
            return null;
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow { }

    public class GridViewSelectedCellsChangedEventArgs : EventArgs { }
}
