using System;
using System.Drawing;

namespace WakeOnLanClient
{
    /// <summary>
    /// DPI信息
    /// </summary>
    public struct Dpi
    {
        /// <summary>
        /// DPI
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// DPI
        /// </summary>
        public double Y { get; set; }
    }

    /// <summary>
    /// 帮助类
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 获取屏幕DPI
        /// </summary>
        /// <returns></returns>
        public static Dpi GetDpi()
        {
            // A zero handle gives a Graphics for the whole screen, so the DPI reported is the
            // desktop's and not any one window's.
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return new Dpi() { X = graphics.DpiX, Y = graphics.DpiY };
            }
        }
    }
}
