/*
 * Decides whether an Exchange appointment differs from the law event stored for it, and wraps
 * appointment searches on an Exchange client. AppointmentChanged resolves the person and matter
 * named on the appointment through parameterised queries on law1 and law3. It then compares the
 * two records field by field and stops at the first difference. The Find helpers each ask the
 * client for the first page of up to 100 results. ResetStats zeroes the error flag and the sync
 * counters shared across this partial class.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item.Workbook.Functions.Round;
using Microsoft.Graph.Me.Messages.Item.Attachments.CreateUploadSession;
using Microsoft.Graph.Models.TermStore;
using Microsoft.Kiota.Abstractions;
using Newtonsoft.Json;
using System;
using System.Data.Odbc;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using TT = System.Threading.Tasks.Task;


namespace TeltaLix {
  public partial class ExchangeSyncUser {

    #region functions
    /// <summary>
    /// Returns true when any compared field of lawevent no longer matches the appointment or the
    /// caller's Who, What, Matter and Note values. Person and matter ids are first derived from
    /// LastFirst and Matter so they can be compared against the ids stored on the event.
    /// </summary>
    private bool AppointmentChanged(AbAppointment AppointmentItem, LawEvents lawevent, String TSStart, string Who, string What, string LastFirst, string Matter, string Note, bool BillPending) {
      // Duration value an all-day event may carry without counting as changed, along with 0.
      int nr_ = 24;
      bool bReturn = false;
      string cNewMatterUID = "";
      string cNewPersonalUID = "";
      string cnewNamesId = "";
      string cNewEventsCaseID = "";
      decimal dNewEventsDuration;
      dNewEventsDuration = 0 ;
      string cnewStart = "";
      string tLast = "";
      string tFirst = "";
      LawNames tLawNames = null;
       Parameters p_ = new Parameters();
      // With an empty LastFirst no lookup runs and tLawNames stays null, so the person ids stay
      // empty.
      if(LastFirst.Length > 0) {
        // Last and first are uppercased and cut to 40 and 30 characters before the exact, trimmed,
        // case-insensitive match.
        pm.SplitLastFirst(LastFirst, out tLast, out tFirst, true);
        p_.parameter.Add(new Parameters.Parameter() { parameterName = "last", parameterValue = tLast.Substring(0, Math.Min(40, tLast.Length)).ToUpper() });
        p_.parameter.Add(new Parameters.Parameter() { parameterName = "first", parameterValue = tFirst.Substring(0, Math.Min(30, tFirst.Length)).ToUpper() });
        tLawNames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = trim(upper(@first));", p_).FirstOrDefault<LawNames>();
        if (tLawNames == null) {
          p_ = new Parameters();
          // Fallback when no last-and-first match is found: the whole LastFirst is tried as a last
          // name with a blank first name, so a single-word name can still resolve.
          p_.parameter.Add(new Parameters.Parameter() { parameterName = "last", parameterValue = LastFirst.Substring(0, Math.Min(40, LastFirst.Length)).ToUpper() });
          tLawNames = postgresDML.Query<LawNames>("Select * from law1 where trim(upper(last)) = trim(upper(@last)) and trim(upper(first)) = '';", p_).FirstOrDefault<LawNames>();
        }
      }
      if(tLawNames != null) {
        cNewPersonalUID = tLawNames.U_Id;
        cnewNamesId = tLawNames.Id;
      }
      LawMatters tLawMatters = new LawMatters();
      Parameters p1_ = new Parameters();
      p1_.parameter.Add(new Parameters.Parameter() { parameterName = "matter", parameterValue = Matter.Substring(0, Math.Min(75, Matter.Length)).ToUpper() });
      // This query runs even for an empty Matter, and ewFilterClause is appended to its text as
      // given. The ids are taken only when Matter is non-empty and a row was found.
      tLawMatters = postgresDML.Query<LawMatters>("Select * from law3 where trim(upper(matter)) = trim(upper(@matter)) " + ewFilterClause + ";", p1_).FirstOrDefault<LawMatters>();
      if( Matter.Length > 0 && tLawMatters != null ) {
        cNewMatterUID = tLawMatters.U_Id;
        cNewEventsCaseID = tLawMatters.CaseNum;
      }
      // Each condition assigns bReturn and ends in an empty statement, so the chain stops at the
      // first true comparison. The date is compared by day only, and a null Location always counts
      // as a change.
      if(bReturn = lawevent.Who.Trim() != Who.Trim()) ;
      else if(bReturn = lawevent.What.Trim() != What.Trim()) ;
      else if(bReturn = lawevent.U_Id1.Trim() != cNewPersonalUID.Trim()) ;
      else if(bReturn = lawevent.Id.Trim() != cnewNamesId.Trim()) ;
      else if(bReturn = lawevent.U_Id3.Trim() != cNewMatterUID.Trim()) ;
      else if(bReturn = lawevent.CaseNum.Trim() != cNewEventsCaseID.Trim()) ;
      else if(bReturn = Convert.ToDateTime(lawevent.AbWhen).ToString("yyyyMMdd") != AppointmentItem.Start.ToString("yyyyMMdd")) ;
      else if(bReturn = (AppointmentItem.Location == null) || lawevent.AbWhere.ToUpper().Trim() != AppointmentItem.Location.ToUpper().Trim()) ;
      else if( bReturn = (( cfg.lBillEvents && BillPending && lawevent.BillStatus.Trim().Length == 0 ))) ;
      else {
        // An all-day appointment is checked against the stored time, duration and type rather than
        // its start time and length.
        if(AppointmentItem.IsAllDayEvent) {
          /* holiday gets special treatment */
          if ((AppointmentItem.CategoriesContains("HOLIDAY")) && !lawevent.What.ToUpper().StartsWith("HOLIDAY")) return false;
          // A stored time counts as a change only when it is non-blank, does not start with "T"
          // and parses to a non-zero number.
          if (bReturn = ((lawevent.Time.Trim().Length > 0) && !lawevent.Time.StartsWith("T")) && int.Parse(lawevent.Time.Trim()) != 0) ;
          else if (bReturn = (lawevent.Duration != nr_) && (lawevent.Duration != 0)) ;
          else if (bReturn = (What == "HOLIDAY" || What == "REMINDER") && lawevent.Type.Substring(0, 1) == "R") ;
        }
        else {
          // Example: a 09:05 start gives "0905", which is passed to pm.ap2EveTime as "09:05" and
          // compared with lawevent.Time.
          cnewStart = AppointmentItem.Start.ToString("HHmm");
          dNewEventsDuration = Convert.ToDecimal(AppointmentItem.Duration.TotalHours);
          if (bReturn = (string.Compare(lawevent.Time, pm.ap2EveTime((cnewStart.Substring(0, 2)) + ":" + cnewStart.Substring(2, 2)))) != 0) ;
          else if (bReturn = (lawevent.Duration != Convert.ToDecimal(Math.Min((double)dNewEventsDuration, 23.99)))) ;
        }
        // The remaining checks run only if the timing checks found no difference. Notes are
        // compared with CRLF pairs removed and the ends trimmed.
        if (bReturn) ;
        else if (bReturn = (pm.PartialNotes(lawevent, true).Replace("\r\n", "").Trim() != Note.Replace("\r\n", "").Trim())) ;
        else if (bReturn = (((AppointmentItem.Importance == AbImportance.High) && (lawevent.Priority.Trim() != "1")) ||
                           (AppointmentItem.Importance != AbImportance.High) && lawevent.Priority.Trim() == "1")) ;
        else if (bReturn = (lawevent.AlarmMins != AppointmentItem.ReminderMinutesBeforeStart)) ;
        else bReturn = AppointmentItem.CategoriesContains("[DONE]") && lawevent.Status.Substring(0, 1) != "D";
      }
      return bReturn;
    }

    /// <summary>
    /// Passes uid as the billing-information filter with no mileage filter. Only the first page of
    /// up to 100 matches is requested.
    /// </summary>
    AbFindItemsResults FindApptUIDInBillingInformation(ExchangeClientBase exchangeClient, String uid, bool loadProperties = true) {
      int offset = 0;
      int maxResults = 100;
      AbFindItemsResults FResults = exchangeClient.FindAppointmentsByBillingInfoOrMileage(uid, null,
                                    offset, maxResults, loadProperties);
      return FResults;
    }
    /// <summary>
    /// The mirror of the billing search, with uid as the mileage filter. It requests properties to
    /// be loaded.
    /// </summary>
    AbFindItemsResults FindApptUIDInMileage(ExchangeClientBase exchangeClient, String uid) {
      int offset = 0;
      int maxResults = 100;
      AbFindItemsResults FResults = exchangeClient.FindAppointmentsByBillingInfoOrMileage(null, uid,
                                    offset, maxResults, true);
      return FResults;
    }
    AbFindItemsResults FindApptsByDate(ExchangeClientBase exchangeClient, DateTime apptStart, DateTime apptEnd, bool loadProperties = true) {
      int offset = 0;
      int maxResults = 100;
      AbFindItemsResults FResults = exchangeClient.FindAppointmentsByDate(apptStart, apptEnd,
                                    offset, maxResults, loadProperties);
      return FResults;
    }

    public void ResetStats() {
      bCriticalSyncError = false;
      nO2ANamesSynced = 0;
      nO2ANamesAdded = 0;
      nO2ANamesIgnored = 0;
      nO2ANamesDeleted = 0;
      nO2AEventsSynced = 0;
      nO2AEventsAdded = 0;
      nO2AEventsIgnored = 0;
      nO2AEventsDeleted = 0;
      nO2ATODOsSynced = 0;
      nO2ATODOsAdded = 0;
      nO2ATODOsIgnored = 0;
      nO2ATODOsDeleted = 0;
      nA2ONamesSynced = 0;
      nA2ONamesAdded = 0;
      nA2ONamesIgnored = 0;
      nA2ONamesDeleted = 0;
      nA2OEventsSynced = 0;
      nA2OEventsAdded = 0;
      nA2OEventsIgnored = 0;
      nA2OEventsDeleted = 0;
      nA2OTODOsSynced = 0;
      nA2OTODOsAdded = 0;
      nA2OTODOsIgnored = 0;
      nA2OTODOsDeleted = 0;
    }
    #endregion
  }
}
