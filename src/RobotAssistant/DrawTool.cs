/*
 * Lets the user pick an image file and sets it as a canvas's background, reporting the image's
 * size through the out parameters and returning the chosen path.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Annotations;
using RobotAssistant;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
namespace RobotAssistant
{
    class DrawTool
    {
        public static string loadPictures(Canvas cv, out double m_bkWith, out double m_bkHeight)
        {

            System.Windows.Forms.OpenFileDialog filedig = new System.Windows.Forms.OpenFileDialog();
            filedig.Filter = "Image Files(*.PNG; *.JPG; *.JPEG; *.BMP)|*.PNG;  *.JPG; *.JPEG; *.BMP";

            if (filedig.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {

                    BitmapImage fimg = new BitmapImage(new Uri(filedig.FileName, UriKind.Absolute));

                    // Width and Height of a BitmapImage are in device-independent units, which
                    // equal pixels only for a 96 DPI image.
                    m_bkWith = fimg.Width;
                    m_bkHeight = fimg.Height;
                    cv.Background = new ImageBrush(fimg);


                    return filedig.FileName;
                }
                catch (Exception ee)
                {
                    Shell.WriteLine(Shell.Level_Error, ee.Message+ee.StackTrace);
                }
            }
            // Reached on cancel or on a load failure: both sizes become 0 and the result is null,
            // so callers should test the result for null.
            m_bkWith = 0;
            m_bkHeight = 0;
            return null;
            
        }
    }
}
