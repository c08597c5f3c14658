/*
 * Records the stock and contract effects of approving a purchase order, then marks the order
 * approved. ApprovedAsync drives the sequence: material operations, service operations, optional
 * contract works, notification mails, and finally the order's own folder spec and body. Group rows
 * (OrderGRows, OrdSrvGRows) are stored first and receive RowID values that detail rows (OrderRows,
 * Services) then reach through InGrpRow, so that order must be kept. Base purchase requests whose
 * material or service part is reopened are collected in purchReqs, which the mail step then reads.
 */
using QuataVik.Enterpise.Service.DAL;
using QuataVik.Enterpise.Service.Entities;
using QuataVik.Enterpise.Service.Entities.Enums;
using QuataVik.Enterpise.Service.Managers;
using QuataVik.Enterpise.Service.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace QuataVik.Enterpise.Service.Documents
{
    public class PurchaseOrder : Doc
    {
        public string Filial { get; set; }
        public string Division { get; set; }
        public DateTime Date { get; set; }
        public string DocNum { get; set; }
        public string Supplier { get; set; }
        public string Cur { get; set; }
        public string Contract { get; set; }
        public string Comment { get; set; }
        public bool IsCmplMT { get; set; }
        public bool IsCmplS { get; set; }
        public List<Material> OrderRows { get; set; }
        public List<Material> OrderGRows { get; set; }
        public List<Service> Services { get; set; }
        public List<Service> OrdSrvGRows { get; set; }

        /// <summary>
        /// Base purchase requests keyed by ISN, filled by the two completion checks; for a repeated
        /// key the first loaded instance is kept, and the mail step sends about each entry.
        /// </summary>
        private Dictionary<int, PurchaseRequest> purchReqs = new Dictionary<int, PurchaseRequest>();

        /// <summary>
        /// These read DBService on every access, so DBService must be assigned, as ApprovedAsync
        /// does first, before any store method runs.
        /// </summary>
        private SCMRepository SCMRepository => DBService.SCMRepository;
        private ContractManager ContractManager => DBService.ContractManager;
        private MaterialRepository MaterialRepository => DBService.MaterialRepository;

        /// <summary>
        /// Steps run in a fixed order: material operations, service operations, contract works,
        /// mails, and last StoreAsync. The suid goes to the service operations and, narrowed to
        /// short, to ContractManager.Init.
        /// </summary>
        public async Task ApprovedAsync(int suid, SQLServerDBService DBService)
        {
            this.DBService = DBService;
            await StoreMTOperationsAsync();
            await StoreServOperationsAsync(suid);

            // Contract works are recorded only when Contract is set and LoadContract with kind "B"
            // finds it; otherwise approval goes on without them.
            if (!string.IsNullOrEmpty(Contract))
            {
                var cnt = await DBService.ContractRepository.LoadContract("B", Contract);
                if (cnt != null)
                {
                    // Init receives the latest due date over material rows and services before any
                    // StoreContrHi call, and Check runs only after both material and service works
                    // are stored.
                    ContractManager.Init(ISN, GetDocMaxDueDate(), DocNum, Comment, (short)suid, "000", "000");
                    await StoreContractWorksByMaterials(cnt, suid);
                    await StoreContractWorksByServices(cnt, suid);
                    await ContractManager.Check();
                }
            }


            // Each parameter enables one kind of mail; when neither is set, purchReqs is not read.
            bool mailToBaseDocCreator = await DBService.ParamRepository.GetBoolParamAsync("BASEDOCCRAPPPO", -1);
            bool mailToBaseDocToApprSender = await DBService.ParamRepository.GetBoolParamAsync("BASEDOCSNDRAPPPO", -1);
            if (mailToBaseDocCreator || mailToBaseDocToApprSender)
            {
                foreach (var doc in purchReqs.Values)
                {
                    var body = GetDefaultMailBody(doc);

                    if (mailToBaseDocCreator)
                    {
                        var recipient = await DBService.ParamManager.UserEmailAddressAsync((short)doc.CreatorSUID);
                        if (string.IsNullOrEmpty(recipient))
                            continue;
                        await DBService.ApprovalManager.SendMailAsync("", recipient, "", "", EnterpiseResources.CreatedSOOrderApproved(DBService.Resources), body, "HTML", "", "", "");
                    }

                    if (mailToBaseDocToApprSender)
                    {
                        var senderSUID = await DBService.ApprovalManager.Approval.GetSenderSUID(doc.ISN);
                        // The sender mail is skipped when no sender is found (0) or when the
                        // sender is the creator and creator mail is enabled, so that person gets
                        // at most one mail per request.
                        if (senderSUID != 0 && !(mailToBaseDocCreator && doc.CreatorSUID == senderSUID))
                        {
                            var recipient = await DBService.ParamManager.UserEmailAddressAsync(senderSUID);
                            if (!string.IsNullOrEmpty(recipient))
                                await DBService.ApprovalManager.SendMailAsync("", recipient, "", "", EnterpiseResources.SentSOOrderApproved(DBService.Resources), body, "HTML", "", "", "");
                        }
                    }
                }
            }

            await StoreAsync();
        }

        /// <summary>
        /// Group rows go first because StoreSSOperationsAsync sets each RowID the base and due-date
        /// steps read; the completion check runs after the base operations.
        /// </summary>
        private async Task StoreMTOperationsAsync()
        {
            await StoreSSOperationsAsync();
            await StoreBaseOperationsAsync();
            await StoreDueDateRvsOperationsAsync();
            await CheckBaseOrderMaterialsToCompletAsync();
        }

        /// <summary>
        /// Stores one "SS" operation with "REQ" and "D" per group material row against this order,
        /// resolving the material ISN by Code, and keeps the returned row id in item.RowID.
        /// </summary>
        private async Task StoreSSOperationsAsync()
        {
            foreach (var item in OrderGRows)
            {
                var orderItem = new OrderItem
                {
                    OrderISN = ISN,
                    MTISN = (await MaterialRepository.LoadMaterialAsync(item.Code)).ISN,
                    Price = item.Price,
                    MeasurementUnit = item.Unit,
                    LifeDate = item.UsefulDate,
                    Group1 = item.Group1,
                    Group2 = item.Group2,
                    Group3 = item.Group3,
                    NumberProperty1 = item.NumGroup1,
                    NumberProperty2 = item.NumGroup2,
                    EndDate = item.DueDate,
                    ResponsiblePerson = item.RPerson,
                };

                item.RowID = await SCMRepository.StoreOrderOpAsync(orderItem, Date, "SS", ISN, "REQ", "D", item.UnitCode, item.Quantity, item.Price, -1, -1, "");
            }
        }

        private async Task StoreBaseOperationsAsync()
        {
            foreach (var item in OrderRows)
            {
                // The group row is the one whose RowNumber equals this row's InGrpRow; First
                // throws if none matches, so every detail row needs a matching group row.
                var OrdGRowsItem = OrderGRows.Where(i => i.RowNumber == item.InGrpRow).First();

                // A row tied to a base order gets two operations on the base order's item: "BS"
                // with "REQ"/"D" and "PR" with "POC"/"C", both linked to the group row's RowID.
                if (!string.IsNullOrEmpty(item.OrdNum))
                {
                    var baseOrderISN = (await DBService.FolderRepository.FolderElPropAsync("SOBase", item.OrdNum)).DocISN;
                    var mtISN = (await MaterialRepository.LoadMaterialAsync(item.Code)).ISN;
                    // Gross unit price for the similarity lookup, rounded to 2 decimals: Sum 100,
                    // SumNDS 20, Quantity 3 gives 120 / 3 = 40.00.
                    decimal? priceWithNDS = Math.Round((item.Sum + item.SumNDS) / item.Quantity, 2);

                    OrderItem orderItemBO = await SCMRepository.GetMostSimilarOrderItemAsync("PR", "PRA", "D", baseOrderISN, mtISN, item.Price, null, "", "", "", 0, 0, null, priceWithNDS);
                    // When no similar item is found in the base order, a new one is built from the
                    // row, with an empty responsible person and no EndDate, and passed to both
                    // store calls.
                    if (orderItemBO == null)
                    {
                        orderItemBO = new OrderItem
                        {
                            OrderISN = baseOrderISN,
                            MTISN = mtISN,
                            Price = item.Price,
                            MeasurementUnit = item.Unit,
                            LifeDate = item.UsefulDate,
                            Group1 = item.Group1,
                            Group2 = item.Group2,
                            Group3 = item.Group3,
                            NumberProperty1 = item.NumGroup1,
                            NumberProperty2 = item.NumGroup2,
                            ResponsiblePerson = ""
                        };
                    }
                    await SCMRepository.StoreOrderOpAsync(orderItemBO, Date, "BS", ISN, "REQ", "D", item.UnitCode, item.Quantity, item.Price, OrdGRowsItem.RowID, -1, "");
                    await SCMRepository.StoreOrderOpAsync(orderItemBO, Date, "PR", ISN, "POC", "C", item.UnitCode, item.Quantity, item.Price, OrdGRowsItem.RowID, -1, "");
                }
                else
                {
                    // Without a base order, the item is the one stored for the group row under its
                    // RowID, and only the "BS" operation is written.
                    var orderItemBO = await SCMRepository.LoadOrderItemByRowIdAsync(OrdGRowsItem.RowID);
                    await SCMRepository.StoreOrderOpAsync(orderItemBO, Date, "BS", ISN, "REQ", "D", item.UnitCode, item.Quantity, item.Price, OrdGRowsItem.RowID, -1, "");
                }               
            }
        }

        /// <summary>
        /// One due-date operation per group row, using the RowID set in StoreSSOperationsAsync.
        /// </summary>
        private async Task StoreDueDateRvsOperationsAsync()
        {
            foreach (var item in OrderGRows)
                await SCMRepository.StoreDueDateRvsOperationsAsync(ISN, item.RowID, Date, item.Quantity, item.DueDate);
        }

        private async Task CheckBaseOrderMaterialsToCompletAsync()
        {
            // The set keeps each base order once even when several rows share an OrdNum, so each
            // request is loaded and updated once here.
            var baseOrderISNs = new HashSet<int>();

            foreach (var item in OrderRows)
            {
                if (!string.IsNullOrEmpty(item.OrdNum))
                {
                    baseOrderISNs.Add((await DBService.FolderRepository.FolderElPropAsync("SOBase", item.OrdNum)).DocISN);
                }
            }

            foreach (var baseDocISN in baseOrderISNs)
            {
                // Only base orders whose material part is not completed are touched; for them the
                // request's IsCmplMT in Body and the related flag in its PurchReq and SOBase
                // folder specs become "0".
                var isCmplMT = await SCMRepository.IsBaseOrderMaterialPartCompleted(baseDocISN);
                if (!isCmplMT)
                {
                    var pr = await SCMRepository.LoadPurchaseRequestAsync(baseDocISN);
                    if (!purchReqs.ContainsKey(baseDocISN))
                    {
                        purchReqs.Add(baseDocISN, pr);
                    }
                    var Body = pr.Body;
                    var foldPurchReq = await DBService.FolderRepository.FolderElPropAsync("PurchReq", pr.DocNum);
                    var foldSOBase = await DBService.FolderRepository.FolderElPropAsync("SOBase", pr.DocNum);

                    Body = await DBService.DocRepository.GetNewBody(Body, "IsCmplMT".ToUpper(), "0");

                    // The spec flags sit at fixed positions: 31 in the PurchReq spec and 46 in the
                    // SOBase spec here, 32 and 47 in the service check.
                    var newPurchReqFolderSpec = foldPurchReq.Spec.Stuff(31, 1, "0");
                    var newSOBaseFolderSpec = foldSOBase.Spec.Stuff(46, 1, "0");

                    await DBService.FolderRepository.UpdateFoldersSpecAsync("PurchReq", pr.DocNum, newPurchReqFolderSpec);
                    await DBService.FolderRepository.UpdateFoldersSpecAsync("SOBase", pr.DocNum, newSOBaseFolderSpec);

                    // The request keeps its NextTrans and TS; a State of 3 is written back as 2
                    // and any other state unchanged, so 3 becomes 2 while 1 stays 1.
                    await DBService.DocRepository.UpdateDoc(baseDocISN, pr.NextTrans, pr.State == 3 ? 2 : pr.State, Body, pr.TS);
                }
            }
        }

        /// <summary>
        /// Mirrors the material flow for services: group service rows get "SS" operations first,
        /// whose RowID detail rows reference, then base-order "PR" operations, then the completion
        /// check. It relies on DBService already set by ApprovedAsync.
        /// </summary>
        public async Task StoreServOperationsAsync(int suid)
        {
            foreach (var item in OrdSrvGRows)
            {
                // ISN is passed twice here, whereas the base-order call below passes the base
                // order's ISN first and this order's ISN second.
                var operRowId = await SCMRepository.StoreOrderHIOpAsync("SS", Date, ISN, ISN, item.Code, item.Name, Cur, item.Price, item.Unit, "D", "REQ", item.Quantity, item.Price, item.Sum, -1, suid, "", item.DueDate, item.RPerson);
                item.RowID = operRowId;

            }

            foreach (var item in Services)
            {
                if (!string.IsNullOrEmpty(item.OrdNum))
                {
                    var orderISN = (await DBService.FolderRepository.FolderElPropAsync("SOBase", item.OrdNum)).DocISN;
                    // Item1 (bst) and Item2 (currency) come from the base order's service matched
                    // by code, name and price, and take the places of Cur and the row price in the
                    // "PR" operation.
                    var currencyProp = await SCMRepository.GetOrderPropertiesForService(orderISN, item.Code, item.Name, item.Price);
                    var cur = currencyProp.Item2;
                    var bst = currencyProp.Item1;
                    // Same InGrpRow-to-RowNumber lookup as for materials; the group row must exist
                    // or First throws.
                    var ordSrvGItem = OrdSrvGRows.Where(i => i.RowNumber == item.InGrpRow).First();
                    await SCMRepository.StoreOrderHIOpAsync("PR", Date, orderISN, ISN, item.Code, item.Name, cur, bst, item.Unit, "C", "POC", item.Quantity, item.Price, item.Sum, ordSrvGItem.RowID, suid, "", null, "");

                }
            }

            await CheckBaseOrderServicesToCompletAsync();
        }

        /// <summary>
        /// Same steps as the material check applied to the service part: IsCmplS in the body and
        /// spec positions 32 and 47; purchReqs keeps whichever instance was added first.
        /// </summary>
        private async Task CheckBaseOrderServicesToCompletAsync()
        {
            var baseOrderISNs = new HashSet<int>();

            foreach (var item in Services)
            {
                if (!string.IsNullOrEmpty(item.OrdNum))
                {
                    baseOrderISNs.Add((await DBService.FolderRepository.FolderElPropAsync("SOBase", item.OrdNum)).DocISN);
                }
            }

            foreach (var baseDocISN in baseOrderISNs)
            {
                var isCmplS = await SCMRepository.IsBaseOrderServicePartCompleted(baseDocISN);
                if (!isCmplS)
                {
                    var pr = await SCMRepository.LoadPurchaseRequestAsync(baseDocISN);
                    if (!purchReqs.ContainsKey(baseDocISN))
                    {
                        purchReqs.Add(baseDocISN, pr);
                    }
                    var Body = pr.Body;
                    var foldPurchReq = await DBService.FolderRepository.FolderElPropAsync("PurchReq", pr.DocNum);
                    var foldSOBase = await DBService.FolderRepository.FolderElPropAsync("SOBase", pr.DocNum);

                    Body = await DBService.DocRepository.GetNewBody(Body, "IsCmplS".ToUpper(), "0");

                    var newPurchReqFolderSpec = foldPurchReq.Spec.Stuff(32, 1, "0");
                    var newSOBaseFolderSpec = foldSOBase.Spec.Stuff(47, 1, "0");

                    await DBService.FolderRepository.UpdateFoldersSpecAsync("PurchReq", pr.DocNum, newPurchReqFolderSpec);
                    await DBService.FolderRepository.UpdateFoldersSpecAsync("SOBase", pr.DocNum, newSOBaseFolderSpec);

                    await DBService.DocRepository.UpdateDoc(baseDocISN, pr.NextTrans, pr.State == 3 ? 2 : pr.State, Body, pr.TS);
                }
            }
        }

        /// <summary>
        /// Latest DueDate over material detail rows and services, the later date always winning;
        /// with both lists empty the result is DateTime.MinValue.
        /// </summary>
        private DateTime GetDocMaxDueDate()
        {
            var maxDueDate = DateTime.MinValue;
            foreach (var item in OrderRows)
                if (item.DueDate > maxDueDate) maxDueDate = item.DueDate;
            foreach (var item in Services)
                if (item.DueDate > maxDueDate) maxDueDate = item.DueDate;
            return maxDueDate;
        }

        /// <summary>
        /// Stores one contract work "W" per group material row with type "1"; the service version
        /// uses "2".
        /// </summary>
        private async Task StoreContractWorksByMaterials(Contract cnt, int suid)
        {
            foreach (var item in OrderGRows)
            {
                var docSum = item.Sum + item.SumNDS;
                // Unit price is the gross sum per unit, unrounded: Sum 200, SumNDS 40, Quantity 4
                // give docSum 240 and prc 60.
                var prc = docSum / item.Quantity;                
                // The amount argument is docSum only when Cur is "000" and 0 otherwise; docSum and
                // prc are passed in every case.
                await ContractManager.StoreContrHi("W", cnt.ISN, "B", "1", item.Code, item.Name, "D", "STR", item.Quantity, item.Unit, Cur == "000" ? docSum : 0, Cur, docSum, prc, cnt.ISN, true);
            }
        }

        private async Task StoreContractWorksByServices(Contract cnt, int suid)
        {
            foreach (var item in OrdSrvGRows)
            {
                var docSum = item.Sum + item.SumNDS;
                var prc = docSum / item.Quantity;
                await ContractManager.StoreContrHi("W", cnt.ISN, "B", "2", item.Code, item.Name, "D", "STR", item.Quantity, item.Unit, Cur == "000" ? docSum : 0, Cur, docSum, prc, cnt.ISN, true);
            }
        }

        /// <summary>
        /// Builds a one-paragraph HTML mail about a base request: date as dd/MM/yyyy, trimmed
        /// document number and comment HTML-encoded, sum as MTSumAll + SrvSumAll with two decimals,
        /// e.g. 1200.5 + 300 gives "1500.50".
        /// </summary>
        private string GetDefaultMailBody(PurchaseRequest doc)
        {
            var Body = "<html><head></head><body><p><font face=\"Arial\">" +
                EnterpiseResources.DocumentDetails(DBService.Resources) +
                (DBService.RequestCulture() == Language.Armenian ? "` " : ": ") +
                EnterpiseResources.Date(DBService.Resources) + " - " + doc.Date.ToString("dd/MM/yyyy") + ", " +
                EnterpiseResources.DocumentNumber(DBService.Resources) + " - " + WebUtility.HtmlEncode(doc.DocNum.Trim()) + ", " +
                EnterpiseResources.Sum(DBService.Resources) + " - " + (doc.MTSumAll + doc.SrvSumAll).ToString("0.00") + ", " +
                EnterpiseResources.Comment(DBService.Resources) + " - " + WebUtility.HtmlEncode(doc.Comment) + ", " +
                "</font></p></body></html>";

            return Body;
        }

        private async Task StoreAsync()
        {
            // A part counts as complete only when it has no rows, e.g. two material rows and no
            // services give IsCmplMT false and IsCmplS true.
            IsCmplMT = (OrderRows.Count == 0);
            IsCmplS = (Services.Count == 0);

            var foldall = await DBService.FolderRepository.FolderElPropAsync("SOOrder", DocNum);

            // Position 24 gets "2", the same value written to ApprStatus in the body; positions 25
            // and 26 take the material and service flags.
            var newFolderspec9 = foldall.Spec.Stuff(24, 1, "2");
            var newFolderspec10 = newFolderspec9.Stuff(25, 1, IsCmplMT ? "1" : "0");
            var newFolderspec11 = newFolderspec10.Stuff(26, 1, IsCmplS ? "1" : "0");

            await DBService.FolderRepository.UpdateFoldersSpecAsync("SOOrder", DocNum, newFolderspec11);

            // Each GetNewBody call works on the result of the previous one, replacing one field at
            // a time.
            Body = await DBService.DocRepository.GetNewBody(Body, "ApprStatus".ToUpper(), "2");
            Body = await DBService.DocRepository.GetNewBody(Body, "IsCmplMT".ToUpper(), IsCmplMT ? "1" : "0");
            Body = await DBService.DocRepository.GetNewBody(Body, "IsCmplS".ToUpper(), IsCmplS ? "1" : "0");

            // NextTrans grows by one and State becomes 2; TS is passed with the update.
            await DBService.DocRepository.UpdateDoc(ISN, NextTrans + 1, 2, Body, TS);
        }

        public class Material
        {
            public string OrdNum { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public string UnitCode { get; set; }
            public string Unit { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Sum { get; set; }
            public decimal SumNDS { get; set; }
            public DateTime DueDate { get; set; }
            public string RPerson { get; set; }
            // Group material
            public string Group1 { get; set; }
            public string Group2 { get; set; }
            public string Group3 { get; set; }
            public decimal NumGroup1 { get; set; }
            public decimal NumGroup2 { get; set; }
            public DateTime UsefulDate { get; set; }
            /// <summary>
            /// Set for group rows by StoreSSOperationsAsync; detail rows reach it through the group
            /// row whose RowNumber equals their InGrpRow.
            /// </summary>
            public int RowID { get; set; }
            public int InGrpRow { get; set; }
            public int RowNumber { get; set; }
        }
        public class Service
        {
            /// <summary>
            /// Null or empty means no base order; otherwise it is looked up in the "SOBase" folder
            /// to get the base order's ISN.
            /// </summary>
            public string OrdNum { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public string Unit { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal Sum { get; set; }
            public decimal SumNDS { get; set; }
            public DateTime DueDate { get; set; }
            public string RPerson { get; set; }
            public int InGrpRow { get; set; }
            public int RowID { get; set; }
            public int RowNumber { get; set; }
        }
    }
}
