/*
 * Converts a GDI+ Icon to a WPF ImageSource by drawing it to a Bitmap, taking a GDI bitmap handle
 * from it, and building a BitmapSource from that handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;

namespace WpfApplication2
{
    /// <summary>
    /// расширенный метод на преобразование иконки в формат wpf
    /// </summary>
    static class IconUtilities
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// преобразование в иконку wpf
        /// </summary>
        /// <param name="icon">входная иконка</param>
        /// <returns></returns>
        public static ImageSource ToImageSource(this Icon icon)
        {
            Bitmap bitmap = icon.ToBitmap();
            IntPtr hBitmap = bitmap.GetHbitmap();
            // The handle from GetHbitmap is separate from the Bitmap, so the Bitmap can be
            // disposed here while the handle stays usable.
            bitmap.Dispose();

            ImageSource wpfBitmap = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            // The GDI handle is not freed by garbage collection, so it is deleted explicitly; if
            // that fails, Win32Exception reads the error code that SetLastError = true records.
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return wpfBitmap;
        }
    }
}
