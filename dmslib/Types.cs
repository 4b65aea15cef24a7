/*
 * Data classes held in the settings file, plus number and time helpers; parsing and the time text
 * use the invariant culture, while number output uses the current one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace dmslib
{
    public class DataTableViewSettings
    {
        /// <summary>
        /// Indexes into the period and record count combo boxes; MyGlobals gives 8 (15 min) and 3
        /// (1000 records).
        /// </summary>
        public int recordPeriodFilterIndex;
        public int nrOfRecordsFilterIndex;
        public bool extendedFilterEnabled;
    }

    public class ChannelViewType
    {
        public string identifier;
        public string unitConnection;
        public string serverIp;
        public string channelName;      // column in the data table
        public string channelNameUser;
        public string unitNameUser;
        public string channelUnitNameUser;

        public static int GetNumberOfUnits(List<ChannelViewType> channelList)
        {
            // Counts distinct user unit names, so two channels of one unit count once.
            return channelList.Select(c => c.unitNameUser).Distinct().Count();
        }
    }

    public class MainDataType
    {
        public string SQLServerName;    // instance
        public string SQLAdminName;
        public string SQLAdminPassword;
        public string SQLDatabaseName;
        public int digitsPrograms = 2;
        public string language = "English";
    }

    public class DataExportOptionsType
    {
        public DataExportOptionsType(MainDataType mainData)
        {
            DigitsPrograms = mainData.digitsPrograms;
        }

        public int DigitsPrograms { get; }
    }

    public class ExportData
    {
        public ExportData(MainDataType mainData)
        {
        }

        // Sorts as text in the same order as the time.
        public string ConvertDateTimeFormatDefault(DateTime date)
        {
            // The invariant culture and a fixed big-to-small pattern with 24-hour HH keep the
            // Gregorian calendar and make text order match time order.
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public static class ConvertDouble
    {
        public static double ToDouble(float value, int digits)
        {
            // The float widens to double first: 3.3f is 3.2999999523… and rounds to 3.3;
            // Math.Round's default sends midpoints to the even digit.
            return Math.Round(value, digits);
        }

        // Both "," and "." are taken as the decimal separator, whatever the culture.
        public static bool TryConvertToDouble(string text, out double value)
        {
            // Only commas become dots, so 1,234.5 turns into 1.234.5 and fails; null text also
            // gives false.
            return double.TryParse(text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public static string ToString(double value, int digits)
        {
            // Written in the current culture, e.g. 1234,57 in German, which TryConvertToDouble
            // reads back.
            return Math.Round(value, digits).ToString(CultureInfo.CurrentCulture);
        }
    }
}
