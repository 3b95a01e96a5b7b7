/*
 * Carries out zip reads and writes over the connection resolved for the given user. Reads build a
 * select through ZipModelMap, run it with RunSQLQuery and map the rows back. Writes build an
 * insert, update or delete statement, run it through the data access Common class, and for inserts
 * and updates then call FillNulls on the affected row. Update and delete first read the existing
 * row by pk and throw ArgumentException when none is found, and an update returns a fresh read of
 * the row.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.Zip.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace LorraTia.Domain.Zip.Service
{
    public class ManageZips : IManageZips
    {

        /// <summary>
        /// Used in every method except CreateDefaultZip to resolve the database connection for the
        /// passed user.
        /// </summary>
        IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<ZipModel> GetZips(UserViewModel uvm)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);

            SelectStmt selectStmt = ZipModelMap.mapZipModelToDB();

            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, conn, null);
            List<ZipModel> model = ZipModelMap.mapDBToZipModel(results);
            // The identity projection returns a new list holding the same models.
            return model.Select(e => e).ToList();
        }

        public List<ZipModel> GetZipsByCode(UserViewModel uvm, string zipCode)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> ZipModelMapToLorraTiaDB = ZipModelMap.ZipModelMapToLorraTiaDB;
            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams {
                    // Both the column name and the value are upper-cased, so "ab1 2cd" is searched
                    // as "AB1 2CD". zipCode must not be null.
                    paramName = ZipModelMapToLorraTiaDB["zipCode"].ToUpper(),
                    paramValue = zipCode.ToUpper(),
                    operation = "=",
                    openParen =  true,
                    closeParen = true,
                }
            };
            SelectStmt selectStmt = ZipModelMap.mapZipModelToDB(sqlParams);

            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, conn, sqlParams);
            return ZipModelMap.mapDBToZipModel(results);
        }

        public ZipModel GetZipByPK(UserViewModel uvm, object pk)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, string> ZipModelMapToLorraTiaDB = ZipModelMap.ZipModelMapToLorraTiaDB;
            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams {
                    paramName = ZipModelMapToLorraTiaDB["pk"].ToUpper(),
                    paramValue = pk,
                    operation = "=",
                    openParen =  true,
                    closeParen = true,
                }
            };
            SelectStmt selectStmt = ZipModelMap.mapZipModelToDB(sqlParams);

            List<Dictionary<string, string>> results = new RunSQLQuery().GetAll(selectStmt, conn, sqlParams);
            // Returns the first mapped row, or null when none matches. SaveZip and DeleteZip use
            // that null to reject an unknown pk.
            return ZipModelMap.mapDBToZipModel(results).FirstOrDefault();
        }

        public ZipModel CreateDefaultZip(UserViewModel uvm)
        {
            ZipModel vm = new ZipModel();
            // MapZipDefaults has an empty body, so the result is a ZipModel with every field null.
            ZipModelMap.MapZipDefaults(vm);
            return vm;
        }

        public ZipModel SaveZip(UserViewModel uvm, ZipModel model, JSResponse<ZipModel> jsr)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);
            ZipModelMap.MapZipDefaults(model);
            Validate.IValidateZip validation = new Validate.ValidateZip();

            InsertStmt insertStmt = ZipModelMap.mapInsert(model);
            DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(conn);
            // The insert call receives the table and the "PK" column and returns the new key.
            object pk = common.InsertAbacusDB(insertStmt.GetSQL(), insertStmt.paramList, ZipModelMap.currentTable, "PK");

            // The key is converted to long and stored on the model, so the caller gets back the
            // stored id.
            model.pk = Convert.ToInt64(pk);
            Common.Service.IManageCommon manageCommon = new Common.Service.ManageCommon();
            // FillNulls needs the row key, so it can only run after the insert has returned pk.
            bool success = manageCommon.FillNulls(uvm, ZipModelMap.currentTable, ZipModelMap.ZipModelMapToLorraTiaDB["pk"], pk);
            return model;
        }

        public ZipModel SaveZip(UserViewModel uvm, object pk, ZipModel model, JSResponse<ZipModel> jsr)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);

            // The stored row is read first: it supplies origVM for the update builder, and if it
            // is missing the update is stopped.
            ZipModel origVM = this.GetZipByPK(uvm, pk);
            ZipModelMap.MapZipDefaults(model);

           
             if (origVM == null)
            {
                throw new ArgumentException("Zip Update failed validation.  No Zip was found with the supplied ID.  You may not have permission to update this item.");
            }

            Validate.IValidateZip validation = new Validate.ValidateZip();
            // The stored pk replaces whatever pk the caller put in the model, so the update
            // targets the row that was found.
            model.pk = origVM.pk;
            UpdateStmt updateStmt = ZipModelMap.mapUpdate(model, origVM);
            DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(conn);


            bool success = common.UpdateAbacusDBwParams(updateStmt.GetSQL(), updateStmt.paramList, ZipModelMap.currentTable);
            Common.Service.IManageCommon manageCommon = new Common.Service.ManageCommon();
            bool success2 = manageCommon.FillNulls(uvm, ZipModelMap.currentTable, ZipModelMap.ZipModelMapToLorraTiaDB["pk"], pk);

            // The zip is read back from the database instead of returning model, so the result
            // shows the stored values after FillNulls.
            return this.GetZipByPK(uvm, pk);
        }

        public bool DeleteZip(UserViewModel uvm, object pk)
        {
            ConnectionInfo conn = this.manageUserViewModels.getUserConnectionInfo(uvm);

            // Existence is checked first, so an unknown pk raises ArgumentException before any
            // delete statement is built.
            ZipModel origVM = this.GetZipByPK(uvm, pk);
       
            if (origVM == null)
            {
                throw new ArgumentException("Zip Delete failed validation.  No Zip was found with the supplied ID.  You may not have permission to delete this item.");
            }

            DeleteStmt deleteStmt = ZipModelMap.mapDelete(pk);
            DataAccessLayer.Commands.Common common = new DataAccessLayer.Commands.Common(conn);

            bool success = common.DeleteFromAbacusDBwParams(deleteStmt.GetSQL(), deleteStmt.paramList, ZipModelMap.currentTable);

            // Returns the result the delete call reports.
            return success;
        }
    }
}
