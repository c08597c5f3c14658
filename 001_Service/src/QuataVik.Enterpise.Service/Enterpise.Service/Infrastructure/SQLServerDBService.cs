/*
 * Base for database services that opens one SQL Server connection per instance on first use and
 * shares it, with the localizer, configuration and HTTP context, among repositories and managers.
 * Those repositories and managers are created on first access and cached. Transactions are plain
 * T-SQL BEGIN/COMMIT/ROLLBACK statements on that connection, tracked by a local counter, so each
 * BeginTrans has to be matched by a commit or a rollback. Disposing rolls back any open
 * transaction and then closes the connection.
 */
using QuataVik.Enterpise.Service.Core;
using QuataVik.Enterpise.Service.Core.Base;
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Managers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service
{
    /// <summary>
    /// Abstract base class for service objects.
    /// </summary>
    public abstract class SQLServerDBService : IDisposable
    {
        private readonly IHttpContextAccessor HttpContextAccessor;
        /// <summary>
        /// Created by the Connection getter on first read and reused for the rest of the object's
        /// life.
        /// </summary>
        private SqlConnection _Connection;
        /// <summary>
        /// Number of BEGIN TRAN statements issued through this object: each commit lowers it by
        /// one, and any rollback resets it to zero.
        /// </summary>
        private int _TransCount;
        /// <summary>
        /// Each of these fields is filled by its property on first read and then reused; each
        /// object gets this service, so all of them share its connection and transaction.
        /// </summary>
        private ParamRepository _ParamRepository;
        private HIRepository _HIRepository;
        private FolderRepository _FolderRepository;
        private TreeElementRepository _treeElementRepository;
        private UtilRepository _UtilRepository;
        private DocRepository _DocRepository;


        private ApprovalManager _ApprovalManager;
        private ParamManager _ParamManager;

        private ApprovalService _ApprovalService;
        private SCMRepository _SCMRepository;
        private ContractRepository _ContractRepository;
        private ContractManager _ContractManager;
        private MaterialRepository _MaterialRepository;
        private Doc _Doc;

        /// <summary>
        /// Starts empty; a derived class sets it before Connection is first read, because the
        /// connection is opened with the value it holds at that moment.
        /// </summary>
        protected string ConnectionString { get; set; }

        public IStringLocalizer<Resources> Resources
        {
            get;
            private set;
        }

        public IConfiguration Configuration { get; private set; }


        /// <summary>
        ///  generate connection string
        /// </summary>
        /// <param name="SQLServer">hostname</param>
        /// <param name="DbName"> Database name</param>
        /// <param name="Login">login name</param>
        /// <param name="Password">login pass</param>
        /// <param name="Pooling"></param>
        /// <returns></returns>
        public static string CreateConnectionString(string SQLServer, string DbName, string Login, string Password, bool Pooling = true)
        {
            // Enlist = false keeps the connection out of any ambient System.Transactions
            // transaction, so only the explicit T-SQL transactions below apply. ConnectTimeout is
            // in seconds.
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                ApplicationName = "QuataVik.Enterpise.Service",
                DataSource = SQLServer,
                InitialCatalog = DbName,
                UserID = Login,
                Password = Password,
                Pooling = Pooling,
                Enlist = false,
                ConnectTimeout = 30
            };
            return connectionStringBuilder.ConnectionString;
        }


        /// <summary>
        /// Request culture
        /// </summary>
        public Language RequestCulture()
        {
            // Needs a current HttpContext with IRequestCultureFeature registered by
            // request-localization middleware; if either is missing, this dereference throws.
            var cultureFeature = HttpContextAccessor.HttpContext.Features.Get<IRequestCultureFeature>();

            // Names are matched exactly, so for example "en-GB" or "fr-FR" match no case and fall
            // through to the English default below.
            switch (cultureFeature.RequestCulture.Culture.Name)
            {
                case "en-US":
                case "en":
                    {
                        return Language.English;
                    }

                case "hy-AM":
                case "hy":
                    {
                        return Language.Armenian;
                    }
            }

            return Language.English;
        }

        /// <summary>
        /// Обект для работы с SQL Server.
        /// </summary>
        public SQLServerDBService(IStringLocalizer<Resources> Resources, IConfiguration configuration, IHttpContextAccessor httpContextAccessor)
        {
            // Only stores dependencies; no connection is opened until Connection is read.
            HttpContextAccessor = httpContextAccessor;
            this.Resources = Resources;
            Configuration = configuration;
            this.ConnectionString = string.Empty;
        }

        /// <summary>
        /// Возвращает текущее соединение с базой данный для данного обекта.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                if (_Connection == null)
                {
                    // The connection is opened at once, so an empty or invalid ConnectionString
                    // throws on the first read. The counter is reset because a new connection has
                    // no open transaction.
                    var connection = new SqlConnection(ConnectionString);
                    connection.Open();
                    _Connection = connection;
                    _TransCount = 0;
                }
                return _Connection;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Dispose(false) does nothing, so the connection is closed only through an explicit
        /// Dispose().
        /// </summary>
        ~SQLServerDBService()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_Connection != null)
                {
                    // Uncommitted work is rolled back before Close, so it is discarded rather than
                    // left pending on the connection.
                    if (ActiveTrans())
                    {
                        RollBackTrans();
                    }
                    _Connection.Close();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public void BeginTrans()
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Connection;
                cmd.CommandText = "BEGIN TRAN";
                cmd.ExecuteNonQuery();
            }
            // Incremented only after the statement succeeds.
            _TransCount++;
        }

        public async Task BeginTransAsync()
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Connection;
                cmd.CommandText = "BEGIN TRAN";
                await cmd.ExecuteNonQueryAsync();
            }
            _TransCount++;
        }

        public void CommitTrans()
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Connection;
                cmd.CommandText = "COMMIT TRAN";
                cmd.ExecuteNonQuery();
            }
            _TransCount--;
        }
        public async Task CommitTransAsync()
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Connection;
                cmd.CommandText = "COMMIT TRAN";
                await cmd.ExecuteNonQueryAsync();
            }
            _TransCount--;
        }

        public void RollBackTrans()
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Connection;
                cmd.CommandText = " IF @@TRANCOUNT > 0 ROLLBACK TRAN;  SET TRANSACTION ISOLATION LEVEL READ COMMITTED;";
                cmd.ExecuteNonQuery();
            }
            _TransCount = 0;
        }
        public async Task RollBackTransAsync()
        {
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = Connection;
                cmd.CommandText = " IF @@TRANCOUNT > 0 ROLLBACK TRAN;  SET TRANSACTION ISOLATION LEVEL READ COMMITTED;";
                await cmd.ExecuteNonQueryAsync();
            }
            _TransCount = 0;
        }

        public bool ActiveTrans()
        {
            return _TransCount > 0;
        }


        /// <summary>
        /// Returns the current date and time of the database server
        /// </summary>
        public async Task<DateTime> GetServerDateAsync()
        {
            // Uses the database server's clock, so the value matches GETDATE() in SQL regardless
            // of the application host's time.
            using (SqlCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "SELECT GetDate()";
                var i = await cmd.ExecuteScalarAsync();
                return Convert.ToDateTime(i);
            }

        }

        public ParamRepository ParamRepository
        {
            get
            {
                if (_ParamRepository == null)
                {
                    _ParamRepository = new ParamRepository(this);
                }
                return _ParamRepository;

            }
        }

        public HIRepository HIRepository
        {
            get {
                if (_HIRepository == null)
                {
                    _HIRepository = new HIRepository(this);
                }
                return _HIRepository;

            }
        }

        public FolderRepository FolderRepository
        {
            get
            {

                if (_FolderRepository == null)
                {
                    _FolderRepository = new FolderRepository(this);
                }
                return _FolderRepository;

            }
        }

        public TreeElementRepository TreeElementRepository
        {
            get
            {
                if (_treeElementRepository == null)
                {
                    _treeElementRepository = new TreeElementRepository(this);
                }
                return _treeElementRepository;
            }
        }

        public ApprovalManager ApprovalManager
        {
            get
            {

                if (_ApprovalManager == null)
                {
                    _ApprovalManager = new ApprovalManager(this);
                }
                return _ApprovalManager;

            }
        }

        public ParamManager ParamManager
        {

            get
            {

                if (_ParamManager == null)
                {
                    _ParamManager = new ParamManager(this);
                }
                return _ParamManager;

            }
        }

        public UtilRepository UtilRepository
        {

            get
            {

                if (_UtilRepository == null)
                {
                    _UtilRepository = new UtilRepository(this);
                }
                return _UtilRepository;

            }
        }

        public DocRepository DocRepository
        {

            get
            {

                if (_DocRepository == null)
                {
                    _DocRepository = new DocRepository(this);
                }
                return _DocRepository;

            }
        }

        public ApprovalService ApprovalService
        {

            get
            {

                if (_ApprovalService == null)
                {
                    _ApprovalService = new ApprovalService(this);
                }
                return _ApprovalService;

            }
        }

        public Doc Doc
        {

            get
            {

                if (_Doc == null)
                {
                    _Doc = new Doc(this);
                }
                return _Doc;

            }
        }

        /// <summary>
        /// These four constructors take a DBService, so the runtime object has to be a DBService or
        /// the cast throws InvalidCastException.
        /// </summary>
        public SCMRepository SCMRepository
        {
            get
            {
                if (this._SCMRepository == null)
                {
                    this._SCMRepository = new SCMRepository((DBService)this);
                }
                return this._SCMRepository;
            }
        }

        public ContractRepository ContractRepository
        {
            get
            {
                if (this._ContractRepository == null)
                {
                    this._ContractRepository = new ContractRepository((DBService)this);
                }
                return this._ContractRepository;
            }
        }

        public ContractManager ContractManager
        {
            get
            {
                if (this._ContractManager == null)
                {
                    this._ContractManager = new ContractManager((DBService)this);
                }
                return this._ContractManager;
            }
        }

        public MaterialRepository MaterialRepository
        {
            get
            {
                if (this._MaterialRepository == null)
                {
                    this._MaterialRepository = new MaterialRepository((DBService)this);
                }
                return this._MaterialRepository;
            }
        }
    }

}
