/*
 * Maps a nullable bool to one of three bundled images for a WPF binding: null gives the question
 * image, false the red one and true the green one. The images are loaded once into static fields
 * shared by all instances. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Inventory.Converters
{
    public class BoolToImageConverter : IValueConverter
    {
        static ImageSource imgEasOn = BitmapFrame.Create(
            new Uri(@"pack://application:,,,/;component/Images/green.png"));
        static ImageSource imgEasOff = BitmapFrame.Create(
            new Uri(@"pack://application:,,,/;component/Images/red.png"));
        static ImageSource imgEasNull = BitmapFrame.Create(
            new Uri(@"pack://application:,,,/;component/Images/question.png"));


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return imgEasNull;
            if (!(bool)value) return imgEasOff;
            return imgEasOn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
