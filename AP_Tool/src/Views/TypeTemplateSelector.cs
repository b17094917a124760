/*
 * Picks the editor template for an IO-Link simple data type from Views/IOLinkDataTemplates.xaml.
 * Single-value items are checked first, and after that the enum type selects a boolean, number or
 * string template. Unlike the parameter selectors, strings and octet strings get their own
 * template here.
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
    public class TypeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var val = item as IOLinkSimpleDataType;
            if (val is null)
                return null;
            // The dictionary is loaded again on every call.
            ResourceDictionary resourceDict = new ResourceDictionary();
            resourceDict.Source = new Uri("pack://application:,,,/" +  "Views/IOLinkDataTemplates.xaml");
            
            if (val.IsSingleValue)
                return resourceDict["SingleValueTemplate"] as DataTemplate;
            switch (val.Type)
            {
                case IOLinkSimpleDataTypeE.BooleanT:
                    return resourceDict["BooleanTemplate"] as DataTemplate;
                case IOLinkSimpleDataTypeE.UIntegerT:
                case IOLinkSimpleDataTypeE.IntegerT:
                case IOLinkSimpleDataTypeE.Float32T:
                    return resourceDict["NumberTemplate"] as DataTemplate;
                case IOLinkSimpleDataTypeE.StringT:
                case IOLinkSimpleDataTypeE.OctectStringT:
                    return resourceDict["StringTemplate"] as DataTemplate;
            }
            // Null is returned for other item types and for simple types with no case above.
            return null;
        }
    }
}
