// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit), which no package registry serves. Only
// the members that JalnoVio uses: BusyIndicator and MessageBox, which shows WPF's own message box.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Covers what lies beneath it with a "Please wait..." notice while IsBusy is set.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator),
            new PropertyMetadata(false, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public BusyIndicator()
        {
            Visibility = Visibility.Collapsed;
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            Content = "Please wait...";
            // A ContentControl's own template uses neither Background nor the content alignments,
            // so this one draws the Background as a cover over the whole control, notice centred.
            var notice = new FrameworkElementFactory(typeof(ContentPresenter));
            notice.SetValue(HorizontalAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            notice.SetValue(VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            var cover = new FrameworkElementFactory(typeof(Border));
            cover.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            cover.AppendChild(notice);
            Template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = cover };
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult);
        }
    }
}
