/*
 * Drives a chain of grids over a local database: choosing a row in klasy filters uczniowie and
 * sprawdziany, and choosing a sprawdzian filters the certificates read from certyfikaty_view. Each
 * refresh replaces a grid's DataContext with a fresh view from the shared LocalDB opened in the
 * constructor, and the selected DataRowView fields hold what the other handlers read. Row edits
 * are written back through a deferred dispatcher call once the grid has committed them, and Space
 * deletes a row after a confirmation. Certificates are generated for the selected students and the
 * chosen sprawdzian and are stored as encrypted text. The print buttons lay out certificates or
 * serial numbers on fixed pages and show them in a preview window.
 */
using CertificateCreator.DataBase;
using CertificateFactory;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ColumnDefinition = CertificateCreator.DataBase.ColumnDefinition;

namespace CertificateCreator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// -1 and the empty string mean no class is chosen; klasyRefreshGrid puts them back, and
        /// dataGridKlasy_SelectionChanged fills the klasa pair from the selected row.
        /// </summary>
        int selected_klasaId = -1;
        string selected_klasaNazwa = string.Empty;
        int selected_sprawdzianId = -1;
        int selected_uczenId = -1;
        int selected_certyfikatId = -1;
        /// <summary>
        /// These are the selected rows that the handlers read. Null means there is no row or, for
        /// klasy and sprawdziany, that the row is new and not yet saved.
        /// </summary>
        DataRowView selectedKlasa = null;
        DataRowView selectedSprawdzian = null;
        DataRowView selectedUczen = null;
        DataRowView selectedCertyfikat = null;

        /// <summary>
        /// This one connection lasts for the window's lifetime and is opened in the constructor
        /// before the first grid load.
        /// </summary>
        LocalDB db = new LocalDB();

        public MainWindow()
        {
            InitializeComponent();

            // Open must come before klasyRefreshGrid, which reads through db. The other grids load
            // only once a class selection change reaches its handler.
            db.Open();
            klasyRefreshGrid();
        }


        /// <summary>
        /// Makes one certificate for each selected student for the currently selected sprawdzian
        /// and inserts each into certyfikaty. Each row carries the pin and encrypted text produced
        /// by ItemForCerificate and Certificate. The button is enabled by
        /// dataGridSprawdziany_SelectionChanged only while a saved sprawdzian is selected.
        /// </summary>
        private void ButtonGenerateCertificates_Click(object sender, RoutedEventArgs e)
        {
            // The loop sits inside the try, so the first failing student stops the rest. Rows
            // inserted before the failure stay, and finally refreshes the grid either way.
            try
            {
                foreach (DataRowView uczen in dataGridUczniowie.SelectedItems.OfType<DataRowView>())
                {
                    string imie_nazwisko = LocalDB.BuilRow(uczen)?.Find((x) => x.Name == "imie_nazwisko").Value;
                    // The name, date and id of the sprawdzian come from selectedSprawdzian, so
                    // every certificate made in one click shares them; only the student name and
                    // id vary.
                    string nazwaSprawdzian = LocalDB.BuilRow(selectedSprawdzian)?.Find((x) => x.Name == "nazwa").Value;
                    string data = LocalDB.BuilRow(selectedSprawdzian)?.Find((x) => x.Name == "data").Value;
                    string uczen_id = LocalDB.BuilRow(uczen)?.Find((x) => x.Name == "id").Value;
                    string sprawdzian_id = LocalDB.BuilRow(selectedSprawdzian)?.Find((x) => x.Name == "id").Value;

                    ItemForCerificate itemCertyf = new ItemForCerificate(imie_nazwisko, nazwaSprawdzian, data);
                    // The certificate is built from the Base64 form of the item. Its Encrypted
                    // text is what gets stored, and CetificateControl later decrypts it for
                    // printing.
                    Certificate cert = new Certificate(ItemForCerificate.ConvertToBase64(itemCertyf));

                    // After Generate then Add to Local database
                    ColumnDefinition[] columns = new ColumnDefinition[] {
                        new ColumnDefinition(){ Name="data", Value=data, Type=ColumnDefinition.ColumnType.STRING },
                        new ColumnDefinition(){ Name="description1", Value=imie_nazwisko, Type=ColumnDefinition.ColumnType.STRING },
                        new ColumnDefinition(){ Name="description2", Value=nazwaSprawdzian, Type=ColumnDefinition.ColumnType.STRING },
                        new ColumnDefinition(){ Name="sprawdzian_id", Value=sprawdzian_id, Type=ColumnDefinition.ColumnType.INT },
                        new ColumnDefinition(){ Name="uczen_id", Value=uczen_id, Type=ColumnDefinition.ColumnType.INT },
                        new ColumnDefinition(){ Name="pin", Value=itemCertyf.Pin.ToString(), Type=ColumnDefinition.ColumnType.STRING },
                        new ColumnDefinition(){ Name="certyfikat", Value=cert.Encrypted, Type=ColumnDefinition.ColumnType.STRING },
                       };

                    // The pin column comes from the same item that was encrypted, so it matches
                    // the pin that CetificateControl shows after decrypting.
                    db.AddData("certyfikaty", columns);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "UWAGA");
            }
            finally
            {
                // This runs after both success and error, so the certificate grid shows whatever
                // rows were inserted.
                certyfikatyRefreshGrid();
            }
        }

        /// <summary>
        /// Reloads klasy through a second LocalDB, which is opened and has its connection disposed
        /// within the click. Unlike klasyRefreshGrid, it leaves the selection fields untouched.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            LocalDB db1 = new LocalDB();
            db1.Open();

            dataGridKlasy.DataContext = db1.GetData("klasy").DefaultView;
            db1.Connection.Dispose();
        }

        /// <summary>
        /// Reloading replaces the rows, so the kept class selection is cleared along with the
        /// reload.
        /// </summary>
        private void klasyRefreshGrid(string filter = null)
        {
            dataGridKlasy.DataContext = db.GetData("klasy", filter).DefaultView;
            selectedKlasa = null;
            selected_klasaId = -1;
            selected_klasaNazwa = string.Empty;
        }
        /// <summary>
        /// Joins the caller's filter and the selected class id with "and", then loads uczniowie and
        /// labels the grid with the class name. With no filter and class id 3 the string is "
        /// klasa_id=3"; with neither it is only spaces.
        /// </summary>
        private void uczniowieRefreshGrid(string filter = null)
        {
            string op = " and ";
            // op is dropped when there is no caller filter, so the string does not begin with
            // "and".
            if (string.IsNullOrWhiteSpace(filter))
            {
                op = "";
            }

            string klasaId = "";
            if (selectedKlasa != null)
            {
                klasaId = $"klasa_id={ LocalDB.BuilRow(selectedKlasa)?.Find((x) => x.Name == "id").Value}";
            }

            filter = $"{filter} {op} {klasaId}";

            dataGridUczniowie.DataContext = db.GetData("uczniowie", filter).DefaultView;
            labelListaUczniow.Content = $"Lista uczniów klasy: {LocalDB.BuilRow(selectedKlasa)?.Find((x) => x.Name == "nazwa").Value}";
        }

        /// <summary>
        /// Builds the filter the same way as uczniowieRefreshGrid, for sprawdziany. The label gets
        /// the class name only when a class is selected; otherwise it ends empty.
        /// </summary>
        private void sprawdzianyRefreshGrid(string filter = null)
        {
            string op = " and ";
            if (string.IsNullOrWhiteSpace(filter))
            {
                op = "";
            }

            string klasaId = "";
            string klasaNazwa = "";
            if (selectedKlasa != null)
            {
                klasaId = $"klasa_id={LocalDB.BuilRow(selectedKlasa)?.Find((x) => x.Name == "id").Value}";
                klasaNazwa = $"{LocalDB.BuilRow(selectedKlasa)?.Find((x) => x.Name == "nazwa").Value}";
            }

            filter = $"{filter} {op} {klasaId}";

            dataGridSprawdziany.DataContext = db.GetData("sprawdziany", filter).DefaultView;
            labelSprawdziany.Content = $"Lista sprawdzianów dla klasy: {klasaNazwa}";
        }

        /// <summary>
        /// Filters certyfikaty_view by the selected sprawdzian id in the same way. With no
        /// sprawdzian selected, the filter is left as spaces.
        /// </summary>
        private void certyfikatyRefreshGrid(string filter = null)
        {
            string op = " and ";
            if (string.IsNullOrWhiteSpace(filter))
            {
                op = "";
            }

            string sprawdzianId = "";
            string sprawdzianNazwa = "";
            if (selectedSprawdzian != null)
            {
                sprawdzianId = $"sprawdzian_id={LocalDB.BuilRow(selectedSprawdzian)?.Find((x) => x.Name == "id").Value}";
                sprawdzianNazwa = $"{LocalDB.BuilRow(selectedSprawdzian)?.Find((x) => x.Name == "nazwa").Value}";
            }

            filter = $"{filter} {op} {sprawdzianId}";

            dataGridCertyfikaty.DataContext = db.GetData("certyfikaty_view", filter).DefaultView;
            labelCertyfikaty.Content = $"Lista certyfikatów dla : {sprawdzianNazwa}";
        }

        /// <summary>
        /// A linear scan returns the first row whose column, as text, equals value, or -1 if none
        /// does. A generated id of 7 matches its cell only because both sides are compared as the
        /// string "7".
        /// </summary>
        private int FindIndex(DataView items, string columnName, string value)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if ((items[i][columnName]).ToString() == value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Handles the end of a klasy row edit. A new row is inserted and then reselected by its
        /// generated id, and an edited row is written back whole. Both run through
        /// Dispatcher.InvokeAsync at Background priority, so they execute after this event returns,
        /// once the grid has committed the edit into the DataRowView being read.
        /// </summary>
        private void dataGridKlasy_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {
            if (e.Row.IsNewItem)
            {
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    try
                    {
                        //przygotowa dane do wstawianie nowego rowka 
                        DataRowView drw = e.Row.Item as DataRowView;
                        // The primary key is removed before the insert so the database assigns the
                        // id; a null list from the helpers is reported as bad data.
                        List<ColumnDefinition> columns = LocalDB.RemovePrimaryKey(LocalDB.BuilRow(drw));

                        if (columns == null)
                            throw new Exception("Błędne dane");
                        // An empty message is a silent abort: the catch skips the message box but
                        // still refreshes, which drops a blank new row from the grid.
                        if (LocalDB.IsEmpty(columns))
                            throw new Exception("");

                        // wstawienie rowka do DB i pobranbie ostatniego ID
                        long generatedId = db.AddData("klasy", columns?.ToArray());

                        //update gridu
                        klasyRefreshGrid();

                        //szukanie nowoego rowka w gridzie z id 
                        int datagridIndex = this.FindIndex(dataGridKlasy.ItemsSource as DataView, "id", generatedId.ToString());
                        // The refresh cleared the selection. Setting SelectedIndex raises
                        // SelectionChanged, which sets selectedKlasa again and reloads uczniowie
                        // and sprawdziany for the new class.
                        if (datagridIndex != -1)
                        {
                            dataGridKlasy.Focus();
                            dataGridKlasy.SelectedIndex = datagridIndex;
                        }

                    }
                    catch (Exception ex)
                    {
                        if (!string.IsNullOrWhiteSpace(ex.Message))
                        {
                            MessageBox.Show($"Nie mogę dodać rekordu, {ex.Message}");
                        }
                        //refresh table
                        klasyRefreshGrid();
                    }
                }), DispatcherPriority.Background);
            }
            else if (e.Row.IsEditing)
            {
                // Row was updated
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    try
                    {
                        //przygotowa dane do wstawianie nowego rowka 
                        DataRowView drw = e.Row.Item as DataRowView;
                        db.UpdateData("klasy", LocalDB.BuilRow(drw)?.ToArray());

                        klasyRefreshGrid();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Nie mogę edytować rekordu, {ex.Message}");
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Space deletes the selected class after a Yes; Handled stops the grid from also treating
        /// Space as input. In a cell being edited, Space is typed as text.
        /// </summary>
        private void dataGridKlasy_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space && !(e.OriginalSource is TextBox))
            {
                List<ColumnDefinition> columns = LocalDB.BuilRow(selectedKlasa);
                if (columns != null && MessageBox.Show($"Czy chcesz usunąć zaznaczoną klasę '{columns.Find((x) => x.Name == "nazwa").Value}'?", "UWAGA", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Whether the delete succeeds or fails, the grid reloads, and the reload
                        // also clears the class selection.
                        db.DeleteData("klasy", LocalDB.BuilRow(selectedKlasa)?.ToArray());
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Nie mogę usunąć rekordu, {ex.Message}");
                    }
                    klasyRefreshGrid();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the dependent grids in step with the class choice. They are enabled only while a
        /// saved class is selected, and both reload filtered by it. With no class, the generate
        /// button is turned off as well.
        /// </summary>
        private void dataGridKlasy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedKlasa = dataGridKlasy.SelectedItem as DataRowView;
            // A new row has no id until it is saved, so it counts as no selection.
            if (selectedKlasa?.IsNew == true)
                selectedKlasa = null;
            if (selectedKlasa != null)
            {
                dataGridSprawdziany.IsEnabled = true;
                dataGridUczniowie.IsEnabled = true;
                // int.Parse expects the id column to hold digits; the class name is kept beside it
                // in selected_klasaNazwa.
                selected_klasaId = int.Parse(LocalDB.BuilRow(selectedKlasa)?.Find((x) => x.Name == "id").Value);
                selected_klasaNazwa = LocalDB.BuilRow(selectedKlasa)?.Find((x) => x.Name == "nazwa").Value;
            }
            else
            {
                dataGridSprawdziany.IsEnabled = false;
                dataGridUczniowie.IsEnabled = false;
                ButtonGenerateCertificates.IsEnabled = false;
            }
            // These reloads run in both branches, so clearing the class reloads uczniowie and
            // sprawdziany without a class filter.
            uczniowieRefreshGrid();
            sprawdzianyRefreshGrid();
        }

        /// <summary>
        /// Follows the same deferred insert and update pattern as the klasy grid, here for
        /// sprawdziany; a new sprawdzian takes the klasa_id of the selected class.
        /// </summary>
        private void dataGridSprawdziany_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {
            if (e.Row.IsNewItem)
            {
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    try
                    {
                        //przygotowa dane do wstawianie nowego rowka 
                        DataRowView drw = e.Row.Item as DataRowView;
                        List<ColumnDefinition> columns = LocalDB.RemovePrimaryKey(LocalDB.BuilRow(drw));

                        if (columns == null)
                            throw new Exception("Błędne dane.");
                        if (LocalDB.IsEmpty(columns))
                            throw new Exception("");

                        // With no class selected nothing is inserted, and the refresh that follows
                        // drops the new row from the grid.
                        if (selectedKlasa != null)
                        {
                            // Any klasa_id typed in the grid is overwritten with the selected
                            // class id, so a new sprawdzian belongs to the class whose list is
                            // shown.
                            columns.Find((x) => x.Name == "klasa_id").Value = LocalDB.BuilRow(selectedKlasa).Find((x) => x.Name == "id").Value;

                            // wstawienie rowka do DB
                            db.AddData("sprawdziany", columns?.ToArray());
                        }

                        //update gridu
                        sprawdzianyRefreshGrid();

                    }
                    catch (Exception ex)
                    {
                        if (!string.IsNullOrWhiteSpace(ex.Message))
                        {
                            MessageBox.Show($"Nie mogę dodać rekordu, {ex.Message}");
                        }
                        //refresh table
                        sprawdzianyRefreshGrid();
                    }
                }), DispatcherPriority.Background);
            }
            else if (e.Row.IsEditing)
            {
                // Row was updated
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    try
                    {
                        //przygotowa dane do wstawianie nowego rowka 
                        DataRowView drw = e.Row.Item as DataRowView;
                        db.UpdateData("sprawdziany", LocalDB.BuilRow(drw)?.ToArray());

                        sprawdzianyRefreshGrid();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Nie mogę edytować rekordu, {ex.Message}");
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Space deletes the selected sprawdzian after a Yes, as in the klasy grid. The grid
        /// reloads after success or error, and Handled is set whether or not the user confirms.
        /// </summary>
        private void dataGridSprawdziany_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space && !(e.OriginalSource is TextBox))
            {
                List<ColumnDefinition> columns = LocalDB.BuilRow(selectedSprawdzian);
                if (columns != null && MessageBox.Show($"Czy chcesz usunąć zaznaczony sprawdzian '{columns.Find((x) => x.Name == "nazwa").Value}'?", "UWAGA", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        db.DeleteData("sprawdziany", LocalDB.BuilRow(selectedSprawdzian).ToArray());
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Nie mogę usunąć rekordu, {ex.Message}");
                    }
                    sprawdzianyRefreshGrid();
                }
                e.Handled = true;
            }

        }

        /// <summary>
        /// A saved selection enables certificate generation and filters the certificate grid; a new
        /// or missing row disables the button.
        /// </summary>
        private void dataGridSprawdziany_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedSprawdzian = dataGridSprawdziany.SelectedItem as DataRowView;
            // A new row has no id until it is saved, so it counts as no selection.
            if (selectedSprawdzian?.IsNew == true)
                selectedSprawdzian = null;
            if (selectedSprawdzian == null)
            {
                ButtonGenerateCertificates.IsEnabled = false;
            }
            else
            {
                ButtonGenerateCertificates.IsEnabled = true;
            }
            certyfikatyRefreshGrid();
        }

        /// <summary>
        /// Follows the same deferred pattern for uczniowie; a new student is given the id of the
        /// selected class as klasa_id before the insert.
        /// </summary>
        private void dataGridUczniowie_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {
            if (e.Row.IsNewItem)
            {
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    try
                    {
                        //przygotowa dane do wstawianie nowego rowka 
                        DataRowView drw = e.Row.Item as DataRowView;
                        List<ColumnDefinition> columns = LocalDB.RemovePrimaryKey(LocalDB.BuilRow(drw));

                        if (columns == null)
                            throw new Exception("Błędne dane");
                        if (LocalDB.IsEmpty(columns))
                            throw new Exception("");

                        if (columns != null) { 
                            columns.Find((x) => x.Name == "klasa_id").Value = LocalDB.BuilRow(selectedKlasa).Find((x) => x.Name == "id").Value;
                        }
                        // wstawienie rowka do DB
                        db.AddData("uczniowie", columns?.ToArray());

                        //update gridu
                        uczniowieRefreshGrid();

                    }
                    catch (Exception ex)
                    {
                        if (!string.IsNullOrWhiteSpace(ex.Message))
                        {
                            MessageBox.Show($"Nie mogę dodać rekordu, {ex.Message}");
                        }
                        //refresh table
                        uczniowieRefreshGrid();
                    }
                }), DispatcherPriority.Background);
            }
            else if (e.Row.IsEditing)
            {
                // Row was updated!!
                Application.Current.Dispatcher.InvokeAsync(new Action(() =>
                {
                    try
                    {
                        //przygotowa dane do wstawianie nowego rowka 
                        DataRowView drw = e.Row.Item as DataRowView;
                        db.UpdateData("uczniowie", LocalDB.BuilRow(drw)?.ToArray());

                        uczniowieRefreshGrid();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Nie mogę edytować rekordu, {ex.Message}");
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// This only records the row: selectedUczen is used by Space-delete, while certificate
        /// generation reads dataGridUczniowie.SelectedItems directly.
        /// </summary>
        private void dataGridUczniowie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedUczen = dataGridUczniowie.SelectedItem as DataRowView;
        }

        /// <summary>
        /// Space deletes the selected student after a Yes, and the prompt names the student by
        /// imie_nazwisko; the grid reloads either way.
        /// </summary>
        private void dataGridUczniowie_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space && !(e.OriginalSource is TextBox))
            {
                List<ColumnDefinition> columns = LocalDB.BuilRow(selectedUczen);
                if (columns != null && MessageBox.Show($"Czy chcesz usunąć ucznia '{columns.Find((x) => x.Name == "imie_nazwisko").Value}'?", "UWAGA", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        db.DeleteData("uczniowie", LocalDB.BuilRow(selectedUczen)?.ToArray());
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Nie mogę usunąć rekordu, {ex.Message}");
                    }
                    uczniowieRefreshGrid();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets one generation click cover every listed student.
        /// </summary>
        private void ButtonSelectAllStudents_Click(object sender, RoutedEventArgs e)
        {
            dataGridUczniowie.SelectAll();
        }

        private void ButtonSelectAllCertificates_Click(object sender, RoutedEventArgs e)
        {
            dataGridCertyfikaty.SelectAll();
        }

        /// <summary>
        /// Lays the selected certificates out in a FixedDocument, six rows of two per page, sized
        /// to the print dialog's printable area. The result is shown in a preview window; the
        /// dialog itself is not opened here.
        /// </summary>
        private void ButtonPrintSelectedCertificates_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDlg = new PrintDialog();
            System.Windows.Documents.FixedDocument doc = new System.Windows.Documents.FixedDocument();

            doc.DocumentPaginator.PageSize = new Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight);

            int numberOfRows = 6;
            int numberOfColumns = 2;
            System.Windows.Documents.FixedPage page_fp = null;
            System.Windows.Documents.PageContent page_pc = null;
            System.Windows.Controls.StackPanel stack1 = null, stackRow = null;
            int numberOfCertificatesInColumn = 0, numberOfCertificatesInRow = 0;
            foreach (DataRowView certyfikat in dataGridCertyfikaty.SelectedItems.OfType<DataRowView>())
            {
                // Once a row holds numberOfColumns items, it is added to the page stack and the
                // row counter moves down. Trace: the 13th certificate finds a row count of 2 and
                // closes row 6. The column count of 6 then closes the page, and with both counters
                // at 0 a new page starts.
                if (numberOfCertificatesInRow > numberOfColumns - 1)
                {
                    numberOfCertificatesInRow = 0;
                    numberOfCertificatesInColumn++;
                    stack1.Children.Add(stackRow);
                }
                if (numberOfCertificatesInColumn > numberOfRows - 1)
                {
                    ((System.Windows.Markup.IAddChild)page_pc).AddChild(page_fp);
                    doc.Pages.Add(page_pc);
                    numberOfCertificatesInColumn = 0;
                }

                if (numberOfCertificatesInColumn == 0 && numberOfCertificatesInRow == 0)
                {
                    page_fp = new System.Windows.Documents.FixedPage();
                    page_pc = new System.Windows.Documents.PageContent();
                    page_fp.Width = doc.DocumentPaginator.PageSize.Width;
                    page_fp.Height = doc.DocumentPaginator.PageSize.Height;
                    // The left and top margins centre a 700 by 1110 block on the page; on a page
                    // narrower than 700, left becomes negative.
                    double left = (page_fp.Width - 700) / 2;
                    double top = (page_fp.Height - 1110) / 2;
                    stack1 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Margin = new Thickness(left, top, 0, 0), };
                    page_fp.Children.Add(stack1);
                }
                if (numberOfCertificatesInRow == 0)
                {
                    stackRow = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
                }
                // Only the encrypted text is passed on; CetificateControl decrypts it to get the
                // printed fields.
                string encrypted = LocalDB.BuilRow(certyfikat)?.Find((x) => x.Name == "certyfikat").Value;
                stackRow.Children.Add(new CetificateControl(encrypted));
                numberOfCertificatesInRow++;
            }
            // The last row and page are never closed inside the loop, because that only happens
            // when a further item arrives. With nothing selected there is no page, and the preview
            // is empty.
            if (stack1 != null)
            {
                stack1.Children.Add(stackRow);
                ((System.Windows.Markup.IAddChild)page_pc).AddChild(page_fp);
                doc.Pages.Add(page_pc);
            }

            // Show a window containing the preview
            System.Windows.Controls.DocumentViewer docViewer = new System.Windows.Controls.DocumentViewer();
            docViewer.Document = doc;
            Window window = new Window();
            window.Content = docViewer;
            window.Title = "C1FlexGrid: Print Preview";
            window.Show();
        }

        /// <summary>
        /// Deletes each selected certificate by its id alone after one confirmation, then reloads
        /// the grid once.
        /// </summary>
        private void ButtonDeleteSelectedCertificates_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Czy usunąć zaznaczone certyfikaty?", "UWAGA", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                foreach (DataRowView certyfikat in dataGridCertyfikaty.SelectedItems.OfType<DataRowView>())
                {
                    // Delete certyfikat id=(certyfikat.id)
                    string certyfikatId = LocalDB.BuilRow(certyfikat)?.Find((x) => x.Name == "id").Value;
                    ColumnDefinition[] columns = new ColumnDefinition[] { new ColumnDefinition { Name = "id", Value = certyfikatId, Type = ColumnDefinition.ColumnType.INT } };
                    db.DeleteData("certyfikaty", columns);
                }
                certyfikatyRefreshGrid();
            }
        }

        /// <summary>
        /// Asks with the pin and id, then deletes by id only. The grid refreshes only after a
        /// confirmed delete.
        /// </summary>
        private void dataGridCertyfikaty_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space && !(e.OriginalSource is TextBox))
            {
                List<ColumnDefinition> columns = LocalDB.BuilRow(selectedCertyfikat);
                string certyfikatId = columns?.Find((x) => x.Name == "id").Value;
                if (columns != null && MessageBox.Show($"Czy chcesz usunąć zaznaczony certyfikat '{columns.Find((x) => x.Name == "pin").Value}', id: {certyfikatId} ?", "UWAGA", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    db.DeleteData("certyfikaty", new[] { new ColumnDefinition { Name = "id", Value = certyfikatId } });
                    certyfikatyRefreshGrid();
                }
                e.Handled = true;
            }
        }

        private void dataGridCertyfikaty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedCertyfikat = dataGridCertyfikaty.SelectedItem as DataRowView;
        }

        /// <summary>
        /// Prints sequential serial numbers, 16 rows of 4 per page, starting at startNumber for the
        /// number of pages in iloscStron. It uses the same row and page closing logic as the
        /// certificate print.
        /// </summary>
        private void ButtonPrintSN_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDlg = new PrintDialog();
            System.Windows.Documents.FixedDocument doc = new System.Windows.Documents.FixedDocument();

            doc.DocumentPaginator.PageSize = new Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight);

            // It is per page
            int numberOfRows = 16;
            int numberOfColumns = 4;

            int startNumberVal = 0, pagesVal = 0;
            try
            {
                // If either field is not an integer, the click ends silently with no preview.
                startNumberVal = int.Parse(startNumber.Text);
                pagesVal = int.Parse(iloscStron.Text);
            }
            catch (Exception) {
                return;
            }

            System.Windows.Documents.FixedPage page_fp = null;
            System.Windows.Documents.PageContent page_pc = null;            
            StackPanel stack1 = null;
            StackPanel stackRow = null;
            int numberOfSNInColumn = 0, numberOfSNInRow = 0;

            // A start of 100 with 2 pages runs idx from 100 to 227, 64 numbers per page; zero or
            // negative pages skip the loop.
            for (int idx = startNumberVal; idx < (startNumberVal + pagesVal*numberOfRows*numberOfColumns); idx++)
            {                
                if (numberOfSNInRow > numberOfColumns - 1)
                {
                    numberOfSNInRow = 0;
                    numberOfSNInColumn++;
                    stack1.Children.Add(stackRow);
                }
                if (numberOfSNInColumn > numberOfRows - 1)
                {
                    ((System.Windows.Markup.IAddChild)page_pc).AddChild(page_fp);
                    doc.Pages.Add(page_pc);
                    numberOfSNInColumn = 0;
                }

                if (numberOfSNInColumn == 0 && numberOfSNInRow == 0)
                {
                    page_fp = new System.Windows.Documents.FixedPage();
                    page_pc = new System.Windows.Documents.PageContent();
                    page_fp.Width = doc.DocumentPaginator.PageSize.Width;
                    page_fp.Height = doc.DocumentPaginator.PageSize.Height;
                    // Centres a block of numberOfColumns times 180 by numberOfRows times 65, which
                    // is 720 by 1040 for 4 by 16.
                    double left = (page_fp.Width - numberOfColumns * 180) / 2;
                    double top = (page_fp.Height - numberOfRows * 65 ) / 2;
                    stack1 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Margin = new Thickness(left, top, 0, 0), };
                    page_fp.Children.Add(stack1);
                }
                if (numberOfSNInRow == 0)
                {
                    stackRow = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
                }
                SerialNumberControl sn = new SerialNumberControl();
                // D8 pads to eight digits, so 42 prints as 00000042; values longer than eight
                // digits print in full.
                sn.serialNumber.Content = idx.ToString("D8");
                stackRow.Children.Add(sn);
                numberOfSNInRow++;
            }
            // Zero pages give no page, and the preview is empty.
            if (stack1 != null)
            {
                stack1.Children.Add(stackRow);
                ((System.Windows.Markup.IAddChild)page_pc).AddChild(page_fp);
                doc.Pages.Add(page_pc);
            }

            // Show a window containing the preview
            System.Windows.Controls.DocumentViewer docViewer = new System.Windows.Controls.DocumentViewer();
            docViewer.Document = doc;
            Window window = new Window();
            window.Content = docViewer;
            window.Title = "C1FlexGrid: Print Preview";
            window.Show();
        }
    }
}
