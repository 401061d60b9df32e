/*
 * Declares two WPF attached properties on UIHelper, PlaceHolder and HasError, with static get and
 * set accessors so that XAML can set them on elements.
 */
using System.Windows;

namespace WakeOnLanClient
{
    public class UIHelper
    {
        // Show place holder
        public static readonly DependencyProperty PlaceHolderProperty =
            DependencyProperty.RegisterAttached("PlaceHolder", typeof(string), typeof(UIHelper), new PropertyMetadata(string.Empty));

        public static string GetPlaceHolder(FrameworkElement ele)
        {

            return (string)ele.GetValue(PlaceHolderProperty);
        }

        public static void SetPlaceHolder(FrameworkElement ele, string value)
        {
            ele.SetValue(PlaceHolderProperty, value);
        }


        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.RegisterAttached("HasError", typeof(bool), typeof(UIHelper), new PropertyMetadata(false));


        // Has error
        public static bool GetHasError(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasErrorProperty);
        }

        public static void SetHasError(DependencyObject obj, bool value)
        {
            obj.SetValue(HasErrorProperty, value);
        }
    }
}
