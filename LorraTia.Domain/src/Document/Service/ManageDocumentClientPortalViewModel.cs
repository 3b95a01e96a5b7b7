/*
 * Builds and runs read-only SQL queries that return document rows for a client portal, each row as
 * a dictionary from column alias to string value. Each query method puts together a SELECT,
 * rewrites FULL_PATH so the {Abacus} placeholder becomes the path from
 * Document_GetAbacusPathConversion, adds contact and matter columns and the user's restriction
 * SQL, and then runs the text through a Common query object opened with the user's connection
 * info. The paging variants then pass the same SelectStmt to DocumentModelMap.GetRecordCount and
 * run it again as a scalar to fill paging.totalRecordCount. GetDocumentUCPVMByContactUidAndCpShare
 * builds its own ownership and sharing filters and hands them to the private detail query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorraTia.Domain.User.Service;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.DataAccessLayer.Query;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Common;
using LorraTia.Common;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.Common.Models;

namespace LorraTia.Domain.Document.Service
{
    /// <summary>
    /// Holds no per-request state. Every call creates its own ManageDocuments, restriction and
    /// query objects, so one instance can serve several queries in turn.
    /// </summary>
    public class ManageDocumentClientPortalViewModel : IManageDocumentClientPortalViewModel
    {
        /// <summary>
        /// Used only to turn the caller's UserViewModel into the ConnectionInfo that each query
        /// runs against.
        /// </summary>
        private IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

        /// <summary>
        /// Builds the whole statement as literal text rather than through SelectStmt. It returns
        /// every document row the user's restriction allows, with contact and matter columns
        /// left-joined in.
        /// </summary>
        public List<Dictionary<string, string>> GetDocumentClientPortalViewModel(User.Model.UserViewModel uvm, Paging paging)
        {
            // Only the table alias is read here, and it is passed to the restriction converter.
            TableProperties TableProperties = TableMap.GetTableMap("Document");
            string whereStmt = "";
            // Nothing is added to this list, so every value the query uses is written into the SQL
            // text itself.
            List<SqlParams> parameters = new List<SqlParams>();

            IManageDocuments manageDocuments = new ManageDocuments();
            // The converted path is put into a SQL string literal below, so its single quotes are
            // doubled there: C:\Docs\O'Hara becomes 'C:\Docs\O''Hara'. If the call returns null,
            // the ?. yields null and C# concatenation treats that as empty, giving REPLACE(...,
            // '{Abacus}', '').
            string CCLPath = manageDocuments.Document_GetAbacusPathConversion(uvm, "Abacus");
            string CCLPathCreated = "{Abacus}";

            // Despite its name, whereStmt holds the full SELECT. The left joins keep documents
            // that have no matching contact or matter. For such a row, CONCAT treats the NULL
            // names as empty, so firstNamelastName comes back as ' ' and lastNameFirstName as ',
            // '.
            whereStmt += @"
SELECT doc.u_id as uid, doc.PK as pk, doc.ID as contactNum, doc.DOC_NAME as docName, 
REPLACE(doc.FULL_PATH, '" + CCLPathCreated + "', '" + CCLPath?.Replace("'", "''") + @"') as fullPath,
doc.FORM_PATH as formPath, doc.AUTHOR as author, doc.abwhen as [when], doc.abwhere as [where], 
doc.CASENUM as caseNum, doc.TYPE as type, doc.STATUS as status, doc.BOX_NUMBER as boxNumber, 
doc.NOTE as note, doc.U_ID1 as contactUid, doc.U_ID3 as matterUid, doc.DURATION as duration,
doc.BILLSTATUS as billStatus, doc.OPERATOR as appOperator, contact.last as lastName, contact.first as firstName,
concat(trim(contact.first) , ' ' , trim(contact.last)) as firstNamelastName,
concat(trim(contact.last) , ', ' , trim(contact.first)) as lastNameFirstName,
matter.matter as matter
FROM lawdocs doc
left JOIN law1 contact on contact.id = doc.ID
left JOIN law3 matter on matter.CaseNum = doc.caseNum
";

            // Apply security/query restrictions
            IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
            // The converted restriction is appended word for word after the last join. It must
            // therefore be a valid boolean expression over the tables already named in the FROM
            // clause.
            string restrictionsQuery = manageQueryRestriction.GetConvertedSQL(uvm, TableProperties.DBTableAlias);
            if (!string.IsNullOrWhiteSpace(restrictionsQuery))
            {
                // The surrounding spaces keep WHERE apart from the preceding join text and from
                // anything appended later.
                whereStmt += " WHERE " + restrictionsQuery + " ";
            }

            // Query the DAL abstraction
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            // Sends the raw text with the empty parameter list and returns the rows as the data
            // layer shapes them.
            List<Dictionary<string, string>> rtnModels = common.QueryAbacusDB(whereStmt, parameters);

            return rtnModels;
        }

        /// <summary>
        /// Builds the same result through SelectStmt, so that ProcessPaging can add filtering,
        /// ordering and page limits, and then reports the total row count on the paging object.
        /// </summary>
        public List<Dictionary<string, string>> GetDocumentClientPortalViewModelwPaging(User.Model.UserViewModel uvm, Paging paging)
        {
            TableProperties TableProperties = TableMap.GetTableMap("Document");
            
            SelectStmt selectStmt = new SelectStmt();
            // Fills Select with every mapped document column. The FULL_PATH rewrite below depends
            // on this step having written the column as LAWDOC.[FULL_PATH].
            SelectGenerateWithPaging.MapAllFields(selectStmt, Document.Model.DocumentModelMap.DocumentModelMapToLorraTiaDB, Document.Model.DocumentModelMap.currentTable);

            IManageDocuments manageDocuments = new ManageDocuments();
            string CCLPath = manageDocuments.Document_GetAbacusPathConversion(uvm, "Abacus");
            string CCLPathCreated = "{Abacus}";

            string substringSQL_FullPath = "REPLACE(LAWDOC.[FULL_PATH], '" + CCLPathCreated + "', '" + CCLPath?.Replace("'", "''") + @"')";
            // The rewrite is a plain text replacement. If the generated column text differs at all
            // from LAWDOC.[FULL_PATH], nothing is replaced and the raw stored path is returned.
            selectStmt.Select = selectStmt.Select.Replace("LAWDOC.[FULL_PATH]", substringSQL_FullPath);

            // Joins are appended to this string later on, so its starting value is only the base
            // table and its alias.
            selectStmt.From = TableProperties.DBTableName + " as " + TableProperties.DBTableAlias;


            // Apply security/query restrictions
            IManageQueryRestriction manageQueryRestriction = new ManageQueryRestriction();
            // Here whereStmt holds only the converted restriction, not a whole statement.
            string whereStmt = manageQueryRestriction.GetConvertedSQL(uvm, TableProperties.DBTableAlias);
            if (!string.IsNullOrWhiteSpace(whereStmt))
            {
                // The converted restriction is placed inside the subselect below, next to the
                // joins it may reference.

                string pkSubSelect = " pk IN ( Select pk from " + selectStmt.From;
                // Every join in TableProperties.joins is checked in turn, and a matching one is
                // appended in the order the dictionary yields it.
                foreach (KeyValuePair<string, string> join in TableProperties.joins)
                {
                    // A join is added to the subselect only when its key appears in the restriction
                    // text and the join is not already in the base FROM. The match is a plain substring
                    // test, so any occurrence of the key text counts.
                    if (whereStmt.Contains(join.Key) && !selectStmt.From.Contains(TableProperties.joins[join.Key]))
                    {
                        pkSubSelect += TableProperties.joins[join.Key]; // order matters
                    }
                }
                // Filtering by pk through a subselect keeps the joins needed only by the
                // restriction inside it. A one-to-many join there therefore cannot duplicate outer
                // rows or add outer columns. Example: restriction NAMES.last = 'X' gives pk IN (
                // Select pk from <table> as <alias><NAMES join> WHERE NAMES.last = 'X' ).
                pkSubSelect += " WHERE " + whereStmt + " )";
                // Appended to whatever Where already holds, with no connector added here.
                selectStmt.Where += pkSubSelect;
            }


            // Need to join the table to create output
            // NameLast, NameFirst and such
            // Just need to do it here as output processing not made for relational queries yet
            Dictionary<string, string> contactDictionary = Contact.Model.ContactModelMap.ContactModelMapToLorraTiaDB;
            // Keeps only the lastname and firstname map entries, so only those two contact columns
            // are added to the output.
            Dictionary<string, string> justNames = contactDictionary.Where(a => a.Key == "lastname" || a.Key == "firstname").ToDictionary(x => x.Key, x => x.Value);
            SelectGenerateWithPaging.MapAllFields(selectStmt, justNames, Contact.Model.ContactModelMap.currentTable);
            // The indexer throws KeyNotFoundException if the table map has no NAMES join. The
            // Contains test stops the same join text from being appended twice.
            if (!selectStmt.From.Contains(TableProperties.joins["NAMES"])) { selectStmt.From += TableProperties.joins["NAMES"]; }
            // These expressions refer to the NAMES alias, so they rely on the NAMES join added
            // just above.
            selectStmt.Select += ", concat(trim(NAMES.first) , ' ' , trim(NAMES.last)) as firstNamelastName, concat(trim(NAMES.last) , ', ' , trim(NAMES.first)) as lastNameFirstName";

            // Join the matter
            Dictionary<string, string> matterDictionary = Matter.Model.MatterModelMap.MatterModelMapToLorraTiaDB;
            // Keeps only the matter column from the matter map.
            Dictionary<string, string> justMatter = matterDictionary.Where(a => a.Key == "matter").ToDictionary(x => x.Key, x => x.Value);
            SelectGenerateWithPaging.MapAllFields(selectStmt, justMatter, Matter.Model.MatterModelMap.currentTable);
            // Same guard as for NAMES. The MATTERS entry must exist in the table map.
            if (!selectStmt.From.Contains(TableProperties.joins["MATTERS"])) { selectStmt.From += TableProperties.joins["MATTERS"]; }


            SimpleFilter filtering = new SimpleFilter();
            SimpleFilterSql filter = new SimpleFilterSql();
            // Each filterable field carries the model map and table that own it. A filter on
            // matter therefore resolves through the matter map, and a filter on lastname or
            // firstname through the contact map, rather than the document map.
            filter.fieldNameList = new List<SimpleFilterSql.FilterFields> { 
                new SimpleFilterSql.FilterFields() { FieldName = "docName", FieldType = System.Data.DbType.AnsiString, ModelMapToLorraTiaDB = Document.Model.DocumentModelMap.DocumentModelMapToLorraTiaDB, CurrentTable = Document.Model.DocumentModelMap.currentTable },
                new SimpleFilterSql.FilterFields() { FieldName = "contactNum", FieldType = System.Data.DbType.AnsiString, ModelMapToLorraTiaDB = Document.Model.DocumentModelMap.DocumentModelMapToLorraTiaDB, CurrentTable = Document.Model.DocumentModelMap.currentTable },
                new SimpleFilterSql.FilterFields() { FieldName = "caseNum", FieldType = System.Data.DbType.AnsiString, ModelMapToLorraTiaDB = Document.Model.DocumentModelMap.DocumentModelMapToLorraTiaDB, CurrentTable = Document.Model.DocumentModelMap.currentTable },
                new SimpleFilterSql.FilterFields() { FieldName = "type", FieldType = System.Data.DbType.AnsiString, ModelMapToLorraTiaDB = Document.Model.DocumentModelMap.DocumentModelMapToLorraTiaDB, CurrentTable = Document.Model.DocumentModelMap.currentTable },
                new SimpleFilterSql.FilterFields() { FieldName = "matter", FieldType = System.Data.DbType.AnsiString, ModelMapToLorraTiaDB = Matter.Model.MatterModelMap.MatterModelMapToLorraTiaDB, CurrentTable = Matter.Model.MatterModelMap.currentTable },
                new SimpleFilterSql.FilterFields() { FieldName = "lastname", FieldType = System.Data.DbType.AnsiString, ModelMapToLorraTiaDB = Contact.Model.ContactModelMap.ContactModelMapToLorraTiaDB, CurrentTable = Contact.Model.ContactModelMap.currentTable },
                new SimpleFilterSql.FilterFields() { FieldName = "firstname", FieldType = System.Data.DbType.AnsiString, ModelMapToLorraTiaDB = Contact.Model.ContactModelMap.ContactModelMapToLorraTiaDB, CurrentTable = Contact.Model.ContactModelMap.currentTable }
            };

            // Runs after Select, From and Where are complete, so that paging and filtering are
            // applied to the finished statement.
            SelectGenerateWithPaging.ProcessPaging(selectStmt, Document.Model.DocumentModelMap.DocumentModelMapToLorraTiaDB, TableProperties, filter, paging);


            // Query the DAL abstraction
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            // The SQL text is taken before GetRecordCount changes selectStmt, so the row query
            // keeps its page limits.
            string sqlStatement = selectStmt.GetSQL();
            List<Dictionary<string, string>> rtnModels = common.QueryAbacusDB(sqlStatement, selectStmt.paramList);



            // Without a paging object no count query is run, and only the rows are returned.
            if (paging != null)
            {
                // Reshapes selectStmt in place, so the next GetSQL call yields the count query.
                // This must therefore come after the row query has run.
                Document.Model.DocumentModelMap.GetRecordCount(selectStmt);
                // Reuses the parameter list built for the row query, so the count sees the same
                // filter values.
                int count = common.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = count;
            }
            return rtnModels;
        }

        /// <summary>
        /// Builds Select and From from the client-portal view map instead of single-table maps.
        /// Restrictions come from DomainCommon.CreateRestrictions, and filters on calculated fields
        /// are built separately.
        /// </summary>
        public List<Dictionary<string, string>> GetDocumentClientPortalViewModelwMultiTablePaging(User.Model.UserViewModel uvm, Paging paging)
        {
            SelectStmt selectStmt = new SelectStmt();
            ViewSql viewSql = Document.Model.DocumentClientPortalViewModelMap.GetModelMap();
            // Fills Select from the view map. The FULL_PATH replacement below must run after this
            // step, because it edits the generated text.
            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSql);


            IManageDocuments manageDocuments = new ManageDocuments();
            string CCLPath = manageDocuments.Document_GetAbacusPathConversion(uvm, "Abacus");
            string CCLPathCreated = "{Abacus}";

            string substringSQL_FullPath = "REPLACE(LAWDOC.[FULL_PATH], '" + CCLPathCreated + "', '" + CCLPath?.Replace("'", "''") + @"')";
            selectStmt.Select = selectStmt.Select.Replace("LAWDOC.[FULL_PATH]", substringSQL_FullPath);

            // Add first and last name, load the query select with defined columns to build fullname
            selectStmt.Select += ", CONCAT(trim(NAMES.first) , ' ' , trim(NAMES.last)) as firstNamelastName, CONCAT(trim(NAMES.last) , ', ' , trim(NAMES.first)) as lastNameFirstName";
            
            // Will have full property name as alias
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSql);
            

            // Apply security/query restrictions
            LorraTia.Domain.Common.DomainCommon.CreateRestrictions(uvm, viewSql, selectStmt, "pk");


            // Builds a separate statement holding the filters that apply to calculated columns,
            // such as the combined name fields. GeneratePaging merges it into the main statement.
            SelectStmt filterStmt = Document.Model.DocumentModelMap.processFiltersOnCalcFields(uvm, paging);

            // Must follow CreateRestrictions, so that page limits apply to rows already
            // restricted.
            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSql, filterStmt, paging);


            // Query the DAL abstraction
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sqlStatement = selectStmt.GetSQL();
            List<Dictionary<string, string>> rtnModels = common.QueryAbacusDB(sqlStatement, selectStmt.paramList);


            if (paging != null)
            {
                // As in the single-table version, this turns selectStmt into the count query after
                // the rows have been read.
                Document.Model.DocumentModelMap.GetRecordCount(selectStmt);
                int count = common.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = count;
            }

            
            return rtnModels;
        }

        /// <summary>
        /// Returns only documents that belong to the given contact and are marked for client-portal
        /// sharing. Both conditions are passed as paging filters to the detail query.
        /// </summary>
        public List<Dictionary<string, string>> GetDocumentUCPVMByContactUidAndCpShare(User.Model.UserViewModel uvm, string contactUid)
        {
            // This fresh Paging carries no page settings of its own, so the detail query gets only
            // the two filters added here.
            Paging paging = new Paging();
            complexFilter ownershipCheck = new complexFilter();
            ownershipCheck.fieldName = "contactUid";
            ownershipCheck.operation = "=";
            ownershipCheck.filterValue = contactUid;
            ownershipCheck.openParen = true;
            ownershipCheck.closeParen = true;
            // The connector joins this filter to the next one. Both filters open and close their
            // own parenthesis, giving the shape (contactUid = value) AND (cpShare = "true").
            ownershipCheck.connector = "AND";
            ownershipCheck.caseSensitive = true;
            complexFilter sharingCheck = new complexFilter();
            sharingCheck.fieldName = "cpShare";
            sharingCheck.operation = "=";
            // The flag is compared as the text "true", with the same case-sensitive setting as the
            // ownership filter.
            sharingCheck.filterValue = "true";
            sharingCheck.openParen = true;
            sharingCheck.closeParen = true;
            sharingCheck.caseSensitive = true;

            // Makes sure the filter list exists before the two filters are added to it.
            if (paging.complexFilters == null) paging.complexFilters = new List<complexFilter>();
            paging.complexFilters.Add(ownershipCheck);
            paging.complexFilters.Add(sharingCheck);

            return GetDocumentClientPortalViewModelDetail(uvm, paging);
        }

        /// <summary>
        /// Same flow as the multi-table query but uses the detail view map. The {Abacus} rewrite
        /// can be switched off through the debugcodes setting.
        /// </summary>
        private List<Dictionary<string, string>> GetDocumentClientPortalViewModelDetail(User.Model.UserViewModel uvm, Paging paging)
        {
            SelectStmt selectStmt = new SelectStmt();
            ViewSql viewSql = Document.Model.DocumentClientPortalViewModelMap.GetModelMap_ForDetail();
            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSql);
           
            // Path Conversion
            AppSettingsStore logicalSettings = AppSettingsStore.Instance;
            Logger logger = Logger.Instance;
            string debugcodes = logicalSettings.GetSetting("debugcodes");
            // The debugcodes setting is tested by substring. When it contains NoLorraTiaDLL,
            // FULL_PATH is returned with its {Abacus} placeholder intact and only a log entry
            // records the skip. A missing setting is not guarded before Contains is called.
            if (debugcodes.Contains("NoLorraTiaDLL")) 
            {
                // The message is logged at DEV level against the user's own log level, together
                // with the web user ID.
                logger.Log(new LogValue() { logLevelOfMsg = LogLevel.DEV, logLevelOfLogger = uvm.logLevel, message = "LorraTiaDLL disabled. '{Abacus}' document path replacement is being skipped. ", username = uvm.user.webUserID });
            }
            else
            {
                IManageDocuments manageDocuments = new ManageDocuments();
                string CCLPath = manageDocuments.Document_GetAbacusPathConversion(uvm, "Abacus");
                string CCLPathCreated = "{Abacus}";

                string substringSQL_FullPath = "REPLACE(LAWDOC.[FULL_PATH], '" + CCLPathCreated + "', '" + CCLPath?.Replace("'", "''") + @"')";
                // Same quote doubling and null handling as in the other methods. This only runs
                // when NoLorraTiaDLL is not present in debugcodes.
                selectStmt.Select = selectStmt.Select.Replace("LAWDOC.[FULL_PATH]", substringSQL_FullPath);
            }

            // Add first and last name, load the query select with defined columns to build fullname
            selectStmt.Select += ", CONCAT(trim(NAMES.first) , ' ' , trim(NAMES.last)) as firstNamelastName, CONCAT(trim(NAMES.last) , ', ' , trim(NAMES.first)) as lastNameFirstName";

            // Will have full property name as alias
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSql);


            // Apply security/query restrictions
            LorraTia.Domain.Common.DomainCommon.CreateRestrictions(uvm, viewSql, selectStmt, "pk");
            

            SelectStmt filterStmt = Document.Model.DocumentModelMap.processFiltersOnCalcFields(uvm, paging);

            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSql, filterStmt, paging);


            // Query the DAL abstraction
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sqlStatement = selectStmt.GetSQL();
            List<Dictionary<string, string>> rtnModels = common.QueryAbacusDB(sqlStatement, selectStmt.paramList);


            if (paging != null)
            {
                Document.Model.DocumentModelMap.GetRecordCount(selectStmt);
                int count = common.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = count;
            }

            return rtnModels;
        }

        /// <summary>
        /// Uses the view map that includes billing documents. Unlike the other view-map queries, it
        /// adds no combined-name columns, so firstNamelastName and lastNameFirstName are absent
        /// from its rows.
        /// </summary>
        public List<Dictionary<string, string>> GetDocumentClientPortalViewModelwBillingDocPath(User.Model.UserViewModel uvm, Paging paging)
        {
            SelectStmt selectStmt = new SelectStmt();
            ViewSql viewSql = Document.Model.DocumentClientPortalViewModelMap.GetModelMap_wBillingDocs();
            SelectGenerateWithPaging.GenerateSelect(selectStmt, viewSql);


            IManageDocuments manageDocuments = new ManageDocuments();
            string CCLPath = manageDocuments.Document_GetAbacusPathConversion(uvm, "Abacus");
            string CCLPathCreated = "{Abacus}";

            string substringSQL_FullPath = "REPLACE(LAWDOC.[FULL_PATH], '" + CCLPathCreated + "', '" + CCLPath?.Replace("'", "''") + @"')";
            // Applied before GenerateFrom, as in the other view-map queries, so the rewrite edits
            // only the select list.
            selectStmt.Select = selectStmt.Select.Replace("LAWDOC.[FULL_PATH]", substringSQL_FullPath);

            // Will have full property name as alias
            SelectGenerateWithPaging.GenerateFrom(selectStmt, viewSql);


            // Apply security/query restrictions
            LorraTia.Domain.Common.DomainCommon.CreateRestrictions(uvm, viewSql, selectStmt, "pk");


            SelectStmt filterStmt = Document.Model.DocumentModelMap.processFiltersOnCalcFields(uvm, paging);

            SelectGenerateWithPaging.GeneratePaging(selectStmt, viewSql, filterStmt, paging);


            // Query the DAL abstraction
            ConnectionInfo connInfo = manageUserViewModels.getUserConnectionInfo(uvm);
            LorraTia.DataAccessLayer.Query.Common common = new LorraTia.DataAccessLayer.Query.Common(connInfo);
            string sqlStatement = selectStmt.GetSQL();
            List<Dictionary<string, string>> rtnModels = common.QueryAbacusDB(sqlStatement, selectStmt.paramList);


            if (paging != null)
            {
                // Converts the statement to its count form only after the row query has used it.
                Document.Model.DocumentModelMap.GetRecordCount(selectStmt);
                int count = common.ScalarQueryAbacusDB<int>(selectStmt.GetSQL(), selectStmt.paramList);
                paging.totalRecordCount = count;
            }


            return rtnModels;
        }
    }
}
