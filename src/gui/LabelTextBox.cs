using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Threading;

namespace MKB2.src.gui
{
    /// <summary>
    /// Text box that shows labels before and after the typed value, with the trailing label offset
    /// by the measured text width.
    /// </summary>
    public class LabelTextBox : TextBox
    {
        public static DependencyProperty LabelBeforeTextBoxProperty, LabelAfterTextMarginProperty, LabelAfterTextBoxProperty;
        /// <summary>
        /// Set while validation reports an error; blocks the source push on lost focus so invalid
        /// text is not written back.
        /// </summary>
        private bool hasError;

        static LabelTextBox()
        {
            LabelBeforeTextBoxProperty = DependencyProperty.Register("LabelBeforeTextBox", typeof(string),
                typeof(LabelTextBox), new PropertyMetadata(string.Empty));

            LabelAfterTextMarginProperty = DependencyProperty.Register("LabelAfterTextMargin", typeof(Thickness),
                typeof(LabelTextBox), new PropertyMetadata(new Thickness(0, 0, 0, 0)));

            LabelAfterTextBoxProperty = DependencyProperty.Register("LabelAfterTextBox", typeof(string),
                typeof(LabelTextBox), new PropertyMetadata(string.Empty));

            // Makes the control use its own default style, which is expected to draw the two
            // labels.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelTextBox),
                new FrameworkPropertyMetadata(typeof(LabelTextBox)));
        }

        public LabelTextBox()
        {
            this.TextChanged += new TextChangedEventHandler(LabelTextBox_TextChanged);
            this.hasError = false;
            this.LostFocus += new RoutedEventHandler(LabelTextBox_LostFocus);
            Validation.AddErrorHandler(this, ValidateControl);
        }

        /// <summary>
        /// Zabezpieczenie przed przypadkuiem aktualizującym tekst z wartoscia HasError
        /// Jak wyjedziesz z pola i tam w srodku masz zle dane to sie ustawia
        /// warunek 'hasError', aby nie aktualizowal pol
        /// </summary>
        void LabelTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // With an error, both the source and the displayed text are left as they are, so the
            // user still sees the invalid input.
            if (!this.hasError)
            {
                LabelTextBox tb = (LabelTextBox)sender;
                BindingExpression be = tb.GetBindingExpression(TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                    // Refreshes the text from the source only when the push left no validation
                    // error, so a valid change shows at once and invalid input stays visible.
                    if (!Validation.GetHasError(tb)) be.UpdateTarget();
                }
            }
        }

        /// <summary>
        /// Sprawdza, czy wystapil blad, i w zaleznosci od tego ustawia odpowiedni boolean
        /// </summary>
        void ValidateControl(object sender, ValidationErrorEventArgs args)
        {
            // A removed error clears the flag only when no other error remains, since WPF adds a
            // new error before it removes the old one.
            if (args.Action == ValidationErrorEventAction.Added)
            {
                this.hasError = true;
            }
            else
            {
                this.hasError = Validation.GetHasError(this);
            }
        }

        /// <summary>
        /// Zdeterminowanie dlugosci stringa we wprowadzonym tekscie
        /// i ustawienie na jej podstawie marginesu podpisu po tekscie
        /// </summary>
        private void LabelTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Measures the typed text with the box's own font, so the offset tracks font changes
            // at the next edit.
            TextBox targetTextBox = (TextBox)e.Source;
            FormattedText formattedText = new FormattedText(
                targetTextBox.Text, //pobierz text
                Thread.CurrentThread.CurrentCulture, // wez jezyk osoby z Windowsa, i wg niego uzyskaj dostep do lib odp. za dany jezyk
                FlowDirection.LeftToRight, // kierunek tekstu
                new Typeface(
                    targetTextBox.FontFamily,
                    targetTextBox.FontStyle,
                    targetTextBox.FontWeight,
                    targetTextBox.FontStretch),
                targetTextBox.FontSize,
                Brushes.Black); // Brush
            // Four units of spacing past the text: text 50 wide gives a left margin of 54; empty
            // text gives 4.
            double w = (formattedText.Width) + 4;
            this.LabelAfterTextMargin = new Thickness(w, 0, 0, 0);
            // Leaves the event unhandled so other TextChanged listeners still receive it.
            e.Handled = false;
        }

        public Thickness LabelAfterTextMargin
        {
            get { return (Thickness)GetValue(LabelAfterTextMarginProperty); }
            set { SetValue(LabelAfterTextMarginProperty, value); }
        }

        /// <summary>
        /// Podpisz przed wprowadzaniem wartosci w texboxie i wewnatrz niego
        /// </summary>
        public string LabelBeforeTextBox
        {
            get { return (string)GetValue(LabelBeforeTextBoxProperty); }
            set { SetValue(LabelBeforeTextBoxProperty, value); }
        }

        /// <summary>
        /// Podpisz po wprowadzaniu wartości w texboxie i wewnatrz niego
        /// </summary>
        public string LabelAfterTextBox
        {
            get { return (string)GetValue(LabelAfterTextBoxProperty); }
            set { SetValue(LabelAfterTextBoxProperty, value); }
        }
    }
}
