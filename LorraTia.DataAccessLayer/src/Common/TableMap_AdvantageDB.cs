/*
 * Builds SQL text for queries against a database whose tables are named in a static lookup.
 * SelectStmtV3 holds SELECT clause fragments as strings and joins them into one statement in
 * GetSQL, which calls WhereCombine to AND together the six WHERE parts. TableMap_AdvantageDB fills
 * a dictionary once, in its static constructor, that maps model names such as "Matter" to a
 * TableProperties entry. Each entry holds the physical table name, the alias, the default sort, an
 * ethical-wall flag and ready-made JOIN clauses keyed by the alias each join brings in.
 * GetTableMap reads that dictionary, also accepting some table names and aliases as keys, and
 * CopyTableMap builds a new entry from an existing one under a different alias.
 */
using LorraTia.DataAccessLayer.Commands;
using System.Collections.Generic;

namespace LorraTia.DataAccessLayer.Common
{
    /// <summary>
    /// Mutable holder of raw SQL fragments; each fragment is pasted into the statement as written,
    /// and any values in it are not escaped here.
    /// </summary>
    public class SelectStmtV3
    {
        #region DTO
        /// <summary>
        /// Text placed right after "SELECT "; GetSQL always emits it, even when blank, and does not
        /// remove semicolons from it.
        /// </summary>
        public string Select { get; set; } = ""; // Example : "COUNT(*) as TOTALROWS "
        /// <summary>
        /// Table expression placed after " FROM "; joins from a TableProperties entry can be
        /// appended here, since each join string starts with a space.
        /// </summary>
        public string From { get; set; } = "";
        /// <summary>
        /// First WHERE part; it comes before the suffixed parts and is written back without
        /// semicolons when GetSQL emits a WHERE clause.
        /// </summary>
        public string Where { get; set; } = "";
        /// <summary>
        /// The five suffixed parts are ANDed after Where in this order: EW, LQ, CF, SF, CFF. A part
        /// that is blank adds no " AND ".
        /// </summary>
        public string Where_EW { get; set; } = "";
        public string Where_LQ { get; set; } = "";
        public string Where_CF { get; set; } = "";
        public string Where_SF { get; set; } = "";
        public string Where_CFF { get; set; } = "";
        /// <summary>
        /// Emitted after " ORDER BY " only when not blank; GetSQL writes the semicolon-free text
        /// back into this property.
        /// </summary>
        public string OrderBy { get; set; } = "";
        /// <summary>
        /// Limit and Offset are pasted after the LIMIT and OFFSET keywords as given, minus
        /// semicolons; GetSQL does not check that they are numbers.
        /// </summary>
        public string Limit { get; set; } = "";
        public string Offset { get; set; } = "";
        /// <summary>
        /// Public field that starts as an empty list, so it is not null on a new instance; GetSQL
        /// does not read it.
        /// </summary>
        public List<SqlParams> paramList = new List<SqlParams>();
        #endregion

        public SelectStmtV3()
        {
        }

        /// <summary>
        /// Assembles SELECT, then FROM, WHERE, ORDER BY, LIMIT and OFFSET, adding each clause only
        /// when its text is not blank. Example: Select "*", From "law3 MATTERS", Where "A=1",
        /// Where_EW "B=2", Limit "10;" gives "SELECT * FROM law3 MATTERS WHERE A=1 AND B=2 LIMIT
        /// 10". The call also rewrites Where, OrderBy, Limit and Offset without semicolons, so it
        /// changes the object's state.
        /// </summary>
        public string GetSQL()
        {
            // Select is never empty-checked, so an unset Select gives "SELECT " followed directly
            // by the FROM clause.
            var rtn = "SELECT " + Select;

            if (!(string.IsNullOrWhiteSpace(From)))
            {
                rtn += " FROM " + From;
            }
            // The combined text is checked, not Where alone, so a WHERE clause is emitted when
            // only a suffixed part is set.
            string whereClause = WhereCombine(Where, Where_EW, Where_LQ, Where_CF, Where_SF, Where_CFF);
            if (!(string.IsNullOrWhiteSpace(whereClause)))
            {
                // This strip affects only the stored Where property; the statement uses the
                // separately stripped whereClause on the next line.
                Where = Where.Replace(";", "");
                // Removes every semicolon in the WHERE text, including any inside quoted literals.
                whereClause = whereClause.Replace(";", "");
                rtn += " WHERE " + whereClause;
            }

            if (!(string.IsNullOrWhiteSpace(OrderBy)))
            {
                OrderBy = OrderBy.Replace(";", "");
                rtn += " ORDER BY " + OrderBy;
            }
            if (!(string.IsNullOrWhiteSpace(Limit)))
            {
                Limit = Limit.Replace(";", "");
                rtn += " LIMIT " + Limit;
            }

            if (!(string.IsNullOrWhiteSpace(Offset)))
            {
                Offset = Offset.Replace(";", "");
                rtn += " OFFSET " + Offset;
            }
            // Every square bracket in the whole statement is removed, so "[Time Tickets]
            // TIMETICKET" becomes "Time Tickets TIMETICKET" and "[matter number]" becomes "matter
            // number". This happens after all clauses are built, so it covers Select and From too.
            rtn = rtn.Replace("[", "");
            rtn = rtn.Replace("]", "");
            return rtn;

        }

        /// <summary>
        /// Inserts " AND " only when the text built so far and the next part are both non-blank.
        /// Example: where "", EW "x=1", LQ "   ", CF "y=2" gives "x=1", then "x=1   ", then "x=1
        /// AND y=2". Blank parts are still appended, so whitespace can build up. Parts are not
        /// wrapped in parentheses, so a part that contains OR combines with the others under SQL's
        /// AND-before-OR precedence.
        /// </summary>
        public string WhereCombine(string where, string where_EW, string where_LQ, string where_CF, string where_SF, string where_CFF)
        {
            string rtn = "";
            // The first part is added only if it is not blank, so a whitespace-only Where does not
            // count as content for the " AND " test that follows.
            if (!string.IsNullOrWhiteSpace(where)) rtn += where;
            if (!string.IsNullOrWhiteSpace(rtn) && !string.IsNullOrWhiteSpace(where_EW)) rtn += " AND ";
            rtn += where_EW;
            if (!string.IsNullOrWhiteSpace(rtn) && !string.IsNullOrWhiteSpace(where_LQ)) rtn += " AND ";
            rtn += where_LQ;
            if (!string.IsNullOrWhiteSpace(rtn) && !string.IsNullOrWhiteSpace(where_CF)) rtn += " AND ";
            rtn += where_CF;
            if (!string.IsNullOrWhiteSpace(rtn) && !string.IsNullOrWhiteSpace(where_SF)) rtn += " AND ";
            rtn += where_SF;
            if (!string.IsNullOrWhiteSpace(rtn) && !string.IsNullOrWhiteSpace(where_CFF)) rtn += " AND ";
            rtn += where_CFF;
            return rtn;
        }

    }
    /// <summary>
    /// Static lookup from model names to table metadata, filled once when the type is first used
    /// and not changed afterwards by the code here.
    /// </summary>
    public static class TableMap_AdvantageDB
    {
        /// <summary>
        /// Uses the default string comparer, so keys match case-sensitively: "Matter" is found, but
        /// "matter" falls through to the fallback in GetTableMap.
        /// </summary>
        private static Dictionary<string, TableProperties> matterModelMapToLorraTiaDB;

        /// <summary>
        /// The runtime runs this once, before the first use of the class. Dictionary.Add throws on
        /// a duplicate key, so a repeated join alias here makes the type initializer fail and the
        /// whole class unusable with a TypeInitializationException.
        /// </summary>
        static TableMap_AdvantageDB()
        {
            // DBTableAlias is the name the join strings below refer to, such as MATTERS.U_ID or
            // TIMETICKET.[Matter Number]. Names with spaces are bracketed, although GetSQL strips
            // brackets from the final text. applyEthicalWall is true only for Event, Matter,
            // TimeTicket, ActivityCode, LawNote, Document and LawEmail. Each entry gets its own
            // empty joins dictionary, which the Add calls below fill.
            matterModelMapToLorraTiaDB = new Dictionary<string, TableProperties>
            {
                {"Contact", new TableProperties {DBTableName = "law1", DBTableAlias ="NAMES", joins = new Dictionary<string,string>(), defaultSortField = "last", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"Event", new TableProperties {DBTableName = "law2", DBTableAlias ="EVENTS", joins = new Dictionary<string,string>(), defaultSortField = "when", defaultSortOrder = "DESC", applyEthicalWall = true} },
                {"Matter", new TableProperties {DBTableName = "law3", DBTableAlias ="MATTERS", joins = new Dictionary<string,string>(), defaultSortField = "opened", defaultSortOrder = "DESC", applyEthicalWall = true} },
                {"MatterToContactxRef", new TableProperties {DBTableName = "law9", DBTableAlias ="XREF", joins = new Dictionary<string,string>(), defaultSortField = "casenum", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"QueryRestriction", new TableProperties {DBTableName = "lawquery", DBTableAlias ="LAWQUERY", joins = new Dictionary<string,string>(), defaultSortField = "id", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"User", new TableProperties {DBTableName = "lawusers", DBTableAlias ="LAWUSERS", joins = new Dictionary<string,string>(), defaultSortField = "lastname", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"TimeTicket", new TableProperties {DBTableName = "[Time Tickets]", DBTableAlias ="TIMETICKET", joins = new Dictionary<string,string>(), defaultSortField = "date", defaultSortOrder = "DESC", applyEthicalWall = true} },
                {"TimeKeeper", new TableProperties {DBTableName = "TimeKeepers", DBTableAlias ="TIMEKEEPER", joins = new Dictionary<string,string>(), defaultSortField = "Timekeepers Initials", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"TimeTicketCategory", new TableProperties {DBTableName = "[Time Ticket Categories]", DBTableAlias ="TIMETICKETCATEGORY", joins = new Dictionary<string,string>(), defaultSortField = "text", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"TimeTicketCode", new TableProperties {DBTableName = "[Time Ticket Codes]", DBTableAlias ="TIMETICKETCODE", joins = new Dictionary<string,string>(), defaultSortField = "description", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"ActivityCode", new TableProperties {DBTableName = "[Activity Codes]", DBTableAlias ="ACTIVITYCODE", joins = new Dictionary<string,string>(), defaultSortField = "description", defaultSortOrder = "ASC", applyEthicalWall = true} },
                {"MatterExt", new TableProperties {DBTableName = "[MATTERS]", DBTableAlias ="MATTERSEXT", joins = new Dictionary<string,string>(), defaultSortField = "[matter number]", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"SystemSetup", new TableProperties {DBTableName = "[System Setup]", DBTableAlias ="SYSTEMSETUP", joins = new Dictionary<string,string>(), defaultSortField = "[company name]", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"Stat", new TableProperties {DBTableName = "[abStats]", DBTableAlias ="STATS", joins = new Dictionary<string,string>(), defaultSortField = "optionid", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawCode", new TableProperties {DBTableName = "[lawcodes]", DBTableAlias ="LAWCODE", joins = new Dictionary<string,string>(), defaultSortField = "code", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawLink", new TableProperties {DBTableName = "[lawlinks]", DBTableAlias ="LAWLINK", joins = new Dictionary<string,string>(), defaultSortField = "id", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawNote", new TableProperties {DBTableName = "[lawnotes]", DBTableAlias ="MATTNOTE", joins = new Dictionary<string,string>(), defaultSortField = "when", defaultSortOrder = "DESC", applyEthicalWall = true} },
                {"UserOption", new TableProperties {DBTableName = "[LawWorkStationOptions]", DBTableAlias ="USEROPTIONS", joins = new Dictionary<string,string>(), defaultSortField = "name", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"Document", new TableProperties {DBTableName = "lawdocs", DBTableAlias ="LAWDOC", joins = new Dictionary<string,string>(), defaultSortField = "when", defaultSortOrder = "DESC", applyEthicalWall = true} },
                {"LawEmail", new TableProperties {DBTableName = "lawemail", DBTableAlias ="LAWEMAILS", joins = new Dictionary<string,string>(), defaultSortField = "when", defaultSortOrder = "DESC", applyEthicalWall = true} },
                {"Zip", new TableProperties {DBTableName = "zipcodes", DBTableAlias ="ZIP", joins = new Dictionary<string,string>(), defaultSortField = "zipcode", defaultSortOrder = "DESC", applyEthicalWall = false} },
                {"UserClient", new TableProperties {DBTableName = "lawPortalUsers", DBTableAlias ="PORTALUSER", joins = new Dictionary<string,string>(), defaultSortField = "LAST", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawCourt", new TableProperties {DBTableName = "[LawCourt]", DBTableAlias ="LAWCOURT", joins = new Dictionary<string,string>(), defaultSortField = "name", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"MatterActg", new TableProperties {DBTableName = "Matters", DBTableAlias ="AMATTERS", joins = new Dictionary<string,string>(), defaultSortField = "[matter number]", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawSys", new TableProperties {DBTableName = "[LawSys]", DBTableAlias ="LAWSYS", joins = new Dictionary<string,string>(), defaultSortField = "PK", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawSysIni", new TableProperties {DBTableName = "[LawSysIni]", DBTableAlias ="LAWSYSINI", joins = new Dictionary<string,string>(), defaultSortField = "PK", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"EthicalWall", new TableProperties {DBTableName = "[LawEWS]", DBTableAlias ="LAWEWS", joins = new Dictionary<string,string>(), defaultSortField = "PK", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"UserGroup", new TableProperties {DBTableName = "[lawgroup]", DBTableAlias ="LAWGROUP", joins = new Dictionary<string,string>(), defaultSortField = "abGROUP", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"BillingFormatCode", new TableProperties {DBTableName = "[Billing Format Codes]", DBTableAlias ="BILLINGFORMATCODE", joins = new Dictionary<string,string>(), defaultSortField = "CODE", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"BillingDetail", new TableProperties {DBTableName = "[Billing Detail]", DBTableAlias ="BILLINGDETAIL", joins = new Dictionary<string,string>(), defaultSortField = "lawDocId", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawDict", new TableProperties {DBTableName = "[LawDict]", DBTableAlias ="LAWDICT", joins = new Dictionary<string,string>(), defaultSortField = "DBF_ALIAS", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawDictCustomTable", new TableProperties {DBTableName = "[LawExtra]", DBTableAlias ="LAWEXTRA", joins = new Dictionary<string,string>(), defaultSortField = "TABTEXT", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"AuditTrailLaw", new TableProperties {DBTableName = "[lawaudittrail]", DBTableAlias ="AUDITTRAILLAW", joins = new Dictionary<string,string>(), defaultSortField = "[Table Affected]", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"AuditTrailAcctg", new TableProperties {DBTableName = "[Audit Trail]", DBTableAlias ="AUDITTRAILACCTG", joins = new Dictionary<string,string>(), defaultSortField = "[TABLENAME]", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"TimeTicketInactive", new TableProperties {DBTableName = "[InActive Time Tickets]", DBTableAlias ="TIMETICKETINACTIVE", joins = new Dictionary<string,string>(), defaultSortField = "Matter Number", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"BillingFreqCode", new TableProperties {DBTableName = "[Billing Frequency Codes]", DBTableAlias ="BILLINGFREQUENCYCODE", joins = new Dictionary<string,string>(), defaultSortField = "CODE", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"BillingModeCode", new TableProperties {DBTableName = "[Billing Mode Codes]", DBTableAlias ="BILLINGMODECODE", joins = new Dictionary<string,string>(), defaultSortField = "CODE", defaultSortOrder = "ASC", applyEthicalWall = false} },
                {"LawPersist", new TableProperties {DBTableName = "[lawpersist]", DBTableAlias ="LAWPERSIST", joins = new Dictionary<string,string>(), defaultSortField = "NAME", defaultSortOrder = "ASC", applyEthicalWall = false} }

            };

            // Each join key is the alias the clause brings into scope, so a caller can add the
            // join for an alias its query uses. Inner JOINs drop base rows that have no match,
            // while the LEFT JOINs further down keep them.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("EVENTS", $" JOIN law2 as EVENTS ON EVENTS.U_ID1 = MATTERS.U_ID");
            // One key can stand for a chain of joins: "NAMES" goes through the cross-reference
            // table under the extra alias XREF2NAMES and then reaches NAMES.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("NAMES", $" JOIN law9 as XREF2NAMES ON XREF2NAMES.U_ID3 = MATTERS.U_ID JOIN law1 as NAMES ON XREF2NAMES.U_ID1 = NAMES.U_ID ");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("MATTNOTE", $" JOIN LawNotes as MATTNOTE ON MATTNOTE.U_ID3 = MATTERS.U_ID");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("NAMENOTE", $" JOIN LawNotes as NAMENOTE ON NAMENOTE.U_ID3 = MATTERS.U_ID");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("DOCS", $" JOIN lawdocs as DOCS ON DOCS.U_ID3 = MATTERS.U_ID");
            // lawcodes holds several code types, so the codetype condition sits in the ON clause.
            // That picks one type while the LEFT JOIN still keeps matters that have no matching
            // code.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("LAWCODE_CASECODE", $" LEFT JOIN lawcodes as LAWCODE_CASECODE ON MATTERS.[CASECODE] = LAWCODE_CASECODE.CODE AND LAWCODE_CASECODE.codetype = 'CASECODE'");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("LAWCODE_WHO", $" LEFT JOIN lawcodes as LAWCODE_WHO ON MATTERS.[ATTORNEY] = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("XREF", $" LEFT JOIN law9 as XREF ON XREF.U_ID3 = MATTERS.U_ID AND  XREF.[TYPE]='BILLTO' ");
            // This clause refers to the XREF alias, so it only works in a query that also includes
            // the "XREF" join before it.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("XREF_NAMES", $" LEFT JOIN law1 as XREF_NAMES ON XREF.U_ID1 = XREF_NAMES.U_ID  ");
            // Joins a DISTINCT subquery over (CPSHARE, u_id1, U_ID3), so repeated rows with the
            // same three values add only one row per match.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("XREF_CPSHARE", $" LEFT JOIN (Select distinct [CPSHARE], [u_id1], [U_ID3] FROM law9) as XREF_CPSHARE ON XREF_CPSHARE.U_ID3 = MATTERS.U_ID ");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("LAWCOURT", $" LEFT JOIN LawCourt as LAWCOURT ON LAWCOURT.ID = MATTERS.COURT ");

            // Links through to the table with the bracketed [Matter Number] column by matching it
            // to CASENUM, under the alias ACTGMATTER.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("ACTGMATTER", $" LEFT JOIN MATTERS as ACTGMATTER ON ACTGMATTER.[Matter Number] = MATTERS.[CASENUM] ");
            // Refers to ACTGMATTER, so the "ACTGMATTER" join must come before this one in the
            // query text.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("BILLINGFORMATCODE", $" LEFT JOIN [Billing Format Codes] BILLINGFORMATCODE ON ACTGMATTER.[Billing Format Code] = BILLINGFORMATCODE.Code ");

            matterModelMapToLorraTiaDB["Contact"].joins.Add("LAWCODE_CLASS", $" LEFT JOIN lawcodes as LAWCODE_CLASS ON NAMES.CLASS = LAWCODE_CLASS.CODE AND LAWCODE_CLASS.codetype = 'CLASS'");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("LAWCODE_WHO", $" LEFT JOIN lawcodes as LAWCODE_WHO ON NAMES.ATTORNEY = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("XREF", $" LEFT JOIN law9 as XREF ON XREF.U_ID1 = NAMES.U_ID AND  XREF.[TYPE]='BILLTO' ");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("EVENTS", $" JOIN law2 as EVENTS ON EVENTS.U_ID1 = NAMES.U_ID");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("MATTNOTE", $" JOIN LawNotes as MATTNOTE ON MATTNOTE.U_ID1 = NAMES.U_ID");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("NAMENOTE", $" JOIN LawNotes as NAMENOTE ON NAMENOTE.U_ID1 = NAMES.U_ID");
            // Contact's "MATTERS" key mirrors Matter's "NAMES" key: it goes through the
            // cross-reference table as XREF2MATTERS and then joins law3.
            matterModelMapToLorraTiaDB["Contact"].joins.Add("MATTERS", $" JOIN law9 as XREF2MATTERS ON XREF2MATTERS.U_ID1 = NAMES.U_ID JOIN law3 as MATTERS ON XREF2MATTERS.U_ID3 = MATTERS.U_ID ");

            // Event joins are all LEFT, so events without a linked matter, contact or code are
            // kept.
            matterModelMapToLorraTiaDB["Event"].joins.Add("MATTERS", $" left JOIN law3 as MATTERS ON EVENTS.U_ID3 = MATTERS.U_ID");
            matterModelMapToLorraTiaDB["Event"].joins.Add("NAMES", $" left JOIN law1 as NAMES on NAMES.U_ID = EVENTS.U_ID1");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_WHERE", $" LEFT JOIN lawcodes as LAWCODE_WHERE ON EVENTS.[WHERE] = LAWCODE_WHERE.CODE AND LAWCODE_WHERE.codetype = 'WHERE'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_TYPE", $" LEFT JOIN lawcodes as LAWCODE_TYPE ON EVENTS.[TYPE] = LAWCODE_TYPE.CODE AND LAWCODE_TYPE.codetype = 'TYPE'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_STATUS", $" LEFT JOIN lawcodes as LAWCODE_STATUS ON EVENTS.STATUS = LAWCODE_STATUS.CODE AND LAWCODE_STATUS.codetype = 'STATUS'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_WHO", $" LEFT JOIN lawcodes as LAWCODE_WHO ON EVENTS.[WHO] = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_PRIORITY", $" LEFT JOIN lawcodes as LAWCODE_PRIORITY ON EVENTS.[PRIORITY] = LAWCODE_PRIORITY.CODE AND LAWCODE_PRIORITY.codetype = 'PRIORITY'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_WHAT", $" LEFT JOIN lawcodes as LAWCODE_WHAT ON EVENTS.WHAT = LAWCODE_WHAT.CODE AND LAWCODE_WHAT.codetype = 'WHAT'");

            // Time tickets link to matters by matching the matter number text to CaseNum, not by
            // U_ID.
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("MATTERS", $" left JOIN law3 as MATTERS ON TIMETICKET.[Matter Number] = MATTERS.[CaseNum] ");
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("CLIENTS", $" left JOIN law1 as CLIENTS ON TIMETICKET.[Client Number] = CLIENTS.[Id] ");
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("NAMES", $" left JOIN [Law3] MATTERS ON TIMETICKET.[Matter Number] = MATTERS.[CaseNum] JOIN Law9 as XREF ON MATTERS.U_ID = XREF.U_ID3 AND XREF.[Type] =''BILLTO'' JOIN Law1 as NAMES ON NAMES.U_Id = XREF.U_ID1");
            // Joins timekeepers on their initials column, which is also that table's default sort
            // field.
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("TIMEKEEPER", $" left JOIN [TimeKeepers] TIMEKEEPER ON TIMETICKET.[Timekeeper] = TIMEKEEPER.[Timekeepers Initials]");

            // Same matter and client joins as TimeTicket, written against the TIMETICKETINACTIVE
            // alias.
            matterModelMapToLorraTiaDB["TimeTicketInactive"].joins.Add("MATTERS", $" left JOIN law3 as MATTERS ON TIMETICKETINACTIVE.[Matter Number] = MATTERS.[CaseNum] ");
            matterModelMapToLorraTiaDB["TimeTicketInactive"].joins.Add("CLIENTS", $" left JOIN law1 as CLIENTS ON TIMETICKETINACTIVE.[Client Number] = CLIENTS.[Id] ");

            matterModelMapToLorraTiaDB["Document"].joins.Add("NAMES", $" left JOIN law1 as NAMES on NAMES.id = LAWDOC.ID");
            matterModelMapToLorraTiaDB["Document"].joins.Add("MATTERS", $" left JOIN law3 as MATTERS on MATTERS.U_ID = LAWDOC.U_ID3");
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWCODE_WHERE", $" LEFT JOIN lawcodes as LAWCODE_WHERE ON LAWDOC.[WHERE] = LAWCODE_WHERE.CODE AND LAWCODE_WHERE.codetype = 'WHERE'");
            // Document code lookups use DOC_TYPE and DOC_STATUS code types, while Event uses TYPE
            // and STATUS for joins with the same keys.
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWCODE_TYPE", $" LEFT JOIN lawcodes as LAWCODE_TYPE ON LAWDOC.[TYPE] = LAWCODE_TYPE.CODE AND LAWCODE_TYPE.codetype = 'DOC_TYPE'");
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWCODE_STATUS", $" LEFT JOIN lawcodes as LAWCODE_STATUS ON LAWDOC.STATUS = LAWCODE_STATUS.CODE AND LAWCODE_STATUS.codetype = 'DOC_STATUS'");
            matterModelMapToLorraTiaDB["Document"].joins.Add("BILLINGDETAIL", $" LEFT JOIN [Billing Detail] BILLINGDETAIL ON BILLINGDETAIL.[LawDoc Id]=LAWDOC.[U_Id] ");
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWUSERS", $" LEFT JOIN lawusers AS LAWUSERS ON LAWUSERS.OPERATOR = LAWDOC.OPERATOR");

            matterModelMapToLorraTiaDB["LawEmail"].joins.Add("NAMES", $" left JOIN law1 as NAMES on NAMES.id = LAWEMAILS.ID");
            matterModelMapToLorraTiaDB["LawEmail"].joins.Add("MATTERS", $" left JOIN law3 as MATTERS on MATTERS.U_ID = LAWEMAILS.U_ID3");

            matterModelMapToLorraTiaDB["UserClient"].joins.Add("NAMES", $" LEFT JOIN law1 as NAMES on NAMES.U_ID = PORTALUSER.U_ID1");

            matterModelMapToLorraTiaDB["LawNote"].joins.Add("NAMES", $" LEFT JOIN law1 AS NAMES ON NAMES.Id = MATTNOTE.Id");
            matterModelMapToLorraTiaDB["LawNote"].joins.Add("MATTERS", $" LEFT JOIN law3 AS MATTERS ON MATTERS.U_ID = MATTNOTE.U_ID3");
            // A single unsuffixed LAWCODE alias is used here, filtered to the NOTETYPE code type.
            matterModelMapToLorraTiaDB["LawNote"].joins.Add("LAWCODE", $" LEFT JOIN lawCodes AS LAWCODE ON LAWCODE.[Code]  = MATTNOTE.Type AND LAWCODE.[CodeType] = 'NOTETYPE'");
            matterModelMapToLorraTiaDB["LawNote"].joins.Add("LAWUSERS", $" LEFT JOIN lawusers AS LAWUSERS ON LAWUSERS.OPERATOR = MATTNOTE.OPERATOR");

            // Builds the lookup key by joining CodeType and Code with CONCAT and matches it
            // against LAWLINK.[Id], keeping only links whose App column is 'BO'.
            matterModelMapToLorraTiaDB["LawCode"].joins.Add("LAWLINK", $" left JOIN lawlinks AS LAWLINK ON CONCAT(LAWCODE.CodeType,LAWCODE.Code) = LAWLINK.[Id] AND LAWLINK.App = 'BO'");

            matterModelMapToLorraTiaDB["UserGroup"].joins.Add("LAWCODE_WHO", $" LEFT JOIN lawcodes as LAWCODE_WHO ON LAWGROUP.[abGROUP] = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");

            // UPPER on both sides makes the matter-number match case-insensitive whatever the
            // column collation is.
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("MATTERS", $" JOIN law3 MATTERS ON UPPER(MATTERSEXT.[Matter Number]) = UPPER(MATTERS.[CASENUM])");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("NAMES", $" JOIN law1 NAMES ON UPPER(MATTERSEXT.[Client Number]) = UPPER(NAMES.id )");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("BFC", $" LEFT JOIN [Billing Format Codes] BFC ON MATTERSEXT.[Billing Format Code] = BFC.Code");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("BMC", $" LEFT JOIN [Billing Mode Codes] BMC ON MATTERSEXT.[Billing Mode] = BMC.CODE");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("BFreqC", $" LEFT JOIN [Billing Frequency Codes] BFreqC ON MATTERSEXT.[Billing Frequency] = BFreqC.Code");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("TIMEKEEPER_ORIG", $" LEFT JOIN timekeepers TIMEKEEPER_ORIG ON MATTERSEXT.[Originating Timekeeper] = TIMEKEEPER_ORIG.[TimeKeepers Initials]");
            // TIMEKEEPER_ORIG and TIMEKEEPER_ASSG join the same timekeepers table twice under
            // different aliases for the originating and assigned timekeeper.
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("TIMEKEEPER_ASSG", $" LEFT JOIN timekeepers TIMEKEEPER_ASSG ON MATTERSEXT.[Assigned Timekeeper] = TIMEKEEPER_ASSG.[TimeKeepers Initials]");
        }

        /// <summary>
        /// Returns the entry for an exact model-name key, or else maps a table name or alias, in
        /// any letter case, to its model key. Example: "law1" is not a key, "LAW1" matches, and the
        /// Contact entry is returned. A null key throws ArgumentNullException from ContainsKey.
        /// </summary>
        public static TableProperties GetTableMap(string key)
        {
            if (matterModelMapToLorraTiaDB.ContainsKey(key))
            {
                return matterModelMapToLorraTiaDB[key];
            }
            else
            {
                // If no branch below matches, suitableKey stays empty, and no entry uses that key,
                // so the lookup on the return line throws KeyNotFoundException.
                var suitableKey = "";
                // Only these eight models have fallback names; the fallback does not accept other
                // models' lowercase names, such as "matter".
                if (key.ToUpper() == "NAMES" || key.ToUpper() == "LAW1") suitableKey = "Contact";
                else if (key.ToUpper() == "EVENTS" || key.ToUpper() == "LAW2") suitableKey = "Event";
                else if (key.ToUpper() == "MATTERS" || key.ToUpper() == "LAW3") suitableKey = "Matter";
                else if (key.ToUpper() == "XREF" || key.ToUpper() == "LAW9") suitableKey = "MatterToContactxRef";
                else if (key.ToUpper() == "NAMENOTE" || key.ToUpper() == "LAWNOTES" || key.ToUpper() == "MATTNOTE") suitableKey = "LawNote";
                else if (key.ToUpper() == "DOCS" || key.ToUpper() == "LAWDOCS") suitableKey = "Document";
                else if (key.ToUpper() == "EMAIL" || key.ToUpper() == "LAWEMAIL") suitableKey = "LawEmail";
                else if (key.ToUpper() == "COURTS" || key.ToUpper() == "LAWCOURT") suitableKey = "LawCourt";

                return matterModelMapToLorraTiaDB[suitableKey];
            }
        }
        /// <summary>
        /// Looks up key without GetTableMap's fallback, so key must be an exact model name or
        /// KeyNotFoundException is thrown. newKey becomes the alias, and prefix is stored as
        /// fieldPrefix.
        /// </summary>
        public static TableProperties CopyTableMap(string key, string newKey, string prefix = "")
        {
            TableProperties oldMap = matterModelMapToLorraTiaDB[key];

            TableProperties newMap = new TableProperties();
            // The join strings taken from the source still name the original alias. Copying
            // "Matter" to alias "M2" keeps joins that say MATTERS.U_ID, so they need a MATTERS
            // alias in the query.
            newMap.DBTableAlias = newKey;
            newMap.DBTableName = oldMap.DBTableName;
            newMap.defaultSortField = oldMap.defaultSortField;
            newMap.defaultSortOrder = oldMap.defaultSortOrder;
            // Only the alias, table name, sort defaults, joins and prefix are assigned;
            // applyEthicalWall is not set here, so it keeps TableProperties' default value.
            newMap.joins = oldMap.joins;
            newMap.fieldPrefix = prefix;
            return newMap;
        }
    }
}
