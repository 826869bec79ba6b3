using System;

namespace CertificateCreator.DataBase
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
