/*
 * Loads fact rows from the HI table, either for one object over a date range or for one base ISN.
 * Each loader builds SQL text on a SqlCommand and adds parameters to it. CreateListCondition
 * appends an optional fOP filter and registers its own parameters on that same command, so it must
 * receive the command that will run. SqlCommandExtensions.ExecuteListAsync maps the rows with
 * HIRowConverter, and an empty result comes back as null rather than as an empty list.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class HIRepository
    {
        private readonly SQLServerDBService _Service;

        public HIRepository(SQLServerDBService service)
        {
            _Service = service;
        }

        /// <summary>
        /// Matches fTYPE and fOBJECT exactly and keeps dates inside the inclusive between range,
        /// newest first. A DateTime is sent as its eight-character yyyyMMdd text, so the time of
        /// day plays no part in the range. op defaults to "", which adds no fOP filter.
        /// </summary>
        public async Task<List<Fact>> LoadFactByObjectAsync(string accounting, int objectISN, DateTime startDate, DateTime endDate, string op = "")
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = _Service.Connection;
                // CreateListCondition runs while this string is being built, so any @Op or @OpItem
                // parameters join cmd before the fixed ones below. That order is harmless because
                // every parameter is bound by name.
                cmd.CommandText = " select fDATE, fTYPE, fOBJECT, fSUM, fCUR, fCURSUM, fOP, fBASE, fDBCR, fADB, fACR, fSPEC, fSUID, fTRANS, fBASEBRANCH, fBASEDEPART "
                                + " from HI "
                                + " where fTYPE = @Accounting "
                                + "   and fOBJECT = @ObjectISN "
                                + "   and fDATE between @StartDate and @EndDate "
                                + "  " + CreateListCondition(cmd, op, "fOP")
                                + " order by fDATE desc ";
                cmd.Parameters.Add("@Accounting", SqlDbType.Char, 2).Value = accounting;
                cmd.Parameters.Add("@ObjectISN", SqlDbType.Int).Value = objectISN;
                cmd.Parameters.Add("@StartDate", SqlDbType.Char, 8).Value = startDate.ToString("yyyyMMdd");
                cmd.Parameters.Add("@EndDate", SqlDbType.Char, 8).Value = endDate.ToString("yyyyMMdd");

                var facts = await SqlCommandExtensions.ExecuteListAsync(cmd, new HIRowConverter(), CommandBehavior.Default);
                // Callers must test for null; an empty list is never returned.
                if (facts.Count == 0)
                    return null;
                return facts;
            }
        }

        /// <summary>
        /// Loads a base's facts with the iHI2 index forced, ordered by fTRANS. An empty or blank
        /// accounting drops the fTYPE filter. Both optional arguments are trimmed, so neither may
        /// be null.
        /// </summary>
        public async Task<List<Fact>> LoadFactByBaseAsync(int baseISN, string accounting = "", string op = "")
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = _Service.Connection;
                cmd.CommandText = " select fDATE, fTYPE, fOBJECT, fSUM, fCUR, fCURSUM, fOP, fBASE, fDBCR, fADB, fACR, fSPEC, fSUID, fTRANS, fBASEBRANCH, fBASEDEPART "
                                + " from HI with (index = iHI2) "
                                + " where fBASE = @BaseISN ";
                if (accounting.Trim() != "")
                {
                    cmd.CommandText += "   and fTYPE = @Accounting ";
                    cmd.Parameters.Add("@Accounting", SqlDbType.Char, 2).Value = accounting;
                }
                // The fOP clause and the ORDER BY are appended last, after the optional fTYPE
                // test, so the WHERE clause stays contiguous.
                cmd.CommandText += "  " + CreateListCondition(cmd, op, "fOP") + " order by fTRANS ";
                cmd.Parameters.Add("@BaseISN", SqlDbType.Int).Value = baseISN;

                var facts = await SqlCommandExtensions.ExecuteListAsync(cmd, new HIRowConverter(), CommandBehavior.Default);
                if (facts.Count == 0)
                    return null;
                return facts;
            }
        }

        private string CreateListCondition(SqlCommand cmd, string list, string field)
        {
            list = list.Trim();
            if (list == "")
                return "";
            if (list.Substring(0, 1) == "+")
                return string.Format(" and {0} in ({1}) ", field, CreateListOp(cmd, list.Substring(1)));
            if (list.Substring(0, 1) == "-")
                return string.Format(" and {0} not in ({1}) ", field, CreateListOp(cmd, list.Substring(1)));
            cmd.Parameters.AddWithValue("@Op", list);
            return string.Format(" and {0} = @Op ", field);
        }

        private string CreateListOp(SqlCommand cmd, string list)
        {
            var result = "";
            var items = list.Split(' ');
            for (int index = 0; index < items.Length; index++)
            {
                if (items[index].Trim() != "")
                {
                    if (result != "")
                        result += ",";
                    var parameterName = "@OpItem" + index;
                    cmd.Parameters.AddWithValue(parameterName, items[index]);
                    result += parameterName;
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same contract as the other row converters: Bind stores the reader and
        /// resolves every ordinal once per result set, then GetRow is called per row.
        /// </summary>
        private class HIRowConverter : RowConverter<Fact>
        {
            private int fDATEOrdinal;
            private int fTYPEOrdinal;
            private int fOBJECTOrdinal;
            private int fSUMOrdinal;
            private int fCUROrdinal;
            private int fCURSUMOrdinal;
            private int fOPOrdinal;
            private int fBASEOrdinal;
            private int fDBCROrdinal;
            private int fADBOrdinal;
            private int fACROrdinal;
            private int fSPECOrdinal;
            private int fSUIDOrdinal;
            private int fTRANSOrdinal;
            private int fBASEBRANCHOrdinal;
            private int fBASEDEPARTOrdinal;

            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                fDATEOrdinal = reader.GetOrdinal("fDATE");
                fTYPEOrdinal = reader.GetOrdinal("fTYPE");
                fOBJECTOrdinal = reader.GetOrdinal("fOBJECT");
                fSUMOrdinal = reader.GetOrdinal("fSUM");
                fCUROrdinal = reader.GetOrdinal("fCUR");
                fCURSUMOrdinal = reader.GetOrdinal("fCURSUM");
                fOPOrdinal = reader.GetOrdinal("fOP");
                fBASEOrdinal = reader.GetOrdinal("fBASE");
                fDBCROrdinal = reader.GetOrdinal("fDBCR");
                fADBOrdinal = reader.GetOrdinal("fADB");
                fACROrdinal = reader.GetOrdinal("fACR");
                fSPECOrdinal = reader.GetOrdinal("fSPEC");
                fSUIDOrdinal = reader.GetOrdinal("fSUID");
                fTRANSOrdinal = reader.GetOrdinal("fTRANS");
                fBASEBRANCHOrdinal = reader.GetOrdinal("fBASEBRANCH");
                fBASEDEPARTOrdinal = reader.GetOrdinal("fBASEDEPART");
            }

            /// <summary>
            /// Typed getters do not convert, so fSUID must be a smallint, fSUM and fCURSUM
            /// decimal-compatible, and fDATE a datetime. A NULL in any mapped column throws.
            /// </summary>
            public override Fact GetRow()
            {
                return new Fact
                {
                    OpDate = Reader.GetDateTime(fDATEOrdinal),
                    Type = Reader.GetString(fTYPEOrdinal),
                    ObjectISN = Reader.GetInt32(fOBJECTOrdinal),
                    Sum = Reader.GetDecimal(fSUMOrdinal),
                    Cur = Reader.GetString(fCUROrdinal),
                    CurSum = Reader.GetDecimal(fCURSUMOrdinal),
                    Op = Reader.GetString(fOPOrdinal),
                    BaseISN = Reader.GetInt32(fBASEOrdinal),
                    DbCr = Reader.GetString(fDBCROrdinal),
                    AccDbIsn = Reader.GetInt32(fADBOrdinal),
                    AccCrIsn = Reader.GetInt32(fACROrdinal),
                    Spec = Reader.GetString(fSPECOrdinal),
                    SUID = Reader.GetInt16(fSUIDOrdinal),
                    Trans = Reader.GetInt32(fTRANSOrdinal),
                    Branch = Reader.GetString(fBASEBRANCHOrdinal),
                    Department = Reader.GetString(fBASEDEPARTOrdinal)
                };
            }
        }
    }
}
