using dmslib;

namespace DataViewer
{
    public static class SetVirtualChannels
    {
        // The chart views are DMS's, so DMS is asked to refresh them.
        public static void RefreshChartViews()
        {
            MainWindow.Instance.NamedPipe_SendToDMS(Constants.NP_REFRESH_CHARTVIEWS);
        }
    }
}
