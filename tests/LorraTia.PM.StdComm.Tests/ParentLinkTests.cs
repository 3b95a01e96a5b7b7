/*
 * Runs the parent host and the child module as real processes and checks the calls they exchange
 * over standard input and output. The test writes matter data to a temp file and starts
 * PMParentHost.exe with that file, the child executable and the field names CLIENT and COURT. It
 * then reads the log that both processes write to standard error. The child's answers are matched
 * against the data in call order, and a reflection helper reaches the internal CallMethod to check
 * its argument check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using LorraTia.PM.StdComm;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LorraTia.PM.StdComm.Tests
{
    public class ParentLinkTests
    {
        /// <summary>
        /// There are two matters: M1 is the initial matter, with both fields and a file name, while
        /// M2 holds only CLIENT; pick names M2 for the PickMatter call.
        /// </summary>
        private const string Data = @"{
  ""InitialData"": { ""ZalsaLixHDTemplatesFolder"": ""/tmp/templates"", ""ZalsaLixTempFolder"": ""/tmp/t"",
                     ""matter_uid"": ""M1"", ""matter_matter"": ""Smith v Jones"", ""matter_casenum"": ""CV-1"",
                     ""HDInfo"": { ""Moniker"": ""tenant1"", ""ClientUniqueName"": ""client1"" } },
  ""matters"": [ { ""uid"": ""M1"", ""matter"": ""Smith v Jones"", ""casenum"": ""CV-1"", ""DNCFileName"": ""smith.dnc"",
                   ""fields"": { ""CLIENT"": ""Ann Smith"", ""COURT"": ""District"" } },
                 { ""uid"": ""M2"", ""matter"": ""Doe estate"", ""casenum"": ""PR-9"", ""fields"": { ""CLIENT"": ""J Doe"" } } ],
  ""pick"": ""M2"" }";

        [Fact]
        public void ModuleTalksToItsParentOverStdio()
        {
            string dataFile = Path.GetTempFileName();
            File.WriteAllText(dataFile, Data);
            // As the README starts it: the parent stand-in starts the module with its stdin/stdout as the link.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Starts the host under mono, passing the host, the data file and the child executable
            // as quoted paths, followed by the two field names.
            var parent = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "PMParentHost.exe") + "\" \"" + dataFile + "\" \""
                                                                    + Path.Combine(dir, "ParentLinkChild.exe") + "\" CLIENT COURT")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // Standard error is read asynchronously before waiting, so a full pipe can't block the
            // host while the test waits.
            var err = parent.StandardError.ReadToEndAsync();
            // Waits up to thirty seconds and kills the host if it hasn't exited, so a stalled link
            // fails the test instead of hanging it.
            bool exited = parent.WaitForExit(30000);
            if (!exited)
                parent.Kill();
            string calls = err.Result;
            File.Delete(dataFile);
            // The log is added to the message to show how far the link got.
            Assert.True(exited, "the link stopped after: " + calls);
            Assert.Equal(0, parent.ExitCode);

            // The module's answers, in the order it asked (ParentLinkChild writes "child <call> <json>").
            var answers = calls.Split('\n').Where(l => l.StartsWith("child ")).Select(l => l.Trim().Split(new[] { ' ' }, 3)).ToList();
            // Nine answers in the order they were asked; GetFieldValues appears twice, once before
            // and once after the pick.
            Assert.Equal(new[] { "InitialMatter", "ALConfig", "HDProvisionInfo", "GetFieldValues", "GetAvailableFields", "PickMatter", "GetFieldValues", "Test", "Bye" },
                         answers.Select(a => a[1]));
            // Each answer's third part is its JSON.
            var json = answers.Select(a => JObject.Parse(a[2])).ToList();
            Assert.Equal("CV-1", (string)json[0]["casenum"]);
            Assert.Equal("/tmp/templates", (string)json[1]["HDTemplatesFolder"]);
            Assert.Equal("client1", (string)json[2]["ClientUniqueName"]);
            // The first GetFieldValues is sent with a null MatterId and answers for the initial
            // matter M1: its file name, plus values for CLIENT and COURT in the order asked.
            Assert.Equal("smith.dnc", (string)json[3]["DNCFileName"]);
            Assert.Equal(new[] { "Ann Smith", "District" }, json[3]["AbacusFormGen"].Select(f => (string)f["Value"]));
            Assert.Contains(json[4]["AbacusFormGen"], f => (string)f["Name"] == "COURT");
            Assert.Equal("Doe estate", (string)json[5]["matter"]["matter"]);
            // After the pick the parent answers for the picked matter, with only the fields it holds.
            Assert.Equal("M2", (string)json[6]["MatterId"]);
            // M2 holds only CLIENT, so COURT is left out and a single pair remains.
            Assert.Equal("CLIENT=J Doe", string.Join(",", json[6]["AbacusFormGen"].Select(f => f["Name"] + "=" + f["Value"])));
            Assert.True((bool)json[7]["ok"]);
            Assert.Equal("Bye", (string)json[8]["method"]);
            // These lines are the calls as sent, so the null MatterId is shown to be in the
            // request, not only in the answer.
            Assert.Contains("call GetFieldValues {\"MatterId\":null,\"fields\":[\"CLIENT\",\"COURT\"]}", calls);
            Assert.Contains("call Init {\"ChildWnd\":", calls);

            // A call without data is refused before anything is sent.
            Assert.Throws<ArgumentNullException>(() => ParentCommStdIO_CallMethod(null));
        }

        // ParentCommStdIO is internal; the module reaches CallMethod through it as its callers do.
        private static object ParentCommStdIO_CallMethod(ExpandoObject data)
        {
            // Looks up the internal type by name in the assembly that holds ParentPMCalls.
            Type t = typeof(ParentPMCalls).Assembly.GetType("LorraTia.PM.StdComm.ParentCommStdIO");
            try
            {
                // CallMethod is static, hence the null target; the call name passed is Test.
                return t.GetMethod("CallMethod", new[] { typeof(string), typeof(ExpandoObject) }).Invoke(null, new object[] { "Test", data });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // Reflection wraps the thrown exception, so rethrowing the inner one lets
                // Assert.Throws see the ArgumentNullException.
                throw ex.InnerException;
            }
        }
    }
}
