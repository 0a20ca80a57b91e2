/*
 * Converts a device real-time clock value between bytes and date text. The first byte's high
 * nibble is the number of fields that follow, and the low nibble is the index of the first one.
 * The indexes run from milliseconds (0) through seconds, minutes, hours, day and month to the year
 * offset from 2000 (6).
 */
using System;
using System.Windows;

namespace WpfApplication2
{
    public class TypeRealTime
    {
        public string ConvertFromData(byte[] data)
        {
            int[] timeData = new int[7];

            int offset = 0;
            // 0x61, as written by ConvertToData, means six fields starting at index 1, so data[1]
            // is seconds and data[6] is the year offset.
            int numBytes = (data[offset++] & 0xF0) >> 4;
            DateTime time = new DateTime();

            try
            {
                int start = data[0] & 0xF;

                while (numBytes > 0)
                {
                    if (numBytes == 1)
                    {
                        int fullYear = 0, j = 0;
                        while (offset < data.Length)
                        {
                            // The last field takes every remaining byte, least significant first,
                            // so a year can use more than one byte.
                            fullYear += data[offset++] << (j*8); j++;
                        }

                        timeData[start] = fullYear;
                    }
                    else
                    {
                        timeData[start] = data[offset++];
                    }
                    numBytes--;
                    start++;
                }

                time = new DateTime(timeData[6] + 2000, timeData[5], timeData[4], timeData[3], timeData[2], timeData[1], timeData[0]);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (System.Exception)
            {
            }

            // Bad data of any kind is swallowed, and the text of the default DateTime value is
            // returned.
            return time.ToString();
        }

        public bool ConvertToData(string value, ref byte[] data)
        {
            try
            {
                DateTime time;
                // Text that is not a date is not encoded.
                if (!DateTime.TryParse(value, out time))
                {
                    return false;
                }

                // data must already hold at least seven bytes; the year byte only keeps years 2000
                // to 2255 intact.
                data[0] = 0x61;
                data[1] = (byte) time.Second;
                data[2] = (byte) time.Minute;
                data[3] = (byte) time.Hour;
                data[4] = (byte) time.Day;
                data[5] = (byte) time.Month;
                data[6] = (byte) (time.Year - 2000);
                return true;
            }
            catch (ArgumentException)
            {
            }

            return false;
        }
    }
}
