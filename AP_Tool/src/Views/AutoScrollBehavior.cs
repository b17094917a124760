/*
 * Keeps a ScrollViewer scrolled to its bottom whenever its content height changes. On each layout
 * pass the handler compares the current extent height with the last one it saw, and it scrolls
 * only when they differ.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using AP_Tool.ViewModels;
using Zallevia.CustomControls;




namespace AP_Tool.Views
{
    public class AutoScrollBehavior : Behavior<ScrollViewer>
    {
        private ScrollViewer _scrollViewer;
        /// <summary>
        /// Last extent height that caused a scroll. It starts at 0, so the first non-zero extent
        /// triggers a scroll.
        /// </summary>
        private double _height;


        protected override void OnAttached()
        {
            base.OnAttached();
            _scrollViewer = AssociatedObject;
            _scrollViewer.LayoutUpdated += _scrollViewer_LayoutUpdated;
        }

        void _scrollViewer_LayoutUpdated(object sender, EventArgs e)
        {
            if (_scrollViewer.ExtentHeight != _height)
            {
                // Asking for an offset equal to the whole extent scrolls as far as possible,
                // because the ScrollViewer clamps the offset to its maximum.
                _scrollViewer.ScrollToVerticalOffset(_scrollViewer.ExtentHeight);
                _height = _scrollViewer.ExtentHeight;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribing releases the LayoutUpdated handler, which would otherwise keep firing
            // after the behavior is removed.
            if (_scrollViewer != null)
                _scrollViewer.LayoutUpdated -= _scrollViewer_LayoutUpdated;
        }
    }
}
