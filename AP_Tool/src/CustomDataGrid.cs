/*
 * Extends DataGrid with a bubbling Sorted routed event, raised after each sort that goes through
 * OnSorting.
 */
using System.Windows;
using System.Windows.Controls;

namespace AP_Tool
{
    public class CustomDataGrid : DataGrid
    {
        public static readonly RoutedEvent SortedEvent = EventManager.RegisterRoutedEvent("Sorted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomDataGrid));
        public event RoutedEventHandler Sorted
        {
            add { AddHandler(SortedEvent, value); }
            remove { RemoveHandler(SortedEvent, value); }
        }

        /// <summary>
        /// The routed event bubbles, so handlers on any ancestor element receive it.
        /// </summary>
        private void RaiseSortedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SortedEvent);
            RaiseEvent(args);
        }

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            // The base call runs first, so Sorted fires only after the Sorting event and the
            // grid's own sort handling have finished.
            base.OnSorting(eventArgs);
            RaiseSortedEvent();
        }
    }
}
