/*
 * Implements IStdComm by forwarding every property and method straight to ParentPMCalls, with no
 * logic, caching or error handling of its own. Each property read queries ParentPMCalls again, so
 * values reflect its current state rather than a copy taken when the wrapper was created. Because
 * the wrapper holds no state, separate instances behave the same, and code that depends on
 * IStdComm can be given another implementation.
 */
using LorraTia.PM.StdComm;

namespace ModuleA.ZalsaLix
{
    public class StdCommWrapper : IStdComm
    {
        public bool Initialized => ParentPMCalls.Initialized;

        public ZalsaLixConfig ALConfig => ParentPMCalls.ALConfig;

        public HDIntMatter InitialMatter => ParentPMCalls.InitialMatter;

        public HDProvisioning HDProvisionInfo => ParentPMCalls.HDProvisionInfo;

        public HDIntResponse Bye()
        {
            return ParentPMCalls.Bye();
        }

        public string ByeJson()
        {
            return ParentPMCalls.ByeJson();
        }

        public HDIntResponseGetFieldValues GetAvailableFields()
        {
            return ParentPMCalls.GetAvailableFields();
        }

        public string GetAvailableFieldsJson()
        {
            return ParentPMCalls.GetAvailableFieldsJson();
        }

        /// <summary>
        /// The input string is passed on unchanged.
        /// </summary>
        public HDIntResponseGetFieldValues GetFieldValues(string Inputjson)
        {
            return ParentPMCalls.GetFieldValues(Inputjson);
        }

        public string GetFieldValuesJson(string Inputjson)
        {
            return ParentPMCalls.GetFieldValuesJson(Inputjson);
        }

        public HDIntResponsePickMatter PickMatter()
        {
            return ParentPMCalls.PickMatter();
        }

        public string PickMatterJson()
        {
            return ParentPMCalls.PickMatterJson();
        }

        public HDIntResponse Test()
        {
            return ParentPMCalls.Test();
        }

        public string TestJson()
        {
            return ParentPMCalls.TestJson();
        }
    }
}
