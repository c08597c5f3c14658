/*
 * Models a vacation request as a document row in DOCS, whose fBODY holds KEY:value lines, plus a
 * fixed-width summary row in FOLDERS. LoadDoc pulls each key out with asf_RekvValue and then calls
 * InitializeDoc, which sets up the approval service and, for a new document, its approval fields.
 * ConstructDocBody builds the whole body text, UpdateDocBody rewrites selected keys in place, and
 * UpdateFolder stores the summary that ConstructFolderSpec builds. The comment is written in ANSI
 * form through ToArmenianANSI and converted back with ToArmenianUnicode when read.
 */
using QuataVik.Enterpise.Service.Core;
using QuataVik.Enterpise.Service.Model;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Data.SqlClient;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Documents
{
    public class VacationApplication : AsDoc
    {
        public string EmployeeNumber { get; set; }

        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime StartDate { get; set; }

        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime EndDate { get; set; }

        public bool UnpaidLeave { get; set; }
        /// <summary>
        /// System.Text.Json and the row converter below need a parameterless constructor. An
        /// instance built this way gets no database service, user or document type from this class.
        /// </summary>
        public VacationApplication()
        {
        }
        /// <summary>
        /// Creates an empty VacAppl document for the given user in folder VacationApplication,
        /// ready for LoadDoc to fill.
        /// </summary>
        public VacationApplication(SQLServerDBService dbService, Tuple<short,string> userInfo)
            : base(dbService, userInfo, "VacAppl", "VacationApplication")
        {
        }
        /// <summary>
        /// Copies the request from VacationsInfo and marks the document new with state 1, so
        /// InitializeDoc will also set up approval fields. CreationDate takes the local time from
        /// DateTime.Now.
        /// </summary>
        public VacationApplication(SQLServerDBService dbService, Tuple<short, string> userInfo, VacationsInfo vacation)
            : base(dbService, userInfo, "VacAppl", "VacationApplication")
        {
            EmployeeNumber = vacation.EmployeeNumber;
            StartDate = vacation.StartDate;
            EndDate = vacation.EndDate;
            UnpaidLeave = vacation.UnpaidLeave;
            Comment = vacation.Comment;
            State = 1;
            CreationDate = DateTime.Now;
            IsNew = true;
        }

        /// <summary>
        /// The approval service is initialized before InitializeApprFields runs. LoadDoc does not
        /// set IsNew, so this method does not make it true for loaded documents.
        /// </summary>
        public override async Task InitializeDoc()
        {
            approvalService.Initialize("VacAppl", UserId);
            if (IsNew)
            {
                InitializeApprFields();
            }
        }

        /// <summary>
        /// Fills this object from the DOCS row with this isn and type VacAppl, or throws
        /// RESTException when no such row exists. StartDate, EndDate and UnpaidLeave are cast
        /// inside SQL, so stored text that cannot convert to datetime or bit fails the query.
        /// </summary>
        public override async Task LoadDoc(int isn)
        {
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = dbService.Connection;
                cmd.CommandText = @"
                                   select fISN as Isn
                                        , fNAME as DocType
                                        , fSTATE as State
                                        , dbo.asf_RekvValue(fBODY, 'COMMENT') as Comment
                                        , fCREATIONDATE as CreationDate
                                        , dbo.asf_RekvValue(fBODY, 'APPRSTATUS') as ApprStatus
                                        , dbo.asf_RekvValue(fBODY, 'CHECKEDSTATUS') as CheckedStatus
                                        , dbo.asf_RekvValue(fBODY, 'EMPLNUMBER') as EmployeeNumber
                                        , cast(dbo.asf_RekvValue(fBODY, 'STARTDATE') as datetime) as StartDate
                                        , cast(dbo.asf_RekvValue(fBODY, 'ENDDATE') as datetime) as EndDate
                                        , cast(dbo.asf_RekvValue(fBODY, 'UNPAIDLEAVE') as bit) as UnpaidLeave
                                   from DOCS 
                                   where fNAME = 'VacAppl' and fISN = @Isn";
                cmd.Parameters.AddWithValue("@Isn", isn);
                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        Isn = reader.GetInt32(reader.GetOrdinal("Isn"));
                        State = reader.GetInt16(reader.GetOrdinal("State"));
                        // The stored comment is the ANSI form written by ConstructDocBody and
                        // UpdateDocBody, so it is converted back here.
                        Comment = reader.GetString(reader.GetOrdinal("Comment")).ToArmenianUnicode();
                        CreationDate = reader.GetDateTime(reader.GetOrdinal("CreationDate"));
                        ApprStatus = reader.GetString(reader.GetOrdinal("ApprStatus"));
                        CheckedStatus = reader.GetString(reader.GetOrdinal("CheckedStatus"));
                        EmployeeNumber = reader.GetString(reader.GetOrdinal("EmployeeNumber"));
                        StartDate = reader.GetDateTime(reader.GetOrdinal("StartDate"));
                        EndDate = reader.GetDateTime(reader.GetOrdinal("EndDate"));
                        UnpaidLeave = reader.GetBoolean(reader.GetOrdinal("UnpaidLeave"));
                        DocType = reader.GetString(reader.GetOrdinal("DocType"));
                        // FolderId is not read from the row. It is fixed to the folder name the
                        // constructors pass to the base class.
                        FolderId = "VacationApplication";
                    }
                    else
                    {
                        throw new RESTException("Doc not found");
                    }

                    // The reader is closed before InitializeDoc runs. Without MARS, a connection
                    // allows only one open reader, so this frees the shared connection for any
                    // command that runs next.
                    await reader.CloseAsync();
                    await InitializeDoc();
                }
            }
        }

        /// <summary>
        /// Builds the full fBODY text: one KEY:value line per field, each value followed by a space
        /// and CRLF. UnpaidLeave becomes 0 or 1, blank approval and checked statuses become 0, and
        /// LEAVEISN is always -1. For example, an unpaid request writes UNPAIDLEAVE:1, then a
        /// space, then CRLF.
        /// </summary>
        public override string ConstructDocBody()
        {
            return
$"\r\nEMPLNUMBER:{EmployeeNumber} \r\nSTARTDATE:{StartDate.FormatYYYYMMDD()} \r\nENDDATE:{EndDate.FormatYYYYMMDD()} \r\n{string.Format("UNPAIDLEAVE:{0} \r\n", Convert.ToInt32(UnpaidLeave))}COMMENT:{Comment.ToArmenianANSI()} \r\nAPPRSTATUS:{(string.IsNullOrWhiteSpace(ApprStatus) ? "0" : ApprStatus)} \r\nCHECKEDSTATUS:{(string.IsNullOrWhiteSpace(CheckedStatus) ? "0" : CheckedStatus)} \r\nLEAVEISN:-1 \r\n";
        }

        /// <summary>
        /// Rewrites six keys in the stored body through nested asf_UpdateRekvValue calls, each
        /// applied to the result of the one inside it. EMPLNUMBER and LEAVEISN are not touched, so
        /// the employee number cannot change this way. Unlike ConstructDocBody, this method passes
        /// blank statuses as they are instead of replacing them with 0.
        /// </summary>
        public override void UpdateDocBody()
        {
            using (var c = new SqlCommand())
            {
                c.Connection = dbService.Connection;
                c.CommandText = @"
                                   update DOCS
                                   set fBODY = dbo.asf_UpdateRekvValue(
                                               dbo.asf_UpdateRekvValue(
                                               dbo.asf_UpdateRekvValue(
                                               dbo.asf_UpdateRekvValue(
                                               dbo.asf_UpdateRekvValue(
                                               dbo.asf_UpdateRekvValue(fBODY, 'STARTDATE', @StartDate), 'ENDDATE', @EndDate)
                                                    , 'UNPAIDLEAVE', @UnpaidLeave)
                                                    , 'COMMENT', @Comment)
                                                    , 'APPRSTATUS', @ApprStatus)
                                                    , 'CHECKEDSTATUS', @CheckedStatus)
                                   where fNAME = 'VacAppl' and fISN = @Isn";
                c.Parameters.AddWithValue("@Isn", Isn);
                c.Parameters.AddWithValue("@StartDate", StartDate.FormatYYYYMMDD());
                c.Parameters.AddWithValue("@EndDate", EndDate.FormatYYYYMMDD());
                c.Parameters.AddWithValue("@UnpaidLeave", Convert.ToInt32(UnpaidLeave));
                c.Parameters.AddWithValue("@Comment", Comment.ToArmenianANSI());
                c.Parameters.AddWithValue("@ApprStatus", ApprStatus);
                c.Parameters.AddWithValue("@CheckedStatus", CheckedStatus);
                // Runs synchronously on the connection that the rest of the document uses.
                c.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the summary as fixed-width text: the employee number padded on the right to 12
        /// characters, then the start and end dates from FormatYYYYMMDD, then 0 or 1 for
        /// UnpaidLeave, then -1 right-aligned in 10 characters, then the trimmed statuses. For
        /// example, employee number A1 becomes A1 followed by ten spaces, and an employee number
        /// longer than 12 characters is not cut. CheckedStatus and ApprStatus must be non-null,
        /// because TrimEnd is called on them.
        /// </summary>
        public override string ConstructFolderSpec()
        {
            return $"{EmployeeNumber.TrimEnd(),-12}{StartDate.FormatYYYYMMDD()}{EndDate.FormatYYYYMMDD()}{Convert.ToInt32(UnpaidLeave)}{-1,10}{CheckedStatus.TrimEnd()}{ApprStatus.TrimEnd()}";
        }

        /// <summary>
        /// Finds the FOLDERS row by fISN alone, so the folder row must carry the document's isn.
        /// Both the summary and the ANSI comment are written in one statement.
        /// </summary>
        public override void UpdateFolder()
        {
            using (var c = new SqlCommand())
            {
                c.Connection = dbService.Connection;
                c.CommandText = @"update FOLDERS
                                     set fSPEC = @Spec
                                      , fCOM = @Comment
                                     where fISN = @Isn";
                c.Parameters.AddWithValue("@Isn", Isn);
                c.Parameters.AddWithValue("@Spec", ConstructFolderSpec());
                c.Parameters.AddWithValue("@Comment", Comment.ToArmenianANSI());
                c.ExecuteNonQuery();
            }
        }

        public override async Task SetApprovalProperties()
        {
            // Passes the start date and comment to the base approval logic together with the fixed
            // values -1 and 0.
            SetApprovalPropertiesInner(StartDate, -1, 0, Comment);
        }

        /// <summary>
        /// Maps a result row to a VacationApplication built with the parameterless constructor. It
        /// expects columns named ApplicationState and DocState, which fill ApprStatus and State.
        /// DocState must arrive as a smallint for GetInt16.
        /// </summary>
        private class VacApplRowConverter : RowConverter<VacationApplication>
        {
            private int IsnOrdinal;
            private int EmployeeNumberOrdinal;
            private int StartDateOrdinal;
            private int EndDateOrdinal;
            private int UnpaidLeaveOrdinal;
            private int CommentOrdinal;
            private int ApplicationStateOrdinal;
            private int CreationDateOrdinal;
            private int DocStateOrdinal;

            /// <summary>
            /// GetRow reads through the reader and the ordinals cached here, so Bind must run
            /// first.
            /// </summary>
            public override void Bind(SqlDataReader reader)
            {
                Reader = reader;
                IsnOrdinal = reader.GetOrdinal("Isn");
                EmployeeNumberOrdinal = reader.GetOrdinal("EmployeeNumber");
                StartDateOrdinal = reader.GetOrdinal("StartDate");
                EndDateOrdinal = reader.GetOrdinal("EndDate");
                UnpaidLeaveOrdinal = reader.GetOrdinal("UnpaidLeave");

                CommentOrdinal = reader.GetOrdinal("Comment");
                ApplicationStateOrdinal = reader.GetOrdinal("ApplicationState");
                CreationDateOrdinal = reader.GetOrdinal("CreationDate");
                DocStateOrdinal = reader.GetOrdinal("DocState");
            }

            public override VacationApplication GetRow()
            {
                var vacAppl = new VacationApplication()
                {
                    Isn = Reader.GetInt32(IsnOrdinal),
                    EmployeeNumber = Reader.GetString(EmployeeNumberOrdinal).ToArmenianUnicode(),
                    StartDate = Reader.GetDateTime(StartDateOrdinal),
                    EndDate = Reader.GetDateTime(EndDateOrdinal),
                    UnpaidLeave = Reader.GetBoolean(UnpaidLeaveOrdinal),

                    Comment = Reader.GetString(CommentOrdinal).ToArmenianUnicode(),
                    ApprStatus = Reader.GetString(ApplicationStateOrdinal),
                    CreationDate = Reader.GetDateTime(CreationDateOrdinal),
                    State = Reader.GetInt16(DocStateOrdinal)
                };

                return vacAppl;
            }
        }
    }
}
