/*
 * Maps HTTP requests to handler methods by registering Nancy route patterns in the constructor.
 * The empty base path means every pattern matches from the site root. Each pattern's captured
 * segments reach its handler through the dynamic parameters object, and routes are grouped by verb
 * and by how many segments follow the domain. Handlers share the request sender, logger and string
 * utility fields declared after the constructor.
 */
using System.Web;
using Nancy;
using ixtevex.client.Utilities;
using ixtevex.service.model;
using Newtonsoft.Json;
using LorraTia.Common;

namespace ixtevex.client.Modules
{
    public partial class GenericModule : NancyModule
    {
        public GenericModule()
            : base("")
        {
            // The literal "hostname" segment scores higher in Nancy than a capture, so a request
            // like "/v1/hostname/abc" lands here rather than on the three-segment domain GET.
            Get["/{version}/hostname/{param1}"] = parameters => GetHeartbeatData_RelayThruALRelay(parameters);
            Get["/{version}/hostname/{param1}/system/{param2}"] = parameters => GetHeartbeatData_RelayThruALRelay(parameters);
            // GET and POST on this path go to one handler, so it must serve both verbs.
            Post["/{version}/hostname/{param1}/system/{param2}"] = parameters => GetHeartbeatData_RelayThruALRelay(parameters);

            //GET Calls
            Get["/{domain}/{version}"] = parameters => Get_ZalsaLixAPI(parameters);
            Get["/{domain}/{version}/{param1}"] = parameters => Get_ZalsaLixAPI_Param1(parameters);
            Get["/{domain}/{version}/{param1}/{param2}"] = parameters => Get_ZalsaLixAPI_Param2(parameters);
            Get["/{domain}/{version}/{param1}/{param2}/{param3}"] = parameters => Get_ZalsaLixAPI_Param3(parameters);
            //PUT Calls
            Put["/{domain}/{version}/{uid}"] = parameters => Put_ZalsaLixAPI(parameters);
            // PUT, POST, PATCH and DELETE routes name positions param1 onward, so the segment that
            // GET routes capture as version arrives here as param1.
            Put["/{domain}/{param1}/{param2}/{param3}/{param4}"] = parameters => Put_ZalsaLixAPI_Param4(parameters);
            Put["/{domain}/{param1}/{param2}/{param3}/{param4}/{param5}/{param6}"] = parameters => Put_ZalsaLixAPI_Param6(parameters);
            Put["/{domain}/{param1}/{param2}/{param3}/{param4}/{param5}/{param6}/{param7}/{param8}"] = parameters => Put_ZalsaLixAPI_Param8(parameters);
            //POST Calls
            Post["/{domain}/{version}"] = parameters => Post_ZalsaLixAPI(parameters);
            Post["/{domain}/{param1}/{param2}"] = parameters => Post_ZalsaLixAPI_Param2(parameters);
            Post["/{domain}/{param1}/{param2}/{param3}"] = parameters => Post_ZalsaLixAPI_Param3(parameters);
            Post["/{domain}/{param1}/{param2}/{param3}/{param4}"] = parameters => Post_ZalsaLixAPI_Param4(parameters);
            Post["/{domain}/{param1}/{param2}/{param3}/{param4}/{param5}"] = parameters => Post_ZalsaLixAPI_Param5(parameters);
            Post["/{domain}/{param1}/{param2}/{param3}/{param4}/{param5}/{param6}"] = parameters => Post_ZalsaLixAPI_Param6(parameters);
            // Handlers are passed as method groups here. The literal "upload" and "uploadend"
            // segments outrank the capture-only three-segment POST, so these paths never reach
            // Post_ZalsaLixAPI_Param2.
            Post["/{domain}/{version}/upload"] = Post_ZalsaLixAPI_UploadFile;
            Post["/{domain}/{version}/uploadend"] = Post_ZalsaLixAPI_UploadEndFile;

            //Special GET Calls
            Get["/{domain}/{version}/download/preflight/{param1}"] = parameters => Get_ZalsaLixAPI_Param1_DownloadPreFlight(parameters);
            Get["/{domain}/{version}/{param1}/{param2}/{param3}/{param4}"] = parameters => Get_ZalsaLixAPI_Param4(parameters);
            Get["/{domain}/{version}/{param1}/{param2}/{param3}/{param4}/{param5}"] = parameters => Get_ZalsaLixAPI_Param5(parameters);
            Get["/{domain}/{version}/{param1}/{param2}/{param3}/{param4}/{param5}/{param6}"] = parameters => Get_ZalsaLixAPI_Param6(parameters);
            Get["/{domain}/{version}/{param1}/{param2}/{param3}/{param4}/{param5}/{param6}/{param7}"] = parameters => Get_ZalsaLixAPI_Param7(parameters);
            Get["/{domain}/{version}/{param1}/{param2}/{param3}/{param4}/{param5}/{param6}/{param7}/{param8}"] = parameters => Get_ZalsaLixAPI_Param8(parameters);

            //Special PATCH Calls
            Patch["/{domain}/{param1}"] = parameters => Patch_ZalsaLixAPI_Param1(parameters);
            Patch["/{domain}/{param1}/{param2}"] = parameters => Patch_ZalsaLixAPI_Param2(parameters);
            Patch["/{domain}/{param1}/{param2}/{param3}"] = parameters => Patch_ZalsaLixAPI_Param3(parameters);
            Patch["/{domain}/{param1}/{param2}/{param3}/{param4}"] = parameters => Patch_ZalsaLixAPI_Param4(parameters);

            //Special DELETE Calls
            Delete["/{domain}/{param1}/{param2}"] = parameters => Delete_ZalsaLixAPI_Param2(parameters);
        }

        /// <summary>
        /// These are instance fields, so each GenericModule instance creates its own SendRequest
        /// and StringUtils and reads Logger.Instance.
        /// </summary>
        SendRequest sendRequest = new SendRequest();
        Logger log = Logger.Instance;
        StringUtils stringUtils = new StringUtils();
    }
}
