/*
 * Reads, creates, updates and deletes matter-to-contact links. Each method gets the user's
 * connection info and builds SQL through MatterToContactxRefModelMap, with the user's restriction
 * clause from CombineRestrictions. It runs the SQL with RunSQLQuery and maps the rows back to
 * models. A save copies the input into a full model, applies defaults and fills the display fields
 * from the linked matter, contact and law code. It then validates, writes, fills nulls and reads
 * the row back. An update or delete first reads the row by uid under the same restrictions, so a
 * row the user cannot see counts as not found. Failed checks throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.MatterToContactxRef.Model;

namespace LorraTia.Domain.MatterToContactxRef.Service
{
    public class ManageMatterToContactxRefs : IManageMatterToContactxRefs
    {
        /// <summary>
        /// Supplies the connection info that every database call in this class needs.
        /// </summary>
        private User.Service.IManageUserViewModels manageUserViewModels = new User.Service.ManageUserViewModels();
        /// <summary>
        /// Used only by unProcessCalcField to copy caseNum and matter from the linked matter.
        /// </summary>
        private Matter.Service.IManageMatters manageMatters = new Matter.Service.ManageMatters();
        private Contact.Service.IManageContacts manageContacts = new Contact.Service.ManageContacts();

        /// <summary>
        /// Returns every link with no uid filter, under the user's restriction clause like the
        /// lookup by uid.
        /// </summary>
        public List<MatterToContactxRefModel> GetMatterToContactxRefs(User.Model.UserViewModel uvm)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            // The where clause holds only the user's restriction. If uvm.restrictions is null, the
            // ?. operator passes null to CombineRestrictions.
            var selStmt = MatterToContactxRefModelMap.mapMatterToContactxRefModelToDB(Domain.Common.DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterToContactxRefRestrictionSQL, string.Empty));
            // No bound parameters are passed, because this query has no value filter.
            var items = new RunSQLQuery().GetAll(selStmt, ci, null);
            var matterToContactxRefModels = MatterToContactxRefModelMap.mapDBToMatterToContactxRefModel(uvm, items);
            // The identity Select followed by ToList returns a new list that holds the same items.
            return matterToContactxRefModels.Select(e => e).ToList();
        }

        #region select methods
        public MatterToContactxRefModel GetMatterToContactxRefByUID(User.Model.UserViewModel uvm, string uid)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            var mapi = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            // A single case-sensitive equality test on the column the map names for uid. openParen
            // and closeParen wrap it in its own parentheses.
            var sqlParameters = new List<SqlParams> { new SqlParams { paramName = mapi["uid"], paramValue = uid, operation = @"=", openParen = true, closeParen = true, CaseSensitive = true } };
            string whereClause = Domain.Common.DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterToContactxRefRestrictionSQL, string.Empty);
            var selStmt = MatterToContactxRefModelMap.mapMatterToContactxRefModelToDB(sqlParameters, whereClause);

            var items = new RunSQLQuery().GetAll(selStmt, ci, sqlParameters);
            // Returns null when no row matches or the restriction hides the row. The update and
            // delete paths depend on this null to reject unknown or forbidden uids.
            return MatterToContactxRefModelMap.mapDBToMatterToContactxRefModel(uvm, items).FirstOrDefault();
        }

        /// <summary>
        /// Filters on matteruid in SQL and adds the user's restriction clause, like the lookup by
        /// uid.
        /// </summary>
        public List<MatterToContactxRefModel> GetMatterToContactxRefsByMatterUID(User.Model.UserViewModel uvm, string matteruid)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            var mapi = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            // The same single equality filter as the uid lookup, applied to the matteruid column.
            var sqlParameters = new List<SqlParams> { new SqlParams { paramName = mapi["matteruid"], paramValue = matteruid, operation = @"=", openParen = true, closeParen = true, CaseSensitive = true } };
            string whereClause = Domain.Common.DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterToContactxRefRestrictionSQL, string.Empty);
            var selStmt = MatterToContactxRefModelMap.mapMatterToContactxRefModelToDB(sqlParameters, whereClause);

            var items = new RunSQLQuery().GetAll(selStmt, ci, sqlParameters);
            return MatterToContactxRefModelMap.mapDBToMatterToContactxRefModel(uvm, items);
        }

        /// <summary>
        /// Unlike the single-uid lookups, this reads every permitted row and filters in memory. For
        /// example, with matters whose uids are A and B and rows whose matteruid is A and C, only
        /// the A row is returned. An empty list returns no rows, and a null list throws.
        /// </summary>
        public List<MatterToContactxRefModel> GetMatterToContactxRefsByMatterUIDs(User.Model.UserViewModel uvm, List<Matter.Model.MatterModel> matters)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            var selStmt = MatterToContactxRefModelMap.mapMatterToContactxRefModelToDB(Domain.Common.DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterToContactxRefRestrictionSQL, string.Empty));

            var items = new RunSQLQuery().GetAll(selStmt, ci, null);
            var matterToContactxRefModels = MatterToContactxRefModelMap.mapDBToMatterToContactxRefModel(uvm, items);

            // matterList is a lazy query, so each Contains call below enumerates matters again,
            // once for each row.
            var matterList = matters.Select(m => m.uid);
            return matterToContactxRefModels.Where(e => matterList.Contains(e.matteruid)).ToList();
        }
        /// <summary>
        /// The parameter is named matters, but it holds contacts. Each contact's uid is matched
        /// against contactuid in memory, as in the by-matter version.
        /// </summary>
        public List<MatterToContactxRefModel> GetMatterToContactxRefsByContactUIDs(User.Model.UserViewModel uvm, List<Contact.Model.ContactModel> matters)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            var selStmt = MatterToContactxRefModelMap.mapMatterToContactxRefModelToDB(Domain.Common.DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterToContactxRefRestrictionSQL, string.Empty));

            var items = new RunSQLQuery().GetAll(selStmt, ci, null);
            var matterToContactxRefModels = MatterToContactxRefModelMap.mapDBToMatterToContactxRefModel(uvm, items);

            var contactList = matters.Select(m => m.uid);
            return matterToContactxRefModels.Where(e => contactList.Contains(e.contactuid)).ToList();
        }
        public List<MatterToContactxRefModel> GetMatterToContactxRefsByContactUID(User.Model.UserViewModel uvm, string contactuid)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            var mapi = MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB;
            // Filters on contactuid in SQL, the same way the by-matter lookup filters on
            // matteruid.
            var sqlParameters = new List<SqlParams> { new SqlParams { paramName = mapi["contactuid"], paramValue = contactuid, operation = @"=", openParen = true, closeParen = true, CaseSensitive = true } };
            var selStmt = MatterToContactxRefModelMap.mapMatterToContactxRefModelToDB(sqlParameters, Domain.Common.DomainCommon.CombineRestrictions(uvm, uvm.restrictions?.matterToContactxRefRestrictionSQL, string.Empty));

            var items = new RunSQLQuery().GetAll(selStmt, ci, sqlParameters);
            return MatterToContactxRefModelMap.mapDBToMatterToContactxRefModel(uvm, items);
        }
        #endregion


        /// <summary>
        /// Returns an unsaved model that MapMatterToContactxRefDefaults has filled. Nothing is
        /// written to the database.
        /// </summary>
        public MatterToContactxRefModel CreateDefaultMatterToContactxRef(User.Model.UserViewModel uvm)
        {
            var model = new MatterToContactxRefModel();
            MatterToContactxRefModelMap.MapMatterToContactxRefDefaults(uvm, model);
            return model;
        }

        #region save/delete

        /// <summary>
        /// Insert path: input → full model → defaults → derived display fields → validation →
        /// insert → null fill → read back by the new uid.
        /// </summary>
        public MatterToContactxRefModel SaveMatterToContactxRef(User.Model.UserViewModel uvm,
            MatterToContactxRefInsertUpdateModel insertModel, LorraTia.Common.Models.JSResponse<MatterToContactxRefModel> jsr)
        {

            var ci = manageUserViewModels.getUserConnectionInfo(uvm);

            // Only the four writable values come from the input. Every other field starts null
            // before the defaults are applied.
            var model = new MatterToContactxRefModel(insertModel);
            // Defaults are applied before unProcessCalcField, so successful lookups replace any
            // default for caseNum, matter, contactNum, last and description.
            MatterToContactxRefModelMap.MapMatterToContactxRefDefaults(uvm, model);

            //process the values in the model display as their data codes
            unProcessCalcField(uvm, insertModel, model);


            #region validate
            //validate new MatterToContactxRef
            Validate.IValidateMatterToContactxRef validateMatterToContactxRef = new Validate.ValidateMatterToContactxRef();
            // The validator receives jsr along with the model. When it returns false, no SQL runs
            // and the caller gets an ArgumentException.
            if (!validateMatterToContactxRef.ValidateMatterToContactxRefSave(uvm, model, jsr))
            {
                throw new ArgumentException("Matter To Contact xRef failed validation. ");
            }
            #endregion validate

            //do insert
            var insertStmt = MatterToContactxRefModelMap.mapInsert(model);
            // The command object is bound to the user's connection info, so the insert goes to
            // that user's database.
            var db = new DataAccessLayer.Commands.Common(ci);
            //execute the insert and get back the new uid
            var newUID = db.InsertAbacusDBAndSetUid(insertStmt.GetSQL(), insertStmt.paramList, "U_ID9", MatterToContactxRefModelMap.currentTable);

            //fill in those columns in Sql with the default DBNull value that domain uses to indicate null or not defined (e.g. strings = String.Empty, dates = DateUtils.DateNoValue, ints = Int32.MinValue
            var cm = new Common.Service.ManageCommon();
            // Fills the columns left empty by the insert, finding the row by the uid column name
            // and the newly generated uid.
            var succ2 = cm.FillNulls(uvm, MatterToContactxRefModelMap.currentTable, MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB["uid"], newUID);


            // The returned model comes from the database, not from the in-memory model. It is null
            // if the user's restriction hides the new row.
            var updatedModel = GetMatterToContactxRefByUID(uvm, newUID);

            return updatedModel;
        }
        /// <summary>
        /// Update path. The existing row must be visible to the user. The new model is rebuilt from
        /// the input and the defaults, not merged into the existing row.
        /// </summary>
        public MatterToContactxRefModel SaveMatterToContactxRef(User.Model.UserViewModel uvm, string uid,
            MatterToContactxRefInsertUpdateModel updateModel, LorraTia.Common.Models.JSResponse<MatterToContactxRefModel> jsr)
        {

            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            // This read applies the user's restrictions, so it serves both as an existence check
            // and as a permission check.
            var originalModel = GetMatterToContactxRefByUID(uvm, uid);
            if (originalModel == null)
                throw new ArgumentException("Update failed validation.  No Contact/Matter Association was found with the supplied ID.  You may not have permission to update this item.");

            var updatedModel = new MatterToContactxRefModel(updateModel);
            // The uid comes from the route argument, not from the input. The other stored fields,
            // such as pk and entry, are not copied from originalModel.
            updatedModel.uid = uid;
            MatterToContactxRefModelMap.MapMatterToContactxRefDefaults(uvm, updatedModel);
            // The display fields are recomputed from the new matteruid, contactuid and type, so
            // changing a link also refreshes its caseNum and contact name.
            unProcessCalcField(uvm, updateModel, updatedModel);

            #region validate
            //validate updatedModel MatterToContactxRef
            Validate.IValidateMatterToContactxRef validateMatterToContactxRef = new Validate.ValidateMatterToContactxRef();
            // The update validator gets both the new and the original model, so it can compare
            // them.
            if (!validateMatterToContactxRef.ValidateMatterToContactxRefSave_Update(uvm, updatedModel, originalModel, jsr))
            {
                throw new ArgumentException("MatterToContactxRef failed validation. ");
            }
            #endregion validate

            // mapUpdate receives the original model as well as the updated one, to build the
            // UPDATE statement.
            var updateStmt = MatterToContactxRefModelMap.mapUpdate(updatedModel, originalModel);
            var db = new DataAccessLayer.Commands.Common(ci);
            var success = db.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, MatterToContactxRefModelMap.currentTable);


            //fill in those columns in Sql with the default DBNull value that domain uses to indicate null or not defined (e.g. strings = String.Empty, dates = DateUtils.DateNoValue, ints = Int32.MinValue
            var cm = new Common.Service.ManageCommon();
            // The same null fill as the insert path, keyed by the existing uid.
            var succ2 = cm.FillNulls(uvm, MatterToContactxRefModelMap.currentTable, MatterToContactxRefModelMap.MatterToContactxRefModelMapToLorraTiaDB["uid"],uid);

            // Reads the row back so the caller sees the stored values after the defaults and null
            // fill.
            updatedModel = GetMatterToContactxRefByUID(uvm, uid);
            return updatedModel;
        }

        public bool DeleteMatterToContactxRef(User.Model.UserViewModel uvm, string uid, LorraTia.Common.Models.JSResponse<bool> jsr)
        {
            var ci = manageUserViewModels.getUserConnectionInfo(uvm);
            // Null here means the uid does not exist or the user's restrictions hide it. Both
            // cases throw before any SQL runs.
            var originalModel = GetMatterToContactxRefByUID(uvm, uid);
            if (originalModel == null)
                throw new ArgumentException("MatterToContactxRef Delete failed validation.  No MatterToContactxRef was found with the supplied ID.  You may not have permission to delete this item.");


            #region validate
            //validate updatedModel MatterToContactxRef
            Validate.IValidateMatterToContactxRef validateMatterToContactxRef = new Validate.ValidateMatterToContactxRef();
            // The delete validator sees only the existing row.
            if (!validateMatterToContactxRef.ValidateMatterToContactxRefSave_Delete(uvm, originalModel, jsr))
            {
                throw new ArgumentException("MatterToContactxRef failed validation. ");
            }
            #endregion validate

            // The DELETE targets the row by uid alone; the earlier read has already checked that
            // the user may see it.
            var deleteStmt = MatterToContactxRefModelMap.mapDelete(uid);
            var db = new DataAccessLayer.Commands.Common(ci);
            var success = db.DeleteFromAbacusDBwParams(deleteStmt.GetSQL(), deleteStmt.paramList, MatterToContactxRefModelMap.currentTable);

            // Returns the result of the DELETE call.
            return success;
        }
        #endregion

        /// <summary>
        /// Builds the template from an empty model, so type, contactuid, matteruid and description
        /// are all null.
        /// </summary>
        public MatterToContactxRefInsertUpdateModel GetInsertUpdateTemplate(User.Model.UserViewModel uvm)
        {
            var model = new MatterToContactxRefModel();
            return new MatterToContactxRefInsertUpdateModel(model);
        }


        /// <summary>
        /// Fills the display fields from the linked records. A null input, a blank uid or a failed
        /// lookup leaves the matching fields as they were.
        /// </summary>
        private void unProcessCalcField(User.Model.UserViewModel uvm, MatterToContactxRefInsertUpdateModel insertUpdateModel, MatterToContactxRefModel model)
        {
            if (insertUpdateModel != null)
            {
                if (!string.IsNullOrWhiteSpace(insertUpdateModel.matteruid))
                {
                    var matter = manageMatters.GetMatterByUID(uvm, insertUpdateModel.matteruid);
                    if (matter != null)
                    {
                        model.caseNum = matter.caseNum;
                        model.matter = matter.matter;
                    }
                }
                if (!string.IsNullOrWhiteSpace(insertUpdateModel.contactuid))
                {
                    var contact = manageContacts.GetContactByUid(uvm, insertUpdateModel.contactuid);
                    if (contact != null)
                    {
                        model.contactNum = contact.contactNum;
                        // Builds the contact's display name as "lastname, firstname". For example,
                        // lastname Smith and firstname Ann give "Smith, Ann".
                        model.last = contact.lastname + ", " + contact.firstname;
                    }
                }
                // The description is looked up only when the caller left it blank and gave a type,
                // so a description the caller supplies is never replaced.
                if (string.IsNullOrWhiteSpace(insertUpdateModel.description) && !string.IsNullOrWhiteSpace(insertUpdateModel.type))
                {
                    Domain.LawCode.Service.IManageLawCodes manageLawCodes = new Domain.LawCode.Service.ManageLawCodes();
                    // Looks up the type among codes of type "ATTACHTYPE" and copies that code's
                    // description.
                    var lawcode = manageLawCodes.GetLawCodeByCodeTypeAndCode(uvm, "ATTACHTYPE", insertUpdateModel.type);
                    if (lawcode != null)
                    {
                        model.description = lawcode.description;
                    }
                }
            }
        }
    }
}
