using LorraTia.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawCode.Service;
using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Common.Models;
using System.Dynamic;

namespace LorraTia.Domain.LawCode.Model
{
	/// <summary>
	/// <para>Property Name: BillingFreqCodeModel</para>
	/// <para>Purpose: used to contain all the data definition of a final client bill frequency code</para>
    /// <para>Client Services Table and Columns Used:</para>
    /// <para>__lawCode</para> 
	///    <para>[valType]</para>
    ///    <para>[valDescription]</para> 
    /// </summary>
	public class BillingFreqCodeModel
	{
		public string code { get; set; }
		public string codeDescription { get; set; }
    }
}
