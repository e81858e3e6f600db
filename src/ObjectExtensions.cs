using System;
using System.Globalization;

public static class ObjectExtensions
{
    /// <summary>
    /// A number from the JSON parser (long, double or text) as an int.
    /// </summary>
    public static int ToInt(this object o)
    {
        return (int)Convert.ToDouble(o, CultureInfo.InvariantCulture);
    }
}
