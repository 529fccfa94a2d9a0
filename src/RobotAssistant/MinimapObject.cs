/*
 * Wraps single WPF elements (an ellipse, a label and an image) behind one abstract interface, so a
 * minimap can place, resize, recolor, show, hide and stack them on a Canvas. Every subclass keeps
 * its top-left position in the shared coordinate field and applies it as the element's left and
 * top Margin, so add places the element at that point. The label also keeps its point as integer
 * data. On double click it copies that point into DataManager and opens a modal window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Annotations;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
namespace RobotAssistant
{
    /// <summary>
    /// 元素类，用于表示一个点、一个标签、一张图片等，包含了基础的属性和方法
    /// </summary>
    public abstract class MinimapObject
    {
        /// <summary>
        /// Top-left position in canvas units. The get coordinate methods return this stored value,
        /// not a position read back from layout.
        /// </summary>
        protected Point coordinate;
        /// <summary>
        /// 移动物体到指定坐标，使物体左上角在指定坐标处
        /// </summary>
        /// <param name="x">指定坐标位置的横坐标</param>
        /// <param name="y">指定坐标位置的纵坐标</param>
        public abstract void move(double x, double y);
        /// <summary>
        /// 控制物体是否可见
        /// </summary>
        /// <param name="visible"></param>
        public abstract void setVisibility(Boolean visible);
        /// <summary>
        /// 设置物体颜色
        /// </summary>
        /// <param name="color"></param>
        public abstract void setColor(Color color);
        /// <summary>
        /// 获得物体宽度
        /// </summary>
        /// <returns></returns>
        public abstract double getWidth();
        /// <summary>
        /// 获得物体高度
        /// </summary>
        /// <returns></returns>
        public abstract double getHeight();
        /// <summary>
        /// 获得物体横坐标
        /// </summary>
        /// <returns></returns>
        public abstract double getXCoordinate();
        /// <summary>
        /// 获得物体纵坐标
        /// </summary>
        /// <returns></returns>
        public abstract double getYCoordinate();
        /// <summary>
        /// 设置物体宽度和高度
        /// </summary>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        public abstract void setSize(double width, double height);
        /// <summary>
        /// 添加物体到画布
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="zindex"></param>
        public abstract void add(Canvas canvas, int zindex);
        /// <summary>
        /// 将物体从画布中移除
        /// </summary>
        /// <param name="canvas"></param>
        public abstract void remove(Canvas canvas);
    }
    /// <summary>
    /// 点类，作为MinimapObject的子类，用实际的WPF控件实现点（在此项目中只是一个小圆圈）
    /// </summary>
    public class Dot : MinimapObject
    {
        private System.Windows.Shapes.Ellipse view;
        /// <summary>
        /// x and y are the ellipse's top-left corner, not its center. For example, x 100 with width
        /// 10 puts the center at 105.
        /// </summary>
        public Dot(double x, double y, double width, double height, Color color)
        {
            view = new Ellipse();
            coordinate = new Point(x, y);
            view.Fill = new SolidColorBrush(color);
            view.Height = height;
            view.Width = width;
            view.Margin = new Thickness(coordinate.X, coordinate.Y, 0, 0);
        }

        /// <summary>
        /// Replaces the whole Margin, so right and bottom are always 0. Moving to (50, 20) sets
        /// left 50 and top 20.
        /// </summary>
        public override void move(double x, double y)
        {
            coordinate = new Point(x, y);
            view.Margin = new Thickness(coordinate.X, coordinate.Y, 0, 0);
        }

        /// <summary>
        /// Hidden leaves the ellipse among the canvas's children; only remove takes it out.
        /// </summary>
        public override void setVisibility(bool arg)
        {
            if (arg == true)
                view.Visibility = Visibility.Visible;
            else view.Visibility = Visibility.Hidden;
        }

        public override void setColor(Color color)
        {
            view.Fill = new SolidColorBrush(color);
        }

        public override double getHeight()
        {
            return view.Height;
        }

        public override double getWidth()
        {
            return view.Width;
        }

        public override double getXCoordinate()
        {
            return coordinate.X;
        }

        public override double getYCoordinate()
        {
            return coordinate.Y;
        }

        /// <summary>
        /// Unequal width and height draw an ellipse rather than a circle.
        /// </summary>
        public override void setSize(double width, double height)
        {
            view.Width = width;
            view.Height = height;
        }

        /// <summary>
        /// The z-index is set after the element joins the canvas; among the canvas's children,
        /// higher values draw above lower ones.
        /// </summary>
        public override void add(Canvas canvas, int zindex)
        {
            canvas.Children.Add(view);
            Panel.SetZIndex(view, zindex);
        }

        public override void remove(Canvas canvas)
        {
            canvas.Children.Remove(view);
        }
    }

    /// <summary>
    /// 标签类，作为MinimapObject的子类，用实际的WPF控件的lable实现标签
    /// </summary>
    public class MyLabel : MinimapObject
    {
        private System.Windows.Controls.Label label;
      
        /// <summary>
        /// The label's point stored as integers, with z always 0 here. The double-click handler
        /// copies x and y from it into DataManager.
        /// </summary>
        public UWBLableData UWBPos = new UWBLableData();
        /// <summary>
        /// The position is truncated toward zero when stored in UWBPos. So x 12.7 is stored as 12,
        /// while the label itself is placed at 12.7.
        /// </summary>
        public MyLabel(int id,double x, double y, double du,double width, double height, Color color, int fontSize)
        {
            UWBPos.BstClickId = id;
            UWBPos.x = (int)x;
            UWBPos.y = (int)y;
            UWBPos.z = 0;
            label = new System.Windows.Controls.Label();
            label.MouseDoubleClick += Label_MouseDoubleClick;
            // The style is read by key uwbTopLable from StyleDictionary.xaml in the application's
            // resources. The dictionary is loaded again for every label.
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("pack://application:,,,/Resources/StyleDictionary.xaml", UriKind.RelativeOrAbsolute);
            label.Style = (Style)dict["uwbTopLable"];
            label.Foreground = new SolidColorBrush(color);
            label.FontSize = fontSize;
            coordinate = new Point(x, y);
            // The text shows the constructor's x and y as doubles, so 12.5 and 30 give (12.5,30).
            // Later moves do not change the text unless setLabelText is called.
            setLabelText(x, y);
            move(x, y);
           
           
        }

        /// <summary>
        /// Copies this label's x and y into the shared DataManager slot, with BstClickId and z set
        /// to 0, before calling ShowDialog. ShowDialog blocks this handler until the window closes.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Shell.WriteLine(Shell.Level_Warning, "Click Lable");
            DataManager.Instance.UwbPosInLable.BstClickId = 0;
            DataManager.Instance.UwbPosInLable.x = UWBPos.x;
            DataManager.Instance.UwbPosInLable.y = UWBPos.y;
            DataManager.Instance.UwbPosInLable.z = 0;

            RaltaNia.uwb_Pages.UWBPopWindow uWBPopWindow = new RaltaNia.uwb_Pages.UWBPopWindow();
            uWBPopWindow.ShowDialog();
        }

        public override void move(double x, double y)
        {
            coordinate = new Point(x, y);
            label.Margin = new Thickness(coordinate.X, coordinate.Y, 0, 0);
        }

        public override void setVisibility(bool arg)
        {
            if (arg == true)
                label.Visibility = Visibility.Visible;
            else label.Visibility = Visibility.Hidden;
        }

        public override void setColor(Color color)
        {
            label.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// Measuring with unbounded space and arranging at the desired size gives the size that
        /// comes from text, font and style, even before the label has been laid out on a canvas. An
        /// explicit size from setSize limits the result.
        /// </summary>
        public override double getHeight()
        {
            label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            label.Arrange(new System.Windows.Rect(0, 0, label.DesiredSize.Width, label.DesiredSize.Height));
            return label.ActualHeight;
        }

        public override double getWidth()
        {
            label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            label.Arrange(new System.Windows.Rect(0, 0, label.DesiredSize.Width, label.DesiredSize.Height));
            return label.ActualWidth;
        }

        public override double getXCoordinate()
        {
            return coordinate.X;
        }

        public override double getYCoordinate()
        {
            return coordinate.Y;
        }

        /// <summary>
        /// 设置标签文字大小
        /// </summary>
        /// <param name="size"></param>
        public void setFontSize(double size)
        {
            label.FontSize = size;
        }

        /// <summary>
        /// Fixes the label's size. The measured width and height then follow these values instead
        /// of the text.
        /// </summary>
        public override void setSize(double width, double height)
        {
            label.Width = width;
            label.Height = height;
        }

        /// <summary>
        /// 设置标签文字内容，内容为传入的坐标
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void setLabelText(double x, double y)
        {
            label.Content = "(" + x + "," + y+ ")";
        }

        public override void add(Canvas canvas, int zindex)
        {
            canvas.Children.Add(label);
            System.Windows.Controls.Panel.SetZIndex(label, zindex);
        }

        public override void remove(Canvas canvas)
        {
            canvas.Children.Remove(label);
        }
    }

    /// <summary>
    /// 图片类，作为MinimapObject类的子类，用实际的WPF控件实现图片
    /// </summary>
    public class Image : MinimapObject
    {
        /// <summary>
        /// Fully qualified because this class is itself named Image and would otherwise hide the
        /// WPF control.
        /// </summary>
        private System.Windows.Controls.Image image;

        /// <summary>
        /// The given width and height go to the control, so the picture is scaled to fit them.
        /// getWidth and getHeight report these values, not the file's pixel size.
        /// </summary>
        public Image(double x, double y, double width, double height, Uri uri)
        {
            image = new System.Windows.Controls.Image();
            image.Width = width;
            image.Height = height;
            image.Source = new BitmapImage(uri);
            coordinate = new Point(x, y);
            image.Margin = new Thickness(coordinate.X, coordinate.Y, 0, 0);
        }
        public override void move(double x, double y)
        {
            coordinate = new Point(x, y);
            image.Margin = new Thickness(coordinate.X, coordinate.Y, 0, 0);
        }

        public override void setVisibility(bool arg)
        {
            if (arg == true)
                image.Visibility = Visibility.Visible;
            else image.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A picture has no single color to change, so the call leaves it as it is.
        /// </summary>
        public override void setColor(Color color)
        {
            /*do nothing*/
            return;
        }

        public override double getHeight()
        {
            return image.Height;
        }

        public override double getWidth()
        {
            return image.Width;
        }

        public override double getXCoordinate()
        {
            return coordinate.X;
        }

        public override double getYCoordinate()
        {
            return coordinate.Y;
        }

        public override void setSize(double width, double height)
        {
            image.Width = width;
            image.Height = height;
        }

        public override void add(Canvas canvas, int zindex)
        {
            canvas.Children.Add(image);
            Panel.SetZIndex(image, zindex);
        }

        public override void remove(Canvas canvas)
        {
            canvas.Children.Remove(image);
        }

    }
    
}
