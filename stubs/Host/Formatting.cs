// Stand-in for the CAD host's value formatting API (Bentley.CifNET.Formatting): plain in-memory implementation for building and testing.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Bentley.CifNET.Formatting
{
    /// <summary>
    /// How a value is shown to the user; the value itself is not changed.
    /// </summary>
    public class ValueFormat
    {
    }

    public static class CommonFormat
    {
        /// <summary>Real number with 4 decimals.</summary>
        public static readonly ValueFormat Real4 = new ValueFormat();
    }

    public static class AlignmentStationFormat
    {
        /// <summary>Station as K1+234.567.</summary>
        public static readonly ValueFormat SE_K_PlusNNN = new ValueFormat();
    }

    /// <summary>
    /// A formatting provider turns a stored value into text.
    /// </summary>
    public interface IFormattingProvider
    {
        string FormatValue(double value, IFormatProvider culture);
    }

    /// <summary>
    /// Formats a bearing in radians as degrees, minutes and seconds: 123°04'05.67".
    /// </summary>
    public class BearingFormattingProvider : IFormattingProvider
    {
        public string FormatValue(double value, IFormatProvider culture)
        {
            culture = culture ?? CultureInfo.InvariantCulture;
            double totalSeconds = Math.Round(value * 180.0 / Math.PI * 3600.0, 2);
            string sign = totalSeconds < 0 ? "-" : "";
            totalSeconds = Math.Abs(totalSeconds);
            int degrees = (int)(totalSeconds / 3600.0);
            int minutes = (int)((totalSeconds - degrees * 3600.0) / 60.0);
            double seconds = totalSeconds - degrees * 3600.0 - minutes * 60.0;
            return string.Format(culture, "{0}{1}°{2:00}'{3:00.00}\"", sign, degrees, minutes, seconds);
        }
    }

    /// <summary>
    /// Formatting providers by their key.
    /// </summary>
    public class FormattingProvidersManager
    {
        /// <summary>Key of the direction (bearing) provider.</summary>
        public const string DirectionProviderKey = "{FD065C94-3891-488c-A195-4EE3428CB6B9}";

        private readonly Dictionary<string, IFormattingProvider> m_providers = new Dictionary<string, IFormattingProvider>(StringComparer.OrdinalIgnoreCase);

        private FormattingProvidersManager()
        {
            m_providers[DirectionProviderKey] = new BearingFormattingProvider();
        }

        public static FormattingProvidersManager Instance { get; } = new FormattingProvidersManager();

        public IFormattingProvider this[string key]
        {
            get { return m_providers[key]; }
        }
    }
}
