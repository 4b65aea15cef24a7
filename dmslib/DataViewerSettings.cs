/*
 * Settings file classes, read and written by one shared XmlSerializer over their public fields:
 * databases with their jobs, the current database and job indexes, and the loaded channels with
 * their view settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace dmslib
{
    public class JobType
    {
        public string name;
        public DateTime startJob;
        public DateTime stopJob;    // default while the job still runs
    }

    public class DatabaseType
    {
        public string ip;
        public List<JobType> jobList = new List<JobType>();
    }

    public class LoadedDataType
    {
        public List<ChannelViewType> channelList = new List<ChannelViewType>();
        public DataTableViewSettings dataTableViewSettings;     // null until the view first opens
        public string WindowTitle;
        public bool showTitle;
        public string backgroundColor = "White";
    }

    /// <summary>
    /// The settings file that DMS hands the program, XML.
    /// </summary>
    public class DataViewerSettings
    {
        public MainDataType mainData = new MainDataType();
        public List<DatabaseType> databaseList = new List<DatabaseType>();
        /// <summary>
        /// Index into databaseList; currentJobIndex indexes that database's jobList.
        /// </summary>
        public int currentDbIndex;
        public int currentJobIndex;
        public LoadedDataType ldData = new LoadedDataType();
        public bool showModifiedData;
        public bool quickJobReport;

        /// <summary>
        /// Built once, as constructing an XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(DataViewerSettings));

        public static DataViewerSettings Load(string path)
        {
            // A missing file, or XML that does not fit these classes, throws.
            using (FileStream stream = File.OpenRead(path))
                return (DataViewerSettings)serializer.Deserialize(stream);
        }

        public void Save(string path)
        {
            // File.Create overwrites an existing file.
            using (FileStream stream = File.Create(path))
                serializer.Serialize(stream, this);
        }
    }
}
