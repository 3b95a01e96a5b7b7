/*
 * Reads LawDict rows as two-column custom-table models over the user's connection. Each method
 * resolves the connection from the UserViewModel, builds a statement through
 * LawDictCustomTableModelMap, runs it with RunSQLQuery and maps the rows back. The single-row
 * lookups return the first match or null.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.LawDictCustomTable.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawDictCustomTable.Service
{
    public class ManageLawDictCustomTables : IManageLawDictCustomTables
    {
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        public List<LawDictCustomTableModel> GetLawDictCustomTables(UserViewModel uvm)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            SelectStmt selectStmnt = LawDictCustomTableModelMap.mapLawDictCustomTableCodeModelToDB();
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo);

            List<LawDictCustomTableModel> lawDictCustomTableLiist = LawDictCustomTableModelMap.mapDBToLawDictCustomTableModel(abacusResults);
            // Makes a new list over the same model objects, so callers can change the list but
            // share the models.
            List<LawDictCustomTableModel> lawDictCustomTableCopyLiist = lawDictCustomTableLiist.Select(e => e).ToList();


            return lawDictCustomTableCopyLiist;

        }

        /*
        * Get record by primary key
        */
        public LawDictCustomTableModel GetLawDictCustomTableByUid(UserViewModel uvm, long uid)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            var lawDictCustomTableModelMapToLorraTiaDB = LawDictCustomTableModelMap.LawDictCustomTableModelMapToLorraTiaDB;


            // A single bracketed condition on pk. Unlike the LawDict lookup, the key is passed as
            // a long, not as text.
            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams() { paramName = lawDictCustomTableModelMapToLorraTiaDB["pk"], paramValue = uid, operation = "=",  openParen= true, closeParen = true,  CaseSensitive = true }
            };

            SelectStmt selectStmnt = LawDictCustomTableModelMap.mapLawDictCustomTableCodeModelToDB(sqlParams);
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo, sqlParams);

            // FirstOrDefault gives null when no row has the key.
            var lawDictCustomTableModel = LawDictCustomTableModelMap.mapDBToLawDictCustomTableModel(abacusResults).FirstOrDefault();

            return lawDictCustomTableModel;
        }
        /*
        * Get record by table name
        */
        public LawDictCustomTableModel GetLawDictCustomTableByTable(UserViewModel uvm, string tableName)
        {
            var connectionInfo = this.manageUserViewModels.getUserConnectionInfo(uvm);
            var lawDictCustomTableModelMapToLorraTiaDB = LawDictCustomTableModelMap.LawDictCustomTableModelMapToLorraTiaDB;


            // Matches the tableName argument against the tabText column, not dbf_alias, with
            // CaseSensitive false.
            List<SqlParams> sqlParams = new List<SqlParams> {
                new SqlParams() { paramName = lawDictCustomTableModelMapToLorraTiaDB["tabText"], paramValue = tableName, operation = "=",  openParen= true, closeParen = true,  CaseSensitive = false }
            };

            SelectStmt selectStmnt = LawDictCustomTableModelMap.mapLawDictCustomTableCodeModelToDB(sqlParams);
            var abacusResults = new RunSQLQuery().GetAll(selectStmnt, connectionInfo, sqlParams);

            // Only the first match is returned. Null means none matched, which
            // ValidateLawDictCustomTable treats as a missing table.
            var lawDictCustomTableModel = LawDictCustomTableModelMap.mapDBToLawDictCustomTableModel(abacusResults).FirstOrDefault();

            return lawDictCustomTableModel;
        }

    }
}
