/*
 * Declares attached properties that XAML can set on any element to describe its scroll viewer:
 * whether the scroll bars auto-hide (true by default), margins for the horizontal and vertical
 * bars (zero by default), and the thumb brush (black by default). Each property has a static
 * Get/Set pair, which lets XAML write it as ScrollViewerHelper.Name. The class only stores these
 * values and registers no change callbacks, so any visible effect comes from whatever reads them.
 */
using System.Windows;
using System.Windows.Media;

namespace WakeOnLanClient
{
    /// <summary>
    /// 滚动视图智能隐藏
    /// </summary>
    public static class ScrollViewerHelper
    {
        /// <summary>
        /// 自动隐藏内容区滚动条
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true：自动隐藏，false：始终显示</returns>
        public static bool GetAutoHide(DependencyObject obj) => (bool)obj.GetValue(AutoHideProperty);
        /// <summary>
        /// Paired with GetAutoHide so XAML can set AutoHide; an element with no value set reads
        /// true.
        /// </summary>
        public static void SetAutoHide(DependencyObject obj, bool value) => obj.SetValue(AutoHideProperty, value);

        /// <summary>
        /// 设置横向滚动条边距
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetScrollHorizontalMargin(DependencyObject element, Thickness value)
        {
            element.SetValue(ScrollHorizontalMarginProperty, value);
        }

        /// <summary>
        /// 横向滚动条边距
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Thickness GetScrollHorizontalMargin(DependencyObject element)
        {
            // An element that never set this margin returns the registered default, an empty
            // Thickness.
            return (Thickness)element.GetValue(ScrollHorizontalMarginProperty);
        }

        /// <summary>
        /// 设置纵向滚动条边距
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetScrollVerticalMargin(DependencyObject element, Thickness value)
        {
            element.SetValue(ScrollVerticalMarginProperty, value);
        }

        /// <summary>
        /// 纵向滚动条边距
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Thickness GetScrollVerticalMargin(DependencyObject element)
        {
            return (Thickness)element.GetValue(ScrollVerticalMarginProperty);
        }

        /// <summary>
        /// 设置控件滚动块填充色
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetThumbFill(DependencyObject element, Brush value)
        {
            element.SetValue(ThumbFillProperty, value);
        }

        /// <summary>
        /// 获取填充Scrollviewer滚动块的颜色
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static Brush GetThumbFill(DependencyObject element)
        {
            // The cast lets null through if a null brush was set explicitly; elements with no
            // value set return Brushes.Black.
            return (Brush)element.GetValue(ThumbFillProperty);
        }

        /// <summary>
        /// 自动隐藏，检测鼠标是否在区域内
        /// </summary>
        public static readonly DependencyProperty AutoHideProperty = DependencyProperty.RegisterAttached("AutoHide", typeof(bool), typeof(ScrollViewerHelper), new PropertyMetadata(true));
        /// <summary>
        /// Static initializers run before any accessor above first reads these fields, so declaring
        /// them last does no harm.
        /// </summary>
        public static readonly DependencyProperty ScrollHorizontalMarginProperty = DependencyProperty.RegisterAttached("ScrollHorizontalMargin", typeof(Thickness), typeof(ScrollViewerHelper), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty ScrollVerticalMarginProperty = DependencyProperty.RegisterAttached("ScrollVerticalMargin", typeof(Thickness), typeof(ScrollViewerHelper), new PropertyMetadata(new Thickness()));
        /// <summary>
        /// Brushes.Black is a frozen, shared brush, so one default instance serves every element.
        /// </summary>
        public static readonly DependencyProperty ThumbFillProperty = DependencyProperty.RegisterAttached("ThumbFill", typeof(Brush), typeof(ScrollViewerHelper), new PropertyMetadata(Brushes.Black));
    }
}
