/*
 * Answers approval-workflow permission questions for one document type and user by calling the
 * database function asfe_GetApprovalParam on the shared connection. Initialize stores the document
 * type and user id that the flag properties pass on, so it must run before a flag is read. Each
 * flag except AutoSendToAppr runs a new query on every read, and nothing is cached.
 */
using QuataVik.Enterpise.Service.DAL;
using System.Data.SqlClient;

namespace QuataVik.Enterpise.Service.Core
{
    public class ApprovalService
    {
        private string doctype;
        private short userId;
        private readonly SQLServerDBService dBService;

        public ApprovalRepository Approval { get; }

        public ApprovalService(SQLServerDBService dbService)
        {
            dBService = dbService;
            Approval = new ApprovalRepository(dBService);
        }

        public bool HasCheckPhase {
            get {
                return GetApprovalParam("HasCheckPhase");
            }
        }

        public bool HasApprovalPhase {
            get {
                return GetApprovalParam("HasApprovalPhase");
            }
        }

        public bool CanDelCheckAppr {
            get {
                return GetApprovalParam("CanDelCheckAppr");
            }
        }

        public bool CanEditCheckAppr {
            get {
                return GetApprovalParam("CanEditCheckAppr");
            }
        }

        public bool AutoSendToAppr {
            get {
                return false;
            }
        }

        public bool AppSchemeReq {
            get {
                return GetApprovalParam("AppSchemeReq");
            }
        }

        public bool CanCheck {
            get {
                return GetApprovalParam("CanCheck");
            }
        }

        public bool CanSendOrCancelAppr {
            get {
                return GetApprovalParam("CanSendOrCancelAppr");
            }
        }

        public bool CanConsNotAppr {
            get {
                return GetApprovalParam("CanConsNotAppr");
            }
        }

        /// <summary>
        /// Runs the scalar function with the uppercased parameter name plus the stored document
        /// type and user id; for example, CanCheck sends CANCHECK.
        /// </summary>
        private bool GetApprovalParam(string param)
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = dBService.Connection;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = "select dbo.asfe_GetApprovalParam(@ParId, @DocType, @SUID)";
                cmd.Parameters.AddWithValue("@ParId", param.ToUpper());
                cmd.Parameters.AddWithValue("@DocType", this.doctype);
                cmd.Parameters.AddWithValue("@SUID", this.userId);
                // The function must return a non-null bit, because a NULL result makes this cast
                // throw InvalidCastException.
                return (bool)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Can be called again to retarget the same instance, and later flag reads use the new
        /// values.
        /// </summary>
        public void Initialize(string _doctype, short _userId)
        {
            doctype = _doctype;
            userId = _userId;
        }

    }
}
