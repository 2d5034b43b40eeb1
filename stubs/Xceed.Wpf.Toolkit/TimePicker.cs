// Stand-in for the Xceed WPF toolkit's TimePicker, which no registry here serves. Written from
// what AddURL.xaml uses: a text box that shows Value as a long time and sets Value from what is
// typed (no valid time typed: Value is null).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit {
    public enum DateTimeFormat {
        // The culture's long time pattern, such as 01:30:00.
        LongTime,
    }

    public class TimePicker : TextBox {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimePicker)d).ShowValue()));

        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(
            "Format", typeof(DateTimeFormat), typeof(TimePicker),
            new PropertyMetadata(DateTimeFormat.LongTime, (d, e) => ((TimePicker)d).ShowValue()));

        // Set while the text and Value follow each other, so that neither rewrites the other.
        private bool isUpdating;

        public DateTime? Value {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private void ShowValue() {
            if(isUpdating) {
                return;
            }
            isUpdating = true;
            Text = Value.HasValue ? Value.Value.ToString("T", CultureInfo.CurrentCulture) : string.Empty;
            isUpdating = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e) {
            base.OnTextChanged(e);
            if(isUpdating) {
                return;
            }
            // The typed time of day replaces that of Value; the date part is kept.
            isUpdating = true;
            DateTime typed;
            if(DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out typed)) {
                Value = (Value ?? DateTime.Today).Date + typed.TimeOfDay;
            } else {
                Value = null;
            }
            isUpdating = false;
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            base.OnLostKeyboardFocus(e);
            // What was typed is shown again in the long time format.
            ShowValue();
        }
    }
}
