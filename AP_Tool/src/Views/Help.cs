/*
 * Extension helpers that search the visual tree below or above an element for the first element of
 * a given type.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using AP_Tool.ViewModels;
using Zallevia.CustomControls;


namespace AP_Tool.Views
{
    public static class Help
    {
        /// <summary>
        /// Depth-first and pre-order: each child is tested before its own subtree, and the first
        /// match found in child order is returned. A null start element or no match gives null.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        public static T GetParentOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)
                return null;

            DependencyObject parentObject = null;

            // Each step takes the visual parent and returns it if it is a T. Otherwise it recurses
            // upward from that parent, so a match is found at the nearest ancestor of type T.
            // Reaching the root without one returns null.
            do
            {
                parentObject = VisualTreeHelper.GetParent(depObj);
                if (parentObject == null)
                    return null;

                T result = (parentObject as T) ?? GetParentOfType<T>(parentObject);
                if (result != null)
                    return result;
                else
                    depObj = parentObject;

            } while (parentObject != null);

            return null;
        }

        /// <summary>
        /// Despite its name, this compares no names: it returns the first descendant, searched
        /// depth-first, whose runtime type is exactly T, so subclasses of T do not match. Children
        /// that are not FrameworkElements are skipped. Null comes back when nothing matches.
        /// </summary>
        public static T GetFrameworkElementByName<T>(FrameworkElement referenceElement) where T : FrameworkElement
        {
            FrameworkElement foundElement = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceElement); i++)
            {
                foundElement = VisualTreeHelper.GetChild(referenceElement, i) as FrameworkElement;
                if (foundElement != null && foundElement.GetType() == typeof(T))
                {
                    break;
                }
                else
                {
                    if (foundElement != null)
                    {
                        // Recursively drill down the tree
                        foundElement = GetFrameworkElementByName<T>(foundElement) as FrameworkElement;
                        if (foundElement != null && foundElement.GetType() == typeof(T))
                        {
                            break;
                        }
                    }
                }
            }

            return foundElement as T;
        }
    }
}
