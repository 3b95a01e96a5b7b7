// Stand-in for the payment gateway server: the merchant web API 1.0 (/api/merchantwebapi/vN/..., replies
// wrapped in {"Item": ...}) and 2.0 (/api/authenticate/get_token, snake_case /api/merchantwebapi/...), and
// the plain pages the screens open (payment method, PayNow, trust account, boarding, notifications,
// reports, schedules, penny test). State lives in memory: what one call creates the next one reads.
// It bills nothing by itself: a PayNow request stays unpaid until its page is submitted, and a
// schedule's payment is taken only when /gateway/run_schedule_payment is called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PaymentGateway
{
    public class GatewayServer : IDisposable
    {
        public const string DefaultApplicationId = "lt-dev-application";

        private readonly HttpListener _listener = new HttpListener();
        private readonly HashSet<string> _applications;
        private readonly object _lock = new object();
        private Thread _loop;
        private int _next = 1000;

        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();            // token -> customer
        private readonly Dictionary<int, Txn> _txns = new Dictionary<int, Txn>();
        private readonly Dictionary<string, PayNowRequest> _payNow = new Dictionary<string, PayNowRequest>();
        private readonly Dictionary<string, Schedule> _schedules = new Dictionary<string, Schedule>();
        private readonly Dictionary<string, JObject> _methods = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _accounts = new Dictionary<string, JObject>();         // 1.0 registrations by account id
        private readonly Dictionary<string, JObject> _merchants = new Dictionary<string, JObject>();        // 2.0 registrations by customer id
        private readonly Dictionary<string, JObject> _scheduleSessions = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> _trustAccounts = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> _notifications = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _payerMappings = new Dictionary<string, string>();
        private readonly HashSet<string> _pennyTested = new HashSet<string>();

        public GatewayServer(int port, IEnumerable<string> applicationIds)
        {
            Port = port;
            _applications = new HashSet<string>(applicationIds);
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public void Start()
        {
            _listener.Start();
            _loop = new Thread(Loop) { IsBackground = true, Name = "PaymentGateway" };
            _loop.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        // ---------------------------------------------------------------- plumbing

        private class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json";
            public byte[] Body;
        }

        private class GatewayException : Exception
        {
            public readonly int Status;
            public GatewayException(int status, string message) : base(message) { Status = status; }
        }

        private class Req
        {
            public string Method, Prefix, Body;
            public string[] Segs;
            public System.Collections.Specialized.NameValueCollection Query, Form;
            public string Customer;
            public string Q(string name) => Query[name] ?? "";
            public string F(string name) => Form?[name] ?? "";
            public JObject Json => string.IsNullOrWhiteSpace(Body) ? new JObject() : JObject.Parse(Body);
        }

        private void Serve(HttpListenerContext ctx)
        {
            var req = new Req { Method = ctx.Request.HttpMethod.ToUpperInvariant(), Query = ctx.Request.QueryString };
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                req.Body = reader.ReadToEnd();
            if ((ctx.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
                req.Form = HttpUtility.ParseQueryString(req.Body);

            var segs = ctx.Request.Url.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // A base URL may carry an environment segment (e.g. http://127.0.0.1:5110/dev): keep it for the URLs handed out.
            req.Prefix = BaseUrl;
            if (segs.Count > 0 && (segs[0] == "dev" || segs[0] == "stage" || segs[0] == "test"))
            {
                req.Prefix += "/" + segs[0];
                segs.RemoveAt(0);
            }
            req.Segs = segs.ToArray();

            var v2 = !(segs.Count > 2 && segs[0] == "api" && segs[1] == "merchantwebapi" && IsVersion(segs[2]));
            Reply reply;
            try
            {
                lock (_lock)
                    reply = Route(req, ctx.Request.Headers["Authorization"]);
            }
            catch (GatewayException ex)
            {
                reply = Error(ex.Status, ex.Message, v2);
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is NullReferenceException || ex is InvalidCastException)
            {
                reply = Error(400, "The request is invalid. " + ex.Message, v2);
            }

            try
            {
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType;
                ctx.Response.ContentLength64 = reply.Body.Length;
                ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException) { }   // the client is gone, or Mono answered already (411 to a POST with no body)
        }

        private static bool IsVersion(string s) => s.Length > 1 && s[0] == 'v' && s.Skip(1).All(char.IsDigit);

        // 1.0 errors carry HttpStatus/Message/DisplayMessage, 2.0 errors status/error; the client reads both.
        private static Reply Error(int status, string message, bool v2)
        {
            JObject body = v2
                ? new JObject { ["status"] = status, ["error"] = message }
                : new JObject { ["HttpStatus"] = status, ["Message"] = message, ["DisplayMessage"] = message };
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)) };
        }

        private static Reply Json(JToken body) => new Reply { Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)) };
        private static Reply Item(JToken item) => Json(new JObject { ["Item"] = item, ["HttpStatus"] = 200, ["Message"] = "Success" });
        private static JObject Ok() => new JObject { ["ResultValue"] = "SUCCESS", ["ResultCode"] = "00", ["ResultMessage"] = "" };

        private static Reply Html(string title, string body)
        {
            var page = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + HttpUtility.HtmlEncode(title) + "</title></head><body><h1>"
                       + HttpUtility.HtmlEncode(title) + "</h1>" + body + "</body></html>";
            return new Reply { ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(page) };
        }

        // Whole amounts go out as JSON integers: the 1.0 models read them into int.
        private static JToken Number(double v) => v == Math.Floor(v) ? new JValue((long)v) : new JValue(v);

        private string NextId() => (_next++).ToString(CultureInfo.InvariantCulture);

        private static string TextOf(JObject o, string name) => (string)o?.GetValue(name, StringComparison.OrdinalIgnoreCase) ?? "";
        private static double NumberOf(JObject o, string name) { var t = o?.GetValue(name, StringComparison.OrdinalIgnoreCase); return t == null || t.Type == JTokenType.Null ? 0 : (double)t; }
        private static bool FlagOf(JObject o, string name) { var t = o?.GetValue(name, StringComparison.OrdinalIgnoreCase); return t != null && t.Type == JTokenType.Boolean && (bool)t; }

        private static DateTime Date(string text, string what)
        {
            DateTime d;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                throw new GatewayException(400, what + " is not a valid date.");
            return d.Date;
        }

        private void Authorize(Req req, string authorization)
        {
            var token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7).Trim() : null;
            string customer;
            if (token == null || !_tokens.TryGetValue(token, out customer))
                throw new GatewayException(401, "Authorization has been denied for this request.");
            req.Customer = customer;
        }

        private string IssueToken(string customer)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = customer;
            return token;
        }

        // ---------------------------------------------------------------- routing

        private Reply Route(Req req, string authorization)
        {
            var s = req.Segs;
            if (s.Length >= 3 && s[0] == "api" && s[1] == "authenticate" && s[2] == "get_token")
            {
                var app = req.Q("applicationId");
                if (!_applications.Contains(app)) throw new GatewayException(401, "Unknown application id.");
                return Json(new JObject { ["token"] = IssueToken("app:" + app) });
            }
            if (s.Length >= 3 && s[0] == "api" && s[1] == "merchantwebapi")
            {
                if (IsVersion(s[2]))
                {
                    var rest = string.Join("/", s.Skip(3));
                    if (!(req.Method == "POST" && rest.Equals("authentication/token", StringComparison.OrdinalIgnoreCase)))
                        Authorize(req, authorization);
                    return V1(req, s.Skip(3).ToArray(), authorization);
                }
                Authorize(req, authorization);
                return V2(req, s.Skip(2).ToArray());
            }
            if (s.Length == 2 && s[0] == "gateway" && s[1] == "run_schedule_payment" && req.Method == "POST")
                return Json(RunSchedulePayment(FindSchedule(req.Q("scheduleId")), req.Q("outcome")));
            return Page(req);
        }

        private static bool Is(string[] s, params string[] route)
        {
            if (s.Length != route.Length) return false;
            for (var i = 0; i < s.Length; i++)
                if (route[i] != "*" && !s[i].Equals(route[i], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        // ---------------------------------------------------------------- 1.0

        private Reply V1(Req req, string[] s, string authorization)
        {
            var m = req.Method;
            if (m == "POST" && Is(s, "authentication", "token"))
            {
                var body = req.Json;
                if (!_applications.Contains(TextOf(body, "ApplicationIdentifier")))
                    throw new GatewayException(401, "Unknown application identifier.");
                if (TextOf(body, "CustomerIdentifier") == "")
                    throw new GatewayException(400, "CustomerIdentifier is required.");
                return Item(IssueToken(TextOf(body, "CustomerIdentifier")));
            }
            if (m == "GET" && Is(s, "authentication", "RefreshToken"))
            {
                _tokens.Remove(authorization.Substring(7).Trim());
                return Item(IssueToken(req.Customer));
            }

            if (m == "POST" && Is(s, "payment", "ProcessPayment"))
            {
                var body = req.Json;
                var amount = NumberOf(body, "Amount");
                if (amount <= 0) throw new GatewayException(400, "Amount must be greater than zero.");
                if (TextOf(body, "PayerId") == "" || TextOf(body, "PaymentMethodId") == "") throw new GatewayException(400, "PayerId and PaymentMethodId are required.");
                var t = NewTxn(amount, TextOf(body, "PaymentMethodId"), TextOf(body, "MerchantProfileId"), "ProcessPayment");
                t.PayerId = TextOf(body, "PayerId");
                return Item(new JObject { ["Transaction"] = V1Transaction(t, amount), ["RequestResult"] = Ok() });
            }
            if (m == "POST" && Is(s, "payment", "VoidPayment"))
            {
                var t = FindTxn(TextOf(req.Json, "TransactionHistoryId"));
                if (!t.Voidable) throw new GatewayException(400, "Transaction " + t.Id + " can not be voided.");
                t.Status = "Voided";
                return Item(new JObject { ["Transaction"] = V1Transaction(t, t.Amount), ["RequestResult"] = Ok() });
            }
            if (m == "POST" && Is(s, "payment", "RefundPayment"))
            {
                var body = req.Json;
                var t = FindTxn(TextOf(body, "TransactionHistoryId"));
                var amount = NumberOf(body, "Amount");
                if (!t.Refundable || amount <= 0 || amount > t.Amount - t.Refunded)
                    throw new GatewayException(400, "Transaction " + t.Id + " can not be refunded by " + amount + ".");
                t.Refunded += amount;
                t.Status = t.Refunded >= t.Amount ? "Refunded" : "PartiallyRefunded";
                var refund = NewTxn(-amount, t.PaymentMethodId, t.MerchantId, "Refund");
                refund.Status = "Refund";
                return Item(new JObject { ["Transaction"] = V1Transaction(refund, amount), ["RequestResult"] = Ok() });
            }
            if (m == "GET" && Is(s, "payment", "TransactionStatus", "*"))
            {
                var t = FindTxn(s[2]);
                return Item(new JObject { ["IsVoidable"] = t.Voidable, ["IsRefundable"] = t.Refundable, ["IsReversible"] = false, ["TxnStatus"] = t.Status });
            }

            if (m == "POST" && Is(s, "paynow", "paymentrequest"))
            {
                var body = req.Json;
                if (NumberOf(body, "Amount") <= 0) throw new GatewayException(400, "Amount must be greater than zero.");
                var p = NewPayNow(body, "1.0", NumberOf(body, "Amount"), TextOf(body, "MerchantProfileId"), req.Prefix);
                return Item(new JObject { ["PayNowTokenId"] = p.Id, ["PayNowUrl"] = p.Url, ["Status"] = p.V1Status });
            }
            if (m == "DELETE" && Is(s, "paynow", "paymentrequest"))
            {
                var p = FindPayNow(req.Q("payNowTokenId"));
                DeletePayNow(p);
                return Item(new JObject { ["PayNowTokenId"] = p.Id, ["Status"] = p.V1Status });
            }
            if (m == "GET" && Is(s, "paynow", "paymentrequest", "status"))
            {
                var p = FindPayNow(req.Q("payNowTokenId"));
                return Item(new JObject { ["PayNowTokenId"] = p.Id, ["Status"] = p.V1Status });
            }
            if (m == "GET" && Is(s, "paynow", "payment", "status"))
            {
                if (req.Q("payNowTokenId") != "")
                    return Item(new JArray(V1PaymentStatus(FindPayNow(req.Q("payNowTokenId")))));
                var from = Date(req.Q("startDateTime"), "startDateTime");
                var to = Date(req.Q("endDate"), "endDate").AddDays(1);
                var wanted = int.Parse(req.Q("payNowStatus"), CultureInfo.InvariantCulture);
                var list = _payNow.Values.Where(p => p.Version == "1.0" && p.V1StatusNumber == wanted)
                    .Where(p => (p.PaidOn ?? p.Created) >= from && (p.PaidOn ?? p.Created) < to)
                    .Select(V1PaymentStatus);
                return Item(new JArray(list));
            }

            if (s.Length >= 2 && s[0].Equals("paymentSchedule", StringComparison.OrdinalIgnoreCase))
                return V1Schedules(req, s);

            if (m == "POST" && Is(s, "registration", "SaveRegistration"))
            {
                var body = req.Json;
                if (TextOf(body, "LegalName") == "" || TextOf(body, "EIN") == "") throw new GatewayException(400, "LegalName and EIN are required.");
                var id = NextId();
                var account = new JObject
                {
                    ["AccountId"] = id, ["Approved"] = false, ["EIN"] = TextOf(body, "EIN"), ["AgreeToTerms"] = false,
                    ["AccountIsReady"] = "false", ["IsSoleProprietor"] = false, ["MerchantProfileId"] = NextId(),
                    ["MerchantAccountNumber"] = "M" + id, ["TierName"] = TextOf(body, "TierName"), ["Status"] = 1,
                    ["AgreementUrl"] = req.Prefix + "/boarding?accountId=" + id, ["Customer"] = req.Customer
                };
                _accounts[id] = account;
                return Item(Public(account));
            }
            if (m == "GET" && Is(s, "registration", "accounts"))
                return Item(new JArray(_accounts.Values.Where(a => (string)a["Customer"] == req.Customer).Select(Public)));

            if (m == "POST" && Is(s, "reporting", "report"))
            {
                var body = req.Json;
                var merchants = (body.GetValue("MerchantAccounts", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray())
                    .Select(a => TextOf((JObject)a, "MerchantId")).Where(x => x != "").ToList();
                var name = TextOf(body, "ReportName");
                var csv = Report(name, merchants, Date(TextOf(body, "StartDate"), "StartDate"), Date(TextOf(body, "EndDate"), "EndDate"), name == "AbacusCB");
                return new Reply { ContentType = "text/csv", Body = Encoding.UTF8.GetBytes(csv) };
            }
            throw new GatewayException(404, "No such route: " + string.Join("/", s));
        }

        private static JObject Public(JObject account)
        {
            var copy = (JObject)account.DeepClone();
            copy.Remove("Customer");
            return copy;
        }

        private static JObject V1Transaction(Txn t, double gross)
        {
            var fee = t.Amount > 0 ? Math.Round(gross * 0.029) + 30 : 0;
            return new JObject
            {
                ["RequestCode"] = Ok(), ["AVSCode"] = "Y", ["AuthorizationCode"] = "A" + t.Id, ["TransactionHistoryId"] = t.Id,
                ["GrossAmt"] = Number(gross), ["NetAmt"] = Number(gross - fee), ["PerTransFee"] = t.Amount > 0 ? 30 : 0, ["Rate"] = 2.9,
                ["GrossAmtLessNetAmt"] = Number(fee), ["TransactionId"] = t.TransactionId, ["CVVResponseCode"] = "M"
            };
        }

        private JObject V1PaymentStatus(PayNowRequest p)
        {
            var t = p.TxnId.HasValue ? _txns[p.TxnId.Value] : null;
            string receipt = null;
            if (t != null)
            {
                receipt = new JObject
                {
                    ["Amount"] = t.Amount, ["AuthorizationCode"] = "A" + t.Id, ["TransactionId"] = t.Id,
                    ["TimeUtc"] = t.Created.ToUniversalTime().ToString("o"), ["PaymentDate"] = t.Created.ToString("yyyy-MM-dd"),
                    ["FirmName"] = TextOf(p.Request, "HeaderTitle"), ["AccountName"] = t.AccountName, ["InvoiceNumber"] = TextOf(p.Request, "InvoiceId"),
                    ["PaymentMethodType"] = t.MethodType, ["AccountNumber"] = t.AccountNumber
                }.ToString(Formatting.None);
            }
            return new JObject { ["PayNowTokenId"] = p.Id, ["Status"] = p.V1Status, ["ReceiptEmailJson"] = receipt, ["TransactionHistoryId"] = t?.Id.ToString() };
        }

        private Reply V1Schedules(Req req, string[] s)
        {
            var m = req.Method;
            var kind = s[1].ToLowerInvariant();
            if (m == "POST" && s.Length == 2)
            {
                var types = new[] { "singlepayment", "weeklypayments", "biweeklypayments", "monthlypayments", "semimonthlypayments", "quarterlypayments" };
                var type = Array.IndexOf(types, kind);
                if (type < 0) throw new GatewayException(404, "No such schedule type: " + s[1]);
                var sc = NewSchedule(req.Json, type, "1.0");
                return Item(new JObject { ["PaymentSchedule"] = sc.V1Dto(), ["RequestResult"] = Ok() });
            }
            if (s.Length == 2 && m == "DELETE")
            {
                var sc = FindSchedule(s[1]);
                sc.Status = ScheduleStatus.Deleted;
                return Item(new JObject { ["PaymentSchedule"] = sc.V1Dto(), ["RequestResult"] = Ok() });
            }
            if (s.Length == 2 && m == "PUT")
            {
                var sc = FindSchedule(s[1]);
                if (sc.Status == ScheduleStatus.Deleted) throw new GatewayException(400, "A deleted schedule can not be changed.");
                foreach (var p in req.Json.Properties())
                    if (p.Value.Type != JTokenType.Null && !(p.Value.Type == JTokenType.String && (string)p.Value == ""))
                        sc.Request[p.Name] = p.Value;
                return Item(new JObject { ["PaymentSchedule"] = sc.V1Dto(), ["RequestResult"] = Ok() });
            }
            if (m == "POST" && kind == "suspendschedule" && s.Length == 4)
            {
                var sc = FindSchedule(s[2]);
                if (sc.Status != ScheduleStatus.Active) throw new GatewayException(400, "Only an active schedule can be suspended.");
                sc.SuspendFrom = Date(s[3], "Suspension date");
                sc.Status = sc.SuspendFrom <= DateTime.Today ? ScheduleStatus.Suspended : ScheduleStatus.SuspensionPending;
                return Item(new JObject { ["PaymentScheduleStatus"] = sc.V1Status(), ["RequestResult"] = Ok() });
            }
            if (m == "POST" && kind == "cancelschedulesuspension" && s.Length == 3)
            {
                var sc = FindSchedule(s[2]);
                if (sc.Status != ScheduleStatus.SuspensionPending && sc.Status != ScheduleStatus.Suspended)
                    throw new GatewayException(400, "The schedule is not suspended.");
                sc.Status = ScheduleStatus.Active;
                sc.SuspendFrom = null;
                return Item(new JObject { ["PaymentScheduleStatus"] = sc.V1Status(), ["RequestResult"] = Ok() });
            }
            if (m == "POST" && kind == "resumeschedule" && s.Length == 4)
            {
                var sc = FindSchedule(s[2]);
                if (sc.Status != ScheduleStatus.Suspended && sc.Status != ScheduleStatus.SuspensionPending)
                    throw new GatewayException(400, "The schedule is not suspended.");
                var resume = Date(s[3], "Resumption date");
                // Payments that fell due while suspended are skipped.
                foreach (var due in sc.Pending().Where(d => d < resume && (!sc.SuspendFrom.HasValue || d >= sc.SuspendFrom.Value)).ToList())
                    sc.Skipped.Add(due);
                sc.ResumedOn = resume;
                sc.SuspendFrom = null;
                sc.Status = ScheduleStatus.Active;
                return Item(new JObject { ["PaymentScheduleStatus"] = sc.V1Status(), ["RequestResult"] = Ok() });
            }
            if (m == "GET" && kind == "schedulestatus" && s.Length == 3)
            {
                var sc = FindSchedule(s[2]);
                var method = _methods.ContainsKey(sc.PaymentMethodId) ? TextOf(_methods[sc.PaymentMethodId], "Type") + " " + TextOf(_methods[sc.PaymentMethodId], "AccountNumber") : sc.PaymentMethodId;
                return Item(new JObject
                {
                    ["PaymentMethod"] = method, ["Description"] = sc.Description, ["PaymentSchedule"] = sc.V1Dto(),
                    ["PaymentScheduleStatus"] = sc.V1Status(), ["RequestResult"] = Ok()
                });
            }
            if (m == "GET" && kind == "successfulpayments" && s.Length == 3)
                return Item(Payments(FindSchedule(s[2]), "success"));
            if (m == "GET" && (kind == "failingpayments" || kind == "failedpayments" || kind == "pendingpayments") && s.Length == 4)
            {
                var sc = FindSchedule(s[3]);
                if (sc.MerchantProfileId != s[2]) throw new GatewayException(404, "No schedule " + s[3] + " for merchant profile " + s[2] + ".");
                return Item(Payments(sc, kind.Replace("payments", "")));
            }
            if (m == "GET" && (kind == "schedules" || kind == "suspendedschedules") && s.Length == 3)
            {
                var list = _schedules.Values.Where(x => x.Version == "1.0" && x.MerchantProfileId == s[2])
                    .Where(x => kind == "schedules" || x.Status == ScheduleStatus.Suspended || x.Status == ScheduleStatus.SuspensionPending)
                    .Select(x => x.V1ListDto());
                return Item(new JObject { ["PaymentScheduleList"] = new JArray(list), ["RequestResult"] = Ok() });
            }
            if (m == "GET" && kind == "schedulebyexternalid" && s.Length == 3)
            {
                var sc = _schedules.Values.FirstOrDefault(x => x.ExternalId == s[2] && x.Status != ScheduleStatus.Deleted)
                         ?? throw new GatewayException(404, "No schedule with external id " + s[2] + ".");
                return Item(new JObject { ["PaymentSchedule"] = sc.V1ListDto(), ["RequestResult"] = Ok() });
            }
            throw new GatewayException(404, "No such route: " + string.Join("/", s));
        }

        private JObject Payments(Schedule sc, string outcome)
        {
            IEnumerable<JObject> list;
            if (outcome == "pending")
                list = sc.Pending().Select(d => new JObject
                {
                    ["ScheduleIdentifier"] = sc.Id, ["ScheduleExternalId"] = sc.ExternalId, ["PaymentMethodId"] = sc.PaymentMethodId,
                    ["ScheduledPaymentDate"] = d.ToString("yyyy-MM-dd"), ["PaymentDate"] = null, ["PaymentAmount"] = Number(sc.PaymentAmount), ["TransactionHistoryId"] = null
                });
            else
                list = sc.Runs.Where(r => r.Outcome == outcome).Select(r => new JObject
                {
                    ["ScheduleIdentifier"] = sc.Id, ["ScheduleExternalId"] = sc.ExternalId, ["PaymentMethodId"] = sc.PaymentMethodId,
                    ["ScheduledPaymentDate"] = r.Due.ToString("yyyy-MM-dd"), ["PaymentDate"] = r.On.ToString("yyyy-MM-dd"),
                    ["PaymentAmount"] = Number(sc.PaymentAmount), ["TransactionHistoryId"] = r.TxnId?.ToString()
                });
            return new JObject { ["ScheduledPaymentList"] = new JArray(list), ["RequestResult"] = Ok() };
        }

        // ---------------------------------------------------------------- 2.0

        private Reply V2(Req req, string[] s)
        {
            var m = req.Method;
            var route = string.Join("/", s).ToLowerInvariant();
            var merchantId = req.Q("merchantId");
            switch (m + " " + route)
            {
                case "POST create_paynow_token":
                {
                    var body = req.Json;
                    if (NumberOf(body, "amount") <= 0) throw new GatewayException(400, "amount must be greater than zero.");
                    var p = NewPayNow(body, "2.0", NumberOf(body, "amount"), TextOf(body, "merchantId"), req.Prefix);
                    return Json(new JObject { ["payNowTokenId"] = p.Id, ["payNowUrl"] = p.Url, ["status"] = p.V2Status, ["expiryDate"] = p.Expires?.ToString("yyyy-MM-dd") });
                }
                case "GET get_paynow_status":
                {
                    var p = FindPayNow(req.Q("paynowTokenId"));
                    var t = p.TxnId.HasValue ? _txns[p.TxnId.Value] : null;
                    return Json(new JObject { ["status"] = p.V2Status, ["transactionId"] = t?.TransactionId, ["paymentDate"] = t?.Created.ToString("yyyy-MM-dd") });
                }
                case "GET get_request_of_payment":
                {
                    var p = FindPayNow(req.Q("paynowTokenId"));
                    var r = (JObject)p.Request.DeepClone();
                    r["payNowTokenId"] = p.Id;
                    r["status"] = p.V2Status;
                    return Json(new JObject { ["requestOfPayment"] = r });
                }
                case "DELETE delete_paynow_token":
                {
                    var p = FindPayNow(req.Q("payNowTokenId"));
                    DeletePayNow(p);
                    return Json(new JObject { ["message"] = "PayNow token " + p.Id + " was deleted." });
                }
                case "GET get_payment_method_url":
                    return Json(new JObject { ["paymentMethodUrl"] = req.Prefix + "/PaymentMethodApp?version=2&merchantId=" + Uri.EscapeDataString(merchantId) + "&payerId=" + Uri.EscapeDataString(req.Q("payerId")) });
                case "GET get_payment_method":
                {
                    JObject pm;
                    if (!_methods.TryGetValue(req.Q("paymentMethodId"), out pm)) throw new GatewayException(404, "Payment method not found.");
                    return Json(new JObject { ["paymentMethod"] = new JObject { ["dataValues"] = pm } });
                }
                case "GET get_transaction_status":
                {
                    var t = _txns.Values.FirstOrDefault(x => x.TransactionId == req.Q("transactionId")) ?? throw new GatewayException(404, "Transaction not found.");
                    return Json(new JObject { ["response"] = new JObject { ["transactionId"] = t.TransactionId, ["status"] = t.Status, ["amount"] = t.Amount, ["isVoidable"] = t.Voidable, ["isRefundable"] = t.Refundable } });
                }
                case "POST process_payment":
                {
                    var data = (JObject)req.Json["data"] ?? throw new GatewayException(400, "data is required.");
                    var amount = NumberOf(data, "amount");
                    if (amount <= 0) throw new GatewayException(400, "amount must be greater than zero.");
                    JObject pm;
                    if (!_methods.TryGetValue(TextOf(data, "paymentMethodId"), out pm)) throw new GatewayException(400, "Payment method not found.");
                    var surcharge = Surcharge(pm, amount, FlagOf(data, "transferSurcharge"), FlagOf(data, "isTrustTransaction"));
                    var t = NewTxn(amount + surcharge, TextOf(data, "paymentMethodId"), TextOf(pm, "merchantId"), "ProcessPayment");
                    t.OriginalAmount = amount; t.Surcharge = surcharge; t.TransferSurcharge = FlagOf(data, "transferSurcharge");
                    t.IsTrust = FlagOf(data, "isTrustTransaction"); t.Matter = data["entityInfo"] as JObject; t.ExternalId = TextOf(data, "externalId");
                    return Json(new JObject { ["transaction"] = V2Payment(t) });
                }
                case "POST void_transaction":
                {
                    var t = _txns.Values.FirstOrDefault(x => x.TransactionId == req.Q("transactionId")) ?? throw new GatewayException(404, "Transaction not found.");
                    if (!t.Voidable) throw new GatewayException(400, "Transaction can not be voided.");
                    t.Status = "Voided";
                    return Json(new JObject { ["transactionId"] = t.TransactionId });
                }
                case "POST refund_transaction":
                {
                    var t = _txns.Values.FirstOrDefault(x => x.TransactionId == req.Q("transactionId")) ?? throw new GatewayException(404, "Transaction not found.");
                    if (!t.Refundable) throw new GatewayException(400, "Transaction can not be refunded.");
                    var refund = NewTxn(-(t.Amount - t.Refunded), t.PaymentMethodId, t.MerchantId, "Refund");
                    refund.Status = "Refund";
                    refund.Synced = true;
                    t.Refunded = t.Amount;
                    t.Status = "Refunded";
                    return Json(new JObject { ["transactionId"] = refund.TransactionId });
                }
                case "PUT update_bank_account":
                    return Json(new JObject { ["boardingUrl"] = req.Prefix + "/boarding?customerId=" + Uri.EscapeDataString(req.Customer) });
                case "DELETE delete_payment_method":
                    if (!_methods.Remove(req.Q("paymentMethodId"))) throw new GatewayException(404, "Payment method not found.");
                    return Json(new JObject { ["message"] = "Payment method deleted." });
                case "GET get_merchant_unsynced_transactions":
                    return Json(new JObject { ["unsyncedTransactions"] = new JArray(_txns.Values.Where(t => !t.Synced && t.MerchantId == merchantId).Select(V2Payment)) });
                case "POST set_transaction_synced_flag":
                {
                    var t = _txns.Values.FirstOrDefault(x => x.TransactionId == req.Q("transactionId") && x.MerchantId == merchantId)
                            ?? throw new GatewayException(404, "Transaction not found.");
                    t.Synced = true;
                    return Json(new JObject { ["message"] = "Transaction synced." });
                }
                case "POST save_payer_mappings":
                {
                    var body = req.Json;
                    foreach (var map in body.GetValue("payerMaps", StringComparison.OrdinalIgnoreCase)?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                        foreach (var p in map.Properties())
                            _payerMappings[TextOf(body, "customerId") + "/" + p.Name] = (string)p.Value;
                    return Json(new JObject { ["message"] = "Payer mappings saved.", ["count"] = _payerMappings.Count });
                }
                case "POST penny_test_url":
                    if (_pennyTested.Contains(merchantId)) throw new GatewayException(400, "Transaction was already processed.");
                    return Json(new JObject { ["paymentMethodUrl"] = req.Prefix + "/PennyTest?merchantId=" + Uri.EscapeDataString(merchantId) });
                case "GET get_existing_paymentmethods":
                    return Json(new JObject { ["paymentMethods"] = new JArray(_methods.Values.Where(x => TextOf(x, "payerId") == req.Q("payerId") && TextOf(x, "merchantId") == merchantId)) });
                case "POST calculate_surcharge_amount":
                {
                    var body = req.Json;
                    JObject pm;
                    if (!_methods.TryGetValue(TextOf(body, "PaymentMethodId"), out pm)) throw new GatewayException(400, "Payment method not found.");
                    var amount = NumberOf(body, "Amount");
                    var fee = Surcharge(pm, amount, FlagOf(body, "TotalSurchargeAmount"), FlagOf(body, "IsTrustTransaction"));
                    return Json(new JObject { ["payment"] = new JObject { ["amount"] = amount, ["surchargeFee"] = fee, ["totalAmount"] = amount + fee } });
                }
                case "POST save_registration":
                {
                    var body = req.Json["data"] as JObject ?? throw new GatewayException(400, "data is required.");
                    var customer = TextOf(body, "applicationCustomerId");
                    if (customer == "" || TextOf(body, "firmName") == "") throw new GatewayException(400, "applicationCustomerId and firmName are required.");
                    _merchants[customer] = new JObject { ["applicationCustomerId"] = customer, ["firmName"] = TextOf(body, "firmName"), ["status"] = "Pending", ["merchantId"] = null };
                    return Json(new JObject { ["boardingUrl"] = req.Prefix + "/boarding?customerId=" + Uri.EscapeDataString(customer) });
                }
                case "GET get_trust_account_url":
                    return Json(new JObject { ["trustAccountUrl"] = req.Prefix + "/TrustAccount?merchantId=" + Uri.EscapeDataString(merchantId) });
                case "GET get_registration_url":
                    return Json(new JObject { ["boardingUrl"] = req.Prefix + "/boarding?customerId=" + Uri.EscapeDataString(req.Q("applicationCustomerId")) });
                case "GET get_registration_status":
                {
                    JObject merchant;
                    if (!_merchants.TryGetValue(req.Q("applicationCustomerId"), out merchant)) throw new GatewayException(404, "No registration for this customer.");
                    return Json(new JObject { ["merchant"] = merchant });
                }
                case "GET get_notifications_url":
                    return Json(new JObject { ["notificationsUrl"] = req.Prefix + "/notifications?merchantId=" + Uri.EscapeDataString(merchantId) });
                case "GET transaction_report":
                case "GET chargeback_report":
                {
                    var csv = Report(route, new List<string> { merchantId }, Date(req.Q("fromDate"), "fromDate"), Date(req.Q("toDate"), "toDate"), route == "chargeback_report");
                    return Json(new JObject { ["item"] = new JObject { ["type"] = "Buffer", ["data"] = new JArray(Encoding.UTF8.GetBytes(csv).Select(b => (int)b)) } });
                }
                case "GET get_reports_url":
                    return Json(new JObject { ["merchantReportsUrl"] = req.Prefix + "/reports?merchantId=" + Uri.EscapeDataString(merchantId) });
                case "POST recurringpayments/get_payment_schedule_creation_url":
                {
                    var item = (JObject)req.Json["item"] ?? throw new GatewayException(400, "item is required.");
                    var session = Guid.NewGuid().ToString("N");
                    _scheduleSessions[session] = item;
                    return Json(new JObject { ["paymentScheduleCreationUrl"] = req.Prefix + "/PaymentSchedule?session=" + session });
                }
                case "GET recurringpayments/get_all_payment_schedules_url":
                    return Json(new JObject { ["allPaymentSchedulesUrl"] = req.Prefix + "/PaymentSchedules?merchantId=" + Uri.EscapeDataString(merchantId) });
                case "GET recurringpayments/check_existing_schedule":
                    return Json(new JObject
                    {
                        ["activeScheduleExists"] = _schedules.Values.Any(x => x.Version == "2.0" && x.MerchantId == merchantId && x.PayerId == req.Q("payerId") && x.Status == ScheduleStatus.Active)
                    });
            }
            throw new GatewayException(404, "No such route: " + route);
        }

        private static double Surcharge(JObject method, double amount, bool transferSurcharge, bool isTrust)
            => transferSurcharge && !isTrust && FlagOf(method, "IsCreditCard") ? Math.Round(amount * 0.03, 2) : 0;

        private JObject V2Payment(Txn t)
        {
            return new JObject
            {
                ["id"] = t.Id, ["transactionId"] = t.TransactionId, ["confirmationNumber"] = "C" + t.Id, ["amount"] = t.Amount,
                ["paymentMethodId"] = t.PaymentMethodId, ["propayId"] = "PP" + t.Id, ["status"] = t.Status,
                ["created"] = t.Created.ToString("yyyy-MM-ddTHH:mm:ss"), ["isTrustTransaction"] = t.IsTrust, ["isRecurringPayment"] = t.IsRecurring,
                ["entityInfo"] = t.Matter, ["transferSurcharge"] = t.TransferSurcharge, ["surchargeFee"] = t.Surcharge,
                ["originalAmount"] = t.OriginalAmount, ["origin"] = t.Origin, ["invoiceId"] = t.InvoiceId, ["payNowTokenId"] = t.PayNowTokenId,
                ["paymentScheduleDescription"] = t.Description, ["paymentScheduleType"] = t.ScheduleType
            };
        }

        private string Report(string name, List<string> merchants, DateTime from, DateTime to, bool chargebacks)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Report," + name);
            sb.AppendLine("From," + from.ToString("yyyy-MM-dd") + ",To," + to.ToString("yyyy-MM-dd"));
            sb.AppendLine("TransactionId,Date,Merchant,Origin,Status,Amount");
            var rows = _txns.Values.Where(t => merchants.Contains(t.MerchantId) && t.Created.Date >= from && t.Created.Date <= to)
                .Where(t => !chargebacks || t.Status == "Chargeback").OrderBy(t => t.Id).ToList();
            foreach (var t in rows)
                sb.AppendLine(string.Join(",", t.TransactionId, t.Created.ToString("yyyy-MM-dd"), t.MerchantId, t.Origin, t.Status, t.Amount.ToString(CultureInfo.InvariantCulture)));
            sb.AppendLine("Total," + rows.Sum(t => t.Amount).ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        // ---------------------------------------------------------------- state

        private class Txn
        {
            public int Id;
            public string TransactionId, PaymentMethodId, PayerId, MerchantId, Origin, Status = "Authorized", PayNowTokenId, InvoiceId, Description, ScheduleType, ExternalId;
            public string AccountName, AccountNumber, MethodType;
            public double Amount, Refunded, Surcharge, OriginalAmount;
            public bool IsTrust, IsRecurring, Synced, TransferSurcharge;
            public JObject Matter;
            public DateTime Created = DateTime.Now;
            public bool Voidable => Status == "Authorized" && Refunded == 0;
            public bool Refundable => (Status == "Authorized" || Status == "PartiallyRefunded") && Refunded < Amount;
        }

        private Txn NewTxn(double amount, string paymentMethodId, string merchantId, string origin)
        {
            var id = _next++;
            var t = new Txn { Id = id, TransactionId = "TX" + id, Amount = amount, PaymentMethodId = paymentMethodId, MerchantId = merchantId, Origin = origin, OriginalAmount = amount };
            JObject pm;
            if (paymentMethodId != null && _methods.TryGetValue(paymentMethodId, out pm))
            {
                t.AccountName = TextOf(pm, "Name"); t.AccountNumber = TextOf(pm, "AccountNumber"); t.MethodType = TextOf(pm, "Type"); t.PayerId = TextOf(pm, "payerId");
            }
            _txns[id] = t;
            return t;
        }

        private Txn FindTxn(string id)
        {
            int n;
            Txn t;
            if (!int.TryParse(id, out n) || !_txns.TryGetValue(n, out t)) throw new GatewayException(404, "Transaction " + id + " not found.");
            return t;
        }

        private class PayNowRequest
        {
            public string Id, Version, MerchantId, Url, Status = "Active";
            public JObject Request;
            public double Amount;
            public DateTime Created = DateTime.Now;
            public DateTime? Expires, PaidOn;
            public int? TxnId;

            public void Expire() { if (Status == "Active" && Expires.HasValue && Expires.Value < DateTime.Today) Status = "Expired"; }
            public string V1Status { get { Expire(); return Status; } }
            public int V1StatusNumber { get { Expire(); return Array.IndexOf(new[] { "Active", "Deleted", "Expired", "PaymentFailed", "MaxPaymentAttempt", "PaidSuccessfully" }, Status) + 1; } }
            public string V2Status { get { Expire(); return Status == "Active" ? "Open" : Status == "PaidSuccessfully" ? "Paid" : Status; } }
        }

        private PayNowRequest NewPayNow(JObject body, string version, double amount, string merchantId, string prefix)
        {
            var id = Guid.NewGuid().ToString("N");
            var p = new PayNowRequest { Id = id, Version = version, Request = body, Amount = amount, MerchantId = merchantId, Url = prefix + "/PayNow/" + id };
            var expiry = TextOf(body, "ExpiryDate");
            if (expiry != "") p.Expires = Date(expiry, "ExpiryDate");
            _payNow[id] = p;
            return p;
        }

        private PayNowRequest FindPayNow(string id)
        {
            PayNowRequest p;
            if (id == null || !_payNow.TryGetValue(id, out p)) throw new GatewayException(404, "PayNow request " + id + " not found.");
            return p;
        }

        private static void DeletePayNow(PayNowRequest p)
        {
            if (p.V1Status != "Active") throw new GatewayException(400, "PayNow request is " + p.Status + " and can not be deleted.");
            p.Status = "Deleted";
        }

        private static class ScheduleStatus
        {
            public const int Active = 0, Completed = 1, Deleted = 2, SuspensionPending = 3, Suspended = 4, Expired = 5;
            public static readonly string[] Names = { "Active", "Completed", "Deleted", "SuspensionPending", "Suspended", "Expired", "SuspendedMigrate" };
        }

        private class Run { public DateTime Due, On; public string Outcome; public int? TxnId; }

        private class Schedule
        {
            public string Id, Version;
            public int Type, Status;
            public JObject Request;
            public DateTime? SuspendFrom, ResumedOn;
            public readonly List<Run> Runs = new List<Run>();
            public readonly List<DateTime> Skipped = new List<DateTime>();

            public string ExternalId => TextOf(Request, "ExternalId");
            public string PaymentMethodId => TextOf(Request, "PaymentMethodId");
            public string PayerId => TextOf(Request, "PayerId");
            public string MerchantProfileId => TextOf(Request, "MerchantProfileId");
            public string MerchantId => TextOf(Request, "MerchantId");
            public string Description => TextOf(Request, "Description") != "" ? TextOf(Request, "Description") : TextOf(Request, "MatterNames");
            public double PaymentAmount => NumberOf(Request, "PaymentAmount");
            public int Count => Type == 0 ? 1 : (int)NumberOf(Request, "NumberOfPayments");
            public DateTime Start => Date(Type == 0 ? TextOf(Request, "PaymentDate") : TextOf(Request, "ScheduleStartDate"), "ScheduleStartDate");

            // The due dates: weekly/bi-weekly from the start, monthly/quarterly on the start's day, semi-monthly on the 1st and 15th (or the 15th and the last day).
            public List<DateTime> Dates()
            {
                var list = new List<DateTime>();
                var start = Start;
                for (var k = 0; k < Count; k++)
                {
                    switch (Type)
                    {
                        case 1: list.Add(start.AddDays(7 * k)); break;
                        case 2: list.Add(start.AddDays(14 * k)); break;
                        case 3: list.Add(start.AddMonths(k)); break;
                        case 4:
                            var month = new DateTime(start.Year, start.Month, 1).AddMonths(k / 2);
                            var last = FlagOf(Request, "IsPayOnLastDayOfMonth");
                            list.Add(k % 2 == 0 ? month.AddDays(last ? 14 : 0) : (last ? month.AddMonths(1).AddDays(-1) : month.AddDays(14)));
                            break;
                        case 5: list.Add(start.AddMonths(3 * k)); break;
                        default: list.Add(start); break;
                    }
                }
                return list;
            }

            public List<DateTime> Pending() => Dates().Where(d => !Runs.Any(r => r.Due == d && r.Outcome != "failing") && !Skipped.Contains(d)).ToList();

            public JObject V1Dto()
            {
                var dates = Dates();
                return new JObject
                {
                    ["Identifier"] = Id, ["ExternalId"] = ExternalId, ["ScheduleStartDate"] = dates.First().ToString("yyyy-MM-ddT00:00:00"),
                    ["LastPaymentDate"] = dates.Last().ToString("yyyy-MM-ddT00:00:00"), ["NumberOfPayments"] = Count,
                    ["TotalAmount"] = Number(Type == 0 ? PaymentAmount : NumberOf(Request, "TotalAmount")), ["PaymentAmount"] = Number(PaymentAmount), ["ScheduleType"] = Type,
                    ["DayOfWeek"] = (int)NumberOf(Request, "DayOfWeek"), ["DayOfMonth"] = (int)NumberOf(Request, "DayOfMonth"),
                    ["IsSemiMonthlyPayOnLastDayOfMonth"] = FlagOf(Request, "IsPayOnLastDayOfMonth"), ["Month"] = (int)NumberOf(Request, "Month"),
                    ["PaymentMethodId"] = PaymentMethodId, ["PayerId"] = PayerId, ["MerchantProfileId"] = (int)NumberOf(Request, "MerchantProfileId"),
                    ["MerchantId"] = (int)NumberOf(Request, "MerchantId"), ["MatterNames"] = TextOf(Request, "MatterNames"), ["CurrencyCode"] = TextOf(Request, "CurrencyCode"),
                    ["InvoiceId"] = TextOf(Request, "InvoiceId"), ["EmailAddress"] = TextOf(Request, "EmailAddress"), ["PaymentNotificationUrl"] = TextOf(Request, "PaymentNotificationUrl"),
                    ["AlertUrl"] = TextOf(Request, "AlertUrl"), ["FirmName"] = TextOf(Request, "FirmName"), ["FirmContactName"] = TextOf(Request, "FirmContactName")
                };
            }

            public JObject V1ListDto()
            {
                var dto = V1Dto();
                dto["Status"] = Status;
                dto["StatusName"] = ScheduleStatus.Names[Status];
                dto["ExpiryDate"] = Dates().Last().ToString("yyyy-MM-dd");
                return dto;
            }

            public JObject V1Status()
            {
                var paid = Runs.Where(r => r.Outcome == "success").ToList();
                var pending = Pending();
                return new JObject
                {
                    ["PaymentScheduleIdentifier"] = Id, ["Status"] = Status, ["StatusName"] = ScheduleStatus.Names[Status], ["NumberOfPayments"] = Count,
                    ["SuccessfulPaymentsCount"] = paid.Count, ["FailedPaymentsCount"] = Runs.Count(r => r.Outcome == "failed"),
                    ["IsPaymentFailing"] = Runs.Any(r => r.Outcome == "failing" && !Runs.Any(x => x.Due == r.Due && x.Outcome != "failing")),
                    ["TotalAmount"] = Number(Type == 0 ? PaymentAmount : NumberOf(Request, "TotalAmount")), ["PaymentAmount"] = Number(PaymentAmount),
                    ["TotalAmountPaid"] = Number(paid.Count * PaymentAmount), ["FirstPaymentDate"] = Dates().First().ToString("yyyy-MM-dd"),
                    ["LastPaymentDate"] = Dates().Last().ToString("yyyy-MM-dd"),
                    ["NextScheduledPaymentDate"] = pending.Count > 0 ? pending[0].ToString("yyyy-MM-dd") : null,
                    ["ScheduleResumptionEndDate"] = ResumedOn?.ToString("yyyy-MM-dd")
                };
            }
        }

        private Schedule NewSchedule(JObject request, int type, string version)
        {
            var sc = new Schedule { Id = Guid.NewGuid().ToString(), Version = version, Type = type, Request = request };
            if (sc.PaymentAmount <= 0) throw new GatewayException(400, "PaymentAmount must be greater than zero.");
            if (sc.Count <= 0) throw new GatewayException(400, "NumberOfPayments must be greater than zero.");
            if (sc.PaymentMethodId == "" || sc.PayerId == "") throw new GatewayException(400, "PaymentMethodId and PayerId are required.");
            sc.Dates();
            _schedules[sc.Id] = sc;
            return sc;
        }

        private Schedule FindSchedule(string id)
        {
            Schedule sc;
            if (id == null || !_schedules.TryGetValue(id, out sc)) throw new GatewayException(404, "Schedule " + id + " not found.");
            return sc;
        }

        /// <summary>The gateway's scheduler: takes the schedule's next due payment with the outcome asked for
        /// (success, failing: to be retried, failed).</summary>
        private JObject RunSchedulePayment(Schedule sc, string outcome)
        {
            if (outcome == "") outcome = "success";
            if (outcome != "success" && outcome != "failing" && outcome != "failed") throw new GatewayException(400, "outcome must be success, failing or failed.");
            if (sc.Status != ScheduleStatus.Active) throw new GatewayException(400, "The schedule is " + ScheduleStatus.Names[sc.Status] + ".");
            var pending = sc.Pending();
            if (pending.Count == 0) throw new GatewayException(400, "The schedule has no payment left.");
            var run = new Run { Due = pending[0], On = DateTime.Now, Outcome = outcome };
            if (outcome == "success")
            {
                var t = NewTxn(sc.PaymentAmount, sc.PaymentMethodId, sc.Version == "1.0" ? sc.MerchantProfileId : sc.MerchantId, "RecurringPayment");
                t.IsRecurring = true; t.Description = sc.Description; t.ScheduleType = new[] { "Single", "Weekly", "BiWeekly", "Monthly", "SemiMonthly", "Quarterly" }[sc.Type];
                t.IsTrust = FlagOf(sc.Request, "isDepositToTrustAccount"); t.ExternalId = sc.ExternalId; t.PayerId = sc.PayerId;
                t.Matter = new JObject { ["entity"] = TextOf(sc.Request, "payerId"), ["entityId"] = TextOf(sc.Request, "entityId"), ["name"] = TextOf(sc.Request, "entityName") };
                run.TxnId = t.Id;
            }
            sc.Runs.Add(run);
            if (sc.Pending().Count == 0) sc.Status = ScheduleStatus.Completed;
            return new JObject { ["scheduleId"] = sc.Id, ["scheduledPaymentDate"] = run.Due.ToString("yyyy-MM-dd"), ["outcome"] = outcome, ["transactionHistoryId"] = run.TxnId, ["transactionId"] = run.TxnId.HasValue ? _txns[run.TxnId.Value].TransactionId : null };
        }

        // ---------------------------------------------------------------- pages

        private static string Field(string name, string label, string value = "")
            => "<p><label>" + HttpUtility.HtmlEncode(label) + " <input name=\"" + name + "\" value=\"" + HttpUtility.HtmlEncode(value) + "\"></label></p>";

        private static string Form(string action, string fields, string button)
            => "<form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(action) + "\">" + fields + "<p><button type=\"submit\">" + HttpUtility.HtmlEncode(button) + "</button></p></form>";

        private static string Hidden(System.Collections.Specialized.NameValueCollection query)
            => string.Concat(query.AllKeys.Where(k => k != null).Select(k => "<input type=\"hidden\" name=\"" + HttpUtility.HtmlAttributeEncode(k) + "\" value=\"" + HttpUtility.HtmlAttributeEncode(query[k]) + "\">"));

        // A result page shows what was created and hands it to the hosting screen the way its script does.
        private static Reply Result(string title, JObject result, string script)
            => Html(title, "<pre id=\"result\">" + HttpUtility.HtmlEncode(result.ToString(Formatting.None)) + "</pre><script>" + script + "</script>");

        private static string Js(object value) => JsonConvert.SerializeObject(value);

        private Reply Page(Req req)
        {
            var s = req.Segs;
            var page = s.Length > 0 ? s[0].ToLowerInvariant() : "";
            var post = req.Method == "POST";
            var all = req.Form ?? req.Query;
            switch (page)
            {
                case "paymentmethodapp":
                {
                    if (!post)
                        return Html("Add a payment method", "<p>" + HttpUtility.HtmlEncode(req.Q("FirmName")) + "</p>" + Form(req.Prefix + "/PaymentMethodApp",
                            Hidden(req.Query) + Field("Name", "Name on account") + Field("AccountNumber", "Card or account number") + Field("ExpDate", "Expiry (MM/YY)")
                            + Field("Type", "Type (Visa, Personal Checking, ...)"), "Save"));
                    var number = req.F("AccountNumber");
                    if (number.Length < 4) throw new GatewayException(400, "AccountNumber is required.");
                    var type = req.F("Type");
                    var isCard = !type.ToLowerInvariant().Contains("checking") && !type.ToLowerInvariant().Contains("savings");
                    var payer = req.F("payerId") != "" ? req.F("payerId") : "PAYER" + NextId();
                    var merchant = req.F("merchantId") != "" ? req.F("merchantId") : req.F("merchantProfileId");
                    var method = new JObject
                    {
                        ["TokenId"] = "PM" + NextId(), ["AccountNumber"] = "****" + number.Substring(number.Length - 4), ["ExpDate"] = req.F("ExpDate"),
                        ["Name"] = req.F("Name"), ["Type"] = type, ["IsCreditCard"] = isCard, ["payerId"] = payer, ["merchantId"] = merchant
                    };
                    _methods[(string)method["TokenId"]] = method;
                    var script = req.F("version") == "2"
                        ? "chrome.webview.hostObjects.paymentMethods.PaymentResponse(" + string.Join(",", Js(method["TokenId"]), Js(method["AccountNumber"]), Js(method["ExpDate"]), Js(type), Js(method["Name"]), Js(isCard)) + ");"
                        : "window.external.PaymentResponse(" + string.Join(",", Js(payer), Js(method["TokenId"]), Js(method["AccountNumber"]), Js(method["ExpDate"]), Js(type), Js(method["Name"]), "\"\"", "\"\"") + ");";
                    return Result("Payment method saved", method, script);
                }
                case "paynow":
                {
                    var p = FindPayNow(s.Length > 1 ? s[1] : "");
                    if (!post)
                        return Html("Pay " + p.Amount.ToString(CultureInfo.InvariantCulture), "<p>Status: " + p.V1Status + "</p>"
                            + (p.V1Status == "Active" ? Form(req.Prefix + "/PayNow/" + p.Id, Field("Name", "Name") + Field("AccountNumber", "Card number") + Field("Type", "Type"), "Pay") : ""));
                    if (p.V1Status != "Active") throw new GatewayException(400, "This payment request is " + p.Status + ".");
                    var number = req.F("AccountNumber");
                    var t = NewTxn(p.Amount, null, p.MerchantId, "PayNow");
                    t.PayNowTokenId = p.Id; t.InvoiceId = TextOf(p.Request, "invoiceId"); t.AccountName = req.F("Name"); t.MethodType = req.F("Type");
                    t.AccountNumber = number.Length >= 4 ? "****" + number.Substring(number.Length - 4) : number;
                    t.IsTrust = FlagOf(p.Request, "isTrustTransaction"); t.Matter = p.Request["entityInfo"] as JObject; t.PayerId = TextOf(p.Request, "payerId");
                    p.Status = "PaidSuccessfully"; p.PaidOn = DateTime.Now; p.TxnId = t.Id;
                    return Result("Thank you", new JObject { ["payNowTokenId"] = p.Id, ["transactionId"] = t.TransactionId, ["transactionHistoryId"] = t.Id }, "");
                }
                case "trustaccount":
                {
                    if (!post)
                        return Html("Add a trust account", Form(req.Prefix + "/TrustAccount", Hidden(req.Query) + Field("RoutingNumber", "Routing number") + Field("AccountNumber", "Account number"), "Save"));
                    string routing = req.F("RoutingNumber"), account = req.F("AccountNumber");
                    if (routing.Length == 0 || account.Length == 0 || !(routing + account).All(char.IsDigit)) throw new GatewayException(400, "Routing and account numbers must be numbers.");
                    var token = "TA" + NextId();
                    _trustAccounts[req.F("merchantId")] = new JObject { ["token"] = token, ["routing"] = routing, ["account"] = account };
                    return Result("Trust account saved", new JObject { ["Token"] = token, ["RoutingNumber"] = routing, ["AccountNumber"] = account },
                        "chrome.webview.hostObjects.trustAccount.TrustAccount(" + Js(token) + "," + Js(routing) + "," + Js(account) + ");");
                }
                case "boarding":
                {
                    var customer = all["customerId"] ?? "";
                    if (!post)
                        return Html("Merchant boarding", Form(req.Prefix + "/boarding", Hidden(req.Query) + Field("LegalName", "Legal name") + Field("EIN", "EIN"), "Submit application"));
                    JObject merchant;
                    if (!_merchants.TryGetValue(customer, out merchant)) _merchants[customer] = merchant = new JObject { ["applicationCustomerId"] = customer };
                    merchant["status"] = "Approved";
                    merchant["merchantId"] = merchant["merchantId"]?.Type == JTokenType.String ? merchant["merchantId"] : NextId();
                    return Result("Application received", merchant, "");
                }
                case "notifications":
                    if (post) _notifications[all["merchantId"] ?? ""] = req.F("Emails");
                    return Html("Email notifications", Form(req.Prefix + "/notifications", Hidden(req.Query) + Field("Emails", "Send notifications to", _notifications.ContainsKey(req.Q("merchantId")) ? _notifications[req.Q("merchantId")] : ""), "Save"));
                case "reports":
                {
                    var merchantId = req.Q("merchantId");
                    var rows = _txns.Values.Where(t => t.MerchantId == merchantId).OrderBy(t => t.Id)
                        .Select(t => "<tr><td>" + t.TransactionId + "</td><td>" + t.Created.ToString("yyyy-MM-dd") + "</td><td>" + t.Origin + "</td><td>" + t.Status + "</td><td>" + t.Amount.ToString(CultureInfo.InvariantCulture) + "</td></tr>");
                    return Html("Reports", "<table><tr><th>Transaction</th><th>Date</th><th>Origin</th><th>Status</th><th>Amount</th></tr>" + string.Concat(rows) + "</table>");
                }
                case "paymentschedule":
                {
                    JObject item;
                    if (!_scheduleSessions.TryGetValue(all["session"] ?? "", out item)) throw new GatewayException(404, "This page has expired.");
                    if (!post)
                        return Html("New payment schedule for " + TextOf(item, "entityName"), Form(req.Prefix + "/PaymentSchedule", Hidden(req.Query)
                            + Field("PaymentMethodId", "Payment method") + Field("PaymentAmount", "Amount") + Field("NumberOfPayments", "Number of payments")
                            + Field("Frequency", "Frequency (0 single, 1 weekly, 2 bi-weekly, 3 monthly, 4 semi-monthly, 5 quarterly)") + Field("ScheduleStartDate", "First payment (yyyy-mm-dd)")
                            + Field("Description", "Description"), "Create"));
                    var request = (JObject)item.DeepClone();
                    foreach (var k in new[] { "PaymentMethodId", "NumberOfPayments", "ScheduleStartDate", "Description" }) request[k] = req.F(k);
                    request["PaymentAmount"] = double.Parse(req.F("PaymentAmount"), CultureInfo.InvariantCulture);
                    request["NumberOfPayments"] = int.Parse(req.F("NumberOfPayments"), CultureInfo.InvariantCulture);
                    request["PaymentDate"] = req.F("ScheduleStartDate");
                    request["TotalAmount"] = (double)request["PaymentAmount"] * (int)request["NumberOfPayments"];
                    var sc = NewSchedule(request, int.Parse(req.F("Frequency"), CultureInfo.InvariantCulture), "2.0");
                    _scheduleSessions.Remove(all["session"]);
                    return Result("Payment schedule created", new JObject { ["scheduleId"] = sc.Id, ["firstPaymentDate"] = sc.Dates().First().ToString("yyyy-MM-dd") }, "");
                }
                case "paymentschedules":
                {
                    var rows = _schedules.Values.Where(x => x.Version == "2.0" && x.MerchantId == req.Q("merchantId"))
                        .Select(x => "<tr><td>" + x.Id + "</td><td>" + HttpUtility.HtmlEncode(x.Description) + "</td><td>" + ScheduleStatus.Names[x.Status] + "</td><td>" + x.PaymentAmount.ToString(CultureInfo.InvariantCulture) + "</td></tr>");
                    return Html("Payment schedules", "<table>" + string.Concat(rows) + "</table>");
                }
                case "pennytest":
                    if (!post) return Html("Verify your account", Form(req.Prefix + "/PennyTest", Hidden(req.Query) + Field("AccountNumber", "Account number"), "Send a test deposit"));
                    _pennyTested.Add(all["merchantId"] ?? "");
                    return Result("Test deposit sent", new JObject { ["merchantId"] = all["merchantId"] }, "");
            }
            throw new GatewayException(404, "No such page: /" + string.Join("/", s));
        }
    }
}
