/*
 * Reads and updates FOLDERS entries for a folder ID and key through the connection held by the
 * injected SQLServerDBService. FolderElPropAsync picks a stored procedure from the service's
 * runtime type and the folder ID, then maps its output parameters to a FolderElement or returns
 * null when no ISN comes back. GetISN sends three folder IDs through FolderElPropAsync and runs
 * asp_GetISN for all others, with -1 meaning not found. UpdateFoldersSpecAsync rewrites fSPEC
 * through Dapper, and a nested converter maps reader rows to FolderElement. None of the methods
 * opens or closes the connection.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Utils;
using Dapper;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class FolderRepository
    {
        /// <summary>
        /// Every method uses this service's Connection as it stands, and FolderElPropAsync also
        /// checks the service's runtime type to choose its procedure.
        /// </summary>
        private readonly SQLServerDBService _Service;

        public FolderRepository(SQLServerDBService service)
        {
            _Service = service;
        }

        public async Task<FolderElement> FolderElPropAsync(string folderID, string key)
        {
            // The procedure is replaced only when the service is a DBService and the trimmed
            // folder ID matches a case. For example, ' Employee ' trims to 'Employee' and selects
            // aspe_FEmpByKeyOrISN, 'WgPosit' selects aspe_FPosByKey, and any other ID keeps
            // asp_FProp.
            var procedure = "asp_FProp";
            if (_Service is DBService)
            {
                switch (folderID.Trim())
                {
                    case "Employee":
                    case "MatResp":
                        procedure = "aspe_FEmpByKeyOrISN";
                        break;
                    case "WgPosit":
                        procedure = "aspe_FPosByKey";
                        break;
                }
            }

            using (var cmd = new SqlCommand())
            {
                cmd.Connection = _Service.Connection;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = procedure;

                // @FOLDERID and @KEY are InputOutput, so the procedure can write values back into
                // them. The element built below reads FolderID and Key from these parameters
                // rather than from the method arguments. Both inputs are trimmed before they are
                // sent, so folderID and key must not be null.
                var folderParam = cmd.Parameters.Add("@FOLDERID", SqlDbType.VarChar, 20);
                folderParam.Direction = ParameterDirection.InputOutput;
                folderParam.Value = folderID.Trim();

                var keyParam = cmd.Parameters.Add("@KEY", SqlDbType.VarChar, 64);
                keyParam.Direction = ParameterDirection.InputOutput;
                keyParam.Value = key.Trim();

                // These output-only parameters carry the found element's fields, and their
                // declared sizes limit how much text each one can return.
                cmd.Parameters.Add("@ISN", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@NAME", SqlDbType.Char, 8).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@COM", SqlDbType.VarChar, 150).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@SPEC", SqlDbType.VarChar, 500).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@STATUS", SqlDbType.TinyInt).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ECOM", SqlDbType.VarChar, 150).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@BRANCH", SqlDbType.Char, 3).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@DEPART", SqlDbType.Char, 3).Direction = ParameterDirection.Output;

                await cmd.ExecuteNonQueryAsync();

                // A NULL @ISN is the not-found signal, so the method returns null. GetISN turns
                // that null into -1.
                if (cmd.Parameters["@ISN"].Value == DBNull.Value)
                    return null;

                // Convert.ToString turns a DBNull output into an empty string, and it renders the
                // TinyInt status as its digits, for example 3 becomes "3". Com is the only field
                // passed through ToArmenianUnicode, and DocType is filled from @NAME.
                return new FolderElement
                {
                    FolderID = Convert.ToString(cmd.Parameters["@FOLDERID"].Value),
                    Status = Convert.ToString(cmd.Parameters["@STATUS"].Value),
                    Key = Convert.ToString(cmd.Parameters["@KEY"].Value),
                    Com = Convert.ToString(cmd.Parameters["@COM"].Value).ToArmenianUnicode(),
                    ECom = Convert.ToString(cmd.Parameters["@ECOM"].Value),
                    Spec = Convert.ToString(cmd.Parameters["@SPEC"].Value),
                    DocType = Convert.ToString(cmd.Parameters["@NAME"].Value),
                    DocISN = Convert.ToInt32(cmd.Parameters["@ISN"].Value),
                    Branch = Convert.ToString(cmd.Parameters["@BRANCH"].Value),
                    Department = Convert.ToString(cmd.Parameters["@DEPART"].Value)
                };
            }
        }

        /// <summary>
        /// The update matches fFOLDERID and fKEY exactly, without trimming. If no row matches,
        /// nothing changes and no error is raised because the affected-row count is discarded.
        /// </summary>
        public async Task UpdateFoldersSpecAsync(string folderID, string key, string newSpec)
        {
            var sql = @"update FOLDERS 
set fSPEC = @Spec 
where fFOLDERID = @FolderId and fKEY = @Key";
            await _Service.Connection.ExecuteAsync(sql, new { Spec = newSpec, FolderId = folderID, Key = key });
        }

        /// <summary>
        /// The three IDs here are compared without trimming, so a padded ' Employee' skips
        /// FolderElPropAsync and goes to asp_GetISN. Both paths report not found as -1.
        /// </summary>
        public async Task<int> GetISN(string folderID, string key)
        {
            if (folderID == "Employee" || folderID == "MatResp" || folderID == "WgPosit")
            {
                var folderElement = await FolderElPropAsync(folderID, key);
                return folderElement?.DocISN ?? -1;
            }

            using (var cmd = new SqlCommand())
            {
                cmd.Connection = _Service.Connection;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "asp_GetISN";
                cmd.Parameters.AddWithValue("@FOLDERID", folderID).Direction = ParameterDirection.Input;
                cmd.Parameters.AddWithValue("@KEY", key).Direction = ParameterDirection.Input;
                cmd.Parameters.Add("@ISN", SqlDbType.Int).Direction = ParameterDirection.Output;

                await cmd.ExecuteNonQueryAsync();

                // The direct cast to int runs only after the DBNull check, so a missing ISN gives
                // -1 instead of an invalid cast.
                if (cmd.Parameters["@ISN"].Value != DBNull.Value)
                    return (int)cmd.Parameters["@ISN"].Value;

                return -1;
            }
        }

        /// <summary>
        /// Bind must run before GetRow, because GetRow reads through the Reader and the ordinals
        /// that Bind stores. GetOrdinal throws if any listed column is absent, so the result set
        /// must include every name bound here.
        /// </summary>
        private class FolderRowConverter : RowConverter<FolderElement>
        {
            private int fFOLDERIDOrdinal;
            private int fNAMEOrdinal;
            private int fKEYOrdinal;
            private int fISNOrdinal;
            private int fSTATUSOrdinal;
            private int fCOMOrdinal;
            private int fSPECOrdinal;
            private int fECOMOrdinal;
            private int fDCDATEOrdinal;
            private int fDCBRANCHOrdinal;
            private int fDCDEPARTOrdinal;

            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                fFOLDERIDOrdinal = reader.GetOrdinal("fFOLDERID");
                fNAMEOrdinal = reader.GetOrdinal("fNAME");
                fKEYOrdinal = reader.GetOrdinal("fKEY");
                fISNOrdinal = reader.GetOrdinal("fISN");
                fSTATUSOrdinal = reader.GetOrdinal("fSTATUS");
                fCOMOrdinal = reader.GetOrdinal("fCOM");
                fSPECOrdinal = reader.GetOrdinal("fSPEC");
                fECOMOrdinal = reader.GetOrdinal("fECOM");
                fDCDATEOrdinal = reader.GetOrdinal("fDCDATE");
                fDCBRANCHOrdinal = reader.GetOrdinal("fDCBRANCH");
                fDCDEPARTOrdinal = reader.GetOrdinal("fDCDEPART");
            }

            /// <summary>
            /// Builds an element from the reader's current row. The typed getters throw on a NULL
            /// column, so every mapped column must hold a value. As in FolderElPropAsync, Com is
            /// passed through ToArmenianUnicode.
            /// </summary>
            public override FolderElement GetRow()
            {
                return new FolderElement
                {
                    FolderID = Reader.GetString(fFOLDERIDOrdinal),
                    Status = Reader.GetString(fNAMEOrdinal),
                    Key = Reader.GetString(fKEYOrdinal),
                    Com = Reader.GetString(fCOMOrdinal).ToArmenianUnicode(),
                    ECom = Reader.GetString(fECOMOrdinal),
                    Spec = Reader.GetString(fSPECOrdinal),
                    DocType = Reader.GetString(fNAMEOrdinal),
                    DocISN = Reader.GetInt32(fISNOrdinal),
                    Branch = Reader.GetString(fDCBRANCHOrdinal),
                    Department = Reader.GetString(fDCDEPARTOrdinal)
                };
            }
        }
    }
}
