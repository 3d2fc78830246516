/*
 * Shows a numeric keypad page that collects a personal code for one alarm system and echoes each
 * digit as an asterisk. Digit buttons built by GetBtn append to m_code and the masked label. The
 * backspace button trims both, and UpdateBackspaceVisibility keeps backspace hidden while the code
 * is empty. When the code reaches its required length (3 digits for the MB250 model, 4 otherwise),
 * Close pops the modal page, raises CodeEntered with the system and code, then detaches every
 * CodeEntered and Closed handler. The close button only raises Closed, and the hardware back
 * button raises BackButtonPressedEvent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MagnuM.Core;
using Xamarin.Forms;

namespace MagnuM
{
    public class EnterPersonalCodePage : ContentPage
    {
        #region Private fields
        private Label m_codeLbl;
        private ExtendedButton m_backspace;

        /// <summary>
        /// Digits typed so far, in tap order; it never grows past the required length because digit
        /// clicks are ignored once that length is reached.
        /// </summary>
        private string m_code = string.Empty;

        /// <summary>
        /// Its Info.Model decides the required code length, and it is handed back unchanged through
        /// CodeEntered.
        /// </summary>
        private IAlarmSystem _system;
        #endregion

        #region Constructors
        public EnterPersonalCodePage(IAlarmSystem system)
        {
            _system = system;

            // Device.OnPlatform picks the iOS, Android and Windows Phone values in that order, so
            // only iOS gets a 20-unit top inset.
            Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);

            var visualStyle = DependencyService.Get<IVisualStyleService>();

            RelativeLayout layout = new RelativeLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = visualStyle.MainBackgroundColor
            };

            ExtendedButton btn;

            #region Zero button
            btn = GetBtn(0);

            // The zero key spans the full width of the bottom row. Every keypad row is two thirds
            // of a column width tall, so a 300-wide page gives rows 66 high, and zero sits at y =
            // Height - 66.
            layout.Children.Add(btn,
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height - (parent.Width / 3) * 0.66;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return (parent.Width / 3) * 0.66;
                }));
            #endregion

            #region Numbers 1 - 9 buttons
            for (int number = 1; number < 10; number++)
            {
                // A C# for loop shares one variable across iterations, so lambdas capturing number
                // directly would all read 10 when layout runs; the copy fixes each button's own
                // value.
                int n = number;
                btn = GetBtn(n);

                // The column is (n-1)%3 and the row count up from the bottom is 4 - (n-1)/3. On a
                // 300-wide page, n=5 gives x=100 and y=Height-198, while n=1 lands four rows up,
                // so 1 to 3 form the top row and 7 to 9 sit just above zero.
                layout.Children.Add(btn,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width / 3) * ((n - 1) % 3);
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height - (parent.Width / 3) * 0.66 * (4 - ((n - 1) / 3));
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width / 3;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return (parent.Width / 3) * 0.66;
                    }));
            }
            #endregion

            #region Close button
            ExtendedButton btnClose = new ExtendedButton()
            {
                Source = "close",
                NormalBackgroundColor = Color.Transparent,
                SelectedBackgroundColor = visualStyle.MenuButtonsSelectedColor,
            };

            // This only raises Closed; unlike Close, it neither pops the page nor clears the
            // handlers.
            btnClose.Clicked += (sender, e) =>
            {
                if (Closed != null)
                {
                    Closed(this);
                }
            };

            // Places a square button, 14% of the page width on each side, in the top-right corner.
            layout.Children.Add(btnClose,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width - parent.Width*0.14;
                }),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width*0.14;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width*0.14;
                }));
            #endregion

            #region Label with password
            var lblText = new Label()
            {
                Text = AppResources.EnterPasswordLbl,
                FontFamily = visualStyle.FontFamily,
                TextColor = visualStyle.MenuButtonsTextColor,

                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            m_codeLbl = new Label()
            {
                FontFamily = visualStyle.FontFamily,
                FontAttributes = FontAttributes.Bold,
                TextColor = visualStyle.EnterPersonalCodeCodeTextColor,

                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            m_backspace = new ExtendedButton
            {
                Source = "backspace",
                SelectedSource = "backspace_sel",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                HeightRequest = 40,
                WidthRequest = 53
            };

            // The masked label is rebuilt from scratch so its asterisk count always equals
            // m_code's length; tapping with an empty code just leaves the label empty.
            m_backspace.Clicked += (s, e) =>
            {
                if (!string.IsNullOrEmpty(m_code))
                {
                    m_code = m_code.Remove(m_code.Length - 1, 1);
                }

                m_codeLbl.Text = string.Empty;
                for (int i = 0; i < m_code.Length; i++)
                {
                    m_codeLbl.Text += "*";
                }

                UpdateBackspaceVisibility();
            };

            var horizontalLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0, 15, 0),
                Spacing = 5,
                Children = { lblText, m_codeLbl, m_backspace },
            };

            // The code row starts at 23% of the page height and is 14% of the width tall.
            layout.Children.Add(horizontalLayout,
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height*0.23;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width * 0.14;
                }));
            #endregion

            Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
            Content = layout;
        }
        #endregion

        #region Public events
        public event BackButtonPressed BackButtonPressedEvent;
        /// <summary>
        /// The event is raised first, then the base result is returned, so default back handling is
        /// unchanged.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BackButtonPressedEvent != null)
            {
                BackButtonPressedEvent(this);
            }
            return base.OnBackButtonPressed();
        }

        public event System.Action<IAlarmSystem, string> CodeEntered;
        public event System.Action<EnterPersonalCodePage> Closed;
        #endregion

        #region Public delegates
        public delegate void BackButtonPressed(EnterPersonalCodePage e);
        #endregion

        #region Private methods
        private ExtendedButton GetBtn(int number)
        {
            var visualStyle = DependencyService.Get<IVisualStyleService>();

            ExtendedButton btn = new ExtendedButton()
            {
                NormalBackgroundColor = Color.Transparent,
                SelectedBackgroundColor = visualStyle.MenuButtonsSelectedColor,
                TextColor = visualStyle.MenuButtonsTextColor,

                Text = number.ToString(),
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                FontFamily = visualStyle.FontFamily,
            };

            btn.Clicked += async (sender, e) =>
            {
                // Required code length for this system.
                int lenght = 4;
                if (_system.Info.Model == EAlarmSystemModel.MB250)
                {
                    lenght = 3;
                }

                // Extra taps are ignored once the code is full, including taps that arrive while
                // Close is still awaiting the pop.
                if (m_code.Length >= lenght)
                    return;

                var but = sender as ExtendedButton;

                m_codeLbl.Text += "*";
                // The button text is the digit from number.ToString(), so the code string holds
                // the digits in the order tapped.
                m_code += but.Text;
                UpdateBackspaceVisibility();

                // Close is triggered only on the tap that exactly fills the code.
                if (m_code.Length == lenght)
                {
                    await Close();
                }
            };

            return btn;
        }

        private async Task Close()
        {
            // The pop is awaited first, so CodeEntered handlers run after the page has left the
            // modal stack.
            await Navigation.PopModalAsync();
            if (CodeEntered != null)
            {
                CodeEntered(_system, m_code);
            }

            // Clearing both events stops any later call from raising them again and drops the
            // page's references to its subscribers.
            CodeEntered = null;
            Closed = null;
        }

        private void UpdateBackspaceVisibility()
        {
            m_backspace.IsVisible = !string.IsNullOrEmpty(m_code);
        }
        #endregion
    }
}
