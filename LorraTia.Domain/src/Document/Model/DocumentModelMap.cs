/*
 * Pairs DocumentModel property names with Document table column names and uses that dictionary in
 * both directions. mapDBToDocumentModel turns rows keyed by column name into models. The statement
 * builders pass the same dictionary and currentTable to the select, update, insert and delete
 * generators, using "uid" as the key column for the last three. The list overload of
 * mapDocumentModelToDB adds a four-field simple filter and paging, GetRecordCount rewrites a built
 * select into a count, and MapDocumentDefaults fills unset model values. All state is static and
 * set once by field initializers.
 */
using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Commands;
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Document.Model
{
    public static class DocumentModelMap
    {
        public static Dictionary<string, string> DocumentModelMapToLorraTiaDB
        {
            get
            {
                return documentModelMapToLorraTiaDB;
            }
        }

        /// <summary>
        ///  Map the DB field values to the DocumentModel
        /// </summary>
        public static List<DocumentModel> mapDBToDocumentModel(List<Dictionary<string, string>> dbFields)
        {
            List<DocumentModel> arl = new List<DocumentModel>();
            Dictionary<string, string> map = DocumentModelMapToLorraTiaDB;

            // Each row yields one model in input order, so an empty list gives an empty result.
            foreach (Dictionary<string, string> dbdocument in dbFields)
            {
                decimal ldecimal;
                DateTime ldatetime;
                long llong;
                bool lbool;
                // Every key in the map, including ewAccess, cpShare and timeStamp, must be present
                // in each row, or the dictionary indexer throws KeyNotFoundException. Numeric,
                // date and bool columns that fail TryParse, including null or empty text, become
                // null instead of throwing. For example, cpshare "True" gives true but "1" gives
                // null, since bool.TryParse accepts only true/false text. Dates parse with the
                // current culture.
                DocumentModel am = new DocumentModel()
                {
                    uid = dbdocument[map["uid"]],
                    pk = long.TryParse(dbdocument[map["pk"]], out llong) ? llong : default(long?),
                    contactNum = dbdocument[map["contactNum"]],
                    docName = dbdocument[map["docName"]],
                    fullPath = dbdocument[map["fullPath"]],
                    formPath = dbdocument[map["formPath"]],
                    author = dbdocument[map["author"]],
                    when = DateTime.TryParse(dbdocument[map["when"]], out ldatetime) ? ldatetime : default(DateTime?),
                    where = dbdocument[map["where"]],
                    caseNum = dbdocument[map["caseNum"]],
                    type = dbdocument[map["type"]],
                    status = dbdocument[map["status"]],
                    boxNumber = dbdocument[map["boxNumber"]],
                    note = dbdocument[map["note"]],
                    contactUid = dbdocument[map["contactUid"]],
                    matterUid = dbdocument[map["matterUid"]],
                    duration = decimal.TryParse(dbdocument[map["duration"]], out ldecimal) ? ldecimal : default(decimal?),
                    billStatus = dbdocument[map["billStatus"]],
                    appOperator = dbdocument[map["appOperator"]],
                    ewAccess = dbdocument[map["ewAccess"]],
                    cpShare = bool.TryParse(dbdocument[map["cpShare"]], out lbool) ? lbool : default(bool?),
                    timeStamp = dbdocument[map["timeStamp"]]
                    
                };

                arl.Add(am);
            }
            return arl;
        }

        /// <summary>
        /// map the DocumentModel to the SelectStmt class that stores SQL select information
        /// </summary>
        public static SelectStmt mapDocumentModelToDB(UserViewModel uvm, string where = "", Paging paging = null)
        {
            // Null or blank where becomes "", so the generator always receives a string.
            if (string.IsNullOrWhiteSpace(where)) where = "";

            SelectStmt select = new SelectStmt();


            // Computed before the main select but used only in the merge below, and only when
            // paging is also given.
            SelectStmt qryWhereForCalcFields = processFiltersOnCalcFields(uvm, paging);

            SimpleFilter filter = new SimpleFilter();
            filter.fieldNameList = new List<SimpleFilter.FilterFields>();
            filter.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "docName", FieldType = DbType.AnsiString });
            filter.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "contactNum", FieldType = DbType.AnsiString });
            filter.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "caseNum", FieldType = DbType.AnsiString });
            filter.fieldNameList.Add(new SimpleFilter.FilterFields { FieldName = "type", FieldType = DbType.AnsiString });
            // Unless paging says otherwise, sorting uses defaultSortField, which holds the
            // "abwhen" column.
            select = SelectGenerateWithPaging.mapSelect(documentModelMapToLorraTiaDB, currentTable, defaultSortField, filter, where, paging);

            // merge paging and calcfield filters, which includes additional fields to join and where clause
            if (paging != null && qryWhereForCalcFields != null)
            {
                // Example: select.Where "a" and a calc Where of "b" give "a AND b". An empty
                // select.Where takes "b" alone, and an empty calc Where leaves select.Where as it
                // was. The calc parameters are appended in every case inside this block.
                if (!string.IsNullOrEmpty(select.Where) && !string.IsNullOrEmpty(qryWhereForCalcFields.Where))
                    select.Where = select.Where + " AND " + qryWhereForCalcFields.Where;
                else if (string.IsNullOrEmpty(select.Where) && !string.IsNullOrEmpty(qryWhereForCalcFields.Where))
                    select.Where += qryWhereForCalcFields.Where;
                // add the sql params to build where clause
                foreach (SqlParams p in qryWhereForCalcFields.paramList)
                {
                    select.paramList.Add(p);
                }
            }


            return select;
        }

        /// <summary>
        /// map the DocumentModel to the SelectStmt class that stores SQL select information
        /// NOTE: USED FOR GET BY ID
        /// </summary>
        public static SelectStmt mapDocumentModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            // Example: where "x = 1" with sqlParams producing "y = @y" yields " (x = 1)  AND  (y =
            // @y) ". With no where, only the parenthesised generated clause is used. Null
            // sqlParams skips WhereGenerate, and the same sqlParams are also passed on to
            // SelectGenerate.
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {
                string additionalWhere = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);

                if (!string.IsNullOrWhiteSpace(additionalWhere) && !string.IsNullOrWhiteSpace(where))
                    where += " AND ";

                if (!string.IsNullOrWhiteSpace(additionalWhere))
                    where += " (" + additionalWhere + ") ";
            }
            return SelectGenerate.mapSelect(documentModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }


        public static SelectStmt GetRecordCount(SelectStmt SQL)
        {
            // Changes the passed SelectStmt in place and returns that same object, so the caller's
            // select is altered too. ORDER BY, LIMIT and OFFSET are cleared because a count yields
            // one row, which an offset of, say, 20 would skip.
            SQL.Select = " Count(*) ";
            SQL.OrderBy = "";
            SQL.Limit = "";
            SQL.Offset = "";

            return SQL;
        }

        /// <summary>
        /// Defaults not specified in the view model for posting
        /// </summary>
        public static void MapDocumentDefaults(UserViewModel uvm, DocumentModel vm)
        {
            // Only missing values are filled. A whitespace uid becomes "", a missing duration 0, a
            // missing when the server's local date at midnight, and a missing cpShare false. A
            // null ewAccess becomes "<>", while an empty one is kept. timeStamp and appOperator
            // are overwritten every time, so uvm.userCompany and uvm.user must be set.
            vm.uid = (string.IsNullOrWhiteSpace(vm.uid)) ? "" : vm.uid;
            vm.duration = (!vm.duration.HasValue) ? decimal.Zero : vm.duration;
            vm.when = (!vm.when.HasValue) ? DateTime.Now.Date : vm.when;
            vm.cpShare = (!vm.cpShare.HasValue) ? false : vm.cpShare;
            vm.ewAccess = vm.ewAccess == null ? "<>" : vm.ewAccess;

            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            vm.appOperator = uvm.user.appOperator;
        }

        /// <summary>
        /// map the updated view model to an UpdateStmt that stores the db update statement
        /// </summary>
        public static UpdateStmt mapUpdate(DocumentModel vm, DocumentModel origVm)
        {
            // vm.uid selects the row through the "uid" key column, and origVm is passed alongside
            // vm.
            return UpdateGenerate.mapUpdate(vm, origVm, documentModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        /// <summary>
        /// map the new view model to InsertStmt
        /// </summary>
        public static InsertStmt mapInsert(DocumentModel vm)
        {


            // The key value is vm.uid as given. MapDocumentDefaults turns a blank uid into "" but
            // does not create one.
            return InsertGenerate.mapInsert(vm, documentModelMapToLorraTiaDB, currentTable, vm.uid, "uid");
        }

        /// <summary>
        /// map the document uid to DeleteStmt that stores the db delete statement
        /// </summary>
        public static DeleteStmt mapDelete(string uid)
        {
            return DeleteGenerate.mapDelete(documentModelMapToLorraTiaDB, currentTable, uid, "uid");
        }


        /// <summary>
        /// Static initializers run in textual order, so this dictionary must stay declared above
        /// defaultSortField, which reads it. Moved below, that lookup would hit a null field and
        /// the type initializer would throw.
        /// </summary>
        private static Dictionary<string, string> documentModelMapToLorraTiaDB = new Dictionary<string, string>
        {
            {"uid", "u_id" },
            {"pk", "pk" },
            {"contactNum", "id" },
            {"docName", "doc_name" },
            {"fullPath","full_path" },
            {"formPath","form_path" },
            {"author","author" },
            {"when", "abwhen" },
            {"where","abwhere" },
            {"caseNum","casenum" },
            {"type","type" },
            {"status","status" },
            {"boxNumber","box_number" },
            {"note", "note" },
            {"contactUid","u_id1" },
            {"matterUid","u_id3" },
            {"duration","duration" },
            {"billStatus", "billstatus" },
            {"appOperator","operator" },
            {"ewAccess","ewaxs" },
            {"cpShare","cpshare" },
            {"timeStamp", "time_stamp" }
        };

        public static TableProperties currentTable = TableMap.GetTableMap("Document");
        /// <summary>
        /// Resolves to "abwhen".
        /// </summary>
        public static string defaultSortField = DocumentModelMap.documentModelMapToLorraTiaDB["when"];

        /// <summary>
        /// Returns null, which the list overload of mapDocumentModelToDB treats as no extra clause
        /// or parameters. A non-null result would have its Where AND-joined and its paramList
        /// appended there.
        /// </summary>
        public static SelectStmt processFiltersOnCalcFields(UserViewModel uvm, Paging paging)
        {
          
            //return default
            return null;
        }
    }
}
