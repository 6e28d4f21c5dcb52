/*
 * Tests whether a collection contains an item and returns a bool, or Visible/Collapsed when the
 * target type is Visibility. A single binding takes the collection as its value and the item as
 * the converter parameter. A multi-binding takes the collection from the first value and the item
 * from the second, ignoring the parameter. Both paths feed the private Convert.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace sydeTix.Presentation.Data
{
  public class ContainsValueConverter : IValueConverter, IMultiValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Convert(value as IEnumerable, parameter, targetType);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Missing entries become null, which yields false.
      return Convert((values.Length > 0) ? values[0] as IEnumerable : null, (values.Length > 1) ? values[1] : null, targetType);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    private object Convert(IEnumerable container, object item, Type targetType)
    {
      bool result = false;
      if (container != null &&
          item != null)
      {
        // Contains compares with default object equality; a null collection or item leaves the
        // result false.
        result = (container != null) && container.Cast<object>().Contains(item);
      }
      // Only an exact Visibility target gets Visibility; any other target type, including object,
      // receives the bool.
      if (targetType == typeof(Visibility))
      {
        return result ? Visibility.Visible : Visibility.Collapsed;
      }
      else
      {
        return result;
      }
    }
  }
}
