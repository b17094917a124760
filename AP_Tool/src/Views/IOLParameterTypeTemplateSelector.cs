/*
 * Template selectors for IO-Link parameters, record items and array items. On each call a selector
 * loads a ResourceDictionary from Views/IOLinkDataTemplates.xaml and returns the template stored
 * under a key. The key is chosen from the item's button or single-value flags first, and from its
 * data type after that. Items of another type, and type combinations that no case covers, get
 * null.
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
    public class IOLParameterTypeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var parameter = item as IOLParameter;
            if (parameter is null)
                return null;
            ResourceDictionary resourceDict = new ResourceDictionary();
            // A new dictionary is built and loaded on each call, so the selectors hold no cached
            // state between calls.
            resourceDict.Source = new Uri("pack://application:,,,/" + "Views/IOLinkDataTemplates.xaml");

            // The order matters: a button parameter gets the button template even if it is also
            // single-valued, and either flag wins over the data type.
            if (parameter.IsButton)
                return resourceDict["IOLButtonTemplate"] as DataTemplate;
            if (parameter.IsSingleValue)
                return resourceDict["IOLSingleValueTemplate"] as DataTemplate;
            switch (parameter.DataType)
            {
                // Booleans get their own template. Strings, octet strings and numeric types share
                // the number template. Any other simple type breaks out and ends with null.
                case IOLinkDataTypeE.SimpleDataT:
                {
                    switch (parameter.SimpleDataType)
                    {
                        case IOLinkSimpleDataTypeE.BooleanT:
                            return resourceDict["IOLParamBooleanTemplate"] as DataTemplate;
                        case IOLinkSimpleDataTypeE.StringT:
                        case IOLinkSimpleDataTypeE.OctectStringT:
                        case IOLinkSimpleDataTypeE.UIntegerT:
                        case IOLinkSimpleDataTypeE.IntegerT:
                        case IOLinkSimpleDataTypeE.Float32T:
                            return resourceDict["IOLParamNumberTemplate"] as DataTemplate;
                    }

                    break;
                }
                case IOLinkDataTypeE.RecordT:
                    return resourceDict["IOLParamRecordTemplate"] as DataTemplate;
                case IOLinkDataTypeE.ArrayT:
                    return resourceDict["IOLParamArrayTemplate"] as DataTemplate;
                case IOLinkDataTypeE.ProcessDataUnionT:
                    // A process-data union is shown with the same number template as simple
                    // numeric values.
                    return resourceDict["IOLParamNumberTemplate"] as DataTemplate;
            }
            return null;
        }
    }

    public class IOLRecordItemTypeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any exception while loading or looking up the templates is swallowed, and the item
            // then gets null.
            try
            {
                var val = item as IOLRecordItem;
                if (val is null)
                    return null;
                ResourceDictionary resourceDict = new ResourceDictionary();
                resourceDict.Source = new Uri("pack://application:,,,/" + "Views/IOLinkDataTemplates.xaml");
                // A single-value record item takes that template, whatever its simple type is.
                if (val.IsSingleValue)
                    return resourceDict["IOLRecordItemSingleValueTemplate"] as DataTemplate;
                switch (val.SimpleDataType)
                {
                    case IOLinkSimpleDataTypeE.BooleanT:
                        return resourceDict["IOLRecordItemBooleanTemplate"] as DataTemplate;
                    case IOLinkSimpleDataTypeE.UIntegerT:
                    case IOLinkSimpleDataTypeE.IntegerT:
                    case IOLinkSimpleDataTypeE.Float32T:
                    case IOLinkSimpleDataTypeE.OctectStringT:
                    case IOLinkSimpleDataTypeE.StringT:
                        return resourceDict["IOLRecordItemNumberTemplate"] as DataTemplate;
                }
            }
            catch { }
            return null;
        }
    }

    public class IOLArrayItemTypeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                // An array item is checked only by simple type and reuses the record-item
                // templates for booleans and for numbers and strings.
                var val = item as IOLArrayItem;
                if (val is not null)
                {
                    ResourceDictionary resourceDict = new ResourceDictionary();
                    resourceDict.Source = new Uri("pack://application:,,,/" + "Views/IOLinkDataTemplates.xaml");
                    switch (val.SimpleDataType)
                    {
                        case IOLinkSimpleDataTypeE.BooleanT:
                            return resourceDict["IOLRecordItemBooleanTemplate"] as DataTemplate;
                        case IOLinkSimpleDataTypeE.StringT:
                        case IOLinkSimpleDataTypeE.OctectStringT:
                        case IOLinkSimpleDataTypeE.UIntegerT:
                        case IOLinkSimpleDataTypeE.IntegerT:
                        case IOLinkSimpleDataTypeE.Float32T:
                            return resourceDict["IOLRecordItemNumberTemplate"] as DataTemplate;
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
