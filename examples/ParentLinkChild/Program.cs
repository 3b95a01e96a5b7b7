// Example child module: started by the parent program (stubs/PMParentHost) with its stdin/stdout as the
// link, it makes the calls a module makes through 021 and writes each answer to stderr as "child <call> <json>".
// Usage: PMParentHost.exe data.json ParentLinkChild.exe [field ...]
using System;
using System.Linq;
using LorraTia.PM.StdComm;
using Newtonsoft.Json;

namespace ParentLinkChild
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (!ParentPMCalls.Initialized)
            {
                Console.Error.WriteLine("child Init failed");
                return 1;
            }
            Show("InitialMatter", JsonConvert.SerializeObject(ParentPMCalls.InitialMatter));
            Show("ALConfig", JsonConvert.SerializeObject(ParentPMCalls.ALConfig));
            Show("HDProvisionInfo", JsonConvert.SerializeObject(ParentPMCalls.HDProvisionInfo));
            // The fields asked for name no matter: the parent answers for the matter open in it.
            string fields = JsonConvert.SerializeObject(new { AbacusFormGen = args.Select(a => new NameValueTuple { Name = a, Value = "" }) });
            Show("GetFieldValues", ParentPMCalls.GetFieldValuesJson(fields));
            Show("GetAvailableFields", ParentPMCalls.GetAvailableFieldsJson());
            Show("PickMatter", ParentPMCalls.PickMatterJson());
            Show("GetFieldValues", ParentPMCalls.GetFieldValuesJson(fields));
            Show("Test", ParentPMCalls.TestJson());
            Show("Bye", ParentPMCalls.ByeJson());
            return 0;
        }

        static void Show(string call, string json)
        {
            Console.Error.WriteLine("child " + call + " " + json);
        }
    }
}
