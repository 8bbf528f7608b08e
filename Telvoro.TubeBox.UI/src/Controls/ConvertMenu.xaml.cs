/*
 * Builds the button sets of a sliding convert-format menu. The main list gets one arrow button per
 * device target type, and each target gets a sublist with one button per available convert format
 * plus a back button at the end. Main-list and back buttons call SlidePage, and format buttons
 * call ChooseConvertFormat. Target and format buttons are bound to ChoosedConvertFormat through a
 * converter resource. The control is its own DataContext, so the collection properties below are
 * the binding sources, filled from the constructor once the XAML is loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telvoro.TubeBox.Contracts.Types;
using Telvoro.TubeBox.UI.Base;
using Telvoro.TubeBox.UI.Helper.Localization;
using ResX = Telvoro.TubeBox.UI.Resources.Resources.Resources;

namespace Telvoro.TubeBox.UI.Controls
{
    /// <summary>
    /// Interaction logic for ConvertMenu.xaml
    /// </summary>
    public partial class ConvertMenu
    {
        /// <summary>
        /// Main list; the five collections after it are the per-target sublists. Each setter raises
        /// a change only when the whole collection is replaced, while adds notify through
        /// ObservableCollection itself.
        /// </summary>
        private ObservableCollection<Button> _menuItems = new ObservableCollection<Button>();

        public ObservableCollection<Button> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                OnPropertyChanged("MenuItems");
            }
        }

        private ObservableCollection<Button> _computerMenuItems = new ObservableCollection<Button>();

        public ObservableCollection<Button> ComputerMenuItems
        {
            get { return _computerMenuItems; }
            set
            {
                _computerMenuItems = value;
                OnPropertyChanged("ComputerMenuItems");
            }
        }

        private ObservableCollection<Button> _mobileMenuItems = new ObservableCollection<Button>();

        public ObservableCollection<Button> MobileMenuItems
        {
            get { return _mobileMenuItems; }
            set
            {
                _mobileMenuItems = value;
                OnPropertyChanged("MobileMenuItems");
            }
        }

        private ObservableCollection<Button> _gameConsoleMenuItems = new ObservableCollection<Button>();

        public ObservableCollection<Button> GameConsoleMenuItems
        {
            get { return _gameConsoleMenuItems; }
            set
            {
                _gameConsoleMenuItems = value;
                OnPropertyChanged("GameConsoleMenuItems");
            }
        }

        private ObservableCollection<Button> _tabletMenuItems = new ObservableCollection<Button>();

        public ObservableCollection<Button> TabletMenuItems
        {
            get { return _tabletMenuItems; }
            set
            {
                _tabletMenuItems = value;
                OnPropertyChanged("TabletMenuItems");
            }
        }

        private ObservableCollection<Button> _audioMenuItems = new ObservableCollection<Button>();

        public ObservableCollection<Button> AudioMenuItems
        {
            get { return _audioMenuItems; }
            set
            {
                _audioMenuItems = value;
                OnPropertyChanged("AudioMenuItems");
            }
        }

        public ConvertMenu()
        {
            InitializeComponent();
            // XAML bindings resolve against this control's own properties.
            DataContext = this;
            // Must follow InitializeComponent, because filling looks up XAML resources and the
            // element named presenter.
            LoadConvertMenuItems();
        }

        /// <summary>
        /// Only appends and never clears, so a second call adds a second full set of buttons, back
        /// buttons included.
        /// </summary>
        public void LoadConvertMenuItems()
        {
            // TryFindResource gives null for a missing key, so the converter handed on may be
            // null; the FindResource calls below throw instead.
            var resource = (IValueConverter)TryFindResource("ConvertFormatTargetToStyleConverter");

            // One main-list entry per TargetType value, in declaration order. Undefined and Tablet
            // get none here, though Tablet formats are still collected into their sublist below.
            foreach (TargetType targetType in Enum.GetValues(typeof(TargetType)))
            {
                switch (targetType)
                {
                    case TargetType.Undefined:
                        break;
                    case TargetType.Tablet:
                        break;
                    default:
                        // The enum value itself is the binding parameter, and the name comes out
                        // as, for example, ComputerBtn.
                        var button = GetButton(targetType, targetType.ToString(), string.Concat(targetType, "Btn"), SlidePage, GetBinding(ChoosedConvertFormat, resource, targetType));
                        button.Style = (Style)FindResource("ArrowRight");
                        MenuItems.Add(button);
                        break;
                }
            }

            foreach (var convertFormat in AvailableConvertFormats)
            {
                // Packs the name and target together, so DisplayName "Video (Mp4)" with TargetType
                // Computer gives "Video (Mp4);Computer". The same string is GetButton's second
                // argument and the binding parameter.
                var caption = string.Format("{0};{1}", convertFormat.DisplayName, convertFormat.TargetType);
                var resourceConvert = (IValueConverter)TryFindResource("ChoosedConvertFormatConverter");
                var name = convertFormat.DisplayName + "Btn";

                switch (convertFormat.TargetType)
                {
                    case TargetType.Undefined:
                        break;
                    case TargetType.Computer:
                        ComputerMenuItems.Add(GetButton(convertFormat.DisplayName, caption, name, ChooseConvertFormat, GetBinding(ChoosedConvertFormat, resourceConvert, caption)));
                        break;
                    case TargetType.Mobile:
                        MobileMenuItems.Add(GetButton(convertFormat.DisplayName, caption, name, ChooseConvertFormat, GetBinding(ChoosedConvertFormat, resourceConvert, caption)));
                        break;
                    case TargetType.Tablet:
                        TabletMenuItems.Add(GetButton(convertFormat.DisplayName, caption, name, ChooseConvertFormat, GetBinding(ChoosedConvertFormat, resourceConvert, caption)));
                        break;
                    case TargetType.GameConsole:
                        GameConsoleMenuItems.Add(GetButton(convertFormat.DisplayName, caption, name, ChooseConvertFormat, GetBinding(ChoosedConvertFormat, resourceConvert, caption)));
                        break;
                    case TargetType.Audio:
                        AudioMenuItems.Add(GetButton(convertFormat.DisplayName, caption, name, ChooseConvertFormat, GetBinding(ChoosedConvertFormat, resourceConvert, caption)));
                        break;
                    default:
                        // Any TargetType value without a case here stops menu loading with this
                        // exception.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Added after all formats, so each sublist ends with its own back entry.
            ComputerMenuItems.Add(GetBackButton("computerBack"));
            MobileMenuItems.Add(GetBackButton("mobileBack"));
            GameConsoleMenuItems.Add(GetBackButton("consoleBack"));
            TabletMenuItems.Add(GetBackButton("tabletBack"));
            AudioMenuItems.Add(GetBackButton("audioBack"));
            // Passes the XAML element named presenter to TransitionPresenter once all lists exist.
            TransitionPresenter = presenter;
        }

        private Button GetBackButton(string name)
        {
            var button = GetButton(ResX.back, "back", name, SlidePage);
            button.Style = (Style)FindResource("ArrowLeft");
            // Binding Content to TranslationData's Value replaces the fixed ResX.back text given
            // to GetButton, so the label follows that source.
            var binding = new Binding("Value") { Source = new TranslationData("back") };
            button.SetBinding(ContentProperty, binding);
            return button;
        }
    }
}
