/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CertificateCreator
{
    /// <summary>
    /// Логика взаимодействия для SerialNumberControl.xaml
    /// </summary>
    public partial class SerialNumberControl : UserControl
    {
        public SerialNumberControl()
        {
            InitializeComponent();
        }
    }
}
