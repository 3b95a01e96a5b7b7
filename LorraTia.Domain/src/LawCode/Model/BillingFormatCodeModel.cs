using LorraTia.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.LawCode.Validate;
using LorraTia.Domain.User.Model;
using Newtonsoft.Json;

namespace LorraTia.Domain.LawCode.Model
{
	/// <summary>
	/// <para>Property Name: BillingFormatCodeModel</para>
	/// <para>Purpose: used to contain all the data definition of a billing format code</para>
    /// <para>Client Services Table and Columns Used:</para>
    /// <para>__lawCode</para> 
	///    <para>[valType]</para>
    ///    <para>[valDescription]</para>
    /// </summary>
	public class BillingFormatCodeModel
    {
        public string code { get; set; }
        public string codeDescription { get; set; }
        public bool? taskBasedBilling { get; set; }
    }
}
