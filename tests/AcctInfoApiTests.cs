/*
 * Drives the ledger API end to end: each test builds a request body as a client would, sends it
 * through Program.Dispatch on an /AcctInfo/ route and reads the JSON reply. The constructor resets
 * the shared databases before every test, so each test starts with the same ledgers and users and
 * no open-ID bindings. Update calls write bindings that later Get and Delete calls read back, so
 * the order of posts within a test matters. A refusal comes back as Result "201" inside an HTTP
 * 200; only an unknown route gives a non-200 status.
 */
using System.Linq;
using Kingdee.DRAVEZA.MobWeb.ApiHost;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The five AcctInfo jobs through the API host's own dispatch, on the SQL Server stand-in.
    /// </summary>
    public class AcctInfoApiTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Prepare runs before every test and clears
        /// the binding rows the previous test left.
        /// </summary>
        public AcctInfoApiTests()
        {
            Database.Prepare();
        }

        /// <summary>
        /// Wraps the arguments in the envelope the host reads: ProductID at the top, the open ID
        /// under AuJSon, and user name, password and optional Data under BizJSon. Data is sent as
        /// JSON null when omitted and is otherwise serialized with its property names as given.
        /// Status 200 is asserted even for refused requests, because refusals are reported in the
        /// body's Result.
        /// </summary>
        private static JObject Post(string method, string productId, string openId, string userName, string password, object data = null)
        {
            int status;
            JObject request = new JObject(new JProperty("ProductID", productId), new JProperty("AuJSon", new JObject(new JProperty("OpenID", openId))),
                new JProperty("BizJSon", new JObject(new JProperty("UserName", userName), new JProperty("PassWord", password), new JProperty("Data", data == null ? null : JToken.FromObject(data)))));
            string json = Program.Dispatch("/AcctInfo/" + method, request.ToString(), out status);
            Assert.Equal(200, status);
            return JObject.Parse(json);
        }

        /// <summary>
        /// Projects the reply's Data array to its AcctName values in reply order, so comparisons
        /// with arrays also check that order.
        /// </summary>
        private static string[] Names(JObject response)
        {
            return response["Data"].Select(d => (string)d["AcctName"]).ToArray();
        }

        /// <summary>
        /// One binding row as an anonymous object; IsDefault is a string so tests can send both "1"
        /// and "True".
        /// </summary>
        private static object Binding(string id, string acctId, string userId, string userName, string isDefault)
        {
            return new { ID = id, AcctID = acctId, UserID = userId, UserName = userName, IsDefault = isDefault };
        }

        [Fact]
        public void GetAcctInfoListGivesTheLedgersWhereNameAndPasswordMatch()
        {
            // manager's password matches the stored form only in LedgerA, because LedgerB keeps
            // the form of "other". One ledger therefore comes back, carrying LedgerA's user ID 16
            // and no connection-string field.
            JObject response = Post("GetAcctInfoList", "S1S006S001", "o1", "manager", "secret");
            Assert.Equal("200", (string)response["Result"]);
            Assert.Equal("1", (string)response["TotalPage"]);
            Assert.Equal(new[] { "账套A" }, Names(response));
            Assert.Equal("16", (string)response["Data"][0]["UserID"]);
            Assert.Null(response["Data"][0]["DBCnnStr"]);
            // A second product ID gives the same single ledger.
            Assert.Equal(new[] { "账套A" }, Names(Post("GetAcctInfoList", "S1S013S001", "o1", "manager", "secret")));
        }

        [Fact]
        public void AUserWithoutStoredPasswordPassesOnlyWithAnEmptyPassword()
        {
            // guest exists in LedgerB and LedgerC with a NULL stored password, so any non-empty
            // password fails and an empty one passes.
            Assert.Empty(Names(Post("GetAcctInfoList", "S1S006S001", "o1", "guest", "anything")));
            Assert.Equal(new[] { "账套B" }, Names(Post("GetAcctInfoList", "S1S006S001", "o1", "guest", "")));
            // When nothing matches, GetAcctInfoList answers with an empty Data list, while
            // GetAcctInfoListNoOpenID answers Result 201 for the same input.
            Assert.Empty(Names(Post("GetAcctInfoList", "S1S003S004", "o1", "guest", "anything")));
            Assert.Equal("201", (string)Post("GetAcctInfoListNoOpenID", "S1S003S004", "o1", "guest", "anything")["Result"]);
            Assert.Equal(new[] { "商贸C" }, Names(Post("GetAcctInfoListNoOpenID", "S1S003S004", "o1", "guest", "")));
        }

        [Fact]
        public void KicEditionAndIndustryPickTheLedgers()
        {
            // Both ledgers named in this test come from AcctCommerce. S1S003S001 yields the row
            // with edition 1 and industry 0, S1S003S004 the row with edition 4 and industry 1, and
            // S1S003S002 yields neither.
            Assert.Equal(new[] { "商贸A" }, Names(Post("GetAcctInfoList", "S1S003S001", "o1", "manager", "secret")));
            Assert.Equal(new[] { "商贸C" }, Names(Post("GetAcctInfoList", "S1S003S004", "o1", "manager", "secret")));
            Assert.Empty(Names(Post("GetAcctInfoList", "S1S003S002", "o1", "manager", "secret")));
            // Where the list would be empty, the NoOpenID method sends this error message instead
            // of an empty list.
            JObject response = Post("GetAcctInfoListNoOpenID", "S1S003S002", "o1", "manager", "secret");
            Assert.Equal("失败：用户名或者密码错误！", (string)response["ErrMsg"]);
        }

        [Fact]
        public void GetAcctInfoListNoOpenIDLeavesOutBoundLedgersAndRefusesAWrongPassword()
        {
            // Ledger 2 is first bound to o1, so NoOpenID drops it for o1 but still lists it for
            // o2, which shows the exclusion is per open ID.
            Post("UpdateAcctInfoList", "S1S006S001", "o1", "guest", "", new[] { Binding("", "2", "18", "guest", "1") });
            Assert.Empty(Names(Post("GetAcctInfoListNoOpenID", "S1S006S001", "o1", "guest", "")));
            Assert.Equal(new[] { "账套B" }, Names(Post("GetAcctInfoListNoOpenID", "S1S006S001", "o2", "guest", "")));

            // "wrong" matches neither stored form for manager, so the reply is 201 with the same
            // message as an empty match.
            JObject response = Post("GetAcctInfoListNoOpenID", "S1S006S001", "o1", "manager", "wrong");
            Assert.Equal("201", (string)response["Result"]);
            Assert.Equal("失败：用户名或者密码错误！", (string)response["ErrMsg"]);
        }

        [Fact]
        public void UpdateAndGetAcctInfoListByOpenIDKeepOneDefault()
        {
            // UserName and PassWord in BizJSon are empty here; the user comes from each binding
            // row. Ledger 9 is absent from t_ad_kdAccount_gl, and the row count below shows it
            // leaves no binding, so only ledger 1 is listed.
            JObject saved = Post("UpdateAcctInfoList", "S1S006S001", "o1", "", "", new[] { Binding("", "1", "16", "manager", "1"), Binding("", "9", "16", "manager", "0") });
            Assert.Equal("200", (string)saved["Result"]);
            JObject bound = Post("GetAcctInfoListByOpenID", "S1S006S001", "o1", "", "");
            Assert.Equal(new[] { "账套A" }, Names(bound));
            JToken first = bound["Data"][0];
            Assert.Equal("16", (string)first["UserID"]);
            Assert.Equal("manager", (string)first["UserName"]);
            Assert.Equal("1", (string)first["IsDefault"]);
            // This product's bindings are stored in AcctCtl's t_op_OpenUser.
            Assert.Equal(1, Database.Query(Database.AcctCtl, "SELECT FID FROM t_op_OpenUser").Rows.Count);

            // IsDefault "True" also counts as default, and the new default clears ledger 1's flag,
            // so sorted by AcctID the flags read 0 then 1.
            Post("UpdateAcctInfoList", "S1S006S001", "o1", "", "", new[] { Binding("", "2", "18", "guest", "True") });
            bound = Post("GetAcctInfoListByOpenID", "S1S006S001", "o1", "", "");
            Assert.Equal(new[] { "0", "1" }, bound["Data"].OrderBy(d => (string)d["AcctID"]).Select(d => (string)d["IsDefault"]).ToArray());

            // Passing the stored ID of ledger 1's binding updates that row with default 1, which
            // moves the flag back to 1 then 0.
            Post("UpdateAcctInfoList", "S1S006S001", "o1", "", "", new[] { Binding((string)first["ID"], "1", "16", "manager", "1") });
            bound = Post("GetAcctInfoListByOpenID", "S1S006S001", "o1", "", "");
            Assert.Equal(new[] { "1", "0" }, bound["Data"].OrderBy(d => (string)d["AcctID"]).Select(d => (string)d["IsDefault"]).ToArray());
        }

        [Fact]
        public void DeleteAcctInfoListDeletesTheListedBindings()
        {
            Post("UpdateAcctInfoList", "S1S006S001", "o1", "", "", new[] { Binding("", "1", "16", "manager", "1"), Binding("", "2", "18", "guest", "0") });
            // The order of the listed bindings is not assumed: the test deletes whichever comes
            // first and expects only the other to remain.
            JToken[] bound = Post("GetAcctInfoListByOpenID", "S1S006S001", "o1", "", "")["Data"].ToArray();
            // Each element of Data carries only the ID of a binding to delete.
            JObject deleted = Post("DeleteAcctInfoList", "S1S006S001", "o1", "", "", new[] { new { ID = (string)bound[0]["ID"] } });
            Assert.Equal("200", (string)deleted["Result"]);
            Assert.Equal(new[] { (string)bound[1]["AcctName"] }, Names(Post("GetAcctInfoListByOpenID", "S1S006S001", "o1", "", "")));
        }

        [Fact]
        public void UnknownProductControllerOrMethodAreRefused()
        {
            // An unknown product ID still gets HTTP 200, with Result 201 in the body.
            Assert.Equal("201", (string)Post("GetAcctInfoList", "S9S999S999", "o1", "manager", "secret")["Result"]);
            int status;
            // A controller other than AcctInfo, or a method AcctInfo does not serve, gets HTTP 404
            // whatever the body.
            Program.Dispatch("/Nothing/GetAcctInfoList", "{}", out status);
            Assert.Equal(404, status);
            Program.Dispatch("/AcctInfo/InitiaConfig", "{}", out status);
            Assert.Equal(404, status);
        }
    }
}
