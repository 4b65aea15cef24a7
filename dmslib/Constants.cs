namespace dmslib
{
    public static class Constants
    {
        // Named pipe messages to DMS. The loaded notice is followed by the process id.
        public const string NP_DATATABLEVIEW_LOADED = "DATATABLEVIEW_LOADED:";
        public const string NP_REFRESH_CHARTVIEWS = "REFRESH_CHARTVIEWS";
        public const string NP_PIPE_NAME = "DMS";

        // The record counts that the number of records filter offers.
        public static readonly int[] NumbersOfRecords = { 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000 };
    }

    public static class MyGlobals
    {
        public const int defaultRecordPeriodFilterIndex = 8;
        public const int defaultNrOfRecordsFilterIndex = 3;
    }
}
