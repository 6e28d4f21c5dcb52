/*
 * Classifies an item container as the first, last or a middle item of the ItemsControl that
 * generated it, returning a ChildIndexMode. Any value that is not such a container passes through
 * unchanged, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace sydeTix.Presentation.Data
{
  public class ChildIndexConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      FrameworkElement feChild = value as FrameworkElement;
      if (feChild != null)
      {
        ItemsControl parentItemsControl = ItemsControl.ItemsControlFromItemContainer(feChild);
        if (parentItemsControl != null)
        {
          // Counts ItemsSource when it is set, otherwise the Items collection, so the count covers
          // all items, not only generated containers.
          IEnumerable<object> items = (parentItemsControl.ItemsSource ?? parentItemsControl.Items).Cast<object>();
          int count = items.Count();
          var container = parentItemsControl.ItemContainerGenerator;
          int index = container.IndexFromContainer(feChild);
          // With three items, index 0 gives First, 2 gives Last and 1 gives Middle; a single item
          // gives First, never Last.
          value = (index == 0) ? ChildIndexMode.First : (index == (count - 1)) ? ChildIndexMode.Last : ChildIndexMode.Middle;
        }
      }
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
