/*
 * Describes rows of table law3 as LawMatters objects and reads them all through PostgresDML using
 * a fixed column list; only reading is provided here.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;


using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Mail;

using System.Data.SqlTypes;

namespace TeltaLix
{
    /// <summary>
    /// Links the class to law3 through DBTableAttribute.
    /// </summary>
    [DBTable("law3")]
    public class LawMatters
    {
        public long Pk { get; set; }
        public string Matter { get; set; }
        public string CaseNum { get; set; }
        public string Attorney { get; set; }
        public string CaseCode { get; set; }
        public string Court { get; set; }
        public DateTime? Opened { get; set; }
        public DateTime? Closed { get; set; }
        public DateTime? Entry { get; set; }
        public string Operator { get; set; }
        public string Axs { get; set; }
        public string U_Id { get; set; }
        public bool? PrvtAxs { get; set; }
        public bool? Bill_Rec { get; set; }
        public string CrtCaseNum { get; set; }
        public string Time_Stamp { get; set; }
        public string EWAxs { get; set; }  //exch web services            
        public bool? CPShare { get; set; }
    }
    public static class LawMattersManager
    {
        /// <summary>
        /// One lower-case column per LawMatters property, 18 in all, starting with pk. A new
        /// property needs a matching column here to be read.
        /// </summary>
        public const string fldList = "pk, matter, casenum, attorney, casecode, court, opened, closed, entry, operator, axs, u_id, prvtaxs, bill_rec, crtcasenum, time_stamp, ewaxs, cpshare";

        /// <summary>
        /// Returns every law3 row, unfiltered and unordered, straight from postgresDML.Query.
        /// </summary>
        public static List<LawMatters> GetAll(PostgresDML postgresDML)
        {
            List<LawMatters> retVal = null;
            retVal = postgresDML.Query<LawMatters>("Select " + fldList + " from law3;");

            return retVal;
        }
    }

}
