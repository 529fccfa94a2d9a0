/*
 * Renders what a canvas currently shows into a 96 DPI bitmap, sized to the canvas's laid-out size
 * rounded to whole pixels, and returns it.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
namespace RobotAssistant
{
    public class ControlToImage
    {

        public static RenderTargetBitmap ImageSave(Canvas inkCanvas, string _imageFile)
        {
            //获得需要转化为图片的控件的大小
            double width = inkCanvas.ActualWidth;
            // Rounding example: an ActualWidth of 640.4 gives a 640-pixel-wide bitmap.
            double height = inkCanvas.ActualHeight;

            //创建位图
            RenderTargetBitmap bmp = new RenderTargetBitmap(
                (int)Math.Round(width),
                (int)Math.Round(height),
                96,
                96,
                PixelFormats.Default
            );
            //准备视觉元素
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen())
            {
                // Painting through a VisualBrush into a rectangle at the origin puts the canvas
                // content at the bitmap's top-left, wherever the canvas sits inside its parent.
                VisualBrush vb = new VisualBrush(inkCanvas);
                ctx.DrawRectangle(vb, null, new Rect(new Point(), new Size(width, height)));
            }
            //将准备好视觉元素渲染到位图上
            bmp.Render(dv);
            return bmp;

        }
    }
}
