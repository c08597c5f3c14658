/*
 * Runs a SqlCommand and turns its result rows into objects through an IRowConverter, either
 * collecting every row or keeping only the first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Utils
{
    public static class SqlCommandExtensions
    {
        public static async Task<List<T>> ExecuteListAsync<T>(this SqlCommand cmd, IRowConverter<T> converter, CommandBehavior behavior= CommandBehavior.Default)
        {
            List<T> result = new List<T>();
            using (SqlDataReader reader = await cmd.ExecuteReaderAsync(behavior))
            {
                // The converter is bound once, before the loop, so it can prepare from the reader
                // even when no row follows. GetRow is then called once per row.
                converter.Bind(reader);
                while (await reader.ReadAsync())
                {
                    result.Add(converter.GetRow());
                }
            }

            return result;
        }

        public static async Task<T> ExecuteRowAsync<T>(this SqlCommand cmd, IRowConverter<T> converter, CommandBehavior behavior = CommandBehavior.Default)
        {
            // With no rows the converter is never bound and the default of T (null for reference
            // types) is returned. Rows after the first are never read.
            T result = default;
            using (SqlDataReader reader = await cmd.ExecuteReaderAsync(behavior))
            {
                if (await reader.ReadAsync())
                {
                    converter.Bind(reader);
                    result = converter.GetRow();
                }
            }

            return result;
        }
        
    }
}
