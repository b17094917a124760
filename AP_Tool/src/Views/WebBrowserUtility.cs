/*
 * Attached properties that make a WebBrowser bindable: BindableSource sets the browser's Source
 * from a URI string, and BindableContent displays an HTML string. Each change callback acts only
 * on WebBrowser targets and ignores every other element.
 */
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
    public static class WebBrowserUtility
    {
        /// <summary>
        /// The default value is null, so the change callback runs only after a value is set.
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserUtility), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser browser = o as WebBrowser;
            if (browser != null)
            {
                string uri = e.NewValue as string;
                // A null or empty string sets Source to null. Any other value is parsed as an
                // absolute URI, and a string that cannot be parsed throws from the Uri
                // constructor.
                browser.Source = !string.IsNullOrEmpty(uri) ? new Uri(uri) : null;
            }
        }


        public static readonly DependencyProperty BindableContentProperty =
            DependencyProperty.RegisterAttached("BindableContent", typeof(string), typeof(WebBrowserUtility), new UIPropertyMetadata(null, BindableContentPropertyChanged));

        public static string GetBindableContent(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableContentProperty);
        }

        public static void SetBindableContent(DependencyObject obj, string value)
        {
            obj.SetValue(BindableContentProperty, value);
        }

        public static void BindableContentPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser browser = o as WebBrowser;
            if (browser != null)
            {
                string content = e.NewValue as string;

                try
                {
                    // Non-empty content is rendered as HTML. Null or empty content shows a blank
                    // page, so text from an earlier value does not stay visible.
                    if ((content != null) && content != "")
                    {
                        browser.NavigateToString(content);
                    }
                    else
                    {
                        browser.Navigate("about:blank");
                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
