/*
 * Reads, creates, updates and deletes contact records for the user's company database, reached
 * through the connection info in the UserViewModel. Each read builds a SelectStmt through
 * ContactModelMap, optionally narrowed by the user's contact restriction SQL, then maps the
 * returned rows to ContactModel and fills display-only calculated fields. Each write turns
 * calculated fields back into stored values, validates, runs the statement, fills nulls on the
 * saved row and reads it back by uid. Save methods take only mapped model fields, while Patch
 * methods also carry user-defined extra fields that are validated and written with the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.Common.Service;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Contact.Validate;
using LorraTia.Domain.LawDict.Validate;
using LorraTia.Domain.QueryRestriction.Model;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Common;

namespace LorraTia.Domain.Contact.Service
{
    public class ManageContacts : IManageContacts
    {
        /// <summary>
        /// Table metadata for "Contact", shared by every instance and passed to the insert, update
        /// and delete commands.
        /// </summary>
        private static TableProperties currentTable = TableMap.GetTableMap("Contact");
        private IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();


        /// <summary>
        /// Restricted list read: the user's contact restriction SQL (null when uvm.restrictions is
        /// null) and the paging window both go into the generated select.
        /// </summary>
        public List<ContactModel> GetContacts(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmt sql = ContactModelMap.mapContactModelToDB(uvm, uvm.restrictions?.contactRestrictionSQL, paging);
            List<Dictionary<string, string>> dbDataRow = new RunSQLQuery().GetAll(sql, ci, sql.paramList);
            List<ContactModel> newContactModel = ContactModelMap.mapDBToContactModel(dbDataRow);
            processCalcFields(uvm, newContactModel);
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(ci);
            // When paging is supplied, the caller's Paging object is changed in place:
            // totalRecordCount receives the integer result of a scalar query run with the same
            // parameters.
            if (paging != null)
            {
                SelectStmt countSql = SelectGenerateWithPaging.GetRecordCount(sql);
                int recordCount = common.ScalarQueryAbacusDB<int>(sql.GetSQL(), sql.paramList);
                paging.totalRecordCount = recordCount;
            }
            return newContactModel;
        }

        /// <summary>
        /// Same flow as GetContacts, but passes null restriction SQL so every contact the
        /// connection can see is returned.
        /// </summary>
        public List<ContactModel> GetContacts_NoRestrictions(UserViewModel uvm, Paging paging)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            string contactRestrictionSQL = null;
            SelectStmt sql = ContactModelMap.mapContactModelToDB(uvm, contactRestrictionSQL, paging);
            List<Dictionary<string, string>> dbDataRow = new RunSQLQuery().GetAll(sql, ci, sql.paramList);
            List<ContactModel> newContactModel = ContactModelMap.mapDBToContactModel(dbDataRow);
            processCalcFields(uvm, newContactModel);
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(ci);
            if (paging != null)
            {
                SelectStmt countSql = SelectGenerateWithPaging.GetRecordCount(sql);
                int recordCount = common.ScalarQueryAbacusDB<int>(sql.GetSQL(), sql.paramList);
                paging.totalRecordCount = recordCount;
            }
            return newContactModel;
        }

        /// <summary>
        /// Loads every contact allowed by the restriction without paging, then filters in memory,
        /// so its cost grows with the whole visible table.
        /// </summary>
        public List<ContactModel> GetContactsByName(UserViewModel uvm, string name)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmt sql = ContactModelMap.mapContactModelToDB(uvm, uvm.restrictions?.contactRestrictionSQL, null);
            List<Dictionary<string, string>> dbDataRow = new RunSQLQuery().GetAll(sql, ci, null);
            List<ContactModel> newContactModel = ContactModelMap.mapDBToContactModel(dbDataRow);

            // Upper-casing the search text makes the match case-insensitive, since each candidate
            // string is upper-cased too.
            if (name != null)
            {
                name = name.ToUpper();
            }

            // A contact matches if the text appears in any of four joined forms; for Ann Lee these
            // are "ANNLEE", "ANN LEE", "LEE,ANN" and "LEE, ANN", so "lee, a" (becoming "LEE, A")
            // and "nnle" both match.
            List<ContactModel> filteredContactModel = newContactModel.Where(e => ((e.firstname + e.lastname).ToUpper().Contains(name)) || (((e.firstname + " " + e.lastname).ToUpper().Contains(name))) || (((e.lastname + "," + e.firstname).ToUpper().Contains(name))) || ((e.lastname + ", " + e.firstname).ToUpper().Contains(name))).ToList();
            // Calculated fields are filled only for the contacts that passed the name filter.
            processCalcFields(uvm, filteredContactModel);
            return filteredContactModel;
        }

        /// <summary>
        /// Returns a list rather than one model; the contact number comparison is built with
        /// CaseSensitive false, so letter case in the number does not matter.
        /// </summary>
        public List<ContactModel> GetContactByContactNum(UserViewModel uvm, string ContactNum)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            //build the parameter list for the where statement
            Dictionary<string, string> map = ContactModelMap.ContactModelMapToLorraTiaDB;

            // One equality condition on the mapped contact number column, wrapped in its own
            // parentheses so it combines with any restriction SQL as a unit.
            List<SqlParams> sqlParams = new List<SqlParams>()
            {
                new SqlParams() { paramName = map["contactNum"], paramValue = ContactNum, operation = "=", openParen = true, closeParen = true, CaseSensitive = false  }
            };


            SelectStmt sql = ContactModelMap.mapContactModelToDB(sqlParams, uvm.restrictions?.contactRestrictionSQL);
            List<Dictionary<string, string>> dbDataRow = new RunSQLQuery().GetAll(sql, ci, sqlParams);
            List<ContactModel> newContactModel = ContactModelMap.mapDBToContactModel(dbDataRow);
            processCalcFields(uvm, newContactModel);

            return newContactModel;
        }

        /// <summary>
        /// Returns the first matching row or null; null also results when the contact exists but
        /// the user's restriction hides it, which the save, patch and delete methods rely on.
        /// </summary>
        public ContactModel GetContactByUid(UserViewModel uvm, string uid)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            //build the parameter list for the where statement
            Dictionary<string, string> map = ContactModelMap.ContactModelMapToLorraTiaDB;

            // Uid comparison is case-sensitive, unlike the contact number lookup.
            List<SqlParams> sqlParams = new List<SqlParams>()
            {
                new SqlParams() { paramName = map["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true  }
            };


            SelectStmt sql = ContactModelMap.mapContactModelToDB(sqlParams, uvm.restrictions?.contactRestrictionSQL);
            List<Dictionary<string, string>> dbDataRow = new RunSQLQuery().GetAll(sql, ci, sqlParams);
            ContactModel newContactModel = ContactModelMap.mapDBToContactModel(dbDataRow).FirstOrDefault();
            processCalcField(uvm, newContactModel);

            return newContactModel;
        }

        /// <summary>
        /// Same lookup as GetContactByUid but with empty restriction SQL, so it finds the row
        /// regardless of the user's restriction.
        /// </summary>
        public ContactModel GetContactByUid_NoRestrictions(UserViewModel uvm, string uid)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);

            //build the parameter list for the where statement
            Dictionary<string, string> map = ContactModelMap.ContactModelMapToLorraTiaDB;

            List<SqlParams> sqlParams = new List<SqlParams>()
            {
                new SqlParams() { paramName = map["uid"], paramValue = uid, operation = "=", openParen = true, closeParen = true, CaseSensitive = true  }
            };

            //Restrictions not added to SQL
            string restrictionsSQL = "";
            SelectStmt sql = ContactModelMap.mapContactModelToDB(sqlParams, restrictionsSQL);
            List<Dictionary<string, string>> dbDataRow = new RunSQLQuery().GetAll(sql, ci, sqlParams);
            ContactModel newContactModel = ContactModelMap.mapDBToContactModel(dbDataRow).FirstOrDefault();
            processCalcField(uvm, newContactModel);

            return newContactModel;
        }

        /// <summary>
        /// Returns an unsaved contact holding the company defaults, with calculated fields already
        /// filled.
        /// </summary>
        public ContactModel CreateDefaultContact(UserViewModel uvm)
        {
            ContactModel newContactModel = new ContactModel();
            ContactModelMap.MapContactDefaults(uvm, newContactModel);
            processCalcField(uvm, newContactModel);
            return newContactModel;
        }

        /// <summary>
        /// Builds the same defaulted contact as CreateDefaultContact and wraps it as an
        /// insert/update model for callers that fill in a new record.
        /// </summary>
        public ContactInsertUpdateModel GetInsertUpdateTemplate(UserViewModel uvm)
        {
            ContactModel contactModel = new ContactModel();
            ContactModelMap.MapContactDefaults(uvm, contactModel);
            processCalcField(uvm, contactModel);
            return new ContactInsertUpdateModel(contactModel);
        }



        /// <summary>
        /// Insert path; the order matters: defaults, then timestamp and phone normalisation, then
        /// the optional contact number, then validation, so validation sees the final values.
        /// </summary>
        public ContactModel SaveContact(UserViewModel uvm, ContactInsertUpdateModel insertModel, JSResponse<ContactModel> jsr)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            ContactModel newModel = new ContactModel(insertModel);
            ContactModelMap.MapContactDefaults(uvm, newModel);
            unProcessCalcField(uvm, insertModel, newModel);


            // When the company auto-increments contact numbers, the new number is derived from the
            // contact number of the row with the highest primary key, read with a SQL string
            // concatenated from the mapped column and table names.
            if (uvm.userCompany.autoIncrementContactNumber)
            {
                string sqlContactNumberQuery = "Select " + ContactModelMap.ContactModelMapToLorraTiaDB["contactNum"] + " from " + ContactModelMap.currentTable.DBTableName + " where " + ContactModelMap.ContactModelMapToLorraTiaDB["pk"] + " = (select max(" + ContactModelMap.ContactModelMapToLorraTiaDB["pk"] + ") from " + ContactModelMap.currentTable.DBTableName + ")";
                LorraTia.DataAccessLayer.Query.Common cmn = new LorraTia.DataAccessLayer.Query.Common(ci);
                string comparisonContactNum = cmn.ScalarQueryAbacusDB<string>(sqlContactNumberQuery, null);
                newModel.contactNum = ZalsaLixConvertedFunctions.AutoIncrementingIdentifier(comparisonContactNum);
            }

            IValidateContact validateContact = new ValidateContact();
            // A failed validation throws ArgumentException and nothing is inserted.
            if (!validateContact.ValidateContactSave_Insert<ContactModel>(uvm, newModel, jsr))
            {
                throw new ArgumentException("Contact failed validation. ");
            }

            InsertStmt insert = ContactModelMap.mapInsert(newModel);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(ci);
            // The insert returns the new row's uid, which drives the fill-nulls step and the
            // read-backs below.
            string uid = common.InsertAbacusDBAndSetUid(insert.GetSQL(), insert.paramList, "U_ID1", currentTable);

            IManageCommon mc = new ManageCommon();
            bool success = mc.FillNulls(uvm, ContactModelMap.currentTable, ContactModelMap.ContactModelMapToLorraTiaDB["uid"], uid);

            // Reading the new row both with and without restrictions tells whether the user will
            // be able to see it afterwards.
            ContactModel model = GetContactByUid(uvm, uid);
            ContactModel noRestrictionsModel = GetContactByUid_NoRestrictions(uvm, uid);
            // If only the unrestricted read finds the row, jsr.error is replaced by a new
            // dictionary holding one access warning, dropping any errors already in it; the
            // unrestricted model is still returned.
            if (model == null && noRestrictionsModel != null)
            {
                jsr.error = new Dictionary<string, List<string>>();
                jsr.error.Add("Access Information", new List<string>() { "You added a record that you will not have access to." });
            }
            return noRestrictionsModel;
        }

        /// <summary>
        /// Update path: the existing record is loaded through the restricted lookup, so a uid
        /// outside the user's restriction or not present ends in ArgumentException.
        /// </summary>
        public ContactModel SaveContact(UserViewModel uvm, string uid, ContactInsertUpdateModel updateModel, JSResponse<ContactModel> jsr)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            ContactModel newModel = GetContactByUid(uvm, uid);
            ContactModel updateSaveModel = new ContactModel(updateModel);
            // The uid comes from the argument, not from the submitted model.
            updateSaveModel.uid = uid;

            if (newModel == null)
            {
                throw new ArgumentException("Matter Update failed validation.  No Matter was found with the supplied ID.  You may not have permission to update this item.");
            }
            // Defaults are merged using the submitted model and the stored one; the last argument
            // is false here and true in PatchContact.
            ContactModelMap.MapContactDefaults(uvm, updateSaveModel, newModel, false);
            unProcessCalcField(uvm, updateModel, updateSaveModel);

            IValidateContact validateContact = new ValidateContact();
            if (!validateContact.ValidateContactSave_Update<ContactModel>(uvm, updateSaveModel, jsr))
            {
                throw new ArgumentException("Contact failed validation. ");
            }
            // The update statement is built from both the new values and the stored record.
            UpdateStmt sql = ContactModelMap.mapUpdate(updateSaveModel, newModel);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(ci);
            bool success = common.UpdateAbacusDBwParams(sql.GetSQL(), sql.paramList, currentTable);

            IManageCommon mc = new ManageCommon();
            bool found = mc.FillNulls(uvm, ContactModelMap.currentTable, ContactModelMap.ContactModelMapToLorraTiaDB["uid"], uid);

            // The result is re-read through the restricted lookup, so it can be null if the update
            // moved the contact outside the user's restriction.
            return GetContactByUid(uvm, uid);
        }

        /// <summary>
        /// Insert path that also accepts user-defined extra fields alongside the mapped contact
        /// fields.
        /// </summary>
        public ContactModel PatchContact(UserViewModel uvm, ContactCustomFieldModel insertModel, JSResponse<ContactModel> jsr)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            ContactModel newModel = new ContactModel(insertModel);
            ContactModelMap.MapContactDefaults(uvm, newModel);
            unProcessCalcField(uvm, insertModel, newModel);

            // Same auto-increment contact number step as in SaveContact.
            if (uvm.userCompany.autoIncrementContactNumber)
            {
                string sqlContactNumberQuery = "Select " + ContactModelMap.ContactModelMapToLorraTiaDB["contactNum"] + " from " + ContactModelMap.currentTable.DBTableName + " where " + ContactModelMap.ContactModelMapToLorraTiaDB["pk"] + " = (select max(" + ContactModelMap.ContactModelMapToLorraTiaDB["pk"] + ") from " + ContactModelMap.currentTable.DBTableName + ")";
                LorraTia.DataAccessLayer.Query.Common cmn = new LorraTia.DataAccessLayer.Query.Common(ci);
                string comparisonContactNum = cmn.ScalarQueryAbacusDB<string>(sqlContactNumberQuery, null);
                newModel.contactNum = ZalsaLixConvertedFunctions.AutoIncrementingIdentifier(comparisonContactNum);
            }

            //Custom Field validation
            bool extraFieldIsValid = true;
            // Extra fields are checked by the law-dictionary validator only when the model reports
            // it has any; otherwise they count as valid.
            if (insertModel.ContainsExtra)
            {
                IValidateLawDict validateLawDict = new ValidateLawDict();
                extraFieldIsValid = validateLawDict.LawDictUserDefinedFieldsAreValid4<ContactModel>(uvm, ContactModelMap.currentTable.DBTableAlias, insertModel.Extra, jsr);
            }


            IValidateContact validateContact = new ValidateContact();
            // Contact validation runs first and always; both it and the extra-field result must be
            // true or ArgumentException is thrown.
            if (!(validateContact.ValidateContactSave_Insert<ContactModel>(uvm, newModel, jsr) && extraFieldIsValid))
            {
                throw new ArgumentException("Contact failed validation. ");
            }
            //Absorb extra field inputs into database fields
            IDictionary<string, object> expando = newModel.ToDynamic() as IDictionary<string, object>;
            // Each extra field is added to the model's dictionary form, so the insert covers
            // standard columns and extra fields together; an extra key equal to an existing field
            // name would clash in the dictionary.
            foreach (KeyValuePair<string, object> kvp in insertModel.Extra)
            {
                expando.Add(kvp.Key, kvp.Value);
            }

            //Use this to avoid collision with extra fields
            InsertStmt insert = ContactModelMap.mapInsert((object)expando, ci, insertModel.Extra);


            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(ci);
            // From here the flow matches SaveContact: insert with uid return, fill nulls, then
            // restricted and unrestricted read-backs.
            string uid = common.InsertAbacusDBAndSetUid(insert.GetSQL(), insert.paramList, "U_ID1", currentTable);

            IManageCommon mc = new ManageCommon();
            bool success = mc.FillNulls(uvm, ContactModelMap.currentTable, ContactModelMap.ContactModelMapToLorraTiaDB["uid"], uid);

            ContactModel model = GetContactByUid(uvm, uid);
            ContactModel noRestrictionsModel = GetContactByUid_NoRestrictions(uvm, uid);
            // Same access warning as the insert in SaveContact: jsr.error is replaced and the
            // unrestricted model returned.
            if (model == null && noRestrictionsModel != null)
            {
                jsr.error = new Dictionary<string, List<string>>();
                jsr.error.Add("Access Information", new List<string>() { "You added a record that you will not have access to." });
            }
            return noRestrictionsModel;
        }

        /// <summary>
        /// Patch update with extra fields; the stored record is loaded through the restricted
        /// lookup and merged with the submitted values before the null check below.
        /// </summary>
        public ContactModel PatchContact(UserViewModel uvm, string uid, ContactCustomFieldModel updateModel, JSResponse<ContactModel> jsr)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            ContactModel newModel = GetContactByUid(uvm, uid);
            ContactModel updateSaveModel = new ContactModel(updateModel);
            updateSaveModel.uid = uid;
            ContactModelMap.MapContactDefaults(uvm, updateSaveModel, newModel, true);
            unProcessCalcField(uvm, updateModel, updateSaveModel);

            // A contact not found or hidden by the restriction ends in ArgumentException before
            // any validation or write.
            if (newModel == null)
            {
                throw new ArgumentException("Contact Update failed validation.  No Contact was found with the supplied ID.  You may not have permission to update this item.");
            }

            //Custom Field validation
            bool extraFieldIsValid = true;
            if (updateModel.ContainsExtra)
            {
                IValidateLawDict validateLawDict = new ValidateLawDict();
                extraFieldIsValid = validateLawDict.LawDictUserDefinedFieldsAreValid4<ContactModel>(uvm, ContactModelMap.currentTable.DBTableAlias, updateModel.Extra, jsr);
            }

            IValidateContact validateContact = new ValidateContact();
            // Uses the patch-specific contact validation, combined with the extra-field result as
            // in the insert.
            if (!(validateContact.ValidateContactSave_PatchUpdate<ContactModel>(uvm, updateSaveModel, jsr) && extraFieldIsValid))
            {
                throw new ArgumentException("Contact failed validation. ");
            }

            //Absorb extra field inputs into database fields
            IDictionary<string, object> expando = updateSaveModel.ToDynamic() as IDictionary<string, object>;
            // The extra fields join the merged model's dictionary before the update statement is
            // built from it, and are also passed separately to mapUpdate.
            foreach (KeyValuePair<string, object> kvp in updateModel.Extra)
            {
                expando.Add(kvp.Key, kvp.Value);
            }

            UpdateStmt sql = ContactModelMap.mapUpdate((object)expando, ci, updateModel.Extra);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(ci);
            // This update passes ContactModelMap.currentTable as the table metadata.
            bool success = common.UpdateAbacusDBwParams(sql.GetSQL(), sql.paramList, ContactModelMap.currentTable);

            IManageCommon mc = new ManageCommon();
            bool found = mc.FillNulls(uvm, ContactModelMap.currentTable, ContactModelMap.ContactModelMapToLorraTiaDB["uid"], uid);

            // Returns the restricted read-back, as the other update path does.
            return GetContactByUid(uvm, uid);
        }

        /// <summary>
        /// The restricted lookup runs first, so only contacts visible to the user can be deleted;
        /// otherwise ArgumentException is thrown.
        /// </summary>
        public bool DeleteContact(UserViewModel uvm, string uid)
        {
            ConnectionInfo ci = manageUserViewModels.getUserConnectionInfo(uvm);
            ContactModel contactModel = GetContactByUid(uvm, uid);
            if (contactModel == null)
            {
                throw new ArgumentException("Contact failed validation.  No Contact was found with the supplied ID.  You may not have permission to delete this item.");
            }
            DeleteStmt sql = ContactModelMap.mapDelete(uid);
            LorraTia.DataAccessLayer.Commands.Common common = new LorraTia.DataAccessLayer.Commands.Common(ci);
            // Returns the result of the delete command.
            return common.DeleteFromAbacusDBwParams(sql.GetSQL(), sql.paramList, currentTable);
        }

        /// <summary>
        /// Finds the user's contact restriction by its id and the contact table alias, takes the
        /// first match, and returns it converted from its xSQL form to SQL, or an empty string when
        /// none is found.
        /// </summary>
        private string GetConvertedSQL(UserViewModel uvm)
        {
            IManageUserViewModels manageUserViewModels = new ManageUserViewModels();
            QueryRestrictionModel wrm = manageQueryRestriction.GetQueryRestrictionsByIDAndAlias(uvm, uvm?.restrictions?.contactRestrictionID, currentTable.DBTableAlias).FirstOrDefault();

            if (wrm == null)
            {
                return "";
            }
            else
            {
                return xSQLUtilities.ConvertXsqlToSql(wrm.queryString);
            }
        }

        /// <summary>
        /// Fills calculated fields on every contact in the list, changing the models in place.
        /// </summary>
        private void processCalcFields(UserViewModel uvm, List<ContactModel> newContactList)
        {
            foreach (var newContactModel in newContactList)
            {
                processCalcField(uvm, newContactModel);

            }
        }
        /// <summary>
        /// Null models are skipped, so single lookups that found nothing can be passed straight in.
        /// </summary>
        private void processCalcField(UserViewModel uvm, ContactModel model)
        {
            if (model != null)
            {
                // Trimmed first and last name joined by a space; " Ann " and "Lee" give "Ann Lee",
                // and two null names give "" after the outer Trim.
                model.calcFirstNameLastName = (model.firstname?.Trim() + " " + model.lastname?.Trim()).Trim();
                // "Lee, Ann" when a first name is present; with a blank first name only the
                // trimmed last name, which is null when the last name is null too.
                model.calcLastNameFirstName = string.IsNullOrWhiteSpace(model.firstname) ? model.lastname?.Trim() : model.lastname?.Trim() + ", " + model.firstname?.Trim();
                model.calcTimeStampLocal = DateUtils.ConvertCurrentTimestampToDate(model.timeStamp);
                // The UTC value is the local value plus the company's DB-to-UTC offset in minutes,
                // and stays null when the stored timestamp gives no date.
                model.calcTimeStampUTC = model.calcTimeStampLocal?.AddMinutes(uvm.userCompany.TimeZoneOffset_DbToUTC);
            }
        }
        /// <summary>
        /// Reverse of processCalcField before a write: stamps the current database time and brings
        /// the four phone fields to the masked format; nothing changes when the insert/update model
        /// is null.
        /// </summary>
        private void unProcessCalcField(UserViewModel uvm, ContactInsertUpdateModel insertUpdateModel, ContactModel model)
        {
            if (insertUpdateModel != null)
            {
                model.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 1);
                model.dayphone = ProcessPhoneMask(model.dayphone);
                model.evephone = ProcessPhoneMask(model.evephone);
                model.faxphone = ProcessPhoneMask(model.faxphone);
                model.cellphone = ProcessPhoneMask(model.cellphone);
            }
        }

        /// <summary>
        /// Rewrites a phone number as "(area)exchange-rest"; blank or null input gives the empty
        /// mask "(   )   -".
        /// </summary>
        public String ProcessPhoneMask(string phone)
        {
            if (!string.IsNullOrWhiteSpace(phone))
            {
                // Eight trailing spaces keep the fixed Substring calls in range: only characters
                // from the original are removed, so at least eight characters remain.
                string migPhoneNo = phone + "        ";
                migPhoneNo = migPhoneNo.Replace("(", "");
                migPhoneNo = migPhoneNo.Replace(")", "");
                migPhoneNo = migPhoneNo.Replace("-", "");

                // Spaces are stripped from the area and exchange parts only, so padding there does
                // not reach the output, while the rest keeps its spaces until the final Trim.
                string area = migPhoneNo.Substring(0, 3) ?? "";
                area = area.Replace(" ", "");

                string exchange = migPhoneNo.Substring(3, 3) ?? "";
                exchange = exchange.Replace(" ", "");

                string rest = migPhoneNo.Substring(6) ?? "";
                // Example: "555-123-4567" becomes "5551234567" plus padding, giving area "555",
                // exchange "123" and rest "4567" followed by spaces, so the trimmed result is
                // "(555)123-4567"; "12" gives "(12)-".
                phone = "(" + area + ")" + exchange + "-" + rest;
                phone = phone.Trim();

                // Input left with no digits or letters after removing brackets and dashes, such as
                // "()", yields "()-", which is replaced with the standard empty mask.
                if (phone == "()-") phone = "(   )   -";

            }
            else
            {
                phone = "(   )   -";
            }
            return phone;

        }
    }
}
