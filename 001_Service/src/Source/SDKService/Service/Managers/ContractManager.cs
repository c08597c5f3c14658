/*
 * Records contract history facts for one base document, then checks the debt limits of the
 * contracts those facts credited. Init must run first: it stores the document number, comment,
 * date, suid, branch and division that every StoreContrHi call sends to the stored procedures, and
 * it empties the pending set. Each StoreContrHi writes one fact, updates the contract rest and may
 * queue the contract ISN in objISNs. Check then validates each queued contract and clears the set,
 * so the order is Init, any number of StoreContrHi calls, then Check.
 */
using Dapper;
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;

namespace QuataVik.Enterpise.Service.Managers
{
    public class ContractManager
    {
        private DBService DBService;
        private int DocISN;
        private string DocNum;
        private string DocComment;
        private short suid;
        private DateTime TransDate;
        private string Filial;
        private string Division;
        /// <summary>
        /// Holds the distinct contract ISNs awaiting the limit check. Because it is a HashSet, a
        /// contract credited several times is checked only once.
        /// </summary>
        private HashSet<int> objISNs = new HashSet<int>();
        public ContractManager(DBService DBService)
        {
            this.DBService = DBService;
        }

        public void Init(int baseDocISN, DateTime transDate, string docNum, string docComment, short suid, string filial = "000", string division= "000")
        {
            DocISN = baseDocISN;
            TransDate = transDate;
            DocNum = docNum;
            DocComment = docComment;
            this.suid = suid;
            Filial = filial;
            Division = division;
            ClearCheck();
        }
        private ContractRepository ContractRepository
        {
            get
            {
                return DBService.ContractRepository;
            }
        }

        public async Task StoreContrHi(string type, int objectISN, string contrType, string workType,
            string workCode, string workName, string dbcr, string op, decimal quantity, string qntUnit,
            decimal sum, string contrCur, decimal contrSum, decimal workPrice, int prevDocISN, bool checkContrIsClosed = true)
        {
            // When checkContrIsClosed is true, a closed contract aborts the call before anything
            // is written. Passing false skips the contract lookup entirely.
            if(checkContrIsClosed)
            {
                var contr = await ContractRepository.LoadContract(objectISN);
                if (contr.Closed)
                {
                    throw new RESTException(EnterpiseResources.ContractIsClosed(DBService.Resources, contr.Code));
                }
            }

            var callProc = "aspe_StoreContrHIFact";

            var args = new DynamicParameters();
            args.Add("@TYPE", type, DbType.String, ParameterDirection.Input, 1);
            args.Add("@DATE", TransDate, DbType.DateTime);
            args.Add("@OBJECT", objectISN, DbType.Int32);
            args.Add("@CONTRTYPE", contrType, DbType.String, ParameterDirection.Input, 1);
            args.Add("@WORKTYPE", workType, DbType.String, ParameterDirection.Input, 1);
            args.Add("@WORKCODE", workCode, DbType.String, ParameterDirection.Input, 12);
            args.Add("@WORKNAME", workName, DbType.String, ParameterDirection.Input, 150);
            args.Add("@BASE", DocISN, DbType.Int32);
            args.Add("@DBCR", dbcr, DbType.String, ParameterDirection.Input, 1);
            args.Add("@OP", op, DbType.String, ParameterDirection.Input, 3);
            args.Add("@QNTUNIT", qntUnit, DbType.String, ParameterDirection.Input, 6);
            args.Add("@SUM", sum, DbType.Decimal);
            args.Add("@CONTRCUR", contrCur, DbType.String, ParameterDirection.Input, 6);
            args.Add("@CONTRSUM", contrSum, DbType.Decimal);
            args.Add("@DOCNUM", DocNum, DbType.String, ParameterDirection.Input, 20);
            args.Add("@COMMENT", DocComment, DbType.String, ParameterDirection.Input, 50);
            args.Add("@PREVDOC", prevDocISN, DbType.String, ParameterDirection.Input, 2);
            args.Add("@SUID", suid, DbType.Int16);
            args.Add("@BASEBRANCH", Filial, DbType.String, ParameterDirection.Input, 3);
            args.Add("@BASEDEPART", Division, DbType.String, ParameterDirection.Input, 3);
            // Types W and C carry the caller's quantity and work price, while P and N send zero
            // for both. Any other type adds neither parameter to the call.
            if(type == "W" || type == "C")
            {
                args.Add("@QUANTITY", quantity, DbType.Decimal);
                args.Add("@WORKPRICE", workPrice, DbType.Decimal);
            }
            else if(type == "P" || type == "N")
            {
                args.Add("@QUANTITY", 0, DbType.Decimal);
                args.Add("@WORKPRICE", 0, DbType.Decimal);
            }
            await DBService.Connection.ExecuteAsync(callProc, args, null, null, CommandType.StoredProcedure);

            // The rest update runs after the fact insert and reuses the same sum and contrSum as
            // @REM and @CONTRREM.
            callProc = "aspe_UpdateContrRest";
            var args2 = new DynamicParameters();
            args2.Add("@TYPE", type, DbType.String, ParameterDirection.Input, 1);
            args2.Add("@OBJECT", objectISN, DbType.Int32);
            args2.Add("@WORKTYPE", workType, DbType.String, ParameterDirection.Input, 1);
            args2.Add("@WORKCODE", workCode, DbType.String, ParameterDirection.Input, 12);
            args2.Add("@DBCR", dbcr, DbType.String, ParameterDirection.Input, 1);
            args2.Add("@REM", sum, DbType.Decimal);
            args2.Add("@CONTRCUR", contrCur, DbType.String, ParameterDirection.Input, 6);
            args2.Add("@CONTRREM", contrSum, DbType.Decimal);
            args2.Add("@QNTUNIT", qntUnit, DbType.String, ParameterDirection.Input, 6);
            if (type == "W" || type == "C")
            {
                args2.Add("@QUANTITY", quantity, DbType.Decimal);
            }
            else if (type == "P" || type == "N")
            {
                args2.Add("@QUANTITY", 0, DbType.Decimal);
            }
            
            await DBService.Connection.ExecuteAsync(callProc, args2, null, null, CommandType.StoredProcedure);

            // Only credit entries queue a contract for the later limit check, and only for
            // contract type B with type P or contract type S with type W.
            if(dbcr == "C")
            {
                if ((contrType == "B" && type == "P") || (contrType == "S" && type == "W"))
                {
                    AddLimit(objectISN);
                }
            }
        }
        /// <summary>
        /// Adds the ISN to the pending set and returns the number of distinct queued contracts.
        /// Adding an ISN that is already present leaves the count unchanged.
        /// </summary>
        private int AddLimit(int objectISN)
        {
            objISNs.Add(objectISN);
            return objISNs.Count();
        }

        /// <summary>
        /// For each queued contract, loads it, asks aspe_ContractLimit for its limit and throws if
        /// that limit exceeds the contract's DebtLimit. The first failing contract stops the loop.
        /// The set is cleared only after every contract passes, so a failed check leaves the queue
        /// in place until the next Init or Check.
        /// </summary>
        public async Task Check()
        {
            foreach (var isn in objISNs)
            {
                var contr = await ContractRepository.LoadContract(isn);
                if (contr == null)
                {
                    throw new RESTException(EnterpiseResources.ContractNotExists(DBService.Resources, isn.ToString()));
                }
                var callProc = "aspe_ContractLimit";
                var args = new DynamicParameters();
                args.Add("@OBJECT", isn, DbType.Int32);
                args.Add("@LIMIT", -1, DbType.Decimal, direction:ParameterDirection.Output);
                args.Add("@CONTRLIMIT", -1, DbType.Decimal, direction: ParameterDirection.Output);

                await DBService.Connection.ExecuteAsync(callProc, args, null, null, CommandType.StoredProcedure);
                // LIMIT stays 0 when the returned @LIMIT equals -1; otherwise it takes
                // @CONTRLIMIT. Only that value is compared with DebtLimit.
                decimal LIMIT = 0;
                if(args.Get<decimal>("@LIMIT") != -1)
                {
                    LIMIT = args.Get<decimal>("@CONTRLIMIT");
                }
                if(LIMIT > contr.DebtLimit)
                {
                    throw new RESTException(EnterpiseResources.ContractInvalidLimit(DBService.Resources, contr.Code));
                }
            }
            ClearCheck();
        }

        private void ClearCheck()
        {
            objISNs.Clear();
        }
    }
}
