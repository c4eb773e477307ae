/*
 * A Freezable holding one Data value. Because Freezables in resources inherit the DataContext,
 * bindings outside the visual tree can reach a view model through Data.
 */
using System.Windows;

namespace MELTALIX.Search.WPF.Genetec.Utility
{
    public class BindingProxy : System.Windows.Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
