using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.Domain.AuditTrail.Model;
using LorraTia.Domain.AuditTrail.Service;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Common;
using LorraTia.Domain.User.Service;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Contact.Service;
using LorraTia.Domain.Event.Model;
using LorraTia.Domain.Event.Service;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Matter.Service;

namespace LorraTia.Domain.Delta.Service
{
    public class ManageLawQueryforDelta
    {

        /// <summary>
        /// This method takes in a LawQuery and compares it against the AuditTable list to see what the User would have got but doesn't have on the last sync.
        ///     If the User would have got something then a list of uid is returned.
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="dtmBeginDate"></param>
        /// <param name="dtmEndDate"></param>
        /// <param name="paging"></param>
        /// <param name="tableProperties"></param>
        /// <param name="domainType"></param>
        /// <returns></returns>
        public List<string> CheckLawQueryForChangesInOutsideTables(UserViewModel uvm, DateTime dtmBeginDate, DateTime dtmEndDate, Paging paging, TableProperties tableProperties, DomainType domainType)
        {
            Logger log = Logger.Instance;
            List<string> uidsList = new List<string>();
            // Square brackets are stripped so the name matches the plain table name stored in the
            // audit trail's tableName column.
            string dBTableName = tableProperties.DBTableName.Replace("[", "").Replace("]", "");

            log.Log(new LogValue { logLevelOfMsg = LogLevel.PIMSClientPortalDebug, logLevelOfLogger = uvm.logLevel, message = "CheckLawQueryForChangesInOutsideTables " + tableProperties.DBTableAlias + ".  Query to pull all the data the user would have gotten.", username = uvm.user.webUserID });

            // Each domain reads its own restriction SQL. A user with no restriction gets an empty
            // list, because no field can make a record newly visible or hidden.
            if (domainType == DomainType.Event)
            {
                string eventRestriction = uvm.restrictions.eventRestrictionSQL;
                if (string.IsNullOrWhiteSpace(eventRestriction))
                {
                    return new List<string>();
                }
                // A null paging or filter list is created here so the filter below can always be
                // appended. This changes the caller's Paging object when one is passed.
                if (paging == null) { paging = new Paging(); }
                if (paging.complexFilters == null) { paging.complexFilters = new List<complexFilter>(); }
                paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "<>", filterValue = "TODO", openParen = false, closeParen = false, caseSensitive = false });

                // this is to get all of the uids in the data set.  
                IManageEventClientPortalViewModelV3 manageEventClientPortalViewModelV3 = new ManageEventClientPortalViewModelV3();
                // allData holds every uid the user currently receives under their restriction. It
                // is compared against the audit trail below.
                List<Dictionary<string, string>> allData = manageEventClientPortalViewModelV3.GetEventUidsV3(uvm, paging, null);

                // foreach item created, modified, or deleted in the last few hours (dtmBeginDate)...
                // ... skip if user doesn't have access to that item
                // ... and skip if the item is currently in the list they want
                // ... in otherwords, add this item uid to a list.
                // the resulting list needs to be sent down the pipe.  if its empty then no one cares.

                //to optimize performance and eliminate hard coded abacus table names. pull down the restriction, and parse it for the fields in the restriction only. 
                //then check the audittrail table for those fields and add them to a list if the list is greater than 0 then continue on  
                return (CompareFullDatasetToAuditTrail(uvm, dtmBeginDate, dtmEndDate, tableProperties, dBTableName, eventRestriction, allData));
            }

            if (domainType == DomainType.Event_Task)
            {
                // Tasks are events in this model, so the event restriction SQL is reused here.
                string eventTaskRestriction = uvm.restrictions.eventRestrictionSQL;
                if (string.IsNullOrWhiteSpace(eventTaskRestriction))
                {
                    return new List<string>();
                }
                if (paging == null) { paging = new Paging(); }
                if (paging.complexFilters == null) { paging.complexFilters = new List<complexFilter>(); }
                paging.complexFilters.Add(new complexFilter { fieldName = "time", operation = "=", filterValue = "TODO", openParen = false, closeParen = false, caseSensitive = false });

                // this is to get all of the uids in the data set.  
                IManageEventClientPortalViewModelV3 manageEventTaskClientPortalViewModelV3 = new ManageEventClientPortalViewModelV3();
                List<Dictionary<string, string>> allData = manageEventTaskClientPortalViewModelV3.GetEventUidsV3(uvm, paging, null);

                return (CompareFullDatasetToAuditTrail(uvm, dtmBeginDate, dtmEndDate, tableProperties, dBTableName, eventTaskRestriction, allData));
            }

            if (domainType == DomainType.Contact)
            {
                string contactRestriction = uvm.restrictions.contactRestrictionSQL;
                if (string.IsNullOrWhiteSpace(contactRestriction))
                {
                    return new List<string>();
                }
                if (paging == null) { paging = new Paging(); }
                // Contacts and matters add no extra filter, so the whole restricted dataset is
                // fetched.
                if (paging.complexFilters == null) { paging.complexFilters = new List<complexFilter>(); }

                // this is to get all of the uids in the data set.  
                IManageContactClientPortalViewModelV3 manageContactClientPortalViewModelV3 = new ManageContactClientPortalViewModelV3();
                List<Dictionary<string, string>> allData = manageContactClientPortalViewModelV3.GeContactUidsV3(uvm, paging, null);

                return (CompareFullDatasetToAuditTrail(uvm, dtmBeginDate, dtmEndDate, tableProperties, dBTableName, contactRestriction, allData));
            }

            if (domainType == DomainType.Matter)
            {
                string matterRestriction = uvm.restrictions.matterRestrictionSQL;
                if (string.IsNullOrWhiteSpace(matterRestriction))
                {
                    return new List<string>();
                }
                if (paging == null) { paging = new Paging(); }
                if (paging.complexFilters == null) { paging.complexFilters = new List<complexFilter>(); }

                // this is to get all of the uids in the data set.  
                IManageMatterClientPortalViewModelV3 manageMatterClientPortalViewModelV3 = new ManageMatterClientPortalViewModelV3();
                List<Dictionary<string, string>> allData = manageMatterClientPortalViewModelV3.GetEventUidsV3(uvm, paging, null);

                return (CompareFullDatasetToAuditTrail(uvm, dtmBeginDate, dtmEndDate, tableProperties, dBTableName, matterRestriction, allData));
            }


            return new List<string>();
        }



        /// <summary>
        /// Returns the uids that had an update ("U") touching a restriction field between the two
        /// dates and that are absent from allData. Each such uid is added once for every matching
        /// audit row, so duplicates are possible.
        /// </summary>
        private List<string> CompareFullDatasetToAuditTrail(UserViewModel uvm, DateTime dtmBeginDate, DateTime dtmEndDate, TableProperties tableProperties, string dBTableName, string restriction, List<Dictionary<string, string>> allData)
        {
            IManageAuditTrails auditTrailManager= new ManageAuditTrails();
            List<string> uidsList = new List<string>();
            string tableAlias = tableProperties.DBTableAlias + ".";
            //This function is used to get the fields from the law query which will be compared to the fields that updated in a certain time frame.
            List<string> restrictionfields = parseLawQueryFields(restriction, tableAlias);
            Logger log = Logger.Instance;
            log.Log(new LogValue { logLevelOfMsg = LogLevel.PIMSClientPortalDebug, logLevelOfLogger = uvm.logLevel, message = tableProperties.DBTableAlias + " LawQuery Delta: Find matching fields.  ", username = uvm.user.webUserID });
            Paging pg = new Paging();
            pg.complexFilters = new List<complexFilter>();
            pg.complexFilters.Add(new complexFilter { fieldName = "tableName", operation = "=", filterValue = dBTableName, openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            pg.complexFilters.Add(new complexFilter { fieldName = "action", operation = "=", filterValue = "U", openParen = false, closeParen = false, caseSensitive = false, connector = "AND" });
            // A restriction that never names an aliased field cannot change what the user
            // receives, so no audit query runs.
            if (restrictionfields.Count == 0)
            {
                return uidsList;
            }
            string lastfield = restrictionfields.Last();
            string connector = "OR";
            foreach (string field in restrictionfields)
            {
                // The final field pair gets a null connector so the OR chain ends before the
                // closing date filter. Equal strings are already removed by Distinct, so only the
                // true last field matches.
                if (field == restrictionfields.Last())
                {
                    connector = null;
                }

                // "c.[state]" becomes "state". Both the old-value ("o_") and new-value ("n_") keys
                // are then searched, all fields grouped in one set of parentheses.
                string pimsField = field.Replace(tableAlias, "");
                pimsField = pimsField.Replace("[", "");
                pimsField = pimsField.Replace("]", "");
                pg.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "o_" + pimsField, openParen = field == restrictionfields.First(), closeParen = false, caseSensitive = false, connector = "OR" });
                pg.complexFilters.Add(new complexFilter { fieldName = "data", operation = "like", filterValue = "n_" + pimsField, openParen = false, closeParen = connector == null, caseSensitive = false, connector = connector});
            }
            // The DateTime values use the current culture's ToString format, so the query layer
            // must parse that same format.
            pg.complexFilters.Add(new complexFilter { fieldName = "calcTimeStampUTC", operation = "between", filterValue = dtmBeginDate.ToString(), filterValue2 = dtmEndDate.ToString(), openParen = false, closeParen = false, caseSensitive = false });
            List<AuditTrailLawModel> result = auditTrailManager.GetAuditTrailsLaw(uvm, pg);
            IEnumerable<Dictionary<string, string>> allDataDictionaryModel;
            if (result != null && result.Count != 0)
            {
                foreach (AuditTrailLawModel item in result)
                {
                    // Each audit uid is matched against the "u_id" key. Every allData row must
                    // carry that key, or the indexer throws.
                    allDataDictionaryModel = allData.Where(y => item.uid == y["u_id"]);

                    if (allDataDictionaryModel.Count() == 0)
                    {
                        uidsList.Add(item.uid);
                    }
                }
            }
            return uidsList;

        }

        /// <summary>
        /// This method breaks down the LawQuery into a list of the fields that contain the search string.
        /// </summary>
        /// <param name="qry"></param>
        /// <param name="searchString"></param>
        /// <returns></returns>
        public List<string> parseLawQueryFields(string qry, string searchString)
        {
            //This function is used to get the fields from the law query.
            List<string> fields = new List<string>();
            char[] delimiterChars = { ' ', ',', '(', ')', ':', '\t' };
            string[] words = qry.Split(delimiterChars);
            foreach (string s in words)
            {
                if (s.Contains(searchString))
                {
                    fields.Add(s);
                }
            }
            // Distinct removes repeats so each field adds only one filter pair.
            fields = fields.Distinct().ToList();
            return fields;
        }
    }
}
