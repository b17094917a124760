using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace AP_Tool
{
    /// <summary>
    /// A gesture of several keys pressed one after the other while the modifiers are held, such as
    /// Ctrl+K,C. It matches on the last key; a wrong key or a pause longer than one second starts
    /// the sequence over.
    /// </summary>
    public class MultiKeyGesture : InputGesture
    {
        private static readonly TimeSpan maximumDelay = TimeSpan.FromSeconds(1);

        private readonly List<Key> _keys;
        private readonly ModifierKeys _modifiers;
        private int _currentKeyIndex;
        private DateTime _lastKeyPress;

        public MultiKeyGesture(IEnumerable<Key> keys, ModifierKeys modifiers)
        {
            _keys = new List<Key>(keys);
            _modifiers = modifiers;
        }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            KeyEventArgs args = inputEventArgs as KeyEventArgs;
            if (args == null || args.IsRepeat)
                return false;

            Key key = args.Key == Key.System ? args.SystemKey : args.Key;
            // Pressing a modifier on its own neither advances nor breaks the sequence.
            if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin)
                return false;

            if (_currentKeyIndex != 0 && DateTime.Now - _lastKeyPress > maximumDelay)
                _currentKeyIndex = 0;

            if (Keyboard.Modifiers != _modifiers || key != _keys[_currentKeyIndex])
            {
                _currentKeyIndex = 0;
                return false;
            }

            _lastKeyPress = DateTime.Now;
            _currentKeyIndex++;
            if (_currentKeyIndex < _keys.Count)
            {
                // A key inside the sequence is taken, so it does not reach other bindings.
                args.Handled = true;
                return false;
            }

            _currentKeyIndex = 0;
            return true;
        }
    }
}
