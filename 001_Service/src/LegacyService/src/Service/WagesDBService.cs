/*
 * Gives access to the wages database. It builds one connection string per process and passes
 * itself to lazily created repositories, managers and a VacAppl document as their constructor
 * argument. Each of these objects is created on first access and reused for the life of this
 * instance, which Startup registers per request. Server and Database are static and hold the
 * values read when the first instance was constructed.
 */
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Managers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using System.Data.SqlClient;

namespace QuataVik.Enterpise.Service
{
    public class WagesDBService : SQLServerDBService
    {
        /// <summary>
        /// Shared by every instance. The first constructed WagesDBService builds it, and
        /// configuration changes after that point never reach it.
        /// </summary>
        private static string CachedConnectionString = null;

        /// <summary>
        /// Backing fields for the lazy accessors below; each is null until its property is first
        /// read.
        /// </summary>
        WagesDatabaseInfoRepository _DatabaseInfoRepository;
        EmployeeRepository _EmployeeRepository;
        AccrDedOrderRepository _AccrDedOrderRepository;
        LeaveRepository _LeaveRepository;
        CalendarRepository _AsCalendarRepository;

        PushNotificationRepository _PushNotificationRepository;
        
        PasswordSetRepositary _PasswordSetRepositary;
        VacationsRepository _VacationsRepository;

        CalcSheetManager _CalcSheetManager;
        CalculationManager _CalculationManager;
        EmployeeManager _EmployeeManager;
        LeaveManager _LeaveManager;
        ApprDocsRepository _ApprDocsRepository;

        public WagesDBService(IStringLocalizer<Resources> resources, IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(resources, configuration, httpContextAccessor)
        {
            if (CachedConnectionString == null)
            {
                // Server and Database are assigned only in this first-run branch, so they stay
                // null until the first instance exists.
                Server = Configuration["db:server"];
                Database = Configuration["db:wages"];
                // In production, db:user and db:password hold the values the Startup constructor
                // wrote back, because services are resolved only after it has run.
                CachedConnectionString = CreateConnectionString(Server, Database, Configuration["db:user"], Configuration["db:password"], true);
            }
            // Every instance, the first included, takes the cached string, so all of them connect
            // with the same settings.
            this.ConnectionString = WagesDBService.CachedConnectionString;
        }

        /// <summary>
        /// Each accessor creates its object on first read, passing this service, and returns that
        /// same object afterwards. Objects that are never read are never created.
        /// </summary>
        public ApprDocsRepository ApprDocsRepository
        {
            get
            {
                if (this._ApprDocsRepository == null)
                {
                    this._ApprDocsRepository = new ApprDocsRepository(this);
                }
                return this._ApprDocsRepository;
            }
        }


        public WagesDatabaseInfoRepository DatabaseInfoRepository
        {
            get
            {
                if (this._DatabaseInfoRepository == null)
                {
                    this._DatabaseInfoRepository = new WagesDatabaseInfoRepository(this);
                }
                return this._DatabaseInfoRepository;
            }
        }

        public EmployeeRepository EmployeeRepository
        {
            get
            {
                if (this._EmployeeRepository == null)
                {
                    this._EmployeeRepository = new EmployeeRepository(this);
                }
                return this._EmployeeRepository;
            }
        }

        public PushNotificationRepository PushNotificationRepository
        {
            get
            {
                if (this._PushNotificationRepository == null)
                {
                    this._PushNotificationRepository = new PushNotificationRepository(this);
                }
                return this._PushNotificationRepository;
            }
        }

        public PasswordSetRepositary PasswordSetRepositary
        {
            get
            {
                if (this._PasswordSetRepositary == null)
                {
                    this._PasswordSetRepositary = new PasswordSetRepositary(this);
                }
                return this._PasswordSetRepositary;
            }
        }

        public VacationsRepository VacationsRepository
        {
            get
            {
                if (this._VacationsRepository == null)
                {
                    this._VacationsRepository = new VacationsRepository(this);
                }
                return this._VacationsRepository;
            }
        }

        public AccrDedOrderRepository AccrDedOrderRepository
        {
            get
            {
                if (this._AccrDedOrderRepository == null)
                {
                    this._AccrDedOrderRepository = new AccrDedOrderRepository(this);
                }
                return this._AccrDedOrderRepository;
            }
        }

        public LeaveRepository LeaveRepository
        {
            get
            {
                if (this._LeaveRepository == null)
                {
                    this._LeaveRepository = new LeaveRepository(this);
                }
                return this._LeaveRepository;
            }
        }

        public CalendarRepository CalendarRepository
        {
            get
            {
                if (this._AsCalendarRepository == null)
                {
                    this._AsCalendarRepository = new CalendarRepository(this);
                }
                return this._AsCalendarRepository;
            }
        }

        /// <summary>
        /// Managers are created with the same service as the repositories, so the objects of one
        /// instance share its connection settings.
        /// </summary>
        public CalcSheetManager CalcSheetManager
        {
            get
            {
                if (this._CalcSheetManager == null)
                {
                    this._CalcSheetManager = new CalcSheetManager(this);
                }
                return this._CalcSheetManager;
            }
        }

        public CalculationManager CalculationManager
        {
            get
            {
                if (this._CalculationManager == null)
                {
                    this._CalculationManager = new CalculationManager(this);
                }
                return this._CalculationManager;
            }
        }

        public EmployeeManager EmployeeManager
        {
            get
            {
                if (this._EmployeeManager == null)
                {
                    this._EmployeeManager = new EmployeeManager(this);
                }
                return this._EmployeeManager;
            }
        }

        public LeaveManager LeaveManager
        {
            get
            {
                if (this._LeaveManager == null)
                {
                    this._LeaveManager = new LeaveManager(this);
                }
                return this._LeaveManager;
            }
        }

        /// <summary>
        /// Static with private setters, so every instance reports the server and database read
        /// during the first construction.
        /// </summary>
        public static string Server { get; private set; }
        public static string Database { get; private set; }


        Core.Docs.VacAppl _VacAppl;

        /// <summary>
        /// Built the same way as the repositories: at most one VacAppl per service instance,
        /// created on first read.
        /// </summary>
        public Core.Docs.VacAppl VacAppl
        {
            get
            {
                if (this._VacAppl == null)
                {
					this._VacAppl = new Core.Docs.VacAppl(this);
                }
                return this._VacAppl;
            }
        }
    }
}
