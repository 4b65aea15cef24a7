using dmslib;
using System.Windows;

namespace DataViewer
{
    public partial class SetNewValue : Window
    {
        private double value;

        public SetNewValue()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
        }

        // True and the value when OK is pressed on a number; Cancel gives false.
        public bool ShowWindow(out double newValue)
        {
            bool ok = ShowDialog() == true;
            newValue = value;
            return ok;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (ConvertDouble.TryConvertToDouble(tbValue.Text, out value))
                DialogResult = true;
        }
    }
}
