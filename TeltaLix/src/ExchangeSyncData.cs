/*
 * Compares one email value held on a LawNames object with the address stored under a given key on
 * an AbContact. It also declares a private struct of four int positions and a public settings
 * class of plain string, bool and int fields. The email check reads the LawNames property whose
 * name is passed in at run time, so one helper serves every email field.
 */
using TeltaLix;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ExternalConnectors;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TeltaLix
{
	public partial class ExchangeSyncUser
	{
		/// <summary>
		/// Returns true when the two addresses agree after trimming. The == comparison is exact and
		/// case-sensitive, so addresses differing only in letter case count as changed.
		/// </summary>
		private static bool IsEmailFieldUnchanged(string emailField, AbEmailAddressKey emailKey, LawNames lawName, AbContact contactItem)
		{
			bool isSame = true;
			// Finds the property by name ignoring case, then trims its value; a null value becomes
			// an empty string.
			string storedAddress = lawName.GetType().GetProperty(emailField, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public).GetValue(lawName)?.ToString()?.Trim() ?? "";
			if (contactItem.EmailAddresses != null && contactItem.EmailAddresses.Contains(emailKey))
			{
				string contactAddress = (contactItem.EmailAddresses[emailKey]?.Address ?? "").ToString().Trim();
				isSame = storedAddress == contactAddress;
			}
			else
			{
				// With no address under this key on the contact, the field counts as unchanged
				// only when the stored value is blank, e.g. a stored "   " gives true.
				isSame = string.IsNullOrWhiteSpace(storedAddress);
			}
			return isSame;
		}

		private struct LineFields
		{
			public int COMPANY_POS;

			public int ADDRLINE1_POS;

			public int ADDRLINE2_POS;

			public int ADDRLINE3_POS;
		}
	}
	public class SyncExch365Cfg
	{
		public string cCalWho;

		public string cCellPhone;

		public string cEventQryID;

		public string cEventWhat;

		public string cEventWho;

		public string cExchEmail;

		public string cExchPasswc;

		public string cExchTokens;

		public string cExchApi;

		public string cExchServer;

		public int nServerType;

		public int nPrivateEmailLimit;

		public string cFaxPhone;

		public string cHomePhone;

		public string cNameQryID;

		public string cNoteType;

		public string cOtherPhone1;

		public string cOtherPhone2;

		public string cOtherPhoneName1;

		public string cOtherPhoneName2;

		public string cToDoQryID;

		public string cToDoWhat;

		public string cWorkPhone;

		public string cWhoCheckList;

		public string cWhoViewList;

		/// <summary>
		/// Order -2 makes Newtonsoft.Json write Enabled ahead of the fields that set no order.
		/// </summary>
		[JsonProperty(Order = -2)]
		public bool Enabled;

		public bool lCalViewGroups;

		public bool lCalViewAll;

		public bool lBillEvents;

		public bool lEventSync;

		public bool lNameSync;

		public bool lPrvtEvents;

		public bool lPrvtNames;

		public bool lSyncAlarms;

		public bool lSyncBlankLast;

		public bool lSyncToDos;

		public bool lViewBlanks;

		public bool lPurgeOFFCal;

		public int nAddressType;

		public int nOldAddressType;

		public int nEventSync;

		public int nNameSync;

		public int nToDoSync;

		public int nNumNotes;
	}
}
