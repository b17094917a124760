/*
 * Turns a gesture string into a MultiKeyGesture, using the WPF key and modifier converters to
 * parse each token.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;

namespace AP_Tool
{
    public class MultiKeyGestureConverter : TypeConverter
    {
        private readonly KeyConverter _keyConverter;
        private readonly ModifierKeysConverter _modifierKeysConverter;

        public MultiKeyGestureConverter()
        {
            _keyConverter = new KeyConverter();
            _modifierKeysConverter = new ModifierKeysConverter();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Example: "Ctrl+K,C" splits into "Ctrl+K" and "C". "Ctrl+K" then splits into "Ctrl"
            // and "K", which gives Control as the modifier and the keys K and C, in that order.
            string[] parts = ((string)value).Split(',');
            string[] modifiers = parts[0].Split('+');

            // Only the first two '+' tokens of the first part are read: one modifier and the first
            // key. That part must therefore contain a '+'.
            ModifierKeys modifierKeys = (ModifierKeys)_modifierKeysConverter.ConvertFrom(modifiers[0]);
            List<Key> keys = new List<Key>();
            keys.Add((Key)_keyConverter.ConvertFrom(modifiers[1]));
            // Each comma-separated part after the first adds one more key to the sequence.
            for (int i = 1; i < parts.Length; ++i)
            {
                keys.Add((Key)_keyConverter.ConvertFrom(parts[i]));
            }

            return new MultiKeyGesture(keys, modifierKeys);
        }
    }
}
