/*
 * Reads a contract's attributes out of a DOCS document row and writes them as a flat row into the
 * CONTRACTS table, using the connection held by the injected DBService. Loading runs a single
 * query that pulls each attribute from the row's fBODY through dbo.asf_RekvValue and maps the
 * columns onto a Contract, returning null when no row matches. Storing is a replace: StoreContract
 * first deletes the CONTRACTS rows for the contract's ISN and then inserts one new row, so the two
 * private steps must run in that order. Each command is created on the shared DBService connection
 * and disposed when its method finishes.
 */
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Utils;
using Dapper;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.DAL
{
    public class ContractRepository
    {
        /// <summary>
        /// Supplies the connection every command here runs on; it is set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly DBService DBService;
        public ContractRepository(DBService dBService)
        {
            this.DBService = dBService;
        }
        public async Task<Contract> LoadContract(int isn)
        {
            Contract contract = await LoadContractAsync("", "", isn);
            return contract;

        }

        /// <summary>
        /// Delegates to LoadContractAsync with the given type and code and -1 as the ISN.
        /// </summary>
        public async Task<Contract> LoadContract(string contracttype, string code)
        {
            Contract contract = await LoadContractAsync(contracttype, code, -1);
            return contract;
        }
        /// <summary>
        /// A null contract is ignored. Otherwise the old CONTRACTS rows for contract.ISN are
        /// removed before the insert, so the new row does not sit beside an earlier one; suid is
        /// stored as fSUID.
        /// </summary>
        public async Task StoreContract(Contract contract, int suid)
        {
            if (contract != null)
            {
                await DeleteContract(contract.ISN);
                await StoreInCONTRACTS(contract, suid);
            }
        }
        /// <summary>
        /// Runs one query against DOCS filtered on fISN = isn and maps the matching row into a new
        /// Contract, returning null when nothing matches.
        /// </summary>
        private async Task<Contract> LoadContractAsync(string contracttype = "",
                                                       string code         = "",
                                                       int isn             = -1)
        {
            using (var cmd = DBService.Connection.CreateCommand())
            {
                // Each attribute is read by name from fBODY through dbo.asf_RekvValue; amounts are
                // cast to money, counters to int and flags to bit so the typed reader calls below
                // match, while the three optional dates are wrapped in isnull(..., '') so a
                // missing value comes back as an empty string instead of NULL.
                cmd.CommandText = @"
                    select cast(d.fISN as int) [Object]
                         , d.fTS [TS]
                         , cast(d.fNEXTTRANS as int) [NextTrans]
                    	 , dbo.asf_RekvValue(fBODY, 'CODE') [Code]
                         , dbo.asf_RekvValue(fBODY, 'STATE') [State]
                    	 , dbo.asf_RekvValue(fBODY, 'NAME') [Name]
                    	 , dbo.asf_RekvValue(fBODY, 'INTCODE') [IntCode]
                    	 , dbo.asf_RekvValue(fBODY, 'ENAME') [EName]
                    	 , dbo.asf_RekvValue(fBODY, 'PARTNER') [Partner]
                    	 , dbo.asf_RekvValue(fBODY, 'VATTYPE') [VATType]
                    	 , cast(dbo.asf_RekvValue(fBODY, 'STARTDATE') as DateTime) [StartDate]
                    	 , isnull(dbo.asf_RekvValue(fBODY, 'ENDDATE'), '') [EndDate]
                    	 , dbo.asf_RekvValue(fBODY, 'TYPECNTR') [ContrType]
                    	 , dbo.asf_RekvValue(fBODY, 'GROUP') [Group]
                    	 , dbo.asf_RekvValue(fBODY, 'CUR') [Cur]
                    	 , dbo.asf_RekvValue(fBODY, 'PROJECT') [Project]
                    	 , dbo.asf_RekvValue(fBODY, 'OTHERGROUP') [OtherGroup]
                    	 , cast(dbo.asf_RekvValue(fBODY, 'AGREESUM') as money) [AgreeSum]
                    	 , cast(dbo.asf_RekvValue(fBODY, 'DEBTLIMIT') as money) [DebtLimit]
                    	 , cast(dbo.asf_RekvValue(fBODY, 'PERIODLIM') as int) [PeriodLim]
                    	 , dbo.asf_RekvValue(fBODY, 'RESP') [Resp]
                    	 , dbo.asf_RekvValue(fBODY, 'SIGNEDDEP') [SignedDep]
                    	 , dbo.asf_RekvValue(fBODY, 'LOCATION') [Location]
                    	 , cast(dbo.asf_RekvValue(fBODY, 'REMINDER') as int) [Reminder]
                    	 , cast(dbo.asf_RekvValue(fBODY, 'CLOSED') as bit) [Closed]
                    	 , dbo.asf_RekvValue(fBODY, 'FILIAL') [Filial]
                    	 , dbo.asf_RekvValue(fBODY, 'DIVISION') [Division]
                    	 , isnull(dbo.asf_RekvValue(fBODY, 'VALDATE'), '') [ValDate]
                    	 , isnull(dbo.asf_RekvValue(fBODY, 'DATECLOSED'), '') [DateClosed]
                    	 , dbo.asf_RekvValue(fBODY, 'PSETTLACC') [PSettlAcc]
                    	 , dbo.asf_RekvValue(fBODY, 'OURSETTLACC') [OurSettlAcc]
                    	 , cast(dbo.asf_RekvValue(fBODY, 'EXPACCRL') as bit) [ExpAccrl]
                    from DOCS d
                    where d.fISN = @ISN";
                // AddWithValue infers the parameter type from isn, so it is sent as an int.
                cmd.Parameters.AddWithValue("@ISN", isn);

                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    // Only the first row is read; any further row with the same fISN is not looked
                    // at.
                    if (reader.Read())
                    {
                        Contract contr = new Contract();
                        // Columns are looked up by their alias names, so the aliases in the query
                        // and the strings here must stay in step; the typed getters throw if a
                        // column's type does not match, and the unguarded ones also throw on a
                        // NULL value.
                        contr.ISN      = reader.GetInt32(reader.GetOrdinal("Object"));
                        contr.State    = reader.GetString(reader.GetOrdinal("State"));
                        contr.TS       = reader.GetFieldValue<byte[]>(reader.GetOrdinal("TS"));
                        contr.NextTrans= reader.GetInt32(reader.GetOrdinal("NextTrans"));
                        contr.Code     = reader.GetString(reader.GetOrdinal("Code"));
                        contr.Name     = reader.GetString(reader.GetOrdinal("Name"));
                        contr.IntCode  = reader.GetString(reader.GetOrdinal("IntCode"));
                        contr.EName    = reader.GetString(reader.GetOrdinal("EName"));
                        contr.Partner  = reader.GetString(reader.GetOrdinal("Partner"));
                        contr.VATType  = reader.GetString(reader.GetOrdinal("VATType"));
                        contr.StartDate= reader.GetDateTime(reader.GetOrdinal("StartDate"));
                        // EndDate is optional: if the value cannot be read as a DateTime,
                        // including the empty string produced by isnull, the exception is
                        // swallowed and EndDate stays null.
                        try
                        {
                            contr.EndDate = reader.GetDateTime(reader.GetOrdinal("EndDate"));
                        }
                        catch { contr.EndDate  = null; }
                        contr.ContrType= reader.GetString(reader.GetOrdinal("ContrType"));
                        contr.Group    = reader.GetString(reader.GetOrdinal("Group"));
                        contr.Cur      = reader.GetString(reader.GetOrdinal("Cur"));
                        contr.Project  = reader.GetString(reader.GetOrdinal("Project"));
                        contr.OtherGroup=reader.GetString(reader.GetOrdinal("OtherGroup"));
                        // Several properties differ from their column aliases: AgreeSum goes to
                        // Sum, PeriodLim to PmtDayLimit, Reminder to ReminderDay, Filial to Branch
                        // and Division to Depart.
                        contr.Sum      = reader.GetDecimal(reader.GetOrdinal("AgreeSum"));
                        contr.DebtLimit= reader.GetDecimal(reader.GetOrdinal("DebtLimit"));
                        contr.PmtDayLimit= reader.GetInt32(reader.GetOrdinal("PeriodLim"));
                        contr.Resp     = reader.GetString(reader.GetOrdinal("Resp"));
                        contr.SignDep  = reader.GetString(reader.GetOrdinal("SignedDep"));
                        contr.Location = reader.GetString(reader.GetOrdinal("Location"));
                        contr.ReminderDay = reader.GetInt32(reader.GetOrdinal("Reminder"));
                        contr.Closed      = reader.GetBoolean(reader.GetOrdinal("Closed"));
                        contr.Branch      = reader.GetString(reader.GetOrdinal("Filial"));
                        contr.Depart      = reader.GetString(reader.GetOrdinal("Division"));
                        // ValDate and DateClosed follow the same pattern as EndDate: an unreadable
                        // or empty value leaves the property null.
                        try
                        {
                            contr.ValDate = reader.GetDateTime(reader.GetOrdinal("ValDate"));
                           
                        }
                        catch { contr.ValDate    = null; }
                        try
                        {
                            contr.ClosedDate = reader.GetDateTime(reader.GetOrdinal("DateClosed"));                           
                        }
                        catch { contr.ClosedDate = null; }
                        contr.PartnerSettlAcc = reader.GetString(reader.GetOrdinal("PSettlAcc"));
                        contr.OurSettlAcc     = reader.GetString(reader.GetOrdinal("OurSettlAcc"));
                        contr.ExpAccrl        = reader.GetBoolean(reader.GetOrdinal("ExpAccrl"));

                        return contr;
                    }
                    else
                        return null;
                }
            }
        }



        /// <summary>
        /// Removes every CONTRACTS row whose fOBJECT equals isn; when no row matches nothing is
        /// deleted and no error is raised, so the same path serves a first-time store.
        /// </summary>
        private async Task DeleteContract(int isn)
        {
            using (var cmd = this.DBService.Connection.CreateCommand())
            {
                cmd.CommandText = @"delete
                                     from CONTRACTS
                                     where fOBJECT = @Isn";
                cmd.Parameters.AddWithValue("@Isn", isn);
                await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Writes one CONTRACTS row from the contract's fields plus the acting user id suid; it
        /// does not look for an existing row, which is why StoreContract calls DeleteContract
        /// first.
        /// </summary>
        private async Task StoreInCONTRACTS(Contract contract, int suid)
        {
            // A missing end date is replaced by the fixed date 2079-01-01 before writing, and this
            // assignment changes the caller's Contract object, so after storing, its EndDate is no
            // longer null.
            if (contract.EndDate == null)
                contract.EndDate = new DateTime(2079, 1, 1);

            using (var cmd = this.DBService.Connection.CreateCommand())
            {
                // Column names and parameter names differ in places (IntCode to fALTCODE, State to
                // fCURRENTSTATUS, Sum to fCONTRSUM, suid to fSUID); the values list must keep the
                // same order as the column list.
                cmd.CommandText = @"insert into CONTRACTS (fOBJECT, fCODE, fNAME, fALTCODE, fENAME, fPARTNER 
                                                          , fVATTYPE, fSTARTDATE, fENDDATE, fCONTRTYPE
                                                          , fGROUP, fCUR, fPROJECT, fOTHERGROUP, fCONTRSUM
                                                          , fDEBTLIMIT, fPMTDAYLIMIT, fCURRENTSTATUS, fRESP, fSIGNDEP, fLOCATION, fREMINDERDAY
                                                          , fCLOSED, fSUID, fBRANCH, fDEPART, fVALIDATIONDATE, fDATECLOSED, fPARTNERSETTLACC, fOURSETTLACC, fEXPSACCRUE)
                                     values (@Object, @Code, @Name, @IntCode, @EName, @Partner
                                           , @VatType, @StartDate, @EndDate, @ContrType
                                           , @Group, @Cur, @Project, @OtherGroup, @ContrSum
                                           , @DebitLimit, @PeriodLimit, @Status, @Resp, @SignedDep, @Location, @Reminder
                                           , @Closed, @UserId, @Filial, @Division, @ValidDate, @CloseDate, @PartSettlAcc, @OurSettlAcc, @ExpensesAccrue
                                            )";
                cmd.Parameters.AddWithValue("@Object", contract.ISN);
                cmd.Parameters.AddWithValue("@Code", contract.Code);
                cmd.Parameters.AddWithValue("@Name", contract.Name);
                cmd.Parameters.AddWithValue("@IntCode", contract.IntCode);
                cmd.Parameters.AddWithValue("@EName", contract.EName);
                cmd.Parameters.AddWithValue("@Partner", contract.Partner);
                cmd.Parameters.AddWithValue("@VatType", contract.VATType);
                // Dates are sent as strings produced by FormatYYYYMMDD rather than as DateTime
                // values, leaving the conversion to the server.
                cmd.Parameters.AddWithValue("@StartDate", contract.StartDate.FormatYYYYMMDD());

                cmd.Parameters.AddWithValue("@EndDate", contract.EndDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@ContrType", contract.ContrType);
                cmd.Parameters.AddWithValue("@Group", contract.Group);
                cmd.Parameters.AddWithValue("@Cur", contract.Cur);
                cmd.Parameters.AddWithValue("@Project", contract.Project);
                cmd.Parameters.AddWithValue("@OtherGroup", contract.OtherGroup);
                cmd.Parameters.AddWithValue("@ContrSum", contract.Sum);
                cmd.Parameters.AddWithValue("@DebitLimit", contract.DebtLimit);
                cmd.Parameters.AddWithValue("@PeriodLimit", contract.PmtDayLimit);
                cmd.Parameters.AddWithValue("@Status", contract.State);
                cmd.Parameters.AddWithValue("@Resp", contract.Resp);
                cmd.Parameters.AddWithValue("@SignedDep", contract.SignDep);
                cmd.Parameters.AddWithValue("@Location", contract.Location);
                cmd.Parameters.AddWithValue("@Reminder", contract.ReminderDay);
                cmd.Parameters.AddWithValue("@Closed", contract.Closed);
                cmd.Parameters.AddWithValue("@UserId", suid);
                cmd.Parameters.AddWithValue("@Filial", contract.Branch);
                cmd.Parameters.AddWithValue("@Division", contract.Depart);
                // ValDate and ClosedDate are nullable; a null is sent as DBNull.Value because a
                // parameter whose value is plain null would be treated as not supplied, and the
                // (object) cast lets both branches of the conditional share a type.
                cmd.Parameters.AddWithValue("@ValidDate", contract.ValDate == null ? (object)DBNull.Value : contract.ValDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@CloseDate", contract.ClosedDate == null ? (object)DBNull.Value : contract.ClosedDate.FormatYYYYMMDD());
                cmd.Parameters.AddWithValue("@PartSettlAcc", contract.PartnerSettlAcc);
                cmd.Parameters.AddWithValue("@OurSettlAcc", contract.OurSettlAcc);
                cmd.Parameters.AddWithValue("@ExpensesAccrue", contract.ExpAccrl);

                await cmd.ExecuteNonQueryAsync();
            }
        }




    }


    
}
