/*
 * Holds a process-wide Environment setting and creates new internal numbers by proposing random
 * values to the asp_GetNewISN stored procedure until it accepts one.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service
{
    public static class SettingsHelper
    {
        public static Model.Environment Environment { get; set; }
        private static readonly Random randomNumberProvider = new Random();

        public static async Task<int> GenerateISN(SqlConnection connection)
        {
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "asp_GetNewISN";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ISN", SqlDbType.Int);
            cmd.Parameters.Add("@STATUS", SqlDbType.SmallInt).Direction = ParameterDirection.Output;
            int isn;
            do
            {
                // Random is not thread-safe and this instance is shared, so every draw is
                // serialized. Next(10, int.MaxValue) yields 10 through int.MaxValue - 1.
                lock (randomNumberProvider)
                {
                    isn = randomNumberProvider.Next(10, int.MaxValue);
                }
                cmd.Parameters["@ISN"].Value = isn;
                await cmd.ExecuteNonQueryAsync();
            }
            while ((short)cmd.Parameters["@STATUS"].Value == 1);
            return isn;
        }

    }
}
