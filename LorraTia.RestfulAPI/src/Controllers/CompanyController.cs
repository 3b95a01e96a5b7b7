/*
 * Defines versioned company endpoints under api/company/v1 or v2, and each of them throws
 * NotSupportedException, so no request reads or writes company map paths. The class-level
 * Authorize attribute turns away unauthenticated callers before any action runs. Web API answers
 * the thrown exceptions with error responses.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Membership2;
using LorraTia.Domain.Setting.Service;
using LorraTia.Domain.Stat.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Routing;
using System.Web.SessionState;

namespace LorraTia.RestfulAPI.Controllers
{
    [Authorize]
    [RoutePrefix("api/company/v{version:regex(1|2)}")]
    public class CompanyController : ApiController
    {
        public ManageCompanyMapPath manageCompanyMapPath = new ManageCompanyMapPath();
        public ManageDomain manageDomain = new ManageDomain();
        private Logger log = Logger.Instance;

        // GET api/company
        [Route("")]
        public JSResponse<IQueryable<CompanyMapPath>> Get()
        {
            // Web API turns this unhandled exception into a 500 error response, and the message
            // directs callers to the relay endpoints instead.
            throw new NotSupportedException("Discontinued.  Please use relay version.");
        }
        
        // GET api/company/hostname/{hostname}
        [Route("~/api/company/v{version:regex(1|2)}/hostname/{hostname}")]
        [HttpGet]
        public JSResponse<CompanyMapPath> GetCompanyById(string hostname)
        {
            throw new NotSupportedException("Discontinued.  Please use relay version.");
        }

        // POST api/company
        [Route("~/api/company/v{version:regex(1|2)}")]
        [HttpPost]
        public JSResponse<string> Post([FromBody]CompanyMapPath companyMapPathModel)
        {
            throw new NotSupportedException("Discontinued.  Please use relay version.");
         }
    }
}
