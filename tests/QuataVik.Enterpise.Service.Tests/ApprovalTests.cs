/*
 * Exercises the approval endpoints over HTTP through the shared fixture, then checks their effects
 * by querying the two databases, db:database and db:wages, directly. Requests, purchase requests
 * and contracts in the main database are approved or rejected with the ts taken from the user's
 * own ApprDocs list, and the service checks that ts before changing anything. Vacation
 * applications in the wages database are approved, rejected or recalled without a ts. Calls go as
 * the fixture's default user unless Lilit is passed, and the multi-stage cases hand a document
 * from the default user to Lilit, who then finishes it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using QuataVik.Enterpise.Service.Model;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    /// <summary>
    /// Documents waiting for approval: the list, their details, the approval log, and approving or rejecting them.
    /// Each test changes documents of its own.
    /// </summary>
    [Collection("Service")]
    public class ApprovalTests
    {
        /// <summary>
        /// A second user for the hand-over cases: SUID 6 is the approver the tests expect at the
        /// next stage of 7002 and as the second approver of 7010. WagesSUID -1 leaves this user
        /// without wages documents.
        /// </summary>
        private static readonly User Lilit = new User { ID = 4, UserName = "lilit", FullName = "Lilit Hakobyan", EnterpriseSUID = 6, WagesSUID = -1, EmployeeNumber = "", Email = "" };

        private readonly ServiceFixture fixture;

        public ApprovalTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Reads one document's current ts from the default user's list, filtered by Isn. The ts is
        /// URL-escaped because base64 text can hold +, / and =, which would otherwise be misread in
        /// the query string. The document must be in that user's list, or list[0] fails.
        /// </summary>
        private async Task<string> TsAsync(int isn)
        {
            var list = await fixture.GetJsonAsync($"api/ApprDocs?Isn={isn}");
            return Uri.EscapeDataString(list[0].GetProperty("ts").GetString());
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows; the
        /// Assert.Null checks on deleted rows rely on that null.
        /// </summary>
        private async Task<object> ScalarAsync(string database, string sql)
        {
            return (await fixture.QueryAsync(database, sql)).Select(r => r[0]).FirstOrDefault();
        }

        [Fact]
        public async Task ApprDocsListsTheUsersDocumentsOfBothDatabases()
        {
            var all = await fixture.GetJsonAsync("api/ApprDocs");
            // Single both finds document 7006 and fails the test if it is listed more than once.
            var chairs = all.EnumerateArray().Single(d => d.GetProperty("isn").GetInt32() == 7006);
            Assert.Equal("PurchReq", chairs.GetProperty("documentType").GetString());
            Assert.Equal("Purchase request", chairs.GetProperty("documentTypeName").GetString());
            Assert.Equal("Gor Manukyan", chairs.GetProperty("sender").GetString());
            Assert.Equal("PR-0002", chairs.GetProperty("documentNumber").GetString());
            // The ts must decode from base64 to exactly eight bytes.
            Assert.Equal(8, chairs.GetProperty("ts").GetBytesFromBase64().Length);
            // 5004 is also a VacAppl document (see the filtered list below), so finding it here
            // shows that wages documents are merged into the same list.
            Assert.Contains(all.EnumerateArray(), d => d.GetProperty("isn").GetInt32() == 5004);

            var vacations = await fixture.GetJsonAsync("api/ApprDocs?DocType=VacAppl");
            Assert.All(vacations.EnumerateArray(), d => Assert.Equal("VacAppl", d.GetProperty("documentType").GetString()));
            Assert.Contains(vacations.EnumerateArray(), d => d.GetProperty("isn").GetInt32() == 5004);

            // no wages user, no wages documents; not an approver of 7006
            var lilit = await fixture.GetJsonAsync("api/ApprDocs", Lilit);
            Assert.DoesNotContain(lilit.EnumerateArray(), d => d.GetProperty("documentType").GetString() == "VacAppl" || d.GetProperty("isn").GetInt32() == 7006);
        }

        [Fact]
        public async Task PurchaseAndInternalRequestsShowTheirDetailsAndRows()
        {
            var purchase = await fixture.GetJsonAsync("api/ApprDocs/PurchReq?isn=7001");
            Assert.Equal("Head office", purchase.GetProperty("division").GetString());
            Assert.Equal("Gor Manukyan", purchase.GetProperty("requesterName").GetString());
            Assert.Equal(new DateTime(2024, 6, 30), purchase.GetProperty("dueDate").GetDateTime());
            var materials = await fixture.GetJsonAsync("api/ApprDocs/PurchReq/MtList?isn=7001");
            Assert.Equal(("MT001", 10m, 25000m), (materials[0].GetProperty("code").GetString(), materials[0].GetProperty("quantity").GetDecimal(), materials[0].GetProperty("sum").GetDecimal()));
            var services = await fixture.GetJsonAsync("api/ApprDocs/PurchReq/SrvList?isn=7001");
            Assert.Equal("Delivery", services.EnumerateArray().Single().GetProperty("name").GetString());

            var internalRequest = await fixture.GetJsonAsync("api/ApprDocs/IORequest?isn=7002", language: "hy-AM");
            Assert.Equal("Մատակարարման բաժին", internalRequest.GetProperty("requester").GetString());
            Assert.Equal("Բարձր", internalRequest.GetProperty("priority").GetString());
            var orders = await fixture.GetJsonAsync("api/ApprDocs/IORequest/OrderList?isn=7002", language: "hy-AM");
            Assert.Equal("Տոներ", orders.EnumerateArray().Single().GetProperty("name").GetString());
        }

        [Fact]
        public async Task ApprovalHistoryFiltersTheLog()
        {
            // All four filters are combined, and Single requires that exactly one May 2024 log
            // entry of user 8 is a CnCont document.
            var sent = await fixture.GetJsonAsync("api/ApprovalHistory?startDate=2024-05-01&endDate=2024-05-31&userID=8&docType=CnCont");
            var entry = sent.EnumerateArray().Single();
            Assert.Equal(7003, entry.GetProperty("isn").GetInt32());
            Assert.Equal("Ուղարկվել է հաստատման", entry.GetProperty("action").GetString());
            Assert.Equal("ԳՈՌ ՄԱՆՈՒԿՅԱՆ", entry.GetProperty("userName").GetString());

            // An empty result shows the date range is applied, because 7002 has no log entry dated
            // up to 20 May 2024.
            var before = await fixture.GetJsonAsync("api/ApprovalHistory?startDate=2024-01-01&endDate=2024-05-20&isn=7002");
            Assert.Empty(before.EnumerateArray());

            // the action code is text ('04'), the filter an integer
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync($"api/ApprDocs/UserRejected?isn=7011&ts={await TsAsync(7011)}", "Too late")).StatusCode);
            // The rejection of 7011 just before writes a log entry dated today. An end date of
            // tomorrow keeps that entry in range at any time of day.
            var rejected = await fixture.GetJsonAsync($"api/ApprovalHistory?startDate=2024-01-01&endDate={DateTime.Today.AddDays(1):yyyy-MM-dd}&docType=CnCont&actionID=4");
            var rejection = rejected.EnumerateArray().Single();
            Assert.Equal(7011, rejection.GetProperty("isn").GetInt32());
            Assert.Equal("Մերժել է", rejection.GetProperty("action").GetString());
        }

        [Fact]
        public async Task ApprovingAtTheLastStageCompletesTheContract()
        {
            // 7003 is at its last stage, so one approval by the default user must finish it.
            var response = await fixture.PostCommentAsync($"api/ApprDocs?isn=7003&ts={await TsAsync(7003)}", "Agreed");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // Convert.ToInt64 keeps the comparison independent of the integer type the query
            // returns; 2 is the state that completed documents reach in these tests.
            Assert.Equal(2L, Convert.ToInt64(await ScalarAsync("db:database", "SELECT fSTATE FROM DOCS WHERE fISN = 7003")));
            Assert.Contains("APPRSTATUS:2", (string)await ScalarAsync("db:database", "SELECT fBODY FROM DOCS WHERE fISN = 7003"));
            // Finishing the approval removes the document's APPRSTATUS row, so the scalar is null.
            Assert.Null(await ScalarAsync("db:database", "SELECT fISN FROM APPRSTATUS WHERE fISN = 7003"));
            Assert.Equal(1200000m, await ScalarAsync("db:database", "SELECT fCONTRSUM FROM CONTRACTS WHERE fOBJECT = 7003"));
            // The log for user 5 must hold exactly these three action codes, in the order the
            // query returns them.
            var actions = (await fixture.QueryAsync("db:database", "SELECT fACTION FROM APPRLOG WHERE fISN = 7003 AND fSUID = 5")).Select(r => (string)r[0]);
            Assert.Equal(new[] { "02", "06", "08" }, actions);
            // Mails are matched by the contract number in their body and sorted before the
            // comparison, so the order they were queued in does not matter. One address gets two
            // mails and another gets one.
            var mails = (await fixture.QueryAsync("db:database", "SELECT recipients FROM msdb.dbo.sysmail_mailitems WHERE body LIKE '%C-0001%'")).Select(r => (string)r[0]);
            Assert.Equal(new[] { "gor@quatavik.example", "gor@quatavik.example", "legal@quatavik.example" }, mails.OrderBy(m => m));
        }

        [Fact]
        public async Task ApprovingAnEarlierStageHandsTheDocumentToTheNextApprovers()
        {
            // Approving 7002 as the default user ends only its first stage.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync($"api/ApprDocs?isn=7002&ts={await TsAsync(7002)}", "OK")).StatusCode);

            // The document moves to stage IRST2 with SUID 6 as its chosen approver. Trim drops any
            // padding that the fSUID column returns.
            Assert.Equal("IRST2", (string)await ScalarAsync("db:database", "SELECT fSTAGE FROM APPRSTATUS WHERE fISN = 7002"));
            Assert.Equal("6", ((string)await ScalarAsync("db:database", "SELECT fSUID FROM APPRSTAGESTATUS WHERE fISN = 7002")).Trim());
            // State 1 shows the document is still in approval.
            Assert.Equal(1L, Convert.ToInt64(await ScalarAsync("db:database", "SELECT fSTATE FROM DOCS WHERE fISN = 7002")));
            Assert.NotNull(await ScalarAsync("db:database", "SELECT recipients FROM sysmail_mailitems WHERE recipients = 'lilit@quatavik.example'"));
            // After the hand-over, the document appears in Lilit's own list.
            Assert.Contains((await fixture.GetJsonAsync("api/ApprDocs", Lilit)).EnumerateArray(), d => d.GetProperty("isn").GetInt32() == 7002);

            // A second approval by the default user is refused with 403 by the chosen-users check,
            // because after stage one only SUID 6 is chosen.
            var again = await fixture.PostCommentAsync("api/ApprDocs?isn=7002&ts=AAAAAAAAAAA=", "OK");
            Assert.Equal(HttpStatusCode.Forbidden, again.StatusCode);
            Assert.Contains("User 5 is not among the chosen users of the document 7002", await again.Content.ReadAsStringAsync());

            // the last stage completes the internal request
            var list = await fixture.GetJsonAsync("api/ApprDocs?Isn=7002", Lilit);
            // Lilit's ts is read from Lilit's own list, because TsAsync always reads as the
            // default user.
            string ts = Uri.EscapeDataString(list[0].GetProperty("ts").GetString());
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync($"api/ApprDocs?isn=7002&ts={ts}", "Final", Lilit)).StatusCode);
            Assert.Equal(2L, Convert.ToInt64(await ScalarAsync("db:database", "SELECT fSTATE FROM DOCS WHERE fISN = 7002")));
            // fSPEC is read by fixed positions: two characters from offset 41 of the IODemReq
            // entry and three characters from offset 44 of the ReserveBase entry, both keyed by
            // the request number IR-0001.
            Assert.Equal("21", ((string)await ScalarAsync("db:database", "SELECT fSPEC FROM FOLDERS WHERE fFOLDERID = 'IODemReq' AND fKEY = 'IR-0001'")).Substring(41, 2));
            Assert.Equal("101", ((string)await ScalarAsync("db:database", "SELECT fSPEC FROM FOLDERS WHERE fFOLDERID = 'ReserveBase' AND fKEY = 'IR-0001'")).Substring(44, 3));
        }

        [Fact]
        public async Task AStageThatNeedsTwoApprovalsWaitsForTheSecond()
        {
            // The current stage of 7010 needs approvals from both user 5 and user 6.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync($"api/ApprDocs?isn=7010&ts={await TsAsync(7010)}", "Yes")).StatusCode);
            // Ordering by fSUID fixes the order of the expected pairs; fSUID is trimmed as above.
            var responses = (await fixture.QueryAsync("db:database", "SELECT fSUID, fRESPONSE FROM APPRSTAGESTATUS WHERE fISN = 7010 ORDER BY fSUID"))
                            .Select(r => (((string)r[0]).Trim(), (string)r[1]));
            // User 5's response is now 1 and user 6's is still 0, so the stage is not complete and
            // the state stays at 1.
            Assert.Equal(new[] { ("5", "1"), ("6", "0") }, responses);
            Assert.Equal(1L, Convert.ToInt64(await ScalarAsync("db:database", "SELECT fSTATE FROM DOCS WHERE fISN = 7010")));
            // Once user 5's response is recorded, a repeat approval by that user is refused with
            // 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await fixture.PostCommentAsync("api/ApprDocs?isn=7010&ts=AAAAAAAAAAA=", "Again")).StatusCode);

            var list = await fixture.GetJsonAsync("api/ApprDocs?Isn=7010", Lilit);
            string ts = Uri.EscapeDataString(list[0].GetProperty("ts").GetString());
            // Lilit's approval is the second one the stage needs, so it finishes the document.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync($"api/ApprDocs?isn=7010&ts={ts}", "Yes", Lilit)).StatusCode);
            Assert.Equal(2L, Convert.ToInt64(await ScalarAsync("db:database", "SELECT fSTATE FROM DOCS WHERE fISN = 7010")));
            // Completion removes every stage row of the document.
            Assert.Empty(await fixture.QueryAsync("db:database", "SELECT fISN FROM APPRSTAGESTATUS WHERE fISN = 7010"));
        }

        [Fact]
        public async Task ApprovingAPurchaseRequestOrdersItsMaterialsAndServices()
        {
            // Approving purchase request 7008 must order the materials and services it lists.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync($"api/ApprDocs?isn=7008&ts={await TsAsync(7008)}", "Go")).StatusCode);

            // Materials are joined from ORDERROWID to ORDERROWS through fROWID, and Single
            // requires exactly one ordered material for order 7008.
            var material = (await fixture.QueryAsync("db:database", "SELECT i.fMTISN, i.fPRICE, r.fTYPE, r.fOP, r.fQUANTITY FROM ORDERROWID i JOIN ORDERROWS r ON r.fROWID = i.fROWID WHERE i.fORDERISN = 7008")).Single();
            // Each column is cast to its expected type so that the whole row compares as one
            // tuple.
            Assert.Equal((9102, 18000m, "PR", "PRA", 5m), ((int)material[0], (decimal)material[1], (string)material[2], (string)material[3], (decimal)material[4]));
            // Services are joined the same way, through ORDERHIID and ORDERHI.
            var service = (await fixture.QueryAsync("db:database", "SELECT i.fCODE, h.fSUM FROM ORDERHIID i JOIN ORDERHI h ON h.fROWID = i.fROWID WHERE i.fORDERISN = 7008")).Single();
            Assert.Equal(("SRV01", 5000m), ((string)service[0], (decimal)service[1]));
            // The PurchReq folder entry of PR-0003 is checked by the four characters at offset 29
            // of its fSPEC.
            Assert.Equal("2001", ((string)await ScalarAsync("db:database", "SELECT fSPEC FROM FOLDERS WHERE fFOLDERID = 'PurchReq' AND fKEY = 'PR-0003'")).Substring(29, 4));
            Assert.Contains("APPRSTATUS:2", (string)await ScalarAsync("db:database", "SELECT fBODY FROM DOCS WHERE fISN = 7008"));
        }

        [Fact]
        public async Task RejectingFromDocsChecksTheTimestampAndRollsBack()
        {
            // A ts that is not the current one must be refused with 403 before anything is
            // written.
            var stale = await fixture.PostCommentAsync("api/Docs/PurchReq/Reject?isn=7001&ts=AAAAAAAAAAA=", "Too expensive");
            Assert.Equal(HttpStatusCode.Forbidden, stale.StatusCode);
            Assert.Contains("changed by another user", await stale.Content.ReadAsStringAsync());
            // The absence of an APPRLOG row for user 5 shows that the refused call left nothing
            // behind.
            Assert.Null(await ScalarAsync("db:database", "SELECT fACTION FROM APPRLOG WHERE fISN = 7001 AND fSUID = 5"));

            // With the current ts, the rejection goes through.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync($"api/Docs/PurchReq/Reject?isn=7001&ts={await TsAsync(7001)}", "Too expensive")).StatusCode);
            Assert.Equal(25L, Convert.ToInt64(await ScalarAsync("db:database", "SELECT fSTATE FROM DOCS WHERE fISN = 7001")));
            // Offset 29 of a PurchReq entry's fSPEC is the same field checked after approving
            // PR-0003 above, here read as one character.
            Assert.Equal("3", ((string)await ScalarAsync("db:database", "SELECT fSPEC FROM FOLDERS WHERE fFOLDERID = 'PurchReq' AND fKEY = 'PR-0001'")).Substring(29, 1));
            Assert.Null(await ScalarAsync("db:database", "SELECT fISN FROM APPRSTATUS WHERE fISN = 7001"));
            Assert.Equal("rejected", (string)await ScalarAsync("db:database", "SELECT fCOM FROM DOCLOG WHERE fISN = 7001"));
        }

        [Fact]
        public async Task OnlyRequestsAndContractsAreApprovedThroughTheApprovalManager()
        {
            // 7005 is not handled as a request or contract here, so approving it through ApprDocs
            // must be refused with 403.
            var response = await fixture.PostCommentAsync("api/ApprDocs?isn=7005&ts=AAAAAAAAAAA=", "OK");
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("can be approved or rejected here", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task VacationApplicationsAreApprovedRejectedAndRecalled()
        {
            // Vacation applications live in db:wages and use their own routes, which take no ts.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/ApprDocs/Approve?isn=5001", "Have a rest")).StatusCode);
            Assert.Equal(2L, Convert.ToInt64(await ScalarAsync("db:wages", "SELECT fSTATE FROM DOCS WHERE fISN = 5001")));
            Assert.Contains("APPRSTATUS:2", (string)await ScalarAsync("db:wages", "SELECT fBODY FROM DOCS WHERE fISN = 5001"));
            // The folder entry's fSPEC must end with 12 once its trailing padding is trimmed.
            Assert.EndsWith("12", ((string)await ScalarAsync("db:wages", "SELECT fSPEC FROM FOLDERS WHERE fISN = 5001")).TrimEnd());

            // Rejection marks the body APPRSTATUS:3 but leaves the state at 1, whereas approval
            // moves the state to 2.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/ApprDocs/Reject?isn=5002", "Not in July")).StatusCode);
            Assert.Contains("APPRSTATUS:3", (string)await ScalarAsync("db:wages", "SELECT fBODY FROM DOCS WHERE fISN = 5002"));
            Assert.Equal(1L, Convert.ToInt64(await ScalarAsync("db:wages", "SELECT fSTATE FROM DOCS WHERE fISN = 5002")));

            // Recall takes its comment in the query string, so the request is built and sent
            // directly instead of through PostCommentAsync.
            var recall = fixture.Request(HttpMethod.Post, "api/ApprDocs/RecallFromApproval?isn=5003&comment=later");
            Assert.Equal(HttpStatusCode.OK, (await fixture.Client.SendAsync(recall)).StatusCode);
            Assert.Contains("APPRSTATUS:0", (string)await ScalarAsync("db:wages", "SELECT fBODY FROM DOCS WHERE fISN = 5003"));

            // Approval, rejection and recall each end the approval, so none of the three documents
            // keeps an APPRSTATUS row.
            var done = (await fixture.QueryAsync("db:wages", "SELECT fISN FROM APPRSTATUS WHERE fISN IN (5001, 5002, 5003)"));
            Assert.Empty(done);
            // Once 5001 is out of approval, approving it again is refused with 403.
            var notInApproval = await fixture.PostCommentAsync("api/ApprDocs/Approve?isn=5001", "Again");
            Assert.Equal(HttpStatusCode.Forbidden, notInApproval.StatusCode);
        }
    }
}
