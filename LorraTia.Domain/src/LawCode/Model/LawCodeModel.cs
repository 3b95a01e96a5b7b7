using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.User.Model;
using System;
using Newtonsoft.Json;
using LorraTia.Common;

namespace LorraTia.Domain.LawCode.Model
{
	/// <summary>
	/// <para>Property Name: LawCodeModel</para>
	/// <para>Purpose: used to contain all the data definition of a law code to be passed between the client and business layer</para>
    /// <para>Client Services Table and Columns Used:</para> 
	///    <para>[lawCode]</para>
    /// <para>_lawCode</para> 
	/// </summary>
    public class LawCodeModel
    {
        public string uid { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public string codeType { get; set; }
        public long? color { get; set; }
        /// <summary>
        /// Database-time stamp kept as a string; it is replaced on every save.
        /// </summary>
        public string timeStamp { get; set; }
        //calculated fields
        public DateTime? calcTimeStampLocal { get; set; }
        /// <summary>
        /// calcTimeStampLocal shifted by the company's database-to-UTC offset in minutes.
        /// </summary>
        public DateTime? calcTimeStampUTC { get; set; }
    }
}
