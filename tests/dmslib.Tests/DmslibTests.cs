/*
 * xUnit tests of the dmslib helpers, the settings file and the DB error paths. Several set
 * CurrentCulture to one whose separators or calendar differ from the invariant culture, to show
 * the results do not depend on it.
 */
using dct;
using dmslib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;

namespace dmslib.Tests
{
    public class ConvertDoubleTests
    {
        [Fact]
        public void TryConvertToDouble_TakesBothSeparatorsInAnyCulture()
        {
            // German uses the comma as decimal separator and the dot for grouping.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.True(ConvertDouble.TryConvertToDouble("3.5", out double a));
            Assert.True(ConvertDouble.TryConvertToDouble("-3,5", out double b));
            Assert.Equal(3.5, a);
            Assert.Equal(-3.5, b);
        }

        [Fact]
        public void TryConvertToDouble_RefusesEmptyAndNonNumericText()
        {
            Assert.False(ConvertDouble.TryConvertToDouble("", out _));
            Assert.False(ConvertDouble.TryConvertToDouble("abc", out _));
        }

        [Fact]
        public void ToString_IsReadBackAndRounded()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // In de-DE ToString writes 1234,57, which must parse back to the rounded value.
            Assert.True(ConvertDouble.TryConvertToDouble(ConvertDouble.ToString(1234.5678, 2), out double value));
            Assert.Equal(1234.57, value);
            Assert.Equal(3.3, ConvertDouble.ToDouble(3.3f, 2));
        }
    }

    public class ExportDataTests
    {
        [Fact]
        public void ConvertDateTimeFormatDefault_SortsAsTheTimeWhateverTheCulture()
        {
            // The default calendar of ar-SA is not Gregorian, so formatting in the current culture
            // would change the year.
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            Assert.Equal("2026-01-02 13:04:05", new ExportData(new MainDataType()).ConvertDateTimeFormatDefault(new DateTime(2026, 1, 2, 13, 4, 5)));
        }
    }

    public class LngDictionaryTests
    {
        [Fact]
        public void Translate_GivesTheTextOrTheKey()
        {
            string path = Path.GetTempFileName();
            // The second line splits at its first =, so its value is a=b.
            File.WriteAllLines(path, new[] { "Time=Zeit", "Formula=a=b" });
            LngDictionary dictionary = new LngDictionary(path);
            // The constructor has already read every line, so the file can go.
            File.Delete(path);

            Assert.Equal("Zeit", dictionary.Translate("Time"));
            Assert.Equal("a=b", dictionary.Translate("Formula"));
            Assert.Equal("ID", dictionary.Translate("ID"));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void ExampleFileLoads()
        {
            // DataViewer.xml is looked up relative to the test's working directory.
            DataViewerSettings settings = DataViewerSettings.Load("DataViewer.xml");

            Assert.Equal("127.0.0.1", settings.databaseList[settings.currentDbIndex].ip);
            // A stopJob other than the default marks a finished job.
            Assert.NotEqual(default(DateTime), settings.databaseList[0].jobList[settings.currentJobIndex].stopJob);
            Assert.Equal(3, settings.ldData.channelList.Count);
            Assert.Equal(2, ChannelViewType.GetNumberOfUnits(settings.ldData.channelList));
            // Null because the view has not yet been opened for this file.
            Assert.Null(settings.ldData.dataTableViewSettings);
        }

        [Fact]
        public void SaveThenLoadGivesTheViewSettingsBack()
        {
            DataViewerSettings settings = DataViewerSettings.Load("DataViewer.xml");
            settings.ldData.dataTableViewSettings = new DataTableViewSettings { recordPeriodFilterIndex = 4, nrOfRecordsFilterIndex = 2, extendedFilterEnabled = true };
            string path = Path.GetTempFileName();
            settings.Save(path);
            DataViewerSettings loaded = DataViewerSettings.Load(path);
            File.Delete(path);

            Assert.Equal(4, loaded.ldData.dataTableViewSettings.recordPeriodFilterIndex);
            Assert.Equal(2, loaded.ldData.dataTableViewSettings.nrOfRecordsFilterIndex);
            Assert.True(loaded.ldData.dataTableViewSettings.extendedFilterEnabled);
            Assert.Equal(3, loaded.ldData.channelList.Count);
        }
    }

    public class DBTests
    {
        [Fact]
        public void UnreachableServerGivesNullIdsAndNoDataLine()
        {
            // Port 1 on the loopback host with a 3 second timeout, so the connection fails quickly
            // and the read methods take their catch path.
            DB db = new DB("Server=127.0.0.1,1;Database=DMS;User=dms;Password=dms;Connect Timeout=3", new MainDataType());
            List<ChannelViewType> channels = new List<ChannelViewType> { new ChannelViewType { identifier = "1", unitConnection = "1", channelName = "ch1" } };

            // The unfiltered and the count overloads both give null, not an empty list.
            Assert.Null(db.ReadFilteredIds("Data_1_1", DateTime.MinValue, DateTime.MaxValue));
            Assert.Null(db.ReadFilteredIds("Data_1_1", DateTime.MinValue, DateTime.MaxValue, 100));
            Assert.False(db.ReadDataLineAllChannelsAt(1, channels, false, out _, out _));
        }
    }
}
