using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using LorraTia.PM.StdComm;
using Xunit;

namespace LorraTia.PM.StdComm.Tests
{
    public class ParentLinkTests
    {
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
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PMParentHost.exe");
            var parent = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" \"" + dataFile + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            try
            {
                // The module's stdout is the parent's stdin and the other way round.
                Console.SetOut(parent.StandardInput);
                Console.SetIn(parent.StandardOutput);

                Assert.True(ParentPMCalls.Initialized);
                Assert.Equal("/tmp/templates", ParentPMCalls.ALConfig.HDTemplatesFolder);
                Assert.Equal("CV-1", ParentPMCalls.InitialMatter.casenum);
                Assert.Equal("client1", ParentPMCalls.HDProvisionInfo.ClientUniqueName);

                var values = ParentPMCalls.GetFieldValues(
                    "{\"MatterId\":\"M1\",\"AbacusFormGen\":[{\"Name\":\"CLIENT\"},{\"Name\":\"COURT\"}]}");
                Assert.Equal("smith.dnc", values.DNCFileName);
                Assert.Equal("Ann Smith", values.AbacusFormGen[0].Value);
                Assert.Equal("District", values.AbacusFormGen[1].Value);

                Assert.Contains(ParentPMCalls.GetAvailableFields().AbacusFormGen, f => f.Name == "COURT");
                Assert.Equal("Doe estate", ParentPMCalls.PickMatter().matter.matter);
                Assert.True(ParentPMCalls.Test().ok);

                // A call without data is refused before anything is sent.
                Assert.Throws<ArgumentNullException>(() => ParentCommStdIO_CallMethod(null));

                Assert.Equal("Bye", ParentPMCalls.Bye().method);
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            Assert.True(parent.WaitForExit(10000));
            string calls = parent.StandardError.ReadToEnd();
            Assert.Contains("call GetFieldValues {\"MatterId\":\"M1\",\"fields\":[\"CLIENT\",\"COURT\"]}", calls);
            Assert.Contains("call Init {\"ChildWnd\":", calls);
            File.Delete(dataFile);
        }

        // ParentCommStdIO is internal; the module reaches CallMethod through it as its callers do.
        private static object ParentCommStdIO_CallMethod(ExpandoObject data)
        {
            Type t = typeof(ParentPMCalls).Assembly.GetType("LorraTia.PM.StdComm.ParentCommStdIO");
            try
            {
                return t.GetMethod("CallMethod", new[] { typeof(string), typeof(ExpandoObject) }).Invoke(null, new object[] { "Test", data });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
