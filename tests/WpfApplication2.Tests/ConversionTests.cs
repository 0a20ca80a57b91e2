/*
 * Checks the value conversions: the range and format checks of Validate, the byte layouts of the
 * real time, eight-character and four-character types, how list values are shown, and the name
 * hash.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace WpfApplication2.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void ValidateChecksTheRangeAndTheTextLength()
        {
            // The bounds are inclusive, so 255 passes with a maximum of 255, while 256 and 0 fall
            // outside 1 to 255 and throw OverflowException. Null bounds skip the range check.
            typeof(ushort).Validate("255", (ushort)1, (ushort)255);
            typeof(ushort).Validate("7", null, null);
            Assert.Throws<OverflowException>(() => typeof(ushort).Validate("256", (ushort)1, (ushort)255));
            Assert.Throws<OverflowException>(() => typeof(ushort).Validate("0", (ushort)1, (ushort)255));
            Assert.Throws<FormatException>(() => typeof(ushort).Validate("abc", null, null));
            // Eight characters fill the type exactly, and a ninth character overflows it.
            typeof(TypeChar8).Validate("ABCDEFGH");
            Assert.Throws<OverflowException>(() => typeof(TypeChar8).Validate("ABCDEFGHI"));
        }

        [Fact]
        public void ValidateReadsAFractionInAPointCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under a culture that uses a point, a comma is still read as the decimal separator,
            // and 10.5 is above the maximum of 10. The finally block restores the thread's culture
            // for the tests that run afterwards.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                typeof(float).Validate("1.5", 0f, 10f);
                typeof(float).Validate("1,5", 0f, 10f);
                Assert.Throws<OverflowException>(() => typeof(float).Validate("10.5", 0f, 10f));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RealTimeRoundTrip()
        {
            var data = new byte[7];
            Assert.True(new TypeRealTime().ConvertToData(new DateTime(2015, 3, 4, 5, 6, 7).ToString(), ref data));
            // After the first byte come seconds, minutes, hours, day, month and the year counted
            // from 2000.
            Assert.Equal(new byte[] { 0x61, 7, 6, 5, 4, 3, 15 }, data);
            Assert.Equal(new DateTime(2015, 3, 4, 5, 6, 7).ToString(), new TypeRealTime().ConvertFromData(data));
        }

        [Fact]
        public void RealTimeReadsAWideYearAndRejectsBadText()
        {
            var data = new byte[7];
            Assert.Equal(new DateTime(2024, 1, 2).ToString(), new TypeRealTime().ConvertFromData(new byte[] { 0x61, 0, 0, 0, 2, 1, 24, 0 }));
            // A year pair of 0 followed by 1 reads as 2000 + 256 = 2256, so the year is read from
            // two bytes, low byte first.
            Assert.Equal(new DateTime(2256, 1, 2).ToString(), new TypeRealTime().ConvertFromData(new byte[] { 0x61, 0, 0, 0, 2, 1, 0, 1 }));
            Assert.False(new TypeRealTime().ConvertToData("не дата", ref data));
        }

        [Fact]
        public void Char8IsPaddedWithSpacesAndRoundTrips()
        {
            byte[] data;
            TypeChar8.ConvertToData("Тест", out data);
            // Four text bytes are followed by four space bytes, and ConvertFromData trims the
            // spaces off again.
            Assert.Equal(new byte[] { 0xD2, 0xE5, 0xF1, 0xF2, 0x20, 0x20, 0x20, 0x20 }, data);
            Assert.Equal("Тест", TypeChar8.ConvertFromData(data));
        }

        [Fact]
        public void Char4IsFourBytesHighFirstAndRoundTrips()
        {
            byte[] data;
            TypeChar4.ConvertToData("8000003F", out data);
            Assert.Equal(new byte[] { 0x80, 0, 0, 0x3F }, data);
            Assert.Equal("8000003F", TypeChar4.ConvertFromData(data));
        }

        [Fact]
        public void EnumValuesShowTheirDescriptionAndHideHiddenMembers()
        {
            var parameter = ParameterTableTests.Find("bPS");
            var items = Parameter.GetListValues(parameter).ToList();

            // The bPS list has nine items, and the hidden member with value -1 is left out.
            // ValueToDisplay shows an enum value by its description and a plain number as it
            // stands.
            Assert.Equal(9, items.Count);
            Assert.DoesNotContain(items, item => item.Value == "-1");
            Assert.Contains(items, item => item.Value == "2" && item.Description == "9600");

            parameter.Value = "2";
            Assert.Equal("9600", Parameter.ValueToDisplay(parameter));
            var address = ParameterTableTests.Find("Addr");
            address.Value = "17";
            Assert.Equal("17", Parameter.ValueToDisplay(address));
        }

        [Fact]
        public void OwenHashOfKnownNames()
        {
            // 0x0233 is the same hash that the answering side of the line sends back for an
            // unknown name.
            Assert.Equal(0x0233, new Parameter { Name = "N.err" }.HashCode);
            Assert.Equal(0xD681, new Parameter { Name = "dEv" }.HashCode);
        }
    }
}
