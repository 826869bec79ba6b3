/*
 * Exercises LocalDB against a fresh SQLite file for each test; the constructor opens it and
 * Dispose closes and deletes it. Rows are inserted the way a grid edit would be, with AddNew,
 * EndEdit, BuilRow and RemovePrimaryKey before AddData. They are read back through GetData with a
 * filter string. One test covers the classes and students tables; the other stores one encrypted
 * certificate per student for a test and reads them through certyfikaty_view.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CertificateCreator.DataBase;
using CertificateFactory;
using Xunit;

namespace CertificateCreator.Tests
{
    public class LocalDBTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid-named temp file gives every test
        /// its own empty database.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        readonly LocalDB db = new LocalDB();

        public LocalDBTests()
        {
            db.Open(path);
        }

        public void Dispose()
        {
            db.Connection.Dispose();
            // Clearing the pools releases any pooled handle on the file; otherwise File.Delete may
            // fail while the file is still open.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(path);
        }

        // A new grid row, filled and added as the RowEditEnding handlers do.
        long AddRow(string table, params (string name, object value)[] cells)
        {
            DataRowView row = db.GetData(table).DefaultView.AddNew();
            foreach (var (name, value) in cells)
                row[name] = value;
            // EndEdit commits the pending row so that its cell values are there when BuilRow reads
            // them.
            row.EndEdit();
            // The key column is removed before insert, and the tests use AddData's return value as
            // the new row's id.
            return db.AddData(table, LocalDB.RemovePrimaryKey(LocalDB.BuilRow(row)).ToArray());
        }

        static string Cell(DataRowView row, string name)
        {
            // Cells are compared as strings, so ids are checked against ToString. If no column has
            // the name, Find yields null and Value throws.
            return LocalDB.BuilRow(row).Find((x) => x.Name == name).Value;
        }

        [Fact]
        public void ClassesStudentsAddEditDeleteAndFilter()
        {
            // An untouched new row, once its key is removed, must count as empty.
            Assert.True(LocalDB.IsEmpty(LocalDB.RemovePrimaryKey(LocalDB.BuilRow(db.GetData("klasy").DefaultView.AddNew()))));

            long klasa1 = AddRow("klasy", ("nazwa", "1A"));
            long klasa2 = AddRow("klasy", ("nazwa", "2B"));
            DataRowView row = db.GetData("klasy", "  ").DefaultView.Cast<DataRowView>().Single((x) => Cell(x, "id") == klasa1.ToString());
            row["nazwa"] = "1C";
            Assert.True(db.UpdateData("klasy", LocalDB.BuilRow(row).ToArray()));
            // Filtering by id and then by the new name shows UpdateData wrote "1C" to the row with
            // that key.
            Assert.Equal("1C", Cell(db.GetData("klasy", $"  id={klasa1}").DefaultView[0], "nazwa"));
            Assert.Equal(klasa1.ToString(), Cell(db.GetData("klasy", "nazwa='1C'").DefaultView[0], "id"));

            AddRow("uczniowie", ("imie_nazwisko", "Anna"), ("klasa_id", klasa1));
            AddRow("uczniowie", ("imie_nazwisko", "Piotr"), ("klasa_id", klasa2));
            AddRow("uczniowie", ("imie_nazwisko", "Ewa"), ("klasa_id", klasa2));
            // Sequence equality checks order too: only the second class's students, in insertion
            // order.
            Assert.Equal(new[] { "Piotr", "Ewa" }, db.GetData("uczniowie", $"  klasa_id={klasa2}").DefaultView.Cast<DataRowView>().Select((x) => Cell(x, "imie_nazwisko")));
            // A filter of only spaces returns every row, here all three students.
            Assert.Equal(3, db.GetData("uczniowie", "  ").Rows.Count);

            Assert.True(db.DeleteData("klasy", LocalDB.BuilRow(db.GetData("klasy", $"  id={klasa2}").DefaultView[0]).ToArray()));
            Assert.Equal(new[] { klasa1.ToString() }, db.GetData("klasy").DefaultView.Cast<DataRowView>().Select((x) => Cell(x, "id")));
        }

        [Fact]
        public void CertificatesGeneratedForStudentsDecryptAndDeleteById()
        {
            // klasa_id is set to 1 directly; this test adds no klasy rows.
            long sprawdzian = AddRow("sprawdziany", ("nazwa", "Ułamki"), ("data", "2026-12-01"), ("klasa_id", 1));
            AddRow("uczniowie", ("imie_nazwisko", "Anna"), ("klasa_id", 1));
            AddRow("uczniowie", ("imie_nazwisko", "Piotr"), ("klasa_id", 1));
            DataRowView selectedSprawdzian = db.GetData("sprawdziany").DefaultView[0];

            foreach (DataRowView uczen in db.GetData("uczniowie").DefaultView)
            {
                ItemForCerificate item = new ItemForCerificate(Cell(uczen, "imie_nazwisko"), Cell(selectedSprawdzian, "nazwa"), Cell(selectedSprawdzian, "data"));
                Certificate cert = new Certificate(ItemForCerificate.ConvertToBase64(item));
                // Each row keeps the plain name, test and pin alongside the encrypted certificate
                // text.
                db.AddData("certyfikaty", new[] {
                    new ColumnDefinition(){ Name="data", Value=Cell(selectedSprawdzian, "data") },
                    new ColumnDefinition(){ Name="description1", Value=Cell(uczen, "imie_nazwisko") },
                    new ColumnDefinition(){ Name="description2", Value=Cell(selectedSprawdzian, "nazwa") },
                    new ColumnDefinition(){ Name="sprawdzian_id", Value=Cell(selectedSprawdzian, "id") },
                    new ColumnDefinition(){ Name="uczen_id", Value=Cell(uczen, "id") },
                    new ColumnDefinition(){ Name="pin", Value=item.Pin.ToString() },
                    new ColumnDefinition(){ Name="certyfikat", Value=cert.Encrypted },
                });
            }

            List<DataRowView> certyfikaty = db.GetData("certyfikaty_view", $"  sprawdzian_id={sprawdzian}").DefaultView.Cast<DataRowView>().ToList();
            Assert.Equal(2, certyfikaty.Count);
            foreach (DataRowView certyfikat in certyfikaty)
            {
                // Decrypting the stored text must give back the same name and pin as the row's
                // plain columns.
                ItemForCerificate item = ItemForCerificate.Deserialize(Certificate.Decrypt(Cell(certyfikat, "certyfikat")));
                Assert.Equal(Cell(certyfikat, "description1"), item.Description1);
                Assert.Equal(Cell(certyfikat, "pin"), item.Pin.ToString());
            }
            Assert.Equal(new[] { "Anna", "Piotr" }, certyfikaty.Select((x) => Cell(x, "description1")));

            string certyfikatId = Cell(certyfikaty[0], "id");
            // A single INT id column is enough for DeleteData to remove one certificate, leaving
            // only the other student's.
            Assert.True(db.DeleteData("certyfikaty", new[] { new ColumnDefinition { Name = "id", Value = certyfikatId, Type = ColumnDefinition.ColumnType.INT } }));
            Assert.Equal(new[] { "Piotr" }, db.GetData("certyfikaty_view", $"  sprawdzian_id={sprawdzian}").DefaultView.Cast<DataRowView>().Select((x) => Cell(x, "description1")));
        }
    }
}
