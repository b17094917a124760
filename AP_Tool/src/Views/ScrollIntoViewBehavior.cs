/*
 * Scrolls a DataGrid to whatever its data context reports as SelectedItem. The behavior follows
 * the grid's DataContext, moving its PropertyChanged subscription from the old context to the new
 * one. When a SelectedItem change is reported, it reads the property's value by reflection and
 * calls ScrollIntoView on the UI thread.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using AP_Tool.ViewModels;
using Zallevia.CustomControls;

namespace AP_Tool.Views
{
    public class ScrollIntoViewBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Reads AssociatedObject through the application dispatcher, so the getter can be used
        /// from any thread. Any exception gives null.
        /// </summary>
        private DataGrid? Grid
        {
            get
            {
                try
                {
                    DataGrid tmp = null;
                    Application.Current.Dispatcher.Invoke(() => { tmp = AssociatedObject; });
                    return tmp;
                }
                catch { return null; }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (Grid is not null)
            {
                // Only DataContext changes after attaching are caught, so a DataContext that was
                // already set at attach time is not subscribed here.
                Grid.DataContextChanged += GridDataContextChanged;
            }
        }

        /// <summary>
        /// Both the old and the new context must implement INotifyPropertyChanged, because the
        /// casts below require it.
        /// </summary>
        private void GridDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // check if old data context was subscribe, if yes -> unsubscribe
            if (e.OldValue is not null)
            {
                ((INotifyPropertyChanged)e.OldValue).PropertyChanged -= DataContextOnPropertyChanged;
            }

            // subscribe to new data context
            if (e.NewValue is not null)
            {
                ((INotifyPropertyChanged)e.NewValue).PropertyChanged += DataContextOnPropertyChanged;
            }
        }

        // gets called every time a property of the data context changes
        private void DataContextOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem" && Grid is not null)
            {
                // The value is read by reflection, so any context type with a public SelectedItem
                // property works.
                var pi = sender.GetType().GetProperty(e.PropertyName);
                var scrollIntoViewObject = pi.GetValue(sender, null);

                //Scroll element into view of dataGrid
                if (scrollIntoViewObject is not null)
                {
                    // PropertyChanged may be raised off the UI thread, so the scroll is sent to
                    // the dispatcher. A null selection scrolls nothing.
                    Application.Current.Dispatcher.Invoke(() => { Grid.ScrollIntoView(scrollIntoViewObject); });
                }
            }
        }
    }
}
