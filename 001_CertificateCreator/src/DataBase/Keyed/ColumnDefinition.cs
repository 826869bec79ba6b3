using System;

// A second LocalDB and ColumnDefinition, apart from the pair in DataBase/LocalDB.cs that the
// window uses; their own namespace lets both pairs compile.
namespace CertificateCreator.DataBase.Keyed
{
    /// <summary>
    /// One column of a row; Value is kept as text whatever Type is.
    /// </summary>
    public class ColumnDefinition
    {
        public enum ColumnType
        {
            INT,
            STRING
        }

        public ColumnType Type;

        public string Name;

        public string Value;

        public bool isPrimaryKey;

        public ColumnDefinition()
        {
        }
    }
}
