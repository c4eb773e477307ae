// Stand-in of the Genetec Security Center SDK's numeric up-down control: a text box for a number.
using System;
using System.Windows.Controls;

namespace Genetec.Sdk.Controls
{
    public class NumericUpDown : UserControl
    {
        public NumericUpDown()
        {
            var text = new TextBox { Text = "0" };
            text.TextChanged += (sender, e) =>
            {
                if (double.TryParse(text.Text, out var value))
                {
                    Value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            };
            Content = text;
        }

        public double Value { get; private set; }

        public event EventHandler ValueChanged;
    }
}
