/*
 * Reduces an array of stream states to one status label for a one-way WPF binding.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace rendalin.taltatro.taltatroediting
{
    /// <summary>
    /// Converts an array of stream states into a single connection status text.
    /// </summary>
    public class StreamStatusConvertercs : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value != null) && (value is WSpeedGUIStreamStatus[]))
            {
                var tStreamStatus = (WSpeedGUIStreamStatus[])value;
                // All() is true for an empty array, so an array with no streams shows as
                // "Connected".
                if (tStreamStatus.All(aStatus => aStatus == WSpeedGUIStreamStatus.Connected))
                    return "Connected";
                // "Connecting" wins over a disconnected stream, but a mix such as Connected and
                // Disconnected with no Connecting gives "Disconnected".
                if (tStreamStatus.Any(aStatus => aStatus == WSpeedGUIStreamStatus.Connecting))
                    return "Connecting";
            }
            // Null and values that are not a status array also end up here.
            return "Disconnected";
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
