/*
 * Reads and writes job data tables on SQL Server, opening a new connection for each call. Each
 * ReadFilteredIds overload takes the id and time of every record in an inclusive time window, in
 * id order, from ReadIdsAndTimes. One keeps them all, one thins them by a minimum time gap and one
 * thins them to a record count. The read methods log exceptions and return null or false, while
 * UpdateInTable lets them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;

namespace dmslib
{
    /// <summary>
    /// Reads and writes the data tables of a job on SQL Server. A data table has the columns id,
    /// time, and per channel its value (channelName) and its edited copy (channelName + "_1").
    /// </summary>
    public class DB
    {
        private readonly string connectionString;

        public DB(string connectionString, MainDataType mainData)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// The instance follows the host after a backslash, e.g. ip srv and instance SQLEXPRESS
        /// give Server=srv\SQLEXPRESS; Integrated Security=False makes the server check the given
        /// user and password.
        /// </summary>
        public static string GetConnectionString(string ip, MainDataType mainData)
        {
            return $"Server={ip}\\{mainData.SQLServerName};Database={mainData.SQLDatabaseName};User={mainData.SQLAdminName};Password={mainData.SQLAdminPassword};Integrated Security=False";
        }

        /// <summary>
        /// E.g. identifier 1 and unit connection 1 give Data_1_1.
        /// </summary>
        public static string GetDataTableName(string identifier, string unitConnection)
        {
            return "Data_" + identifier + "_" + unitConnection;
        }

        public List<int> ReadFilteredIds(string table, DateTime start, DateTime stop)
        {
            return ReadIdsAndTimes(table, start, stop)?.Select(r => r.Key).ToList();
        }

        /// <summary>
        /// The first record, then each next one at least the period after the last one kept.
        /// </summary>
        public List<int> ReadFilteredIds(string table, DateTime start, DateTime stop, int hour, int min, int sec)
        {
            List<KeyValuePair<int, DateTime>> records = ReadIdsAndTimes(table, start, stop);
            if (records == null) return null;

            // A zero period, as the all records filter gives, keeps every record. The gap is
            // measured from the last kept record, not the previous one: times 0, 4, 10, 12 and 25
            // s with a 10 s period keep 0, 10 and 25.
            TimeSpan period = new TimeSpan(hour, min, sec);
            List<int> res = new List<int>();
            DateTime lastKept = DateTime.MinValue;
            foreach (var record in records)
            {
                if (res.Count == 0 || record.Value >= lastKept + period)
                {
                    res.Add(record.Key);
                    lastKept = record.Value;
                }
            }
            return res;
        }

        /// <summary>
        /// At most maxRecords ids, every k-th with k = ceiling(count / maxRecords).
        /// </summary>
        public List<int> ReadFilteredIds(string table, DateTime start, DateTime stop, int maxRecords)
        {
            List<KeyValuePair<int, DateTime>> records = ReadIdsAndTimes(table, start, stop);
            if (records == null) return null;

            // Ceiling division: 2500 records and maxRecords 1000 give k = 3499 / 1000 = 3, so
            // indexes 0, 3, … 2499 are kept, 834 ids. With no records k would be 0, which Max
            // lifts to 1 so the loop ends at once.
            int k = Math.Max(1, (records.Count + maxRecords - 1) / maxRecords);
            List<int> res = new List<int>();
            for (int i = 0; i < records.Count; i += k)
                res.Add(records[i].Key);
            return res;
        }

        private List<KeyValuePair<int, DateTime>> ReadIdsAndTimes(string table, DateTime start, DateTime stop)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand($"SELECT [id], [time] FROM {Bracket(table)} WHERE [time] >= @start AND [time] <= @stop ORDER BY [id]", con))
                {
                    cmd.Parameters.AddWithValue("@start", start);
                    cmd.Parameters.AddWithValue("@stop", stop);
                    con.Open();
                    var res = new List<KeyValuePair<int, DateTime>>();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            res.Add(new KeyValuePair<int, DateTime>(Convert.ToInt32(reader[0]), reader.GetDateTime(1)));
                    }
                    return res;
                }
            }
            catch (Exception ex)
            {
                // Null tells callers the read failed, as against an empty list for a window with
                // no records.
                Debug.WriteLine(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reads record id of the first channel's table: its time, and per channel its value, or with
        /// modifiedData the edited value where there is one. A NULL value is left out.
        /// </summary>
        public bool ReadDataLineAllChannelsAt(int id, List<ChannelViewType> channelList, bool modifiedData, out List<float> channelValues, out DateTime date)
        {
            channelValues = null;
            date = default(DateTime);
            try
            {
                // Two columns per channel, so channel ch's value is at 1 + 2ch and its edited copy
                // at 2 + 2ch: channels a and b give [time], [a], [a_1], [b], [b_1].
                string columns = "";
                foreach (ChannelViewType c in channelList)
                    columns += ", " + Bracket(c.channelName) + ", " + Bracket(c.channelName + "_1");

                // All channels are read from the first channel's table; an empty list throws here
                // and, caught below, gives false.
                string table = GetDataTableName(channelList[0].identifier, channelList[0].unitConnection);
                using (SqlConnection con = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand($"SELECT [time]{columns} FROM {Bracket(table)} WHERE [id] = @id", con))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read()) return false;

                        date = reader.GetDateTime(0);
                        channelValues = new List<float>();
                        for (int ch = 0; ch < channelList.Count; ch++)
                        {
                            int col = 1 + 2 * ch;
                            // With modifiedData the edited column wins when it holds a value, else
                            // the original is used. A skipped NULL makes the list shorter than
                            // channelList and moves later values up one place.
                            if (modifiedData && !reader.IsDBNull(col + 1)) col++;
                            if (!reader.IsDBNull(col))
                                channelValues.Add(Convert.ToSingle(reader.GetValue(col)));
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sets column to value ("." as the decimal separator) for from &lt;= id &lt;= to.
        /// </summary>
        public static void UpdateInTable(string connectionString, string databaseName, string table, string column, string value, int from, int to)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand($"UPDATE {Bracket(table)} SET {Bracket(column)} = CAST(@value AS float) WHERE [id] >= @from AND [id] <= @to", con))
            {
                // SQL Server does the cast to float and wants "." as the separator, so text such
                // as 3,5 fails the cast and throws.
                cmd.Parameters.AddWithValue("@value", value);
                cmd.Parameters.AddWithValue("@from", from);
                cmd.Parameters.AddWithValue("@to", to);
                con.Open();
                // The database is switched after opening, so the table is found in databaseName
                // whatever the connection string names. Both ends of the id range count; a from
                // above to updates nothing.
                con.ChangeDatabase(databaseName);
                cmd.ExecuteNonQuery();
            }
        }

        private static string Bracket(string name)
        {
            // Closing brackets are doubled, so a]b becomes [a]]b] and a name cannot end the
            // bracket early.
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
