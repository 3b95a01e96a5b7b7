/*
 * Exposes a host integration surface: a readiness flag, configuration, starting matter and
 * provisioning data, plus request calls that each come in two forms, one returning a typed
 * response object and one returning a JSON string.
 */
using LorraTia.PM.StdComm;

namespace ModuleA.ZalsaLix
{
    public interface IStdComm
    {
        bool Initialized { get; }
        ZalsaLixConfig ALConfig { get; }
        HDIntMatter InitialMatter { get; }
        HDProvisioning HDProvisionInfo { get; }
        HDIntResponse Bye();
        string ByeJson();
        HDIntResponseGetFieldValues GetAvailableFields();
        string GetAvailableFieldsJson();
        /// <summary>
        /// Both field-value calls take their input as a raw JSON string, while the other calls take
        /// no arguments.
        /// </summary>
        HDIntResponseGetFieldValues GetFieldValues(string Inputjson);
        string GetFieldValuesJson(string Inputjson);
        HDIntResponsePickMatter PickMatter();
        string PickMatterJson();
        HDIntResponse Test();
        string TestJson();

    }
}
