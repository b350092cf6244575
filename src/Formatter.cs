/*
 * Formats numbers for display with thousands separators: 1234 gives "1,234", and a float is
 * rounded to the given number of decimal places (none by default). Always uses "," and ".",
 * whatever the device's culture.
 */
using System.Globalization;

public static class Formatter
{
    public static string commaSep(int value)
    {
        return value.ToString("N0", CultureInfo.InvariantCulture);
    }

    public static string commaSep(float value, int places = 0)
    {
        if (places < 0)
        {
            places = 0;
        }
        return value.ToString("N" + places, CultureInfo.InvariantCulture);
    }
}
