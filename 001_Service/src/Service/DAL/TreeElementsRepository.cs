/*
 * Loads one tree element by tree id and code in two steps on the shared connection. It first
 * confirms that SYSDEF holds a tree definition (fSYSTYPE 4) with that name, raising a
 * RESTException with a localized message if not. It then reads the matching TREES row. The private
 * converter turns that row into a TreeElement: its Bind caches column ordinals once so GetRow can
 * read each column by position, which means Bind must run against the reader before GetRow.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Utils;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class TreeElementRepository
    {
        private readonly SQLServerDBService DBService;

        public TreeElementRepository(SQLServerDBService dBService)
        {
            DBService = dBService;
        }

        public async Task<TreeElement> TreeElPropAsync(string treeID, string code)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = DBService.Connection;
                cmd.CommandText = "select fNAME \r\n" +
                "from SYSDEF \r\n" +
                "where fSYSTYPE = 4  and fNAME = @TREEID";
                cmd.Parameters.Add("@TREEID", SqlDbType.VarChar, 20).Value =  treeID;

                object i = await cmd.ExecuteScalarAsync();

                // ExecuteScalarAsync returns null when no SYSDEF row matches, so only a missing
                // tree definition lands here; this query does not check whether the element code
                // exists.
                if (i == null)
                {
                    throw new RESTException(EnterpiseResources.TreeNoExists(DBService.Resources, treeID));
                }
            }

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = DBService.Connection;
                cmd.CommandText = "select fTREEID \r\n" +
                     "     , fCODE \r\n" +
                     "     , fNAME \r\n" +
                     "     , fCODX \r\n" +
                     "     , fLEAF \r\n" +
                     "     , fPARENT \r\n" +
                     "     , fISN \r\n" +
                     "     , fENAME \r\n" +
                     "     , fDOCTYPE \r\n" +
                     "     , fTRBRANCH \r\n" +
                     "     , fTRDEPART \r\n" +
                     "from TREES  \r\n" +
                     "where fCODE = @CODE \r\n" +
                     "  and fTREEID = @TREEID";
                // Unlike the first query, these parameters are added with AddWithValue, so their
                // SQL type is inferred from the .NET strings rather than fixed as varchar(20).
                cmd.Parameters.AddWithValue("@CODE", code);
                cmd.Parameters.AddWithValue("@TREEID", treeID);

                TreeElement obj = await cmd.ExecuteRowAsync(new TreeElementRowConverter());
                return obj;
            }
        }

        private class TreeElementRowConverter : RowConverter<TreeElement>
        {
            private int TreeIDOrdinal;
            private int CodeOrdinal;
            private int NameOrdinal;
            private int PathOrdinal;
            private int LeafOrdinal;
            private int ParentOrdinal;
            private int ISNOrdinal;
            private int ENameOrdinal;
            private int DocTypeOrdinal;
            private int BranchOrdinal;
            private int DepartOrdinal;

            /// <summary>
            /// Resolves all eleven column names once per reader; a column missing from the select
            /// list makes GetOrdinal throw IndexOutOfRangeException here rather than on each row.
            /// </summary>
            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                TreeIDOrdinal = reader.GetOrdinal("fTREEID");
                CodeOrdinal = reader.GetOrdinal("fCODE");
                NameOrdinal = reader.GetOrdinal("fNAME");
                PathOrdinal = reader.GetOrdinal("fCODX");
                LeafOrdinal = reader.GetOrdinal("fLEAF");
                ParentOrdinal = reader.GetOrdinal("fPARENT");
                ISNOrdinal = reader.GetOrdinal("fISN");
                ENameOrdinal = reader.GetOrdinal("fENAME");
                DocTypeOrdinal = reader.GetOrdinal("fDOCTYPE");
                BranchOrdinal = reader.GetOrdinal("fTRBRANCH");
                DepartOrdinal = reader.GetOrdinal("fTRDEPART");
            }

            public override TreeElement GetRow()
            {
                // Only fENAME and fISN tolerate NULL, becoming an empty string and -1; every other
                // column is read with GetString and must be non-null. Leaf is true only for the
                // exact string "1", so "0", " 1" or anything else gives false. fCODX fills Path
                // and fNAME fills Com.
                TreeElement obj = new TreeElement()
                {
                    TreeId = Reader.GetString(TreeIDOrdinal),
                    Key = Reader.GetString(CodeOrdinal),
                    Com = Reader.GetString(NameOrdinal),
                    ECom = !Reader.IsDBNull(ENameOrdinal) ? Reader.GetString(ENameOrdinal) : string.Empty,
                    Path = Reader.GetString(PathOrdinal),
                    Leaf = Reader.GetString(LeafOrdinal) == "1" ? true : false,
                    Parent = Reader.GetString(ParentOrdinal),
                    ISN = !Reader.IsDBNull(ISNOrdinal) ? Reader.GetInt32(ISNOrdinal) : -1,
                    DocType = Reader.GetString(DocTypeOrdinal),
                    Branch = Reader.GetString(BranchOrdinal),
                    Depart = Reader.GetString(DepartOrdinal),
                };
                return obj;
            }

        }
    }
}
