/*
 * The constructor loads the settings file named on the command line, copies its parts into fields,
 * reads the language texts and fills the period and record count filters. Window_Loaded then
 * starts the data table view. SaveSettings writes the same settings object back, and
 * NamedPipe_SendToDMS sends text messages to DMS, for other windows too through Instance.
 */
using dmslib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static dmslib.Constants;

namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One entry of the period filter; the combo box shows its ToString, and a zero period
        /// means every record.
        /// </summary>
        public class RecordFilterType
        {
            public int period_hour;
            public int period_min;
            public int period_sec;
            public string name;

            public RecordFilterType(string name, int hour, int min, int sec)
            {
                this.name = name;
                period_hour = hour;
                period_min = min;
                period_sec = sec;
            }

            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>
        /// Set by the constructor; SetNewValue takes it as owner and SetVirtualChannels sends
        /// through it.
        /// </summary>
        public static MainWindow Instance;

        private readonly string currentSettingsFilepath;
        private readonly DataViewerSettings settings;
        private MainDataType mainData;
        private List<DatabaseType> databaseList;
        private int currentDbIndex;
        private int currentJobIndex;
        private LoadedDataType ldData;
        private bool showModifiedData;
        private bool quickJobReport;
        private dct.LngDictionary dictionary;
        private Task createTable;

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;

            // DMS hands the settings file as the first argument; without it the window stays empty.
            string[] args = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the program path at index 0, so the settings path is at 1. A
            // missing or unreadable file makes Load throw out of the constructor.
            if (args.Length > 1)
            {
                currentSettingsFilepath = args[1];
                settings = DataViewerSettings.Load(currentSettingsFilepath);
            }
            else
                settings = new DataViewerSettings();

            // The lists and ldData are the settings' own objects, so changes to them are saved;
            // the ints and bools are copies that SaveSettings does not see unless written back.
            mainData = settings.mainData;
            databaseList = settings.databaseList;
            currentDbIndex = settings.currentDbIndex;
            currentJobIndex = settings.currentJobIndex;
            ldData = settings.ldData;
            showModifiedData = settings.showModifiedData;
            quickJobReport = settings.quickJobReport;

            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The file lng/<language>.txt beside the program; if it is missing, reading it throws.
            dictionary = new dct.LngDictionary(Path.Combine(exeDir, "lng", mainData.language + ".txt"));

            // Item order fixes the saved index: 0 all, 1–4 seconds, 5–9 minutes, 10–14 hours, so
            // inserting an entry shifts stored indexes.
            cbFilter.Items.Add(new RecordFilterType("all records", 0, 0, 0));
            foreach (int sec in new[] { 1, 5, 10, 30 })
                cbFilter.Items.Add(new RecordFilterType(sec + " s", 0, 0, sec));
            foreach (int min in new[] { 1, 5, 10, 15, 30 })
                cbFilter.Items.Add(new RecordFilterType(min + " min", 0, min, 0));
            foreach (int hour in new[] { 1, 2, 6, 12, 24 })
                cbFilter.Items.Add(new RecordFilterType(hour + " h", hour, 0, 0));

            foreach (int nr in NumbersOfRecords)
                cbNrOfRecords.Items.Add(nr);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RunDataTableView();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DataTableViewMouseDown(e);
        }

        private void SaveSettings()
        {
            if (!string.IsNullOrEmpty(currentSettingsFilepath))
                settings.Save(currentSettingsFilepath);
        }

        private void SetBackgroundStyle()
        {
            this.Background = (Brush)new BrushConverter().ConvertFromString(ldData.backgroundColor);
        }

        // The unit name cut short for the column header prefix.
        private string FindTextShort(string text)
        {
            const int maxLength = 12;
            // E.g. a 20-character name becomes its first 11 characters plus …, 12 in all.
            if (text == null || text.Length <= maxLength) return text;
            return text.Substring(0, maxLength - 1) + "…";
        }

        /// <summary>
        /// Writes the message to DMS's named pipe. A failure, e.g. DMS not running, is only logged.
        /// </summary>
        public void NamedPipe_SendToDMS(string message)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", NP_PIPE_NAME, PipeDirection.Out))
                {
                    // Waits up to one second for the pipe server, then throws TimeoutException,
                    // which is caught below.
                    pipe.Connect(1000);
                    // The message goes as raw UTF-8 with no length or end mark; closing the pipe
                    // ends it.
                    byte[] bytes = Encoding.UTF8.GetBytes(message);
                    pipe.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }
    }
}
