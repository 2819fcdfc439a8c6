/*
 * Checks that PublishedDateConverter turns a UTC instant into German "Veröffentlicht am" text
 * built from the day, month and year of that instant in local time.
 */
using System;
using System.Globalization;
using LanneVia.Converters;
using Xunit;

namespace LanneVia.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void PublishedDateShowsTheLocalDayWithoutLeadingZeros()
        {
            var utc = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc);
            var text = new PublishedDateConverter().Convert(utc, typeof(string), null, CultureInfo.InvariantCulture);
            // Ints interpolate without padding, giving 5.3.2024 rather than 05.03.2024.
            // ToLocalTime keeps the expectation right in any time zone.
            var local = utc.ToLocalTime();
            Assert.Equal($"Veröffentlicht am {local.Day}.{local.Month}.{local.Year}", text);
        }
    }
}
