/*
 * Builds and runs the data table view, a read-only grid with one row per logged data line of the
 * current job: an ID column, a Time column and one column per channel. RunDataTableView restores
 * the saved filter settings into the controls and wires their handlers once. It then calls
 * CreateDataTable, which reads the matching ids on the UI thread and fills a DataTable on the
 * createTable task, reporting progress through the Dispatcher. A second task waits for createTable
 * to finish and then notifies the host process or closes the window. The grid handlers sort the
 * channel columns numerically, keep the filter choices in ldData.dataTableViewSettings and write
 * edited values back to the database.
 */
using dmslib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static dmslib.Constants;

namespace DataViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Shows the view for ldData.channelList and is run again by the Refresh and Apply buttons,
        /// so every control is set up and subscribed only while it is still unset (null value,
        /// nothing checked, index -1). Later calls therefore keep the user's choices and add no
        /// second handler.
        /// </summary>
        private void RunDataTableView()
        {
            int nrOfChannels = ldData.channelList.Count;

            // With no channels nothing is set up and no table is built, so createTable is not
            // replaced by this call.
            if (nrOfChannels == 0) return;

            SetBackgroundStyle();


            UpdateTitle();

            // The settings object is created on first use with the global default indexes and no
            // extended filter.
            if (ldData.dataTableViewSettings == null)
            {
                ldData.dataTableViewSettings = new DataTableViewSettings();

                ldData.dataTableViewSettings.recordPeriodFilterIndex = MyGlobals.defaultRecordPeriodFilterIndex;
                ldData.dataTableViewSettings.nrOfRecordsFilterIndex = MyGlobals.defaultNrOfRecordsFilterIndex;
            }

            // The handler is attached after the value is set, so the initial assignment does not
            // raise it.
            if (dtpStartTime.Value == null)
            {
                dtpStartTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].startJob;
                dtpStartTime.ValueChanged += dtpStartTime_ValueChanged;
            }

            if (dtpStopTime.Value == null)
            {
                // A job still running has a default stopJob, so the range ends at the current time
                // instead.
                if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob != default(DateTime))
                    dtpStopTime.Value = databaseList[currentDbIndex].jobList[currentJobIndex].stopJob;
                else
                    dtpStopTime.Value = DateTime.Now;

                dtpStopTime.ValueChanged += dtpStopTime_ValueChanged;
            }

            // The saved flag chooses the radio button: extendedFilterEnabled selects the
            // max-number-of-records filter (rbFilter2), otherwise the record period filter
            // (rbFilter1).
            if (rbFilter1.IsChecked == false && rbFilter2.IsChecked == false)
            {
                if (ldData.dataTableViewSettings.extendedFilterEnabled)
                    rbFilter2.IsChecked = true;
                else
                    rbFilter1.IsChecked = true;

                rbFilter1.Checked += rbFilter1_Checked;
                rbFilter2.Checked += rbFilter2_Checked;
            }

            if (cbFilter.SelectedIndex == -1)
            {
                // If the saved index is out of range for the current list, the code falls back to
                // the default item when it exists, or to the first item otherwise.
                if (ldData.dataTableViewSettings.recordPeriodFilterIndex < cbFilter.Items.Count)
                    cbFilter.SelectedIndex = ldData.dataTableViewSettings.recordPeriodFilterIndex;
                else
                {
                    if (cbFilter.Items.Count > MyGlobals.defaultRecordPeriodFilterIndex)
                        cbFilter.SelectedIndex = MyGlobals.defaultRecordPeriodFilterIndex;
                    else
                        cbFilter.SelectedIndex = 0;
                }

                cbFilter.SelectionChanged += cbFilter_SelectionChanged;
            }

            // Unlike cbFilter, an out-of-range saved index here falls back to the first item and
            // not to a global default.
            if (cbNrOfRecords.SelectedIndex == -1)
            {
                if (ldData.dataTableViewSettings.nrOfRecordsFilterIndex < cbNrOfRecords.Items.Count)
                    cbNrOfRecords.SelectedIndex = ldData.dataTableViewSettings.nrOfRecordsFilterIndex;
                else
                    cbNrOfRecords.SelectedIndex = 0;

                // The fallback is stored too, because CreateDataTable indexes NumbersOfRecords with it.
                ldData.dataTableViewSettings.nrOfRecordsFilterIndex = cbNrOfRecords.SelectedIndex;
                cbNrOfRecords.SelectionChanged += cbNrOfRecords_SelectionChanged;
            }

            // The window title is the translated view name followed by the job name, e.g.
            // "<translated title> - <job name>".
            this.Title = dictionary.Translate("WindowTitleDataTableView") + " - " + databaseList[currentDbIndex].jobList[currentJobIndex].name;

            // CreateDataTable assigns createTable before returning, which secondTask depends on:
            // it must run before the task below starts polling.
            CreateDataTable(ldData.channelList, showModifiedData);

            // Runs on a pool thread and polls createTable every 10 ms, so the UI thread stays free
            // while the table is filled.
            Task secondTask = new Task(() =>
            {
                while (!createTable.IsCompleted)
                {
                    Thread.Sleep(10);
                }

                Process currentProcess = Process.GetCurrentProcess();
                // The loaded notice carries this process id and is sent only when a settings file
                // path is set.
                if (!string.IsNullOrEmpty(currentSettingsFilepath))
                {
                    NamedPipe_SendToDMS(Constants.NP_DATATABLEVIEW_LOADED + currentProcess.Id.ToString());
                }

                // quick report
                if (quickJobReport)
                {
                    // In quick report mode the window closes itself about 100 ms after the table
                    // is done; Close goes through the Dispatcher because this runs off the UI
                    // thread.
                    Thread.Sleep(100);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Close();
                    }));
                }

            });

            secondTask.Start();
        }


        /// <summary>
        /// Sets the grid to read-only, picks the ids with the current filter and starts
        /// createTable, which reads each data line, fills the table and binds it to dgTable.
        /// modifiedData is passed on to ReadDataLineAllChannelsAt for every row.
        /// </summary>
        private void CreateDataTable(List<ChannelViewType> channelList, bool modifiedData)
        {
            if (channelList.Count == 0) return;

            string connectionString = DB.GetConnectionString(databaseList[currentDbIndex].ip, mainData);
            DB db = new DB(connectionString, mainData);

            // The columns are added without a type, so every cell holds a string; the ID column is
            // later read back with int.Parse((string)...).
            DataTable table = new DataTable();

            DataGrid dg = this.dgTable;
            dg.CanUserAddRows = false;
            dg.CanUserDeleteRows = false;
            dg.CanUserResizeRows = false;
            dg.CanUserReorderColumns = false;
            dg.IsReadOnly = true;
            dg.RowHeaderWidth = 0;
            dg.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;

            // Add columns
            table.Columns.Add("ID");    // This column is for the Row item to access data
            table.Columns.Add("Time");  // One table per job where one row is one dataline <date + channel values>
            for (int i = 0; i < channelList.Count; i++)
            {
                table.Columns.Add("channel" + (i + 1).ToString());
            }

            // Ids are read from the table of the first channel only, and each id is then used to
            // read all channels at once.
            string dataTableName = DB.GetDataTableName(channelList[0].identifier, channelList[0].unitConnection);
            List<int> idList = new List<int>();
            RecordFilterType recFilter = cbFilter.SelectedItem as RecordFilterType;

            // When the stop time is not after the start time, no ids are read, and the grid is
            // bound to a table that has its columns but no rows.
            if (dtpStopTime.Value.Value > dtpStartTime.Value.Value)
            {
                if (rbFilter1.IsChecked == true)    // record period filter
                {
                    // A period of 0 h 0 min 0 s uses the call without period arguments; any other
                    // period passes hours, minutes and seconds.
                    if (recFilter.period_sec == 0 && recFilter.period_min == 0 && recFilter.period_hour == 0)
                        idList = db.ReadFilteredIds(dataTableName, dtpStartTime.Value.Value, dtpStopTime.Value.Value);
                    else
                        idList = db.ReadFilteredIds(dataTableName, dtpStartTime.Value.Value, dtpStopTime.Value.Value, recFilter.period_hour, recFilter.period_min, recFilter.period_sec);
                }
                else // max number of records filter (rbFilter2.IsChecked == true)
                {
                    // NumbersOfRecords is indexed with the stored setting, which RunDataTableView
                    // and cbNrOfRecords_SelectionChanged keep in range of the combo box.
                    idList = db.ReadFilteredIds(dataTableName, dtpStartTime.Value.Value, dtpStopTime.Value.Value, NumbersOfRecords[ldData.dataTableViewSettings.nrOfRecordsFilterIndex]);
                }
            }

            DateTime previousDateTime = new DateTime();
            DataExportOptionsType collectionDataExport = new DataExportOptionsType(mainData);
            bool rbFilter1IsChecked = rbFilter1.IsChecked.Value;        // used in createTable_Task because rbFilter1 is disposed if user closes the window

            createTable = new Task(() =>
            {
                if (idList != null)
                {
                    ExportData exportData = new ExportData(mainData);

                    // Disables the window and shows the progress bar for the whole load; the final
                    // Invoke below is what re-enables it.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pbDataTableViewLoading.Maximum = idList.Count;
                        pbDataTableViewLoading.Value = 0;
                        pbDataTableViewLoading.Visibility = Visibility.Visible;
                        this.IsEnabled = false;
                    }));

                    int cnt = 0;
                    foreach (int id in idList)
                    {
                        cnt++;
                        // Invoke is synchronous, so the cnt the lambda reads is the current one.
                        // Updates are thinned: under 1000 ids every row, under 10000 every 10th,
                        // otherwise every 100th; with 5000 ids the bar moves at 10, 20, ... 5000.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (idList.Count < 1000)
                            {
                                pbDataTableViewLoading.Value = cnt;
                            }
                            else if (idList.Count < 10000)
                            {
                                if (cnt % 10 == 0)
                                    pbDataTableViewLoading.Value = cnt;
                            }
                            else
                            {
                                if (cnt % 100 == 0)
                                    pbDataTableViewLoading.Value = cnt;
                            }

                        }));

                        DataRow row = table.NewRow();
                        List<float> channelValues;
                        DateTime date;
                        // Ids whose data line cannot be read add no row and leave previousDateTime
                        // unchanged.
                        if (db.ReadDataLineAllChannelsAt(id, channelList, modifiedData, out channelValues, out date))
                        {
                            // A row is kept when its time differs, to the second, from the last
                            // line read. With the period filter at zero all rows are kept anyway.
                            // With lines at 10:00:00.200 and 10:00:00.700 the second one is
                            // dropped under the other filters.
                            if ((CompareDateTime(previousDateTime, date) == false) || (rbFilter1IsChecked == true && recFilter.period_hour == 0 && recFilter.period_min == 0 && recFilter.period_sec == 0))      // Remove duplicates
                            {
                                row[0] = id;
                                row[1] = exportData.ConvertDateTimeFormatDefault(date);
                                if (channelValues != null)
                                {
                                    // When the value count does not match the channel count, the
                                    // row still gets its ID and time but its channel cells stay
                                    // empty (DBNull).
                                    if (channelValues.Count == channelList.Count)
                                    {
                                        for (int ch = 0; ch < channelList.Count; ch++)
                                        {
                                            // Channel values start at column 2, after ID and Time,
                                            // and are converted with the DigitsPrograms setting of
                                            // the export options.
                                            row[ch + 2] = ConvertDouble.ToDouble(channelValues[ch], collectionDataExport.DigitsPrograms);
                                        }
                                    }

                                }
                                table.Rows.Add(row);
                            }
                            // Updated for skipped lines too, so each line is compared with the one
                            // read just before it.
                            previousDateTime = date;
                        }
                    }
                }

                // Runs even when idList is null, so the window is always enabled again and the
                // grid bound.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.IsEnabled = true;
                    dgTable.ItemsSource = table.DefaultView;
                    ChangeDataGridStyle();
                    pbDataTableViewLoading.Visibility = Visibility.Hidden;
                }));
            });

            createTable.Start();
        }

        /// <summary>
        /// Rebuilds the grid's table with its rows ordered by the numeric value in column columnId.
        /// The comparison returns 0 when either cell is DBNull or does not parse, so such rows
        /// count as equal to everything, and List.Sort does not keep their relative order.
        /// </summary>
        public void SortByValue(DataGrid dataGrid, int columnId, ListSortDirection direction)
        {
            DataTable originalDataTable = (dataGrid.ItemsSource as DataView).Table;
            // Clone copies only the schema; the rows are added again below from their ItemArray
            // values.
            DataTable sortedTable = originalDataTable.Clone();

            var rows = new List<DataRow>();
            foreach (DataRow row in originalDataTable.Rows)
            {
                rows.Add(row);
            }

            rows.Sort((r1, r2) =>
            {
                double a = -1;
                double b = -1;

                if (r1[columnId] is DBNull) return 0;
                else if (r2[columnId] is DBNull) return 0;
                else if (ConvertDouble.TryConvertToDouble(r1[columnId].ToString(), out a) && ConvertDouble.TryConvertToDouble((string)r2[columnId], out b))
                {
                    if (direction == ListSortDirection.Ascending) return a.CompareTo(b);
                    else return b.CompareTo(a);
                }
                else return 0;
            });

            foreach (DataRow row in rows)
            {
                sortedTable.Rows.Add(row.ItemArray);
            }

            // Empty gui table
            dataGrid.ItemsSource = null;
            // Clearing ItemsSource first makes the grid drop its old view before binding the
            // sorted one.
            dataGrid.ItemsSource = sortedTable.DefaultView;

            // Marks the column on dgTable, the only grid this is called with, so the sort arrow
            // shows the chosen direction.
            dgTable.Columns[columnId].SortDirection = direction;

            dataGrid.Items.Refresh();
            // The grid is rebound, so the translated headers and cell styles are set on its
            // columns again.
            ChangeDataGridStyle();
        }

        /// <summary>
        /// Sorting clicks on any column except Time are handled here with a numeric sort; the Time
        /// column keeps the grid's own sort.
        /// </summary>
        private void dgTable_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Change direction of int sorting
            if ((string)e.Column.Header != dictionary.Translate("Time"))
            {
                // The direction flips from descending to ascending and from anything else to
                // descending, so the first click on a column sorts descending.
                if (e.Column.SortDirection == ListSortDirection.Descending)
                {
                    e.Column.SortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    e.Column.SortDirection = ListSortDirection.Descending;
                }

                for (int i = 0; i < dgTable.Columns.Count; i++)
                {
                    if (e.Column == dgTable.Columns[i])
                    {
                        SortByValue(dgTable, i, (ListSortDirection)e.Column.SortDirection);
                        break;
                    }
                }

                // Marking the event handled stops the grid's default sort from running after
                // SortByValue.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Changes style of grid headers and cells
        /// </summary>
        private void ChangeDataGridStyle()
        {
            DataGrid dataGrid = this.dgTable;
            List<ChannelViewType> channelList = ldData.channelList;

            // Header
            Style headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            headerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10)));

            headerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            headerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Black));
            headerStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, -1, 0)));
            // Cell style
            Style cellStyle = new Style();
            cellStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            cellStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
            cellStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, -1, -1)));
            cellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            cellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            cellStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 20d));
            cellStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));

            // Timecell style
            Style timeCellStyle = new Style();
            timeCellStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            timeCellStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            timeCellStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, -1, -1)));
            timeCellStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            timeCellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            timeCellStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 20d));
            timeCellStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));

            int numberOfUnits = ChannelViewType.GetNumberOfUnits(ldData.channelList);

            // Id and time column should always be here
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                dataGrid.Columns[i].HeaderStyle = headerStyle;

                if (i == 0) // ID
                {
                    dataGrid.Columns[i].Header = dictionary.Translate("ID");
                    dataGrid.Columns[i].MinWidth = 40;
                    dataGrid.Columns[i].CellStyle = cellStyle;
                }
                else if (i == 1)    // Time/Date
                {
                    dataGrid.Columns[i].Header = dictionary.Translate("Time");
                    dataGrid.Columns[i].MinWidth = 120;
                    dataGrid.Columns[i].CellStyle = timeCellStyle;
                }
                else
                {
                    // With more than one unit, the header is prefixed with the short unit name,
                    // e.g. "<unit>: <channel>" and then "[<unit of measure>]" on a second line.
                    if (numberOfUnits > 1)
                        dataGrid.Columns[i].Header = FindTextShort(channelList[i - 2].unitNameUser) + ": " + channelList[i - 2].channelNameUser + Environment.NewLine + " [" + channelList[i - 2].channelUnitNameUser + "]";
                    else
                        dataGrid.Columns[i].Header = channelList[i - 2].channelNameUser + Environment.NewLine + " [" + channelList[i - 2].channelUnitNameUser + "]";

                    dataGrid.Columns[i].CellStyle = cellStyle;
                }
            }
        }

        /// <summary>
        /// Returns true when both times match from year down to second; milliseconds and Kind are
        /// ignored, so 12:00:05.100 and 12:00:05.900 are equal.
        /// </summary>
        private bool CompareDateTime(DateTime dt1, DateTime dt2)
        {
            if (dt1.Year != dt2.Year) return false;
            if (dt1.Month != dt2.Month) return false;
            if (dt1.Day != dt2.Day) return false;
            if (dt1.Hour != dt2.Hour) return false;
            if (dt1.Minute != dt2.Minute) return false;
            if (dt1.Second != dt2.Second) return false;

            return true;
        }

        private void btnDataTableRefresh_Click(object sender, RoutedEventArgs e)
        {
            // For a job that has not stopped, the stop time moves to now so the refresh includes
            // the newest lines.
            if (databaseList[currentDbIndex].jobList[currentJobIndex].stopJob == default(DateTime))
                dtpStopTime.Value = DateTime.Now;

            RunDataTableView();
        }

        private void cbNrOfRecords_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores and saves the index at once; the handler is attached only after
            // RunDataTableView set the initial selection, so that setup does not save.
            ldData.dataTableViewSettings.nrOfRecordsFilterIndex = cbNrOfRecords.SelectedIndex;
            SaveSettings();
        }

        private void cbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ldData.dataTableViewSettings.recordPeriodFilterIndex = cbFilter.SelectedIndex;
            SaveSettings();
        }

        private void dtpStartTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void dtpStopTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void rbFilter2_Checked(object sender, RoutedEventArgs e)
        {
            // Saves only when the flag actually changes.
            if (ldData.dataTableViewSettings.extendedFilterEnabled == false)
            {
                ldData.dataTableViewSettings.extendedFilterEnabled = true;
                SaveSettings();
            }
        }

        private void rbFilter1_Checked(object sender, RoutedEventArgs e)
        {
            if (ldData.dataTableViewSettings.extendedFilterEnabled == true)
            {
                ldData.dataTableViewSettings.extendedFilterEnabled = false;
                SaveSettings();
            }
        }

        private void BtnDataTableViewApply_Click(object sender, RoutedEventArgs e)
        {
            RunDataTableView();
        }

        /// <summary>
        /// A left press clears the row selection of the grid.
        /// </summary>
        private void DataTableViewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dgTable != null)
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    dgTable.SelectedIndex = -1;
            }
        }

        private void cmDataTableViewSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable != null)
                dgTable.SelectAll();
        }

        private void cmDataTableViewUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable != null)
                dgTable.UnselectAll();
        }

        /// <summary>
        /// Shows ldData.WindowTitle in lblTitle2 and hides the label, keeping its layout space,
        /// when showTitle is off.
        /// </summary>
        public void UpdateTitle()
        {
            this.lblTitle2.Content = ldData.WindowTitle;
            if (ldData.showTitle)
            {
                this.lblTitle2.Visibility = Visibility.Visible;
            }
            else
            {
                this.lblTitle2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Asks for one value and writes it to every selected channel cell. Columns cannot be
        /// reordered, so DisplayIndex equals the column position, and DisplayIndex - 2 is the
        /// channel index.
        /// </summary>
        private void cmDataTableViewSetNewValue_Click(object sender, RoutedEventArgs e)
        {
            bool canShowInput = false;
            foreach (DataGridCellInfo cellInfo in dgTable.SelectedCells)
            {
                // Columns 0 and 1 are ID and Time and cannot be edited, so the dialog opens only
                // if a channel cell is selected.
                if (cellInfo.Column.DisplayIndex >= 2)
                {
                    canShowInput = true;
                    break;
                }
            }

            if (canShowInput)
            {
                if (new SetNewValue().ShowWindow(out double newValue))
                {
                    // Set selected
                    bool saved = false;
                    bool failed = false;

                    // Find channel and indexes
                    foreach (DataGridCellInfo cellInfo in dgTable.SelectedCells)
                    {
                        int iChannel = cellInfo.Column.DisplayIndex;
                        if (iChannel >= 2)
                        {
                            DataRowView dRow = cellInfo.Item as DataRowView;
                            if (dRow != null)
                            {
                                ChannelViewType channel = ldData.channelList[iChannel - 2];
                                int logIndex = int.Parse((string)dRow.Row[0]);

                                // Only the selected cell's id is written for its channel, and the
                                // grid cell shows the new value only once the database has taken it.
                                // After a failed write the remaining cells are not tried.
                                if (ModifyData(channel, (float)newValue, logIndex, logIndex))
                                {
                                    dRow.Row[iChannel] = ConvertDouble.ToString(newValue, 10);
                                    saved = true;
                                }
                                else
                                {
                                    failed = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Chart views are refreshed once, and only if at least one value was saved.
                    if (saved)
                        SetVirtualChannels.RefreshChartViews();

                    if (failed)
                        MessageBox.Show(dictionary.Translate("NewValueNotSaved"), dictionary.Translate("WindowTitleDataTableView"), MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }

        /// <summary>
        /// Writes newValue to the channel's "_1" column for the rows with ids from to to in the
        /// channel's data table. Any exception is written to debug output and reported as false,
        /// which the caller shows as a failed save.
        /// </summary>
        static public bool ModifyData(ChannelViewType channel, float newValue, int from, int to)
        {
            try
            {
                string dataTableName = DB.GetDataTableName(channel.identifier, channel.unitConnection);

                string connectionString = $"Server={channel.serverIp}\\{Instance.mainData.SQLServerName};User={Instance.mainData.SQLAdminName};Password={Instance.mainData.SQLAdminPassword};Integrated Security=False";
                // ToString follows the current culture, so a comma decimal separator is replaced
                // by a dot before the value is passed on, e.g. "3,5" becomes "3.5".
                DB.UpdateInTable(connectionString, Instance.mainData.SQLDatabaseName, dataTableName, channel.channelName + "_1", newValue.ToString().Replace(",", "."), from, to);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Uses the same rule as the Set New Value handler: the menu item is enabled only while a
        /// channel cell is selected.
        /// </summary>
        private void dgTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            bool canShowInput = false;
            foreach (DataGridCellInfo cellInfo in dgTable.SelectedCells)
            {
                if (cellInfo.Column.DisplayIndex >= 2)
                {
                    canShowInput = true;
                    break;
                }
            }

            cmDataTableViewSetNewValue.IsEnabled = canShowInput;
        }

        /// <summary>
        /// Returns the translated "default" entry first, followed by the full path of every file in
        /// the "alarms" folder next to the running assembly. Directory.GetFiles throws when that
        /// folder does not exist.
        /// </summary>
        static public List<string> GetAlarmSounds(dct.LngDictionary dictionary)
        {
            List<string> res = new List<string>();
            string suportDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            res.Add(dictionary.Translate("default"));

            string[] files = System.IO.Directory.GetFiles(System.IO.Path.Combine(suportDir, "alarms"));
            foreach (var item in files)
                res.Add(item);

            return res;
        }
    }
}
