// Stand-in for the Extended WPF Toolkit (Xceed): only the SplitButton members this program calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A button showing Content that raises Click, and an arrow that opens a popup holding
    /// DropDownContent while IsOpen is true.
    /// </summary>
    public class SplitButton : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof (bool), typeof (SplitButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof (object), typeof (SplitButton));

        private const string TemplateXaml =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<StackPanel Orientation='Horizontal'>" +
            "<Button Name='PART_Button' Content='{Binding Content, RelativeSource={RelativeSource TemplatedParent}}'/>" +
            "<ToggleButton Content='&#9660;' IsChecked='{Binding IsOpen, RelativeSource={RelativeSource TemplatedParent}}'/>" +
            "<Popup StaysOpen='False' IsOpen='{Binding IsOpen, RelativeSource={RelativeSource TemplatedParent}}'>" +
            "<ContentPresenter Content='{Binding DropDownContent, RelativeSource={RelativeSource TemplatedParent}}'/>" +
            "</Popup></StackPanel></ControlTemplate>";

        /// <summary>
        /// A plain CLR event, not a routed event as in the Extended WPF Toolkit, so it does not
        /// bubble to ancestors.
        /// </summary>
        public event RoutedEventHandler Click;

        public SplitButton()
        {
            // Set as a local value, so a Style setter cannot replace this template.
            Template = (ControlTemplate) XamlReader.Parse(TemplateXaml);
        }

        public bool IsOpen
        {
            get { return (bool) GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((Button) GetTemplateChild("PART_Button")).Click += (sender, e) =>
            {
                RoutedEventHandler handler = Click;
                if (handler != null) handler(this, e);
            };
        }
    }
}
