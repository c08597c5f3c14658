/*
 * Reads and writes rows of the DOCS table keyed by fISN with Dapper, over the connection held by
 * the injected SQLServerDBService. Reads return stored columns, a trimmed type name, or one named
 * value pulled out of fBODY by the asf_RekvValue database function. Writes either patch one value
 * inside fBODY through asf_UpdateRekvValue or replace the row through the asp_UpdateDoc procedure,
 * whose status code is turned into exceptions. GetNewBody runs the same patch function on a body
 * in memory without writing, and WriteToLog adds an entry through asp_WriteToLog.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Utils;
using Dapper;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class DocRepository
    {
        private readonly SQLServerDBService DBService;
        public DocRepository(SQLServerDBService dBService)
        {
            this.DBService = dBService;
        }

        /// <summary>
        /// Column aliases match the DocInfo property names so Dapper can map them; no matching row
        /// gives null, and more than one row makes QuerySingleOrDefaultAsync throw.
        /// </summary>
        public async Task<DocInfo> GetDocInfo(int isn)
        {
            var sql = @"select fCREATORSUID CreatorSUID
                             , fCREATIONDATE CreationDate
                             , fTS TS
                             , fSTATE State
                             , fNEXTTRANS NextTrans
                        from DOCS 
                        where fISN = @ISN";
            return await DBService.Connection.QuerySingleOrDefaultAsync<DocInfo>(sql, new { ISN = isn });
        }

        public async Task<StringEnumeration<DocType>> GetDocType(int isn)
        {
            var sql = @"select fNAME 
from DOCS 
where fISN = @ISN";
            // A missing row yields null, which becomes an empty string so that Trim and the
            // implicit conversion to StringEnumeration<DocType> still run.
            string docTypeStr = await DBService.Connection.QuerySingleOrDefaultAsync<string>(sql, new { ISN = isn }) ?? string.Empty;
            return docTypeStr.Trim();
        }

        public async Task<string> GetDocBody(int isn)
        {
            var sql = @"select fBODY
                        from DOCS 
                        where fISN = @ISN";
            var body = await DBService.Connection.QuerySingleOrDefaultAsync<string>(sql, new { ISN = isn });
            return (body);
        }

        public async Task<string> GetDocRekvValueAsync(int isn, string rekvName)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select dbo.asf_RekvValue(fBODY, @RekvName)");
            // The nolock hint lets this read return uncommitted data instead of waiting for
            // writers' locks.
            sql.AppendLine("from DOCS with (nolock)");
            sql.AppendLine("where fISN = @ISN");

            // The name is trimmed and upper-cased, so " sum " is sent as "SUM"; a null result
            // becomes "" and any other result loses its trailing spaces.
            var value = await DBService.Connection.QuerySingleOrDefaultAsync<string>(sql.ToString(), new { ISN = isn, RekvName = rekvName.Trim().ToUpper() });
            return value == null ? "" : value.TrimEnd();
        }

        public async Task UpdateDocRekvValue(int isn, string rekvName, string value)
        {
            var sql = @"update DOCS 
set fBODY = dbo.asf_UpdateRekvValue(fBODY, @rekvName, @value) 
where fISN = @ISN";
            // The name and value are passed as given, without the trimming and upper-casing that
            // GetDocRekvValueAsync applies.
            await DBService.Connection.ExecuteAsync(sql, new
            {
                ISN = isn,
                rekvName,
                value
            });
        }

        public async Task<string> GetNewBody(string oldBody, string rekvName, string value)
        {
            var sql = @"select dbo.asf_UpdateRekvValue(@body, @rekvName, @value)";
            var r = await DBService.Connection.QueryAsync<string>(sql, new { body = oldBody, rekvName, value });
            return r.FirstOrDefault();

        }

        public async Task UpdateDoc(int isn, int nextTrans, int state, string body, byte[] oldTS)
        {
            // A null or blank body is replaced by the stored one before the procedure runs, so
            // state and next-transition changes can be made without resending the body.
            if (string.IsNullOrWhiteSpace(body))
                body = await GetDocBody(isn);
            var procedure = "asp_UpdateDoc";
            var param = new DynamicParameters();
            param.Add("@ISN", isn, DbType.Int32);
            param.Add("@NEXTTRANS", nextTrans, DbType.Int32);
            param.Add("@STATE", state, DbType.Int32);
            param.Add("@BODY", body, DbType.String);
            param.Add("@OLDTS", oldTS, DbType.Binary);
            param.Add("@RETST", DbType.Int32, direction: ParameterDirection.Output);
            await DBService.Connection.ExecuteAsync(procedure, param, commandType: CommandType.StoredProcedure);
            // The output status is read only after execution; 1 and 2 become RESTExceptions built
            // from the DocAlreadyDeleted and DocChanged resources, and any other value returns
            // normally.
            int retst = param.Get<int>("@RETST");
            switch (retst)
            {
                case 1:
                    throw new RESTException(EnterpiseResources.DocAlreadyDeleted(DBService.Resources, isn));
                case 2:
                    throw new RESTException(EnterpiseResources.DocChanged(DBService.Resources, isn));
            }
        }
        public async Task WriteToLog(int isn, int suid, int state, string message, string compName, string op = "M", int corSuid = -1, int dcrId = -1)
        {
            var procedure = "asp_WriteToLog";
            var param = new DynamicParameters();
            param.Add("@ISN", isn, DbType.Int32);
            param.Add("@SUID", suid, DbType.Int32);
            param.Add("@OP", op, DbType.String);
            param.Add("@STATE", state, DbType.Int32);
            param.Add("@SUIDCOR", corSuid, DbType.Int32);
            // Messages longer than 64 characters are cut to their first 64, so a 100-character
            // text is stored as characters 0 to 63.
            param.Add("@COM", message.Length > 64 ? message.Substring(0, 64) : message, DbType.String);
            param.Add("@COMPNAME", compName, DbType.String);
            param.Add("@DCRID", dcrId, DbType.Int32);
            await DBService.Connection.ExecuteAsync(procedure, param, commandType: CommandType.StoredProcedure);
        }
    }
}
