// Example host: calls the payment client's and the screens' COM classes the way the desktop host does,
// against the payment-gateway stand-in, and prints what comes back. Where a screen shows a gateway page,
// this program plays the payer: it submits the page's form and answers the page's script callback.
// Usage: xvfb-run -a mono PaymentHost.exe [gatewayUrl] [applicationId]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PaymentHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5110";
            var appId = args.Length > 1 ? args[1] : "lt-dev-application";
            string json = "";

            // Gateway 1.0: token, PayNow request and its status.
            if (!new LantaDor.Authentication().CreateToken(url, "C100", "Lee Law", Environment.MachineName, appId, ref json))
                return Fail("CreateToken", json);
            var token = json;
            Console.WriteLine("1.0 token: " + token);

            var payNow = new LantaDor.PayNowNew();
            var firm = JsonConvert.SerializeObject(new { MerchantProfileId = "801", InvoiceId = "INV-1", Amount = 7500, HeaderTitle = "Lee Law" });
            if (!payNow.AddPaymentRequest(url, token, firm, "{}", "{}", "{}", "USA", ref json)) return Fail("AddPaymentRequest", json);
            Console.WriteLine("PayNow request: " + json);
            var payNowId = (string)JObject.Parse(json)["PayNowTokenId"];
            if (!payNow.GetPaymentRequestStatus(url, token, payNowId, ref json)) return Fail("GetPaymentRequestStatus", json);
            Console.WriteLine("PayNow status: " + json);

            // The secure payment form (022): the payer fills in the page, whose script calls PaymentResponse. Under Mono the
            // form's WebBrowser has no engine (its window stays blank), so the page the form built is opened here.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<ZalsaLix.APX.UI.SecurePaymentForm>().FirstOrDefault();
                if (form == null) return;
                timer.Stop();
                var page = (string)typeof(ZalsaLix.APX.UI.SecurePaymentForm).GetField("_url", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Console.WriteLine("Secure payment page: " + page);
                var m = Submit(page, new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "ExpDate", "12/30" }, { "Type", "Visa" } });
                form.PaymentResponse((string)m["payerId"], (string)m["TokenId"], (string)m["AccountNumber"], (string)m["ExpDate"], (string)m["Type"], (string)m["Name"], "", "");
            };
            timer.Start();
            if (!new ZalsaLix.APX.UI.Payment().AddPaymentMethod(url, token, 801, "Lee Law", "1 Main St", "", "Town", "NY", "10001", "5551234", "office@lee.example", "Smith v Jones", ref json))
                return Fail("AddPaymentMethod", json);
            Console.WriteLine("Payment method: " + json);
            var method = JObject.Parse(json);

            // A recurring schedule on that payment method.
            var schedules = new LantaDor.RecurringPayments();
            var start = DateTime.Today.AddDays(1);
            if (!schedules.CreateMonthlyPayments(url, token, "{\"ClientNumber\":\"C1\"}", start.ToString("yyyy-MM-dd"), start.AddMonths(2).ToString("yyyy-MM-dd"), 3, 30000, 10000, 1,
                    (string)method["PaymentMethodId"], (string)method["PayerId"], 801, 801, "Smith v Jones", "INV-2", "ann@payer.example", "Lee Law", "Ann Lee", appId, "USD", ref json))
                return Fail("CreateMonthlyPayments", json);
            var scheduleId = (string)JObject.Parse(json)["PaymentSchedule"]["Identifier"];
            if (!schedules.GetScheduleStatus(url, token, scheduleId, ref json)) return Fail("GetScheduleStatus", json);
            Console.WriteLine("Schedule status: " + JObject.Parse(json)["PaymentScheduleStatus"].ToString(Formatting.None));

            // Gateway 2.0: token, then a payment method through 026's screen, the page's script calling the host object.
            var v2 = url + "/dev";
            if (!new LantaDor.APXN.Authentication().GetToken(v2, appId, ref json)) return Fail("GetToken", json);
            var token2 = json;
            EventHandler page = (s, e) =>
            {
                var view = (WebView2)s;
                view.BeginInvoke((Action)(() =>
                {
                    var m = Submit(view.Source.ToString(), new Dictionary<string, string> { { "Name", "Ann Payer" }, { "AccountNumber", "4111111111111111" }, { "ExpDate", "12/30" }, { "Type", "Visa" } });
                    view.CoreWebView2.InvokeHostObject("paymentMethods", "PaymentResponse", (string)m["TokenId"], (string)m["AccountNumber"], (string)m["ExpDate"], (string)m["Type"], (string)m["Name"], (bool)m["IsCreditCard"]);
                }));
            };
            WebView2.Navigated += page;
            if (!new ZalsaLix.APXN.UI.Payments().AddPaymentMethod(v2, token2, "M-801", "PAYER-1", appId, ref json)) return Fail("APXN AddPaymentMethod", json);
            WebView2.Navigated -= page;
            Console.WriteLine("2.0 payment method: " + json);
            return 0;
        }

        private static int Fail(string what, string response)
        {
            Console.Error.WriteLine(what + " failed: " + response);
            return 1;
        }

        /// <summary>Submits a gateway page's form as the payer's browser would and returns what the result page shows.</summary>
        private static JObject Submit(string pageUrl, Dictionary<string, string> fields)
        {
            using (var client = new WebClient())
            {
                var form = HttpUtility.ParseQueryString(new Uri(pageUrl).Query);
                foreach (var f in fields) form[f.Key] = f.Value;
                var html = System.Text.Encoding.UTF8.GetString(client.UploadValues(pageUrl.Split('?')[0], "POST", form));
                return JObject.Parse(HttpUtility.HtmlDecode(Regex.Match(html, "<pre id=\"result\">(.*?)</pre>").Groups[1].Value));
            }
        }
    }
}
