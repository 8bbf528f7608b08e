using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using FluidKit.Controls;
using Telvoro.TubeBox.Contracts.Events;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.Convert;
using Telvoro.TubeBox.Setting;
using Telvoro.TubeBox.UI.Helper;

namespace Telvoro.TubeBox.UI.Base
{
    /// <summary>
    /// Base of the convert format menus: builds their buttons, slides between the category panels
    /// and publishes the chosen format.
    /// </summary>
    public class ConvertMenuBase : UserControl, INotifyPropertyChanged
    {
        private string _choosedConvertFormat = AppSettings.Instance.LastChoosedConvertFormat;
        private TransitionPresenter _transitionPresenter;
        private string _currentPage = "Menu";

        public ConvertMenuBase()
        {
            ChoosedAction = "ConvertFormatChoosed";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The action published with the chosen format, so that only the page or window of this
        /// menu acts on it: each page's menu sets its own, the compact window's keeps the default.
        /// </summary>
        public string ChoosedAction { get; set; }

        /// <summary>
        /// "DisplayName;TargetType" of the chosen format; the buttons' font weights follow it.
        /// </summary>
        public string ChoosedConvertFormat
        {
            get { return _choosedConvertFormat; }
            set
            {
                _choosedConvertFormat = value;
                OnPropertyChanged("ChoosedConvertFormat");
            }
        }

        public IEnumerable<ConvertFormat> AvailableConvertFormats
        {
            get { return ConvertFormatProvider.GetAvailiableFormats(); }
        }

        public TransitionPresenter TransitionPresenter
        {
            get { return _transitionPresenter; }
            set { _transitionPresenter = value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The caption goes into CommandParameter for the click handlers; characters a WPF name
        /// can't hold (spaces, brackets) are left out of the name.
        /// </summary>
        protected Button GetButton(object content, string caption, string name, RoutedEventHandler handler, Binding fontWeightBinding = null)
        {
            var button = new Button { Content = content, CommandParameter = caption, Name = Regex.Replace(name, @"\W", string.Empty) };
            button.Click += handler;
            if (fontWeightBinding != null)
            {
                button.SetBinding(FontWeightProperty, fontWeightBinding);
            }
            return button;
        }

        /// <summary>
        /// A binding to this menu's ChoosedConvertFormat (the caller passes its value now), so the
        /// converter sees each later choice.
        /// </summary>
        protected Binding GetBinding(string choosedConvertFormat, IValueConverter converter, object parameter)
        {
            return new Binding("ChoosedConvertFormat") { Source = this, Converter = converter, ConverterParameter = parameter };
        }

        /// <summary>
        /// A category button slides its panel in; a back button slides back to "Menu".
        /// </summary>
        protected void SlidePage(object sender, RoutedEventArgs e)
        {
            var caption = (string)((Button)sender).CommandParameter;
            string page = caption == "back" ? "Menu" : caption;
            TransitionPresenter.ApplyTransition(_currentPage, page);
            _currentPage = page;
        }

        /// <summary>
        /// Stores the chosen "DisplayName;TargetType" and publishes ChoosedAction with the format.
        /// </summary>
        protected void ChooseConvertFormat(object sender, RoutedEventArgs e)
        {
            var caption = (string)((Button)sender).CommandParameter;
            AppSettings.Instance.LastChoosedConvertFormat = caption;
            AppSettings.Instance.Save();
            ChoosedConvertFormat = caption;
            IoC.Get<IEventAggregator>().Publish(new ActionEvent(ChoosedAction, TubeBoxHelper.GetConvertFormatByString(caption)));
        }
    }
}
