/*
 * Exercises the Docs endpoints: reading documents of several types by type name and ISN, checking
 * how field values and grid cells are typed in the JSON, and approving or rejecting documents.
 * Approval tests post a comment through ServiceFixture.PostCommentAsync, then read DOCS, FOLDERS
 * and related tables directly with QueryAsync to see what the service wrote. Those writes stay in
 * the database the whole "Service" collection shares.
 */
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace QuataVik.Enterpise.Service.Tests
{
    /// <summary>
    /// Documents with their fields and grids as their definitions describe them, and their approval.
    /// </summary>
    [Collection("Service")]
    public class DocsTests
    {
        private readonly ServiceFixture fixture;

        public DocsTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Single throws when no field or more than one field has this name, which fails the test.
        /// </summary>
        private static JsonElement Field(JsonElement doc, string name)
        {
            return doc.GetProperty("fields").EnumerateArray().Single(f => f.GetProperty("name").GetString() == name);
        }

        [Theory]
        [InlineData("PurchReq", 7006, "DIVISION", "Head office", "01")]
        [InlineData("IODemReq", 7002, "REQUESTER", "Supply department", "D01")]
        [InlineData("CnCont", 7003, "PARTNAME", "P0007", "")]
        [InlineData("RecTaxAc", 7004, "APPRINFOSENDER", "Gor Manukyan", "8")]
        [InlineData("SOOrder", 7005, "SUPPLNAME", "Paper World LLC", "")]
        [InlineData("VacAppl", 5004, "EMPLNAME", "Sargsyan Davit", "")]
        public async Task DocsShowEachDocumentTypeWithItsLookups(string docType, int isn, string field, string value, string code)
        {
            // Each row pairs a document type with a seeded ISN and one field whose value and code
            // are both checked; code is an empty string in three of the six rows.
            var doc = await fixture.GetJsonAsync($"api/Docs/{docType}?isn={isn}");
            Assert.Equal(docType, doc.GetProperty("docType").GetString());
            Assert.Equal(isn, doc.GetProperty("isn").GetInt32());
            Assert.Equal(value, Field(doc, field).GetProperty("value").GetString());
            Assert.Equal(code, Field(doc, field).GetProperty("code").GetString());
            // Only checks that some fields exist; their order is not compared.
            var orders = doc.GetProperty("fields").EnumerateArray().Select(f => f.GetProperty("name").GetString()).ToList();
            Assert.NotEmpty(orders);
        }

        [Fact]
        public async Task DocsConvertFieldsAndGridsByTheirTypes()
        {
            // hy-AM makes the caption come back in Armenian; the date field is serialized as an
            // ISO string with a midnight time.
            var doc = await fixture.GetJsonAsync("api/Docs/RecTaxAc?isn=7004", language: "hy-AM");
            Assert.Equal("Ստացված հաշիվ-ապրանքագիր", doc.GetProperty("caption").GetString());
            Assert.Equal("2024-05-24T00:00:00", Field(doc, "SUPPDATE").GetProperty("value").GetString());
            Assert.Equal("Ստուգել գները", Field(doc, "MEMO").GetProperty("value").GetString());
            // Grid rows are arrays of name/value cells; the PRCOUNT cell of the first row in the
            // first grid must be a JSON number equal to 10.
            var row = doc.GetProperty("grids")[0].GetProperty("rows")[0];
            Assert.Equal(10m, row.EnumerateArray().Single(c => c.GetProperty("name").GetString() == "PRCOUNT").GetProperty("value").GetDecimal());

            var purchase = await fixture.GetJsonAsync("api/Docs/PurchReq?isn=7006");
            // The PurchReq date still comes as a string, holding DateTime.MinValue in ISO form
            // rather than null.
            Assert.Equal(JsonValueKind.String, Field(purchase, "DUEDATE").GetProperty("value").ValueKind);
            Assert.Equal("0001-01-01T00:00:00", Field(purchase, "DUEDATE").GetProperty("value").GetString());
        }

        [Fact]
        public async Task InvoiceIsApprovedAndRejectedThroughTheDocument()
        {
            // Approval must set DOCS.fSTATE to 2, add APPRSTATUS:2 to fBODY and put '2' at offset
            // 233 of the FOLDERS fSPEC; Convert.ToInt64 lets the state check hold whatever integer
            // type the reader returns.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/Docs/RecTaxAc/Approve?isn=7004", "Checked")).StatusCode);
            var approved = await fixture.QueryAsync("db:database", "SELECT d.fSTATE, d.fBODY, f.fSPEC FROM DOCS d JOIN FOLDERS f ON f.fISN = d.fISN AND f.fFOLDERID = 'RecTaxAc' WHERE d.fISN = 7004");
            Assert.Equal(2L, System.Convert.ToInt64(approved[0][0]));
            Assert.Contains("APPRSTATUS:2", (string)approved[0][1]);
            Assert.Equal('2', ((string)approved[0][2])[233]);

            // Rejecting invoice 7007 sets fSTATE to 1 and '3' at the same offset; afterwards
            // neither document has a row left in APPRSTATUS.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/Docs/RecTaxAc/Reject?isn=7007", "Wrong sum")).StatusCode);
            var rejected = await fixture.QueryAsync("db:database", "SELECT d.fSTATE, f.fSPEC FROM DOCS d JOIN FOLDERS f ON f.fISN = d.fISN AND f.fFOLDERID = 'RecTaxAc' WHERE d.fISN = 7007");
            Assert.Equal(1L, System.Convert.ToInt64(rejected[0][0]));
            Assert.Equal('3', ((string)rejected[0][1])[233]);
            Assert.Empty(await fixture.QueryAsync("db:database", "SELECT fISN FROM APPRSTATUS WHERE fISN IN (7004, 7007)"));
        }

        [Fact]
        public async Task PurchaseOrderApprovalStoresItsOrdersAndContractFacts()
        {
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/Docs/SOOrder/Approve?isn=7005", "Order it")).StatusCode);
            // two packs of five boxes: ten boxes at 2500
            var operations = (await fixture.QueryAsync("db:database", "SELECT r.fTYPE, r.fQUANTITY, r.fQUANTITYOP, r.fPRICEOP FROM ORDERROWS r JOIN ORDERROWID i ON i.fROWID = r.fROWID WHERE i.fORDERISN = 7005 ORDER BY r.fTYPE"))
                             .Select(r => ((string)r[0], (decimal)r[1], (decimal)r[2], (decimal)r[3]));
            // The query orders by fTYPE, so BS must come before SS in the compared array.
            Assert.Equal(new[] { ("BS", 10m, 2m, 2500m), ("SS", 10m, 2m, 2500m) }, operations);
            // Single requires exactly one contract fact based on this order.
            var fact = (await fixture.QueryAsync("db:database", "SELECT fOBJECT, fWORKCODE, fCONTRSUM FROM CONTRHI WHERE fBASE = 7005")).Single();
            Assert.Equal((7003, "MT001", 30000m), ((int)fact[0], (string)fact[1], (decimal)fact[2]));
            // The remainder on contract 7003 must equal the fact's sum.
            Assert.Equal(30000m, (decimal)(await fixture.QueryAsync("db:database", "SELECT fCONTRREM FROM CONTRREST WHERE fOBJECT = 7003")).Single()[0]);
            var order = (await fixture.QueryAsync("db:database", "SELECT d.fSTATE, f.fSPEC FROM DOCS d JOIN FOLDERS f ON f.fISN = d.fISN AND f.fFOLDERID = 'SOOrder' WHERE d.fISN = 7005")).Single();
            Assert.Equal(2L, System.Convert.ToInt64(order[0]));
            Assert.Equal("201", ((string)order[1]).Substring(23, 3));

            // Rejecting order 7009 sets state 1 and '3' at offset 23, and must leave no ORDERROWID
            // link for it.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/Docs/SOOrder/Reject?isn=7009", "No")).StatusCode);
            var rejected = (await fixture.QueryAsync("db:database", "SELECT d.fSTATE, f.fSPEC FROM DOCS d JOIN FOLDERS f ON f.fISN = d.fISN AND f.fFOLDERID = 'SOOrder' WHERE d.fISN = 7009")).Single();
            Assert.Equal(1L, System.Convert.ToInt64(rejected[0]));
            Assert.Equal('3', ((string)rejected[1])[23]);
            Assert.Empty(await fixture.QueryAsync("db:database", "SELECT fROWID FROM ORDERROWID WHERE fORDERISN = 7009"));
        }

        [Fact]
        public async Task VacationApplicationIsApprovedAndRejectedThroughTheDocument()
        {
            // Same flow as the invoice, but in the db:wages database, with folder id
            // VacationApplication while the route says VacAppl, and the status character at offset
            // 40 of fSPEC.
            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/Docs/VacAppl/Approve?isn=5005", "Enjoy")).StatusCode);
            var approved = (await fixture.QueryAsync("db:wages", "SELECT d.fSTATE, d.fBODY, f.fSPEC FROM DOCS d JOIN FOLDERS f ON f.fISN = d.fISN AND f.fFOLDERID = 'VacationApplication' WHERE d.fISN = 5005")).Single();
            Assert.Equal(2L, System.Convert.ToInt64(approved[0]));
            Assert.Contains("APPRSTATUS:2", (string)approved[1]);
            Assert.Equal('2', ((string)approved[2])[40]);

            Assert.Equal(HttpStatusCode.OK, (await fixture.PostCommentAsync("api/Docs/VacAppl/Reject?isn=5006", "Year end")).StatusCode);
            var rejected = (await fixture.QueryAsync("db:wages", "SELECT d.fSTATE, f.fSPEC FROM DOCS d JOIN FOLDERS f ON f.fISN = d.fISN AND f.fFOLDERID = 'VacationApplication' WHERE d.fISN = 5006")).Single();
            Assert.Equal(1L, System.Convert.ToInt64(rejected[0]));
            Assert.Equal('3', ((string)rejected[1])[40]);
            // Neither application may keep a row in APPRSTATUS after approval or rejection.
            Assert.Empty(await fixture.QueryAsync("db:wages", "SELECT fISN FROM APPRSTATUS WHERE fISN IN (5005, 5006)"));
        }
    }
}
