/*
 * Looks up currencies stored as FOLDERS entries whose fFOLDERID is 'Currency', either one by its
 * key or all of them. Both queries return fKEY, fCOM and, as fISO, three characters of fSPEC
 * starting at its second position, and hand the command to the ExecuteRowAsync or ExecuteListAsync
 * helper together with a CurrencyRowConverter that turns a row into a Currency.
 */
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class CurrencyRepository
    {
        private readonly DBService DBService;
        public CurrencyRepository(DBService DBService)
        {
            this.DBService = DBService;
        }
        public async Task<Currency> GetAsync(string code)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = DBService.Connection;
                cmd.CommandText = "SELECT fKEY,fCOM,substring(fSPEC,2,3) as fISO from FOLDERS WHERE fFOLDERID  = 'Currency' and fKEY=@CODE";
                // The key is bound as a fixed-length char(3) parameter rather than having its type
                // inferred from the string.
                cmd.Parameters.Add("@CODE", SqlDbType.Char,3).Value = code;
                return await cmd.ExecuteRowAsync<Currency>(new CurrencyRowConverter(), CommandBehavior.Default);
            }
        }
        public async Task <List<Currency>> GetListAsync()
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = DBService.Connection;
                cmd.CommandText = "SELECT fKEY,fCOM,substring(fSPEC,2,3) as fISO from FOLDERS WHERE fFOLDERID  = 'Currency'";
                return await cmd.ExecuteListAsync<Currency>(new CurrencyRowConverter(), CommandBehavior.Default);
            }
        }
        /// <summary>
        /// Bind must run before GetRow: it stores the reader and resolves each column's ordinal
        /// once, so GetRow can read any row by position without repeated name lookups.
        /// </summary>
        private class CurrencyRowConverter : RowConverter<Currency>
        {
            private int fKEYOrdinal;
            private int fCOMOrdinal;
            private int fISOOrdinal;
            public override void Bind(SqlDataReader reader)
            {
                Reader      = reader;
                fKEYOrdinal = reader.GetOrdinal("fKEY");
                fCOMOrdinal = reader.GetOrdinal("fCOM");
                fISOOrdinal = reader.GetOrdinal("fISO");
            }

            public override Currency GetRow()
            {
                // Name goes through ToArmenianUnicode while Code and ISO are returned as stored;
                // GetString throws if any of the three columns is NULL.
                var row = new Currency
                {
                    Code = Reader.GetString(fKEYOrdinal),
                    Name = Reader.GetString(fCOMOrdinal).ToArmenianUnicode(),
                    ISO  = Reader.GetString(fISOOrdinal)
                };
                return row;
            }

        }



    }
}
