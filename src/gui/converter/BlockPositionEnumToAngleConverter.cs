/*
 * Maps the four BlockPosition values to rotation angles in degrees for WPF data binding, and back
 * again: Bottom 0, Left 90, Top 180, Right 270.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace MKB2.src.gui.converter {
    public class BlockPositionEnumToAngleConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any value not listed, such as None, falls through to 0 and so displays like Bottom.
            switch ((BlockPosition) value) {
                case BlockPosition.Bottom: return 0;
                case BlockPosition.Left: return 90;
                case BlockPosition.Right: return 270;
                case BlockPosition.Top: return 180;
            }
            return 0;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            BlockPosition blockPosition = BlockPosition.None;
            // The value is unboxed as a double, and only exact matches count, so 45 or 360 gives
            // None.
            double angle = (double) value;
            if (angle == 0) {
                blockPosition = BlockPosition.Bottom;
            }
            else if (angle == 90) {
                blockPosition = BlockPosition.Left;
            }
            else if (angle == 180) {
                blockPosition = BlockPosition.Top;
            }
            else if (angle == 270) {
                blockPosition = BlockPosition.Right;
            }

            return blockPosition;
        }
    }
}
