/*
 * Builds a DbInfo for the wages database. Server and database names come from static
 * WagesDBService members, while the company name and version index come from PARAMS, read through
 * one command whose text is swapped between the two scalar queries.
 */
using QuataVik.Enterpise.Service.Model;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class WagesDatabaseInfoRepository
    {
        private readonly WagesDBService DBService;

        public WagesDatabaseInfoRepository(WagesDBService dbService)
        {
            DBService = dbService;
        }

        public async Task<DbInfo> GetInfoAsync()
        {
            DbInfo result = new DbInfo()
            {
                Server= WagesDBService.Server,
                Database= WagesDBService.Database
            };

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = DBService.Connection;
                // Получаем имя компании
                cmd.CommandText = "SELECT fVALUE FROM PARAMS WHERE fPARID ='COMPANYNAME'";
                // If the PARAMS row is absent, the scalar is null and ToString throws.
                result.Name = (await cmd.ExecuteScalarAsync()).ToString();
                // Получаем индекс подверсии
                cmd.CommandText = "SELECT fVALUE FROM PARAMS WHERE fPARID ='CHANGEVER'";
                result.Version = (await cmd.ExecuteScalarAsync()).ToString();
            }
            return result;
        }
    }
}
