// Stand-in for Xceed.Wpf.Toolkit.ButtonSpinner (Xceed WPF toolkit, not served by a registry):
// content with an up and a down button that raise Spin.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(RoutedEvent routedEvent, SpinDirection direction)
            : base(routedEvent)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }

    public delegate void SpinEventHandler(object sender, SpinEventArgs e);

    public class ButtonSpinner : ContentControl
    {
        public static readonly RoutedEvent SpinEvent = EventManager.RegisterRoutedEvent("Spin", RoutingStrategy.Bubble, typeof(SpinEventHandler), typeof(ButtonSpinner));

        public event SpinEventHandler Spin
        {
            add { AddHandler(SpinEvent, value); }
            remove { RemoveHandler(SpinEvent, value); }
        }

        public ButtonSpinner()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(CreateButton("▲", SpinDirection.Increase));
            panel.AppendChild(CreateButton("▼", SpinDirection.Decrease));
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = panel };
        }

        private FrameworkElementFactory CreateButton(string text, SpinDirection direction)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            button.SetValue(ContentProperty, text);
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => RaiseEvent(new SpinEventArgs(SpinEvent, direction))));
            return button;
        }
    }
}
