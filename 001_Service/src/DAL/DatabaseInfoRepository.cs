/*
 * Builds a DbInfo describing the connected database: Server and Database are copied from
 * DBService, then two single-value reads from PARAMS fill Name from the COMPANYNAME entry and
 * Version from the CHANGEVER entry. One SqlCommand serves both reads by swapping its CommandText
 * between calls.
 */
using QuataVik.Enterpise.Service.Utils;
using System.Data.SqlClient;
using System.Threading.Tasks;
using  ServModel=QuataVik.Enterpise.Service.Model;
using Dapper;

namespace QuataVik.Enterpise.Service.DAL
{
    public class DatabaseInfoRepository
    {
        private readonly DBService DBService;
        public DatabaseInfoRepository(DBService DBService)
        {
            this.DBService = DBService;
        }
       
       
        public async Task<ServModel.DbInfo> GetInfoAsync()
        {
            ServModel.DbInfo result = new ServModel.DbInfo { 
                                                         Server   = DBService.Server, 
                                                         Database = DBService.Database 
                                                       };
            using (var cmd = new SqlCommand())
            {
                cmd.Connection    = DBService.Connection;
                cmd.CommandText   = @"SELECT fVALUE FROM PARAMS WHERE fPARID ='COMPANYNAME'";
                // Only the company name goes through ToArmenianUnicode; the version text is kept
                // as returned.
                result.Name       = (await cmd.ExecuteScalarAsync()).ToString().ToArmenianUnicode();
                cmd.CommandText   = @"SELECT fVALUE FROM PARAMS WHERE fPARID ='CHANGEVER'";
                result.Version    = (await cmd.ExecuteScalarAsync()).ToString();
            }

            return result;
        }
    }
}
