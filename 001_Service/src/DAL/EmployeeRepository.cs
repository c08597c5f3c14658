/*
 * Loads employee data from the wages database by table number, returning a base record, an
 * extended record or one of two document ISNs. Each method builds a SqlCommand on the connection
 * held by the injected WagesDBService, with the number passed as a 12-character varchar parameter.
 * The base and extended reads hand a nested RowConverter to ExecuteRowAsync: the converter's Bind
 * stores the reader and caches column ordinals, and GetRow builds the entity from the current row,
 * so Bind has to run before GetRow. The two ISN lookups use ExecuteScalarAsync and convert the
 * first column of the first row.
 */
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service.DAL
{
    public class EmployeeRepository
    {

        /// <summary>
        /// Only the connection is taken from this service; disposing each SqlCommand at the end of
        /// a call does not close or dispose this shared connection.
        /// </summary>
        private readonly WagesDBService wagesDBService;

        public EmployeeRepository(WagesDBService wagesDBService)
        {
            this.wagesDBService = wagesDBService;
        }

        /// <summary>
        /// Maps one EMPLBASE row, joined to its photo, to an EmplBase.
        /// </summary>
        private class EmplBaseRowConverter : RowConverter<EmplBase>
        {
            private int EmplDocISNOrdinal;
            private int CadresDocISNOrdinal;
            private int TableNumberOrdinal;
            private int LastNameOrdinal;
            private int FirstNameOrdinal;
            private int PatronymicOrdinal;
            private int ELastNameOrdinal;
            private int EFirstNameOrdinal;
            private int EPatronymicOrdinal;
            private int GenDepartmentOrdinal;
            private int PositionOrdinal;
            private int RecruitDateOrdinal;
            private int DismissDateOrdinal;
            private int ProfessionOrdinal;
            private int BankAccountOrdinal;
            private int PhotoOrdinal;

            /// <summary>
            /// Resolves every column name once for GetRow; GetOrdinal throws if the query no longer
            /// selects a listed name, so renaming a column in GetEmplBaseAsync needs the same
            /// change here. fSPECIALITY fills Profession, fPERSONALACCOUNT fills BankAccount and
            /// fVALUE holds the photo.
            /// </summary>
            public override void Bind(SqlDataReader reader)
            {
                this.Reader = reader;
                EmplDocISNOrdinal = reader.GetOrdinal("fEMPLDOCISN");
                CadresDocISNOrdinal = reader.GetOrdinal("fCDRDOCISN");
                TableNumberOrdinal = reader.GetOrdinal("fTABLENUMBER");
                LastNameOrdinal = reader.GetOrdinal("fLASTNAME");
                FirstNameOrdinal = reader.GetOrdinal("fFIRSTNAME");
                PatronymicOrdinal = reader.GetOrdinal("fPATRONYMIC");
                ELastNameOrdinal = reader.GetOrdinal("fELASTNAME");
                EFirstNameOrdinal = reader.GetOrdinal("fEFIRSTNAME");
                EPatronymicOrdinal = reader.GetOrdinal("fEPATRONYMIC");
                GenDepartmentOrdinal = reader.GetOrdinal("fGENDEPARTMENT");
                PositionOrdinal = reader.GetOrdinal("fPOSITION");
                RecruitDateOrdinal = reader.GetOrdinal("fRECRUITDATE");
                DismissDateOrdinal = reader.GetOrdinal("fDISMISSDATE");
                ProfessionOrdinal = reader.GetOrdinal("fSPECIALITY");
                BankAccountOrdinal = reader.GetOrdinal("fPERSONALACCOUNT");
                PhotoOrdinal = reader.GetOrdinal("fVALUE");
            }

            public override EmplBase GetRow()
            {
                // The photo stays null when the left join finds no 'FOTO' image or its value is
                // NULL.
                byte[] photo = null;
                if (!Reader.IsDBNull(PhotoOrdinal))
                {
                    // GetBytes with a null buffer returns the full field length, which sizes the
                    // array, and the second call copies the bytes from offset 0; for a 2048-byte
                    // image the first call returns 2048 and the second fills all 2048 slots.
                    photo = new byte[Reader.GetBytes(PhotoOrdinal, 0, null, 0, int.MaxValue)];
                    Reader.GetBytes(PhotoOrdinal, 0, photo, 0, int.MaxValue);
                }

                // GetString, GetInt32 and GetDateTime throw on a NULL value, so only DismissDate
                // and Photo may be NULL in the database. The table number, department, position,
                // profession and the three local-language names go through ToArmenianUnicode, the
                // first four after Trim, while the E-prefixed names are copied unchanged.
                return new EmplBase
                {
                    EmployeeDocIsn = Reader.GetInt32(EmplDocISNOrdinal),
                    CadresDocISn = Reader.GetInt32(CadresDocISNOrdinal),
                    EmplyeeNumber = Reader.GetString(TableNumberOrdinal).Trim().ToArmenianUnicode(),
                    LastName = Reader.GetString(LastNameOrdinal).ToArmenianUnicode(),
                    FirstName = Reader.GetString(FirstNameOrdinal).ToArmenianUnicode(),
                    Patronymic = Reader.GetString(PatronymicOrdinal).ToArmenianUnicode(),
                    ELastName = Reader.GetString(ELastNameOrdinal),
                    EFirstName = Reader.GetString(EFirstNameOrdinal),
                    EPatronymic = Reader.GetString(EPatronymicOrdinal),
                    GenDepartment = Reader.GetString(GenDepartmentOrdinal).Trim().ToArmenianUnicode(),
                    Position = Reader.GetString(PositionOrdinal).Trim().ToArmenianUnicode(),
                    RecruitmentDate = Reader.GetDateTime(RecruitDateOrdinal),
                    DismissDate = Reader.IsDBNull(DismissDateOrdinal) ? (System.DateTime?)null : Reader.GetDateTime(DismissDateOrdinal),
                    Profession = Reader.GetString(ProfessionOrdinal).Trim().ToArmenianUnicode(),
                    BankAccount = Reader.GetString(BankAccountOrdinal).Trim(),
                    Photo = photo
                };
            }
        }

        /// <summary>
        /// Maps one EMPLEXT row to an EmplExt.
        /// </summary>
        private class EmplExtRowConverter : RowConverter<EmplExt>
        {
            private int EmplDocISNOrdinal;
            private int CadresDocISNOrdinal;
            private int TableNumberOrdinal;
            private int SocialCardNumberOrdinal;
            private int SeriesNumberOrdinal;
            private int GivenDateOrdinal;
            private int ExpirationDateOrdinal;
            private int PhoneNumberOrdinal;
            private int EmailOrdinal;
            private int RegistrationAddressOrdinal;
            private int ResidenceAddressOrdinal;

            /// <summary>
            /// Ordinals are found by name, so the column order in GetEmplExtAsync's SELECT can
            /// change freely, but every listed name must stay selected or GetOrdinal throws.
            /// fIDDOCNUM fills SeriesNumber, and fGIVENSDATE and fGIVENEDATE fill GivenDate and
            /// ExpirationDate.
            /// </summary>
            public override void Bind(SqlDataReader reader)
            {
                this.Reader = reader;
                EmplDocISNOrdinal = reader.GetOrdinal("fEMPLDOCISN");
                CadresDocISNOrdinal = reader.GetOrdinal("fCDRDOCISN");
                TableNumberOrdinal = reader.GetOrdinal("fTABLENUMBER");
                SocialCardNumberOrdinal = reader.GetOrdinal("fSOCCARDNUM");
                SeriesNumberOrdinal = reader.GetOrdinal("fIDDOCNUM");
                GivenDateOrdinal = reader.GetOrdinal("fGIVENSDATE");
                ExpirationDateOrdinal = reader.GetOrdinal("fGIVENEDATE");
                PhoneNumberOrdinal = reader.GetOrdinal("fPHONENUM1");
                EmailOrdinal = reader.GetOrdinal("fEMAIL");
                RegistrationAddressOrdinal = reader.GetOrdinal("fREGADDRESS2");
                ResidenceAddressOrdinal = reader.GetOrdinal("fABIDADDRESS2");
            }

            public override EmplExt GetRow()
            {
                // Only the two dates are checked for NULL, so a NULL in any text or ISN column
                // throws. Text fields are trimmed, and only the table number and the two addresses
                // are converted with ToArmenianUnicode.
                return new EmplExt
                {
                    EmployeeDocIsn = Reader.GetInt32(EmplDocISNOrdinal),
                    CadresDocISn = Reader.GetInt32(CadresDocISNOrdinal),
                    EmplyeeNumber = Reader.GetString(TableNumberOrdinal).Trim().ToArmenianUnicode(),
                    SocialCardNumber = Reader.GetString(SocialCardNumberOrdinal).Trim(),
                    SeriesNumber = Reader.GetString(SeriesNumberOrdinal).Trim(),
                    GivenDate = Reader.IsDBNull(GivenDateOrdinal) ? (System.DateTime?)null : Reader.GetDateTime(GivenDateOrdinal),
                    ExpirationDate = Reader.IsDBNull(ExpirationDateOrdinal) ? (System.DateTime?)null : Reader.GetDateTime(ExpirationDateOrdinal),
                    PhoneNumber = Reader.GetString(PhoneNumberOrdinal).Trim(),
                    Email = Reader.GetString(EmailOrdinal).Trim(),
                    RegistrationAddress = Reader.GetString(RegistrationAddressOrdinal).Trim().ToArmenianUnicode(),
                    ResidenceAddress = Reader.GetString(ResidenceAddressOrdinal).Trim().ToArmenianUnicode()

                };
            }
        }

        /// <summary>
        /// The query keeps only rows with fWRKPLC = 'WG'. Because DOCSIM is left-joined, an
        /// employee without a photo row still returns one row, with fVALUE NULL.
        /// </summary>
        public async Task<EmplBase> GetEmplBaseAsync(string employeeNumber)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = @" select e.fEMPLDOCISN 
                                          , e.fCDRDOCISN 
                                          , e.fTABLENUMBER 
                                          , e.fLASTNAME 
                                          , e.fFIRSTNAME  
                                          , e.fPATRONYMIC 
                                          , e.fELASTNAME 
                                          , e.fEFIRSTNAME 
                                          , e.fEPATRONYMIC 
                                          , e.fGENDEPARTMENT 
                                          , e.fPOSITION 
                                          , e.fRECRUITDATE 
                                          , e.fDISMISSDATE 
                                          , e.fSPECIALITY 
                                          , e.fPERSONALACCOUNT 
                                          , ds.fVALUE
                                     from EMPLBASE e
                                         left join DOCSIM ds on ds.fISN = e.fEMPLDOCISN and ds.fIMAGE = 'FOTO'
                                     where fWRKPLC = 'WG' 
                                       and fTABLENUMBER = @EmployeeNumber ";
                // The parameter is a 12-character varchar, and ADO.NET truncates a longer input to
                // that size before sending it.
                cmd.Parameters.Add("@EmployeeNumber", SqlDbType.VarChar, 12).Value = employeeNumber;
                return await cmd.ExecuteRowAsync(new EmplBaseRowConverter());
            }
        }

        /// <summary>
        /// Unlike the EMPLBASE queries, no fWRKPLC filter is applied, and the id-document type join
        /// turns a missing type name into an empty string.
        /// </summary>
        public async Task<EmplExt> GetEmplExtAsync(string employeeNumber)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = @" select fEMPLDOCISN 
                                          , fCDRDOCISN 
                                          , fTABLENUMBER 
                                          , fSOCCARDNUM 
                                          , fIDDOCNUM 
                                          , isnull(IdDocType.fNAME, '') as IdDocTypeArm 
                                          , isnull(IdDocType.fENAME, '') as IdDocTypeEng 
                                          , fGIVENBY 
                                          , fGIVENSDATE 
                                          , fGIVENEDATE 
                                          , fPHONENUM1 
                                          , fEMAIL 
                                          , fREGADDRESS2 
                                          , fABIDADDRESS2 
                                     from EMPLEXT 
                                         left join TREES IdDocType on IdDocType.fTREEID = 'IdDocTp' and IdDocType.fCODE = fIDDOCTYPE 
                                     where fTABLENUMBER = @EmployeeNumber ";
                cmd.Parameters.Add("@EmployeeNumber", SqlDbType.VarChar, 12).Value = employeeNumber;
                return await cmd.ExecuteRowAsync(new EmplExtRowConverter());
            }
        }

        /// <summary>
        /// Returns fEMPLDOCISN for the number. ExecuteScalarAsync gives null when no row matches,
        /// and Convert.ToInt32(null) yields 0, so a missing employee returns 0; a NULL column value
        /// throws instead.
        /// </summary>
        public async Task<int> GetEmployeeDocIsnAsync(string employeeNumber)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = " select fEMPLDOCISN " +
                                  " from EMPLBASE " +
                                  " where fWRKPLC = 'WG' " +
                                  "   and fTABLENUMBER = @EmployeeNumber ";
                cmd.Parameters.Add("@EmployeeNumber", SqlDbType.VarChar, 12).Value = employeeNumber;
                var docIsn = await cmd.ExecuteScalarAsync();
                return System.Convert.ToInt32(docIsn);
            }
        }

        /// <summary>
        /// Works like GetEmployeeDocIsnAsync but reads fCDRDOCISN, and it also returns 0 when no
        /// row matches.
        /// </summary>
        public async Task<int> GetEmployeeCadresDocIsnAsync(string employeeNumber)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = wagesDBService.Connection;
                cmd.CommandText = " select fCDRDOCISN " +
                                  " from EMPLBASE " +
                                  " where fWRKPLC = 'WG' " +
                                  "   and fTABLENUMBER = @EmployeeNumber ";
                cmd.Parameters.Add("@EmployeeNumber", SqlDbType.VarChar, 12).Value = employeeNumber;
                var docIsn = await cmd.ExecuteScalarAsync();
                return System.Convert.ToInt32(docIsn);
            }
        }
    }
}
