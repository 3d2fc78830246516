/*
 * Builds a control with a two-by-two grid of command buttons and a round button over the centre.
 * Tapping any button sends a numeric command to the alarm systems manager. Five ulong bindable
 * properties hold the command each slot currently offers. Each button's CommandParameter, its icon
 * and its two captions bind to one of these properties on the control itself. Converters turn the
 * number into an image name and text, using the model of the subscribed alarm. The constructor
 * listens for connected-system changes, SubscribeToAlarm moves the listener to the new system, and
 * OnStateChanged reads that system's state flags and rewrites the five properties, which refreshes
 * every bound view.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MagnuM.Core;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;

namespace MagnuM
{
    public class MainButtons : RelativeLayout
    {
        /// <summary>
        /// Model of the subscribed alarm system, read by the converters through GetSystemModel each
        /// time they convert. Only SubscribeToAlarm writes it, and it keeps its previous value when
        /// the connected system becomes null. Until the first system arrives it holds the enum's
        /// default value.
        /// </summary>
        private EAlarmSystemModel m_currentSystemModel;

        /// <summary>
        /// Each of these five properties holds the command code for one slot, with a default of 0
        /// and one-way binding. Their PropertyName strings are also the binding paths for that
        /// slot's button, icon and captions.
        /// </summary>
        public static readonly BindableProperty TopLeftCommandProperty =
            BindableProperty.Create<MainButtons, ulong>(p => p.TopLeftCommand, 0, BindingMode.OneWay);
        public static readonly BindableProperty TopRightCommandProperty =
            BindableProperty.Create<MainButtons, ulong>(p => p.TopRightCommand, 0, BindingMode.OneWay);
        public static readonly BindableProperty CentralCommandProperty =
            BindableProperty.Create<MainButtons, ulong>(p => p.CentralCommand, 0, BindingMode.OneWay);
        public static readonly BindableProperty BottomLeftCommandProperty =
            BindableProperty.Create<MainButtons, ulong>(p => p.BottomLeftCommand, 0, BindingMode.OneWay);
        public static readonly BindableProperty BottomRightCommandProperty =
            BindableProperty.Create<MainButtons, ulong>(p => p.BottomRightCommand, 0, BindingMode.OneWay);

        public MainButtons()
        {
            // The binding paths below are property names of this control, so the control is its
            // own binding context. Without this, the buttons, icons and labels would bind against
            // whatever context a parent passes down.
            BindingContext = this;
#region Buttons
            var style = DependencyService.Get<IVisualStyleService>();
            // This gap is used between the quadrant buttons and at the outer edges. It is also the
            // central button's border width, so the ring around the circle matches the grid gaps.
            int btnsSpace = 10;

            var tlbtn = new ExtendedButton
            {
                NormalBackgroundColor = style.ButtonsBackgroundColor,
                SelectedBackgroundColor = style.ButtonsSelectedBackgroundColor,
                BackgroundColor = style.ButtonsBackgroundColor,
                BorderRadius = 0,
                BorderWidth = 0
            };           
            // CommandParameter follows TopLeftCommand, so BtnClicked sends the command the slot
            // offers at the moment of the tap.
            tlbtn.SetBinding(Button.CommandParameterProperty, TopLeftCommandProperty.PropertyName);
            tlbtn.Clicked += BtnClicked;
            
            var trbtn = new ExtendedButton
            {
                NormalBackgroundColor = style.ButtonsBackgroundColor,
                SelectedBackgroundColor = style.ButtonsSelectedBackgroundColor,
                BackgroundColor = style.ButtonsBackgroundColor,
                BorderRadius = 0,
                BorderWidth = 0
            };
            trbtn.SetBinding(Button.CommandParameterProperty, TopRightCommandProperty.PropertyName);
            trbtn.Clicked += BtnClicked;
            
            var blbtn = new ExtendedButton
            {
                NormalBackgroundColor = style.ButtonsBackgroundColor,
                SelectedBackgroundColor = style.ButtonsSelectedBackgroundColor,
                BackgroundColor = style.ButtonsBackgroundColor,
                BorderRadius = 0,
                BorderWidth = 0
            };
            blbtn.SetBinding(Button.CommandParameterProperty, BottomLeftCommandProperty.PropertyName);
            blbtn.Clicked += BtnClicked;
            
            var brbtn = new ExtendedButton
            {
                NormalBackgroundColor = style.ButtonsBackgroundColor,
                SelectedBackgroundColor = style.ButtonsSelectedBackgroundColor,
                BackgroundColor = style.ButtonsBackgroundColor,
                BorderRadius = 0,
                BorderWidth = 0
            };
            brbtn.SetBinding(Button.CommandParameterProperty, BottomRightCommandProperty.PropertyName);
            brbtn.Clicked += BtnClicked;
            
            // The central button's border takes the page background colour and the grid-gap width,
            // so the circle looks cut out of the quadrant buttons it overlaps.
            var cebtn = new ExtendedButton
            {
                NormalBackgroundColor = style.ButtonsBackgroundColor,
                SelectedBackgroundColor = style.ButtonsSelectedBackgroundColor,
                BackgroundColor = style.ButtonsBackgroundColor,
                BorderColor = style.MainBackgroundColor,
                BorderWidth = btnsSpace,
                BorderRadius = Device.OnPlatform(65, 999999, 99999)
            };
            cebtn.SetBinding(Button.CommandParameterProperty, CentralCommandProperty.PropertyName);
            cebtn.Clicked += BtnClicked;
        
            // Each row and column holds two buttons and three gaps, one at each edge and one in
            // the middle. For a 400 by 300 parent with a gap of 10, each button is (400-30)/2 =
            // 185 wide and (300-30)/2 = 135 tall.
            Func<RelativeLayout, double> btnWidthF = (p) => (p.Width - btnsSpace*3)/2; 
            Func<RelativeLayout, double> btnHeightF = (p) => (p.Height - btnsSpace*3)/2;
            
            Func<RelativeLayout, double> lbtnStartX = (p) => btnsSpace;
            // The right column starts after one button and two gaps, at 185 + 20 = 205 in the
            // example. The second row likewise starts at 135 + 20 = 155.
            Func<RelativeLayout, double> rbtnStartX = (p) => btnWidthF(p) + (btnsSpace*2);
            Func<RelativeLayout, double> btnRow1StartY = (p) => btnsSpace; 
            Func<RelativeLayout, double> btnRow2StartY = (p) => btnHeightF(p) + (btnsSpace*2);

            // The central button is a square whose side is 60% of the parent height, centred in
            // the parent. For a 400 by 300 parent it is 180 across, placed at x = 200 - 90 = 110
            // and y = 150 - 90 = 60.
            Func<RelativeLayout, double> centralBtnHeight = (p) => p.Height*.6;
            Func<RelativeLayout, double> centralBtnStartX = (p) => p.Width/2 - p.Height*.3;
            Func<RelativeLayout, double> centralBtnStartY = (p) => p.Height/2 - p.Height*.3;

            // The quadrant buttons are added first and the central one after, so the circle is
            // drawn over their inner corners. Icons and labels are added later still and sit on
            // top of all the buttons.
            Children.Add(tlbtn, Constraint.RelativeToParent(lbtnStartX), Constraint.RelativeToParent(btnRow1StartY), Constraint.RelativeToParent(btnWidthF), Constraint.RelativeToParent(btnHeightF));
            Children.Add(trbtn, Constraint.RelativeToParent(rbtnStartX), Constraint.RelativeToParent(btnRow1StartY), Constraint.RelativeToParent(btnWidthF), Constraint.RelativeToParent(btnHeightF));
            Children.Add(blbtn, Constraint.RelativeToParent(lbtnStartX), Constraint.RelativeToParent(btnRow2StartY), Constraint.RelativeToParent(btnWidthF), Constraint.RelativeToParent(btnHeightF));
            Children.Add(brbtn, Constraint.RelativeToParent(rbtnStartX), Constraint.RelativeToParent(btnRow2StartY), Constraint.RelativeToParent(btnWidthF), Constraint.RelativeToParent(btnHeightF));
            
            Children.Add(cebtn, Constraint.RelativeToParent(centralBtnStartX), Constraint.RelativeToParent(centralBtnStartY), Constraint.RelativeToParent(centralBtnHeight), Constraint.RelativeToParent(centralBtnHeight));

#endregion
#region Texts and img
            // Icons are square, a quarter of a quadrant button's width: 185/4 = 46.25 in the
            // example.
            Func<RelativeLayout, double> imgSizeF = (p) => (p.Width - btnsSpace*3)/2/4;

            // This centres a block two icons tall within a button: (135 - 92.5)/2 = 21.25. The
            // first caption starts just under the icon, at 21.25 + 46.25 = 67.5. The second starts
            // 0.7 caption-heights lower, at about 83.7, so the two caption boxes overlap slightly.
            Func<RelativeLayout, double> imgStartY = (p) => (btnHeightF(p) - imgSizeF(p) * 2)/2;
            Func<RelativeLayout, double> lblHeight = (p) => imgSizeF(p)/2;
            // Captions are inset 15 from the button's left edge and are 15 narrower than the
            // button. Right-column captions are placed at the button's left edge with end
            // alignment, so their text ends 15 short of the right edge.
            Func<RelativeLayout, double> lblStartX = (p) => 15;
            Func<RelativeLayout, double> lblWidth = (p) => btnWidthF(p) - lblStartX(p);
            Func<RelativeLayout, double> lbl_1_StartY = (p) => imgStartY(p) + imgSizeF(p);
            Func<RelativeLayout, double> lbl_2_StartY = (p) => imgStartY(p) + imgSizeF(p) + lblHeight(p) * .7;

            // Left-column icons start a fifth of the way across their button (37 in the example).
            // Right-column icons start three fifths across (111). Both therefore lean toward the
            // outer edge of the grid.
            Func<RelativeLayout, double> limgStartX = (p) => btnWidthF(p)/5;
            Func<RelativeLayout, double> rimgStartX = (p) => btnWidthF(p)/5*3;
            //Top left
            Children.Add(CreateImage(TopLeftCommandProperty.PropertyName), Constraint.RelativeToParent((l) => lbtnStartX(l) + limgStartX(l)), Constraint.RelativeToParent((l) => btnRow1StartY(l) + imgStartY(l)), Constraint.RelativeToParent(imgSizeF), Constraint.RelativeToParent(imgSizeF));
            // Each slot gets three overlays bound to the same command property: an icon, a bold
            // main caption from CommandToTextConverter and a sub-caption from
            // CommandToTextStateConverter.
            Children.Add(CreateLabel_1(TopLeftCommandProperty.PropertyName), Constraint.RelativeToParent((l) => lbtnStartX(l) + lblStartX(l)), Constraint.RelativeToParent((l) => btnRow1StartY(l) + lbl_1_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));
            Children.Add(CreateLabel_2(TopLeftCommandProperty.PropertyName), Constraint.RelativeToParent((l) => lbtnStartX(l) + lblStartX(l)), Constraint.RelativeToParent((l) => btnRow1StartY(l) + lbl_2_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));

            //Top rights
            Children.Add(CreateImage(TopRightCommandProperty.PropertyName), Constraint.RelativeToParent((l) => rbtnStartX(l) + rimgStartX(l)), Constraint.RelativeToParent((l) => btnRow1StartY(l) + imgStartY(l)), Constraint.RelativeToParent(imgSizeF), Constraint.RelativeToParent(imgSizeF));
            // Right-column captions start at the button's own left edge, with no inset, and use
            // end alignment so the text sits against the right side.
            Children.Add(CreateLabel_1(TopRightCommandProperty.PropertyName, TextAlignment.End), Constraint.RelativeToParent(rbtnStartX), Constraint.RelativeToParent((l) => btnRow1StartY(l) + lbl_1_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));
            Children.Add(CreateLabel_2(TopRightCommandProperty.PropertyName, TextAlignment.End), Constraint.RelativeToParent(rbtnStartX), Constraint.RelativeToParent((l) => btnRow1StartY(l) + lbl_2_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));
            
            //Bottom lefts
            Children.Add(CreateImage(BottomLeftCommandProperty.PropertyName), Constraint.RelativeToParent((l) => lbtnStartX(l) + limgStartX(l)), Constraint.RelativeToParent((l) => btnRow2StartY(l) + imgStartY(l)), Constraint.RelativeToParent(imgSizeF), Constraint.RelativeToParent(imgSizeF));
            Children.Add(CreateLabel_1(BottomLeftCommandProperty.PropertyName), Constraint.RelativeToParent((l) => lbtnStartX(l) + lblStartX(l)), Constraint.RelativeToParent((l) => btnRow2StartY(l) + lbl_1_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));
            Children.Add(CreateLabel_2(BottomLeftCommandProperty.PropertyName), Constraint.RelativeToParent((l) => lbtnStartX(l) + lblStartX(l)), Constraint.RelativeToParent((l) => btnRow2StartY(l) + lbl_2_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));
            
            //Bottom rights
            Children.Add(CreateImage(BottomRightCommandProperty.PropertyName), Constraint.RelativeToParent((l) => rbtnStartX(l) + rimgStartX(l)), Constraint.RelativeToParent((l) => btnRow2StartY(l) + imgStartY(l)), Constraint.RelativeToParent(imgSizeF), Constraint.RelativeToParent(imgSizeF));
            Children.Add(CreateLabel_1(BottomRightCommandProperty.PropertyName, TextAlignment.End), Constraint.RelativeToParent(rbtnStartX), Constraint.RelativeToParent((l) => btnRow2StartY(l) + lbl_1_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));
            Children.Add(CreateLabel_2(BottomRightCommandProperty.PropertyName, TextAlignment.End), Constraint.RelativeToParent(rbtnStartX), Constraint.RelativeToParent((l) => btnRow2StartY(l) + lbl_2_StartY(l)), Constraint.RelativeToParent(lblWidth), Constraint.RelativeToParent(lblHeight));
            
            //CenterButton
            Children.Add(CreateImage(CentralCommandProperty.PropertyName), Constraint.RelativeToParent((l) => centralBtnStartX(l) + (centralBtnHeight(l)/2 - imgSizeF(l)/2)), Constraint.RelativeToParent((l) => centralBtnStartY(l) + (centralBtnHeight(l)/2 - imgSizeF(l))), Constraint.RelativeToParent(imgSizeF), Constraint.RelativeToParent(imgSizeF));
            // The central icon is centred across the circle with its bottom on the circle's centre
            // line, at x = 176.875 and y = 103.75 in the example. This main caption is half the
            // circle wide and horizontally centred. It starts one gap below the centre (y = 160)
            // and is 80 tall.
            Children.Add(CreateLabel_1(CentralCommandProperty.PropertyName, TextAlignment.Center), Constraint.RelativeToParent((l) => centralBtnStartX(l) + centralBtnHeight(l)/4), Constraint.RelativeToParent((l) => centralBtnStartY(l) + (centralBtnHeight(l)/2 + btnsSpace)), Constraint.RelativeToParent((l) => centralBtnHeight(l)/2), Constraint.RelativeToParent((l) => centralBtnHeight(l)/2 - btnsSpace));
            // The central sub-caption spans the full circle width and starts three gaps below the
            // centre (y = 180 in the example). It uses the quadrant caption height.
            Children.Add(CreateLabel_2(CentralCommandProperty.PropertyName, TextAlignment.Center), Constraint.RelativeToParent(centralBtnStartX), Constraint.RelativeToParent((l) => centralBtnStartY(l) + (centralBtnHeight(l)/2 + btnsSpace*3)), Constraint.RelativeToParent(centralBtnHeight), Constraint.RelativeToParent(lblHeight));

            #endregion

            // subscribe to alarm systems manager
            var alarmsManager = DependencyService.Get<IAlarmSystemsManager>();
            alarmsManager.PropertyChanged += (sender, args) =>
                {
                    // Only a change of the connected system moves the listener; other manager
                    // property changes are ignored.
                    if (args.PropertyName == "ConnectedAlarmSystem")
                    {
                        var manager = sender.To<IAlarmSystemsManager>();
                        SubscribeToAlarm(manager.ConnectedAlarmSystem);
                    }
                };
            // This picks up a system that was already connected before the control was built, so
            // the slots show its commands without waiting for a change event.
            SubscribeToAlarm(alarmsManager.ConnectedAlarmSystem);
        }
       
        /// <summary>
        /// Setting this updates the top-left button's parameter, icon and captions through their
        /// bindings.
        /// </summary>
        public ulong TopLeftCommand
        {
            get { return (ulong)GetValue(TopLeftCommandProperty); }
            set { SetValue(TopLeftCommandProperty, value); }
        }

        public ulong TopRightCommand
        {
            get { return (ulong)GetValue(TopRightCommandProperty); }
            set { SetValue(TopRightCommandProperty, value); }
        }

        public ulong CentralCommand
        {
            get { return (ulong)GetValue(CentralCommandProperty); }
            set { SetValue(CentralCommandProperty, value); }
        }

        public ulong BottomLeftCommand
        {
            get { return (ulong)GetValue(BottomLeftCommandProperty); }
            set { SetValue(BottomLeftCommandProperty, value); }
        }

        public ulong BottomRightCommand
        {
            get { return (ulong)GetValue(BottomRightCommandProperty); }
            set { SetValue(BottomRightCommandProperty, value); }
        }

        /// <summary>
        /// This is passed as a delegate so each converter reads the model at conversion time. The
        /// labels and images are created in the constructor before any system is subscribed, so a
        /// value captured then would stay at the default.
        /// </summary>
        private EAlarmSystemModel GetSystemModel()
        {
            return m_currentSystemModel;
        }

        /// <summary>
        /// Main caption: names the function behind the command, drawn one point larger and bold.
        /// </summary>
        private Label CreateLabel_1(string binding, TextAlignment textAlignment = TextAlignment.Start)
        {
            var label = CreateLabel(binding, new CommandToTextConverter(GetSystemModel), textAlignment);
            label.FontSize = 11.5;
            label.FontAttributes = FontAttributes.Bold;
            return label;
        }

        /// <summary>
        /// Sub-caption: shows the action word for toggle commands and is empty for the others.
        /// </summary>
        private Label CreateLabel_2(string binding, TextAlignment textAlignment = TextAlignment.Start)
        {
            return CreateLabel(binding, new CommandToTextStateConverter(GetSystemModel), textAlignment);
        }

        /// <summary>
        /// Shared label setup. InputTransparent lets taps on the text reach the button underneath.
        /// The path names a command property, whose value the converter turns into text.
        /// </summary>
        private Label CreateLabel(string binding, IValueConverter converter, TextAlignment textAlignment)
        {
            var style = DependencyService.Get<IVisualStyleService>();
            
            var label = new Label
            {
                InputTransparent = true,
                FontFamily = style.FontFamily,
                TextColor = style.ButtonsTextColor,
                XAlign = textAlignment,
                FontSize = 11
            };
            label.SetBinding(Label.TextProperty, binding, converter: converter);
            return label;
        }

        /// <summary>
        /// The icon's source is the image name the converter builds from the command number.
        /// InputTransparent passes taps through to the button below.
        /// </summary>
        private Image CreateImage(string binding)
        {
            var image = new Image()
            {
                InputTransparent = true
            };
            image.SetBinding(
                Image.SourceProperty, 
                binding, 
                converter: new CommandToImgConverter(GetSystemModel)
                );
            return image;
        }

        /// <summary>
        /// One handler serves all five buttons, because each sender's CommandParameter carries its
        /// slot's current command through the binding. The unboxing cast expects a boxed ulong,
        /// which the ulong command properties supply.
        /// </summary>
        private async void BtnClicked(object sender, EventArgs e)
        {
            var manager = DependencyService.Get<IAlarmSystemsManager>();
            var btn = (Button) sender;
            await manager.ExecuteCommandAsync((ulong) btn.CommandParameter);
        }

        /// <summary>
        /// Runs whenever the alarm raises PropertyChanged, and once directly from SubscribeToAlarm.
        /// Only the "State" property is acted on. For models other than MM350 and MB250, the five
        /// command properties keep their previous values.
        /// </summary>
        private void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            var info = sender.To<IAlarmSystem>();
            if (e.PropertyName == "State")
            {
                if (info == null) return;
                var state = info.State;
                // For MM350, each toggle slot offers the opposite of the current state. For
                // example, if channel 1 is on, the slot offers AdditionalChannel_1_off.
                if (info.Info.Model == EAlarmSystemModel.MM350)
                {
                    if (state.Is(EMotoState.AdditionalChannel_1))
                    {
                        BottomLeftCommand = (ulong) EMotoCommands.AdditionalChannel_1_off;
                    }
                    else
                    {
                        BottomLeftCommand = (ulong)EMotoCommands.AdditionalChannel_1_on;
                    }
                    if (state.Is(EMotoState.AdditionalChannel_2))
                    {
                        BottomRightCommand = (ulong)EMotoCommands.AdditionalChannel_2_off;
                    }
                    else
                    {
                        BottomRightCommand = (ulong) EMotoCommands.AdditionalChannel_2_on;
                    }
                    // The central slot is chosen by priority: service mode, then Ahj, then
                    // auto-set protection, then protection, otherwise ProtectionOn. For example, a
                    // state with both AutoSetProtection and Protection offers
                    // CancelAutoSetProtection. A state with Ahj and Protection offers
                    // ProtectionOff through the Ahj branch.
                    if (state.Is(EMotoState.ServiceMode))
                    {
                        CentralCommand = (ulong)EMotoCommands.AhjOn;
                    }
                    else if (state.Is(EMotoState.Ahj))
                    {
                        CentralCommand = (ulong)EMotoCommands.ProtectionOff;
                    }
                    else if (state.Is(EMotoState.AutoSetProtection))
                    {
                        CentralCommand = (ulong)EMotoCommands.CancelAutoSetProtection;
                    }
                    else if (state.Is(EMotoState.Protection))
                    {
                        CentralCommand = (ulong)EMotoCommands.ProtectionOff;
                    }
                    else if (!state.Is(EMotoState.Protection))
                    {
                        CentralCommand = (ulong)EMotoCommands.ProtectionOn;
                    }
                    // An active alarm offers AlarmOff, otherwise the slot offers AlarmOn. Both get
                    // the same main caption and differ only in the sub-caption.
                    if (state.Is(EMotoState.Alarm))
                    {
                        TopLeftCommand = (ulong)EMotoCommands.AlarmOff;
                    }
                    else
                    {
                        TopLeftCommand = (ulong)EMotoCommands.AlarmOn;
                    }
                    // When the engine is not blocked the slot offers BlockEngine, and when it is
                    // blocked it offers UnblockEngine. The sub-text converter maps these to the block
                    // and unblock captions.
                    if (!state.Is(EMotoState.EngineBlocked))
                    {
                        TopRightCommand = (ulong) EMotoCommands.BlockEngine;
                    }
                    else
                    {
                        TopRightCommand = (ulong) EMotoCommands.UnblockEngine;
                    }
                }
                else if (info.Info.Model == EAlarmSystemModel.MB250)
                {
                    // On MB250 only the top-left slot depends on state. Outside tracker mode it
                    // offers switching to tracker, and in tracker mode switching to beacon. The
                    // other four slots always get the same fixed commands.
                    if (!state.Is(EBikeState.ModeTracker))
                    {
                        TopLeftCommand = (ulong) EBikeCommands.SetModeTracker;
                    }
                    else
                    {
                        TopLeftCommand = (ulong)EBikeCommands.SetModeBeacon;
                    }
                    TopRightCommand = (ulong) EBikeCommands.SetModeBeacon;
                    CentralCommand = (ulong) EBikeCommands.SetModeProtection;
                    BottomLeftCommand = (ulong) EBikeCommands.GoToMap;
                    BottomRightCommand = (ulong)EBikeCommands.PowerOff;
                }
            }
        }

        /// <summary>
        /// This produces an image source name of the form "command_" plus the enum member name, for
        /// example "command_ProtectionOn". The same code value can name different members depending on the
        /// model. Unknown models are read as EMotoCommands.
        /// </summary>
        private class CommandToImgConverter : IValueConverter
        {
            /// <summary>
            /// Reads the model on each call, so conversions after a model change use the right
            /// enum.
            /// </summary>
            private readonly Func<EAlarmSystemModel> m_getModel;

            public CommandToImgConverter(Func<EAlarmSystemModel> getModel)
            {
                m_getModel = getModel;
            }

            /// <summary>
            /// Enum.GetName returns null for a value that matches no member, and concatenating null
            /// leaves just the "command_" prefix.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var systemModel = m_getModel();
                Type enumType;
                if (systemModel == EAlarmSystemModel.MM350)
                {
                    enumType = typeof(EMotoCommands);
                }
                else if (systemModel == EAlarmSystemModel.MB250)
                {
                    enumType = typeof(EBikeCommands);
                }
                else
                {
                    enumType = typeof (EMotoCommands);
                }
                return "command_" + Enum.GetName(enumType, value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The bindings only flow from the command properties to the views, so this
                // direction is not supported.
                throw new NotSupportedException();
            }
        }

        private class CommandToTextConverter : IValueConverter
        {
            private readonly Func<EAlarmSystemModel> m_getModel;

            public CommandToTextConverter(Func<EAlarmSystemModel> getModel)
            {
                m_getModel = getModel;
            }

            /// <summary>
            /// Opposite commands share one caption (alarm, engine and each additional channel), so
            /// the caption names the function and the sub-caption names the action. Unlisted MM350
            /// commands fall back to the enum member name. MB250 commands are looked up in the
            /// resources by member name. Any other model gives an empty string.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                string str = string.Empty;
                var systemModel = m_getModel();
                if (systemModel == EAlarmSystemModel.MM350)
                {
                    var command = (EMotoCommands)value;
                    switch (command.ToString())
                    {
                        case "ProtectionOn":
                            str = AppResources.ProtectionOn;
                            break;
                        case "ProtectionOff":
                            str = AppResources.ProtectionOff;
                            break;
                        case "AlarmOff":
                        case "AlarmOn":
                            str = AppResources.Alarm;
                            break;
                        case "UnblockEngine":
                        case "BlockEngine":
                            str = AppResources.Engine;
                            break;
                        case "CancelAutoSetProtection":
                            str = AppResources.CancelAutoSetProtection;
                            break;
                        case "AdditionalChannel_1_off":
                        case "AdditionalChannel_1_on":
                            str = AppResources.AddChannel1;
                            break;
                        case "AdditionalChannel_2_off":
                        case "AdditionalChannel_2_on":
                            str = AppResources.AddChannel2;
                            break;
                        default:
                            str = command.ToString();
                            break;
                    }
                }
                else if (systemModel == EAlarmSystemModel.MB250)
                {
                    str = AppResources.GetText(((EBikeCommands) value).ToString());
                }

                return str;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        private class CommandToTextStateConverter : IValueConverter
        {
            private readonly Func<EAlarmSystemModel> m_getModel;

            public CommandToTextStateConverter(Func<EAlarmSystemModel> getModel)
            {
                m_getModel = getModel;
            }

            /// <summary>
            /// Only toggle-style commands get a sub-caption. Commands such as ProtectionOn,
            /// ProtectionOff, CancelAutoSetProtection or MB250's PowerOff fall through and return
            /// an empty string, as does any other model.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                string str = string.Empty;
                var systemModel = m_getModel();
                if (systemModel == EAlarmSystemModel.MM350)
                {
                    var command = (EMotoCommands)value;
                    switch (command.ToString())
                    {
                        case "AlarmOn":
                        case "AdditionalChannel_1_on":
                        case "AdditionalChannel_2_on":
                            str = AppResources.OnCommandSubText;
                            break;
                        case "AlarmOff":
                        case "AdditionalChannel_1_off":
                        case "AdditionalChannel_2_off":
                            str = AppResources.OffCommandSubText;
                            break;
                        case "UnblockEngine":
                            str = AppResources.UnblockCommandSubText;
                            break;
                        case "BlockEngine":
                            str = AppResources.BlockCommandSubText;
                            break;
                    }
                }
                else if (systemModel == EAlarmSystemModel.MB250)
                {
                    var command = (EBikeCommands)value;
                    switch (command.ToString())
                    {
                        case "SetModeProtection":
                        case "SetModeBeacon":
                        case "SetModeTracker":
                            str = AppResources.OnCommandSubText;
                            break;
                        case "GoToMap":
                            str = AppResources.OffCommandSubText;
                            break;
                    }
                }

                return str;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The system whose PropertyChanged currently routes to OnStateChanged. It is kept so the
        /// handler can be detached when the connection changes.
        /// </summary>
        private IAlarmSystem _subscribedAlarm;
        /// <summary>
        /// Detaches from the previous system before attaching to the new one, so a replaced system
        /// stops updating the slots. The model is stored before the forced OnStateChanged call,
        /// because setting the command properties there triggers the converters, which read the
        /// model. A null system only detaches; the commands and model keep their last values.
        /// </summary>
        private void SubscribeToAlarm(IAlarmSystem system)
        {
            if (_subscribedAlarm != null)
            {
                _subscribedAlarm.PropertyChanged -= OnStateChanged;
            }
            if (system != null)
            {
                m_currentSystemModel = system.Info.Model;
                system.PropertyChanged += OnStateChanged;
                OnStateChanged(system, new PropertyChangedEventArgs("State"));
            }
            _subscribedAlarm = system;
        }
    }
}
