/*
 * Extends SQLServerDBService with one connection string for the whole process and lazily created
 * repositories and document objects. The first instance reads server, database, user and password
 * from configuration, builds the string and stores it in a static field along with the static
 * Server and Database; every later instance reuses it, so configuration changes after the first
 * construction go unseen until restart. Each repository or document property creates its object on
 * first read, passing this service, and returns that same object afterwards; separate DBService
 * instances do not share them.
 */
using QuataVik.Enterpise.Service.DAL;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;

namespace QuataVik.Enterpise.Service
{
    public class DBService : SQLServerDBService
    {
        /// <summary>
        /// Null until the first constructor call; being static, it outlives every instance.
        /// </summary>
        private static string CachedConnectionString = null;

        /// <summary>
        /// Backing fields for the lazy properties below; each stays null until its property is
        /// first read.
        /// </summary>
        ApprDocsRepository _ApprDocsRepository;
        ApprovalHistoryRepository _ApprovalHistoryRepository;
        CurrencyRepository _CurrencyRepository;
        DatabaseInfoRepository _DatabaseInfoRepository;
        PurchReqRepository _PurchReqRepository;
        IORequestRepository _IORequestRepository;
        Core.Docs.RecTaxAc _RecTaxAc;
        Core.Docs.PurchReq _PurchReq;
        Core.Docs.IODemReq _IODemReq;
        Core.Docs.SOOrder _SOOrder;
        Core.Docs.CnCont _CnCont;

        public DBService(IStringLocalizer<Resources> resources, IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(resources, configuration, httpContextAccessor)
        {
            if (CachedConnectionString == null)
            {
                Server = Configuration["db:server"];
                Database = Configuration["db:database"];
                // User and password are read only here and are not kept in fields.
                CachedConnectionString = CreateConnectionString(Server, Database, Configuration["db:user"], Configuration["db:password"], true);
            }
            // Set on every instance, the first included, from the shared cache.
            this.ConnectionString = DBService.CachedConnectionString;
        }

        /// <summary>
        /// Private setters, assigned only in the constructor's first-run branch, so both stay null
        /// until a DBService has been built.
        /// </summary>
        public static string Server { get; private set; }
        public static string Database { get; private set; }

        public ApprDocsRepository ApprDocsRepository
        {
            get
            {
                // Create on first read: the object receives this service and is reused for this
                // instance's lifetime; every property below repeats the pattern.
                if (this._ApprDocsRepository == null)
                {
                    this._ApprDocsRepository = new ApprDocsRepository(this);
                }
                return this._ApprDocsRepository;
            }
        }

        public ApprovalHistoryRepository ApprovalHistoryRepository
        {
            get
            {
                if (this._ApprovalHistoryRepository == null)
                {
                    this._ApprovalHistoryRepository = new ApprovalHistoryRepository(this);
                }
                return this._ApprovalHistoryRepository;
            }
        }

        public CurrencyRepository CurrencyRepository
        {
            get
            {
                if (this._CurrencyRepository == null)
                {
                    this._CurrencyRepository = new CurrencyRepository(this);
                }
                return this._CurrencyRepository;
            }
        }

        public DatabaseInfoRepository DatabaseInfoRepository
        {
            get
            {
                if (this._DatabaseInfoRepository == null)
                {
                    this._DatabaseInfoRepository = new DatabaseInfoRepository(this);
                }
                return this._DatabaseInfoRepository;
            }
        }

        public PurchReqRepository PurchReqRepository
        {
            get
            {
                if (this._PurchReqRepository == null)
                {
                    this._PurchReqRepository = new PurchReqRepository(this);
                }
                return this._PurchReqRepository;
            }
        }

        public IORequestRepository IORequestRepository
        {
            get
            {
                if (this._IORequestRepository == null)
                {
                    this._IORequestRepository = new IORequestRepository(this);
                }
                return this._IORequestRepository;
            }
        }

        public Core.Docs.RecTaxAc RecTaxAc
        {
            get
            {
                if (this._RecTaxAc == null)
                {
                    // The document objects from Core.Docs follow the same pattern and also receive
                    // this service.
                    this._RecTaxAc = new Core.Docs.RecTaxAc(this);
                }
                return this._RecTaxAc;
            }
        }

        public Core.Docs.PurchReq PurchReq
        {
            get
            {
                if (this._PurchReq == null)
                {
                    this._PurchReq = new Core.Docs.PurchReq(this);
                }
                return this._PurchReq;
            }
        }

        public Core.Docs.IODemReq IODemReq
        {
            get
            {
                if (this._IODemReq == null)
                {
                    this._IODemReq = new Core.Docs.IODemReq(this);
                }
                return this._IODemReq;
            }
        }

        public Core.Docs.SOOrder SOOrder
        {
            get
            {
                if (this._SOOrder == null)
                {
                    this._SOOrder = new Core.Docs.SOOrder(this);
                }
                return this._SOOrder;
            }
        }

        public Core.Docs.CnCont CnCont
        {
            get
            {
                if (this._CnCont == null)
                {
                    this._CnCont = new Core.Docs.CnCont(this);
                }
                return this._CnCont;
            }
        }
    }
}
