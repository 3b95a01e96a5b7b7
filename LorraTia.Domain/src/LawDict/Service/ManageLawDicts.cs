/*
 * Reads law dictionary rows over the user's database connection. Every method resolves the
 * connection from the UserViewModel, builds a SelectStmt through LawDictModelMap, runs it, and
 * converts rows back through the same map, so column names stay consistent. Lookups by key or by
 * table and field return the first match or null. The user-defined-field queries add a subquery
 * that keeps only rows numbered above a per-table boundary. One overload batches one query per
 * field name and returns raw rows rather than models.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.LawDict.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawDict.Service
{
    public class ManageLawDicts : IManageLawDicts
    {
        /// <summary>
        /// Supplies the connection info that every query runs against. It is created with the
        /// service, so each ManageLawDicts has its own.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<LawDictModel> GetLawDicts(UserViewModel uvm)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            // No filter is applied, so this selects every row of the table.
            SelectStmt selectStmnt = LawDictModelMap.mapLawDictCodeModelToDB();
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo);

            List<LawDictModel> lawDictLiist = LawDictModelMap.mapDBToLawDictModel(abacusResults);
            // Select(e => e).ToList() makes a new list holding the same model objects. Callers get
            // their own list but share the models.
            List<LawDictModel> lawDictCopyLiist = lawDictLiist.Select(e => e).ToList();


            return lawDictCopyLiist;

        }

        /*
        * Get record by primary key
        */
        public LawDictModel GetLawDictByUid(UserViewModel uvm, long uid)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            var lawDictModelMapToLorraTiaDB = LawDictModelMap.LawDictModelMapToLorraTiaDB;


            // A single condition on the pk column, with both paren flags on the one entry. The key
            // is passed as text through uid.ToString().
            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["pk"], paramValue = uid.ToString(), operation = "=",  openParen= true, closeParen = true,  CaseSensitive = true }
            };

            SelectStmt selectStmnt = LawDictModelMap.mapLawDictCodeModelToDB(sqlParams);
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo, sqlParams);

            // FirstOrDefault gives null when no row has that key.
            var lawDictModel = LawDictModelMap.mapDBToLawDictModel(abacusResults).FirstOrDefault();

            return lawDictModel;
        }

        /*
        * Get record by table and field name
        */
        public LawDictModel GetLawDictByTableAndField(UserViewModel uvm, string fieldName, string tableName)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            var lawDictModelMapToLorraTiaDB = LawDictModelMap.LawDictModelMapToLorraTiaDB;


            // The first entry opens the group and carries the AND connector, and the second closes
            // it. This describes the table and field conditions to WhereGenerate as one bracketed
            // pair, with CaseSensitive false on both.
            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["tableName"], paramValue = tableName, operation = "=",  openParen= true, closeParen = false,  CaseSensitive = false, connector = "AND" },
                new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["fieldName"], paramValue = fieldName, operation = "=",  openParen= false, closeParen = true,  CaseSensitive = false }
            };


            SelectStmt selectStmnt = LawDictModelMap.mapLawDictCodeModelToDB(sqlParams);
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo, sqlParams);

            // Only the first matching row is returned, or null when none match.
            var lawDictModel = LawDictModelMap.mapDBToLawDictModel(abacusResults).FirstOrDefault();

            return lawDictModel;
        }
        /*
        * Get first record by table and field name
        */
        public LawDictModel GetLawDictByTableAndFieldLists(UserViewModel uvm, string fieldName, string tableName)
        {
            // Builds and runs the same query as GetLawDictByTableAndField and likewise returns
            // only the first match or null.
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            var lawDictModelMapToLorraTiaDB = LawDictModelMap.LawDictModelMapToLorraTiaDB;


            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["tableName"], paramValue = tableName, operation = "=",  openParen= true, closeParen = false,  CaseSensitive = false, connector = "AND" },
                new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["fieldName"], paramValue = fieldName, operation = "=",  openParen= false, closeParen = true,  CaseSensitive = false }
            };


            SelectStmt selectStmnt = LawDictModelMap.mapLawDictCodeModelToDB(sqlParams);
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo, sqlParams);

            var lawDictModel = LawDictModelMap.mapDBToLawDictModel(abacusResults).FirstOrDefault();

            return lawDictModel;
        }



        /*
        * Get record list by user defined fild
        */
        public List<LawDictModel> GetLawDictByTableAndFieldListforUserDefinedFields(UserViewModel uvm, string tableName)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            var lawDictModelMapToLorraTiaDB = LawDictModelMap.LawDictModelMapToLorraTiaDB;



            // Filters on the table only. The boundary condition is appended to the generated where
            // text afterwards.
            List<SqlParams> sqlParams = new List<SqlParams> {
                 new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["tableName"], paramValue = tableName, operation = "=",  openParen= true, closeParen = true,  CaseSensitive = false }
            };
            SelectStmt selectStmnt = LawDictModelMap.mapLawDictCodeModelToDB(sqlParams);
            // Appended after the generated clause, e.g. for table cases: AND field_num > ( Select
            // max(field_Num) ... ). Only rows numbered above the boundary row come back.
            selectStmnt.Where += " AND " + lawDictModelMapToLorraTiaDB["fieldNum"] + " > " + CustomFieldDeterminationLogic(tableName);
            // Sorted by table alias, then field number, so fields come back in numbered order.
            selectStmnt.OrderBy = " " + lawDictModelMapToLorraTiaDB["tableName"] + ", " + lawDictModelMapToLorraTiaDB["fieldNum"] + " ";
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo, sqlParams);

            // All matching rows are mapped, not just the first. An empty result gives an empty
            // list.
            var lawDictModel = LawDictModelMap.mapDBToLawDictModel(abacusResults);

            return lawDictModel;
        }
        /// <summary>
        /// Same as the table-only overload, but it also requires a matching field name, so the list
        /// holds only that field's rows above the boundary.
        /// </summary>
        public List<LawDictModel> GetLawDictByTableAndFieldListforUserDefinedFields(UserViewModel uvm, string tableName, string fieldName)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            var lawDictModelMapToLorraTiaDB = LawDictModelMap.LawDictModelMapToLorraTiaDB;



            List<SqlParams> sqlParams = new List<SqlParams> {
                 new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["tableName"], paramValue = tableName, operation = "=",  openParen= true,  CaseSensitive = false, connector = "AND" },
                 new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["fieldName"], paramValue = fieldName, operation = "=",  closeParen = true,  CaseSensitive = false }
            };
            SelectStmt selectStmnt = LawDictModelMap.mapLawDictCodeModelToDB(sqlParams);
            selectStmnt.Where += " AND " + lawDictModelMapToLorraTiaDB["fieldNum"] + " > " + CustomFieldDeterminationLogic(tableName);
            selectStmnt.OrderBy = " " + lawDictModelMapToLorraTiaDB["tableName"] + ", " + lawDictModelMapToLorraTiaDB["fieldNum"] + " ";
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo, sqlParams);

            var lawDictModel = LawDictModelMap.mapDBToLawDictModel(abacusResults);

            return lawDictModel;
        }

        /*
        * Get record list by user defined fild
        */
        public Dictionary<string, List<Dictionary<string, string>>> GetLawDictByTableAndFieldListforUserDefinedFields(UserViewModel uvm, string tableName, List<string> fieldNames)
        {
            // Builds one statement per field name and runs them all in a single batch call.
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);

            Dictionary<string, List<LawDictModel>> test = new Dictionary<string, List<LawDictModel>>();
            var lawDictModelMapToLorraTiaDB = LawDictModelMap.LawDictModelMapToLorraTiaDB;
            var batchSqlStatements = new BatchSqlStatements();


            // Build Statements
            var lastTable = "";
            // Each field gets its own parameter list and statement. An empty fieldNames list gives
            // an empty batch.
            foreach (var fieldName in fieldNames)
            {
                List<SqlParams> sqlParams = new List<SqlParams> {
                     new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["tableName"], paramValue = tableName, operation = "=",  openParen= true,  CaseSensitive = false, connector = "AND" },
                     new SqlParams() { paramName = lawDictModelMapToLorraTiaDB["fieldName"], paramValue = fieldName, operation = "=",  closeParen = true,  CaseSensitive = false }
                };
                SelectStmt selectStmnt = LawDictModelMap.mapLawDictCodeModelToDB(sqlParams);
                selectStmnt.Where += " AND " + lawDictModelMapToLorraTiaDB["fieldNum"] + " > " + CustomFieldDeterminationLogic(tableName);
                selectStmnt.OrderBy = " " + lawDictModelMapToLorraTiaDB["tableName"] + ", " + lawDictModelMapToLorraTiaDB["fieldNum"] + " ";

                // Each batch entry is built from the final SQL text, including the appended
                // boundary and order, its own parameter list and the field name.
                SqlStatement test2 = new SqlStatement(selectStmnt.GetSQL(), sqlParams, fieldName);
                batchSqlStatements.sqlList.Add(test2);
                lastTable += selectStmnt.GetSQL()+"; ";
            }

            LorraTia.DataAccessLayer.Query.Common dbCommon = new LorraTia.DataAccessLayer.Query.Common(connectionInfo);
            // The batch result is returned as the data layer produces it, as raw column-to-value
            // rows, without conversion to LawDictModel.
            var abacusResults = dbCommon.QueryAbacusDB_Batch(batchSqlStatements);

            return abacusResults;
        }

        /// <summary>
        /// Returns a parenthesised scalar subquery giving the highest field_Num among the table's
        /// USERSCREEN rows, and callers compare field_num against it. The table name is matched
        /// case-insensitively through UPPER on both sides.
        /// </summary>
        string CustomFieldDeterminationLogic(string tableName)
        {
            // Single quotes in the name are doubled so it stays one SQL string literal, e.g. A'B
            // becomes 'A''B'. A null name throws here.
            string where = " Select max(field_Num) MaxField " +
                        @"from lawdict
                        where UPPER(dbf_alias) = UPPER('" + tableName.Replace("'", "''") + @"')
                        and field_Name = 'USERSCREEN' ";

            // For NAMES, rows named LCL and US1 to US4 are also counted. The added group repeats
            // the table condition, so these names match only on the NAMES table.
            if(tableName.ToUpper() == "NAMES")
            {
                where += @" OR (UPPER(dbf_alias) = 'NAMES' AND (field_Name = 'LCL' OR field_Name = 'US1' OR field_Name = 'US2' 
                OR field_Name = 'US3' OR field_Name = 'US4')) ";
            }

            // This check runs after the NAMES branch and replaces the whole query, so any table
            // whose trimmed name starts with an underscore gets a boundary of 0. Substring needs
            // at least one character, so an empty or blank name throws
            // ArgumentOutOfRangeException.
            if (tableName.Trim().Substring(0,1) =="_")
            {
                where = "SELECT 0 MaxField";
            }

            where = "(" + where + ")";
            // The parentheses let callers place the text directly after >, e.g. field_num >
            // (SELECT 0 MaxField).
            return where;

        }
    }
}
