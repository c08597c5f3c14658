/*
 * Subclasses implement Bind, which takes a SqlDataReader, and GetRow, which produces a T; Reader
 * is a protected slot for the reader.
 */
using System.Data.SqlClient;

namespace QuataVik.Enterpise.Service
{
    public abstract class RowConverter<T> : IRowConverter<T>
    {
        protected SqlDataReader Reader { get; set; }

        public abstract T GetRow();

        public abstract void Bind(SqlDataReader reader);
    }

}
