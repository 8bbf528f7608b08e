// Stand-in for Caliburn.Micro: only the members this program calls (views, actions, windows).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds X.Views.FooView for X.ViewModels.FooViewModel in the model's assembly.
    /// </summary>
    public static class ViewLocator
    {
        public static UIElement LocateForModel(object model)
        {
            Type modelType = model.GetType();
            string name = modelType.FullName.Replace(".ViewModels.", ".Views.");
            Type viewType = modelType.Assembly.GetType(name.Substring(0, name.Length - "Model".Length));
            if (viewType == null) return new TextBlock {Text = "Cannot find view for " + modelType.FullName};
            var view = (FrameworkElement) Activator.CreateInstance(viewType);
            // Only sets DataContext; Caliburn.Micro also binds the view by naming conventions,
            // matching element names to properties and methods, which this stub skips.
            view.DataContext = model;
            return view;
        }
    }

    /// <summary>
    /// View.Model on a ContentControl shows the view located for the bound model.
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof (object), typeof (View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentControl) d).Content = e.NewValue == null ? null : ViewLocator.LocateForModel(e.NewValue);
        }
    }

    /// <summary>
    /// "[Event E] = [Action M($source, $eventArgs, $dataContext, 'text')]; ...": on E, calls M on the
    /// first DataContext up the element tree that has it.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof (string), typeof (Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly Regex MessagePattern = new Regex(@"\[Event\s+(\w+)\]\s*=\s*\[Action\s+(\w+)\((.*?)\)\s*\]");
        private static readonly Regex ArgumentPattern = new Regex(@"'[^']*'|[^,\s]+");

        public static string GetAttach(DependencyObject d)
        {
            return (string) d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (Match match in MessagePattern.Matches((string) e.NewValue))
            {
                EventInfo eventInfo = d.GetType().GetEvent(match.Groups[1].Value);
                var action = new ActionMessage
                {
                    Source = (FrameworkElement) d,
                    MethodName = match.Groups[2].Value,
                    Arguments = ArgumentPattern.Matches(match.Groups[3].Value).Cast<Match>().Select(m => m.Value).ToArray()
                };
                eventInfo.AddEventHandler(d, Delegate.CreateDelegate(eventInfo.EventHandlerType, action, typeof (ActionMessage).GetMethod("Execute")));
            }
        }

        private class ActionMessage
        {
            public FrameworkElement Source;
            public string MethodName;
            public string[] Arguments;

            public void Execute(object sender, EventArgs e)
            {
                object target = null;
                MethodInfo method = null;
                for (DependencyObject node = Source; node != null && method == null; node = (node is Visual ? VisualTreeHelper.GetParent(node) : null) ?? LogicalTreeHelper.GetParent(node))
                {
                    var element = node as FrameworkElement;
                    target = element == null ? null : element.DataContext;
                    method = target == null ? null : target.GetType().GetMethods().FirstOrDefault(m => m.Name == MethodName && m.GetParameters().Length == Arguments.Length);
                }
                // No Can-prefixed guard is consulted and the element is never disabled, unlike
                // Caliburn.Micro's action messages.
                if (method == null) return;
                ParameterInfo[] parameters = method.GetParameters();
                var values = new object[Arguments.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    object value;
                    switch (Arguments[i].ToLowerInvariant())
                    {
                        case "$source":
                            value = Source;
                            break;
                        case "$eventargs":
                            value = e;
                            break;
                        case "$datacontext":
                            value = target;
                            break;
                        default:
                            value = Arguments[i].Trim('\'');
                            break;
                    }
                    Type type = parameters[i].ParameterType;
                    values[i] = value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                method.Invoke(target, values);
            }
        }
    }

    /// <summary>
    /// Shows the window located for a model, after activating the model.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public void ShowWindow(object rootModel)
        {
            CreateWindow(rootModel).Show();
        }

        public bool? ShowDialog(object rootModel)
        {
            return CreateWindow(rootModel).ShowDialog();
        }

        private static Window CreateWindow(object rootModel)
        {
            // The located view must itself be a Window or the cast throws; Caliburn.Micro wraps
            // any other view in a new Window titled from DisplayName.
            var window = (Window) ViewLocator.LocateForModel(rootModel);
            var screen = rootModel as Screen;
            // Nothing deactivates the screen when the window closes, whereas Caliburn.Micro's
            // window manager deactivates it on close.
            if (screen != null) screen.Activate();
            return window;
        }
    }
}
