using System.Data.SqlClient;

namespace QuataVik.Enterpise.Service
{
    /// <summary>
    /// Преобразует строку SqlDataReader в объект.
    /// </summary>
    public interface IRowConverter<T>
    {
        void Bind(SqlDataReader reader);

        T GetRow();
    }
}
