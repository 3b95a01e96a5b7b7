/*
 * Picks a 16-pixel tree icon for a tree item from its name and expanded state, and returns a
 * BitmapImage loaded from the application's Images resources through a pack URI. Name matching
 * ignores case, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace NavigationApp.Infrastructure.Converters
{
    public class TagImageConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {

            // value 1 should be the treeview item.
            // value 2 should be the treeview itmem name.

            string image;

            // value[1] supplies the name tested below, and value[0] must be a TreeViewItem whose
            // IsExpanded picks the folder variant.
            var _name = value[1].ToString();
            var _expanded = (value[0] as TreeViewItem).IsExpanded;

            if (_expanded == true)
                System.Diagnostics.Debug.WriteLine(_name + "expanded");

            // Favorites gets the same icon whether it is expanded or not.
            if (_name.ToUpper() == "FAVORITES")
            {
                image = "Favorite_16x.png";
                return new BitmapImage(new Uri($@"pack://application:,,,/Images/{image}"));
            }

            if (_name.ToUpper() == "TEMPLATES")
            {
                // An expanded Templates item shows FolderOpen_16x.png and a collapsed one shows
                // Folder_16x.png.
                if (_expanded == true)
                {
                    image = "FolderOpen_16x.png";
                    return new BitmapImage(new Uri($@"pack://application:,,,/Images/{image}"));
                }
                else
                {
                    image = "Folder_16x.png";
                    return new BitmapImage(new Uri($@"pack://application:,,,/Images/{image}"));
                }
            }
            else
            {
                // Any name other than Favorites or Templates gets the text icon.
                image = "Text_16x.png";
                return new BitmapImage(new Uri($@"pack://application:,,,/Images/{image}"));
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
