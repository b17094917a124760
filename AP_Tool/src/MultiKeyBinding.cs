/*
 * Input binding that accepts only MultiKeyGesture values, so a key sequence can be bound to a
 * command.
 */
using System;
using System.Windows.Input;

namespace AP_Tool
{
    public class MultiKeyBinding : InputBinding
    {
        /// <summary>
        /// The converter attribute lets XAML set the gesture as a string such as "Ctrl+K,C".
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(MultiKeyGestureConverter))]
        public override InputGesture Gesture
        {
            get { return base.Gesture as MultiKeyGesture; }
            set
            {
                // Any other gesture type is rejected with an ArgumentException.
                if (!(value is MultiKeyGesture))
                {
                    throw new ArgumentException();
                }

                base.Gesture = value;
            }
        }
    }
}
