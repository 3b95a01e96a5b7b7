/*
 * Holds a fixed lookup from model names such as "Contact" or "Matter" to the database table,
 * alias, default sort and optional SQL join fragments for that model. The static constructor fills
 * the dictionary once and then adds raw join strings to several entries, each keyed by the alias
 * that join introduces. GetTableMap resolves a model name directly, or falls back to a few
 * case-insensitive table names and aliases. CopyTableMap builds a renamed entry from an existing
 * one. Entries are shared mutable objects, so a change made through any returned reference is seen
 * by every later lookup.
 */
using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.DataAccessLayer.Common
{
    /// <summary>
    /// Static, so one map built by the static constructor serves every caller in the application
    /// domain; after construction the only way to alter it is to change the objects the lookups
    /// return.
    /// </summary>
    public static class TableMap
    {
        /// <summary>
        /// Keyed by model name with the default case-sensitive comparer, so "Matter" is found
        /// directly but "matter" only reaches the fallback branch of GetTableMap.
        /// </summary>
        private static Dictionary<string, TableProperties> matterModelMapToLorraTiaDB;



        /// <summary>
        /// Runs once, before the first use of GetTableMap or CopyTableMap. If anything here throws,
        /// for example a joins.Add with an alias already present in that entry's dictionary, the
        /// type fails to initialise and every later use of TableMap throws
        /// TypeInitializationException.
        /// </summary>
        static TableMap()
        {
            // Every entry gets its own empty joins dictionary, so the Add calls below never share
            // state between models; fieldPrefix is left null for all of them. MatterExt and
            // MatterActg both point at the matters table under different aliases, so that table
            // can appear twice in one query without an alias clash.
            matterModelMapToLorraTiaDB = new Dictionary<string, TableProperties>
            {
                {
                    "Contact", new TableProperties
                    {
                        DBTableName = "law1",
                        DBTableAlias = "NAMES",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "last",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "Event", new TableProperties
                    {
                        DBTableName = "law2",
                        DBTableAlias = "EVENTS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "abwhen",
                        defaultSortOrder= "DESC",
                        applyEthicalWall=true,
                        canHaveSisterTables=false
                    }
                },
                {
                    "Matter", new TableProperties
                    {
                        DBTableName = "law3",
                        DBTableAlias = "MATTERS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "opened",
                        defaultSortOrder= "DESC",
                        applyEthicalWall = true,
                        canHaveSisterTables = true
                    }
                },
                {
                    "MatterToContactxRef", new TableProperties
                    {
                        DBTableName = "law9",
                        DBTableAlias = "XREF",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "casenum",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },                
                {
                    "QueryRestriction", new TableProperties
                    {
                        DBTableName = "lawquery",
                        DBTableAlias = "LAWQUERY",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "id",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "User", new TableProperties
                    {
                        DBTableName = "lawusers",
                        DBTableAlias = "LAWUSERS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "lastname",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "TimeTicket", new TableProperties
                    {
                        DBTableName = "time_tickets",
                        DBTableAlias = "TIMETICKET",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "date",
                        defaultSortOrder= "DESC",
                        applyEthicalWall = true,
                        canHaveSisterTables = false
                    }
                },
                {
                    "TimeKeeper", new TableProperties
                    {
                        DBTableName = "timekeepers",
                        DBTableAlias = "TIMEKEEPER",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "timekeepers_initials",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "TimeTicketCategory", new TableProperties
                    {
                        DBTableName = "time_ticket_categories",
                        DBTableAlias = "TIMETICKETCATEGORY",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "text",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "TimeTicketCode", new TableProperties
                    {
                        DBTableName = "time_ticket_codes",
                        DBTableAlias = "TIMETICKETCODE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "description",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "ActivityCode", new TableProperties
                    {
                        DBTableName = "activity_codes",
                        DBTableAlias = "ACTIVITYCODE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "description",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = true,
                        canHaveSisterTables = false
                    }
                },
                {
                    "MatterExt", new TableProperties
                    {
                        DBTableName = "matters",
                        DBTableAlias = "MATTERSEXT",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "matter_number",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "SystemSetup", new TableProperties
                    {
                        DBTableName = "system_setup",
                        DBTableAlias = "SYSTEMSETUP",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "company_name",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "Stat", new TableProperties
                    {
                        DBTableName = "abstats",
                        DBTableAlias = "STATS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "optionid",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawCode", new TableProperties
                    {
                        DBTableName = "lawcodes",
                        DBTableAlias = "LAWCODE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "code",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawLink", new TableProperties
                    {
                        DBTableName = "lawlinks",
                        DBTableAlias = "LAWLINK",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "id",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawNote", new TableProperties
                    {
                        DBTableName = "lawnotes",
                        DBTableAlias = "MATTNOTE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "abwhen",
                        defaultSortOrder= "DESC",
                        applyEthicalWall = true,
                        canHaveSisterTables = false
                    }
                },
                {
                    "UserOption", new TableProperties
                    {
                        DBTableName = "lawworkstationoptions",
                        DBTableAlias = "USEROPTIONS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "name",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "Document", new TableProperties
                    {
                        DBTableName = "lawdocs",
                        DBTableAlias = "LAWDOC",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "abwhen",
                        defaultSortOrder= "DESC",
                        applyEthicalWall = true,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawEmail", new TableProperties
                    {
                        DBTableName = "lawemail",
                        DBTableAlias = "LAWEMAILS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "abwhen",
                        defaultSortOrder= "DESC",
                        applyEthicalWall = true,
                        canHaveSisterTables = false
                    }
                },
                {
                    "Zip", new TableProperties
                    {
                        DBTableName = "zipcodes",
                        DBTableAlias = "ZIP",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "zipcode",
                        defaultSortOrder= "DESC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "UserClient", new TableProperties
                    {
                        DBTableName = "lawportalusers",
                        DBTableAlias = "PORTALUSER",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "last",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawCourt", new TableProperties
                    {
                        DBTableName = "lawcourt",
                        DBTableAlias = "LAWCOURT",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "name",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "MatterActg", new TableProperties
                    {
                        DBTableName = "matters",
                        DBTableAlias = "AMATTERS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "matter_number",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawSys", new TableProperties
                    {
                        DBTableName = "lawsys",
                        DBTableAlias = "LAWSYS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "pk",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawSysIni", new TableProperties
                    {
                        DBTableName = "lawsysini",
                        DBTableAlias = "LAWSYSINI",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "pk",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "EthicalWall", new TableProperties
                    {
                        DBTableName = "lawews",
                        DBTableAlias = "LAWEWS",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "pk",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "UserGroup", new TableProperties
                    {
                        DBTableName = "lawgroup",
                        DBTableAlias = "LAWGROUP",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "abgroup",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "BillingFormatCode", new TableProperties
                    {
                        DBTableName = "billing_format_codes",
                        DBTableAlias = "BILLINGFORMATCODE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "code",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "BillingDetail", new TableProperties
                    {
                        DBTableName = "billing_detail",
                        DBTableAlias = "BILLINGDETAIL",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "lawdocid",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawDict", new TableProperties
                    {
                        DBTableName = "lawdict",
                        DBTableAlias = "LAWDICT",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "dbf_alias",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawDictCustomTable", new TableProperties
                    {
                        DBTableName = "lawextra",
                        DBTableAlias = "LAWEXTRA",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "tabtext",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "AuditTrailLaw", new TableProperties
                    {
                        DBTableName = "lawaudittrail",
                        DBTableAlias = "AUDITTRAILLAW",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "table_affected",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "AuditTrailAcctg", new TableProperties
                    {
                        DBTableName = "audit_trail",
                        DBTableAlias = "AUDITTRAILACCTG",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "tablename",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "TimeTicketInactive", new TableProperties
                    {
                        DBTableName = "inactive_time_tickets",
                        DBTableAlias = "TIMETICKETINACTIVE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "matter_number",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "BillingFreqCode", new TableProperties
                    {
                        DBTableName = "billing_frequency_codes",
                        DBTableAlias = "BILLINGFREQUENCYCODE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "code",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "BillingModeCode", new TableProperties
                    {
                        DBTableName = "billing_mode_codes",
                        DBTableAlias = "BILLINGMODECODE",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "code",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
                {
                    "LawPersist", new TableProperties
                    {
                        DBTableName = "lawpersist",
                        DBTableAlias = "LAWPERSIST",
                        joins = new Dictionary<string, string>(),
                        defaultSortField = "name",
                        defaultSortOrder= "ASC",
                        applyEthicalWall = false,
                        canHaveSisterTables = false
                    }
                },
            };
            // Each fragment begins with a space so that appending it to a preceding SQL string
            // keeps the words apart. Fragments refer to the base table by its alias (MATTERS
            // here), so they only bind when the main table carries its DBTableAlias; the
            // dictionary key is the alias the fragment introduces.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("EVENTS", " JOIN law2 as EVENTS ON EVENTS.U_ID1 = MATTERS.U_ID");
            // Contacts reach matters only through the law9 cross-reference, so this fragment joins
            // two tables; the intermediate law9 is aliased XREF2NAMES so it does not collide with
            // the XREF alias used by the billing join below.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("NAMES", " JOIN law9 as XREF2NAMES ON XREF2NAMES.U_ID3 = MATTERS.U_ID JOIN law1 as NAMES ON XREF2NAMES.U_ID1 = NAMES.U_ID ");
            // MATTNOTE and NAMENOTE join the same lawnotes table on the same U_ID3 column under
            // two aliases, so a query can refer to either name.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("MATTNOTE", " JOIN Lawnotes as MATTNOTE ON MATTNOTE.U_ID3 = MATTERS.U_ID");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("NAMENOTE", " JOIN Lawnotes as NAMENOTE ON NAMENOTE.U_ID3 = MATTERS.U_ID");
            // EVENTS, NAMES, MATTNOTE, NAMENOTE and DOCS are inner joins and can multiply or drop
            // matter rows, whereas the LEFT JOINs below keep every matter and give nulls where
            // nothing matches.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("DOCS", " JOIN lawdocs as DOCS ON DOCS.U_ID3 = MATTERS.U_ID");
            // lawcodes holds several code lists at once; the codetype condition picks one list,
            // and a distinct alias per list lets the table be joined several times. For example a
            // matter with CASECODE 'X' matches only the row with CODE 'X' and codetype 'CASECODE'.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("LAWCODE_CASECODE", " LEFT JOIN lawcodes as LAWCODE_CASECODE ON MATTERS.CASECODE = LAWCODE_CASECODE.CODE AND LAWCODE_CASECODE.codetype = 'CASECODE'");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("LAWCODE_WHO", " LEFT JOIN lawcodes as LAWCODE_WHO ON MATTERS.attorney = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");
            // Restricted to cross-reference rows of type 'BILLTO', so XREF here yields the billing
            // contact link rather than every linked contact.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("XREF", " LEFT JOIN law9 as XREF ON XREF.U_ID3 = MATTERS.U_ID AND  XREF.type='BILLTO' ");
            // Uses the XREF alias from the previous fragment, so it only binds when the XREF join
            // appears before it in the SQL.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("XREF_NAMES", " LEFT JOIN law1 as XREF_NAMES ON XREF.U_ID1 = XREF_NAMES.U_ID  ");
            // A derived table of distinct cpshare, u_id1, u_id3 combinations from law9, joined on
            // the matter alone; a matter with several linked contacts still gets one row per
            // distinct combination.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("XREF_CPSHARE", " LEFT JOIN (Select distinct cpshare, u_id1, u_id3 FROM law9) as XREF_CPSHARE ON XREF_CPSHARE.U_ID3 = MATTERS.U_ID ");
            matterModelMapToLorraTiaDB["Matter"].joins.Add("LAWCOURT", " LEFT JOIN lawcourt as LAWCOURT ON LAWCOURT.ID = MATTERS.COURT ");
            // Links the legal matter to the matters table by matter_number equal to casenum; this
            // is the same table MatterExt and MatterActg map to.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("ACTGMATTER", " LEFT JOIN MATTERS as ACTGMATTER ON ACTGMATTER.matter_number = MATTERS.casenum ");
            // Reads ACTGMATTER.billing_format_code, so this join only binds when ACTGMATTER has
            // been joined before it.
            matterModelMapToLorraTiaDB["Matter"].joins.Add("BILLINGFORMATCODE", " LEFT JOIN billing_format_codes BILLINGFORMATCODE ON ACTGMATTER.billing_format_code = BILLINGFORMATCODE.Code ");

            // The Contact fragments refer to the base table as NAMES, matching Contact's
            // DBTableAlias.
            matterModelMapToLorraTiaDB["Contact"].joins.Add("LAWCODE_CLASS", " LEFT JOIN lawcodes as LAWCODE_CLASS ON NAMES.CLASS = LAWCODE_CLASS.CODE AND LAWCODE_CLASS.codetype = 'CLASS'");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("LAWCODE_WHO", " LEFT JOIN lawcodes as LAWCODE_WHO ON NAMES.ATTORNEY = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("XREF", " LEFT JOIN law9 as XREF ON XREF.U_ID1 = NAMES.U_ID AND  XREF.type='BILLTO' ");
            // Inner joins from a contact to its events and notes use U_ID1, the contact side of
            // each record, whereas the Matter fragments use U_ID3.
            matterModelMapToLorraTiaDB["Contact"].joins.Add("EVENTS", " JOIN law2 as EVENTS ON EVENTS.U_ID1 = NAMES.U_ID");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("MATTNOTE", " JOIN Lawnotes as MATTNOTE ON MATTNOTE.U_ID1 = NAMES.U_ID");
            matterModelMapToLorraTiaDB["Contact"].joins.Add("NAMENOTE", " JOIN Lawnotes as NAMENOTE ON NAMENOTE.U_ID1 = NAMES.U_ID");
            // The reverse of Matter's NAMES join: law9 aliased XREF2MATTERS leads from the contact
            // to each linked matter, giving one row per link.
            matterModelMapToLorraTiaDB["Contact"].joins.Add("MATTERS", " JOIN law9 as XREF2MATTERS ON XREF2MATTERS.U_ID1 = NAMES.U_ID JOIN law3 as MATTERS ON XREF2MATTERS.U_ID3 = MATTERS.U_ID ");

            // From an event both links are left joins, so events without a matter or contact are
            // kept with null columns.
            matterModelMapToLorraTiaDB["Event"].joins.Add("MATTERS", " left JOIN law3 as MATTERS ON EVENTS.U_ID3 = MATTERS.U_ID");
            matterModelMapToLorraTiaDB["Event"].joins.Add("NAMES", " left JOIN law1 as NAMES on NAMES.U_ID = EVENTS.U_ID1");
            // Each code lookup pairs an EVENTS column with the codetype of the same name, for
            // example EVENTS.abwhere with codetype 'WHERE'.
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_WHERE", " LEFT JOIN lawcodes as LAWCODE_WHERE ON EVENTS.abwhere = LAWCODE_WHERE.CODE AND LAWCODE_WHERE.codetype = 'WHERE'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_TYPE", " LEFT JOIN lawcodes as LAWCODE_TYPE ON EVENTS.type = LAWCODE_TYPE.CODE AND LAWCODE_TYPE.codetype = 'TYPE'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_STATUS", " LEFT JOIN lawcodes as LAWCODE_STATUS ON EVENTS.STATUS = LAWCODE_STATUS.CODE AND LAWCODE_STATUS.codetype = 'STATUS'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_WHO", " LEFT JOIN lawcodes as LAWCODE_WHO ON EVENTS.who = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_PRIORITY", " LEFT JOIN lawcodes as LAWCODE_PRIORITY ON EVENTS.priority = LAWCODE_PRIORITY.CODE AND LAWCODE_PRIORITY.codetype = 'PRIORITY'");
            matterModelMapToLorraTiaDB["Event"].joins.Add("LAWCODE_WHAT", " LEFT JOIN lawcodes as LAWCODE_WHAT ON EVENTS.WHAT = LAWCODE_WHAT.CODE AND LAWCODE_WHAT.codetype = 'WHAT'");

            // Time tickets refer to matters and clients by number (matter_number against casenum,
            // client_number against id) rather than by U_ID, so a match needs those values to be
            // equal.
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("MATTERS", " left JOIN law3 as MATTERS ON TIMETICKET.matter_number = MATTERS.casenum " );
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("CLIENTS", " left JOIN law1 as CLIENTS ON TIMETICKET.client_number = CLIENTS.id " );
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("NAMES", " left JOIN law3 MATTERS ON TIMETICKET.matter_number = MATTERS.casenum JOIN Law9 as XREF ON MATTERS.U_ID = XREF.U_ID3 AND XREF.type =''BILLTO'' JOIN Law1 as NAMES ON NAMES.U_Id = XREF.U_ID1");
            // Timekeepers are matched on their initials, the same column TimeKeeper uses as its
            // default sort.
            matterModelMapToLorraTiaDB["TimeTicket"].joins.Add("TIMEKEEPER", " left JOIN timekeepers TIMEKEEPER ON TIMETICKET.timekeeper = TIMEKEEPER.timekeepers_initials");

            // Inactive tickets get the same MATTERS and CLIENTS lookups as TimeTicket, written
            // against their own TIMETICKETINACTIVE alias.
            matterModelMapToLorraTiaDB["TimeTicketInactive"].joins.Add("MATTERS", " left JOIN law3 as MATTERS ON TIMETICKETINACTIVE.matter_number = MATTERS.casenum " );
            matterModelMapToLorraTiaDB["TimeTicketInactive"].joins.Add("CLIENTS", " left JOIN law1 as CLIENTS ON TIMETICKETINACTIVE.client_number = CLIENTS.id " );

            // Documents and emails match contacts on the id column but matters on U_ID3, so both
            // joins are needed to show the contact and the matter of one record.
            matterModelMapToLorraTiaDB["Document"].joins.Add("NAMES", " left JOIN law1 as NAMES on NAMES.id = LAWDOC.ID");
            matterModelMapToLorraTiaDB["Document"].joins.Add("MATTERS", " left JOIN law3 as MATTERS on MATTERS.U_ID = LAWDOC.U_ID3");
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWCODE_WHERE", " LEFT JOIN lawcodes as LAWCODE_WHERE ON LAWDOC.abwhere = LAWCODE_WHERE.CODE AND LAWCODE_WHERE.codetype = 'WHERE'");
            // Unlike the event lookups, document type and status use the DOC_TYPE and DOC_STATUS
            // lists while keeping the aliases LAWCODE_TYPE and LAWCODE_STATUS, so the same alias
            // reads a different list depending on the base model.
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWCODE_TYPE", " LEFT JOIN lawcodes as LAWCODE_TYPE ON LAWDOC.type = LAWCODE_TYPE.CODE AND LAWCODE_TYPE.codetype = 'DOC_TYPE'");
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWCODE_STATUS", " LEFT JOIN lawcodes as LAWCODE_STATUS ON LAWDOC.STATUS = LAWCODE_STATUS.CODE AND LAWCODE_STATUS.codetype = 'DOC_STATUS'");
            matterModelMapToLorraTiaDB["Document"].joins.Add("BILLINGDETAIL", " LEFT JOIN billing_detail BILLINGDETAIL ON BILLINGDETAIL.lawdoc_id]=LAWDOC.u_id ");
            // Operator codes on documents and notes are resolved against lawusers.OPERATOR.
            matterModelMapToLorraTiaDB["Document"].joins.Add("LAWUSERS", " LEFT JOIN lawusers AS LAWUSERS ON LAWUSERS.OPERATOR = LAWDOC.OPERATOR");
            
            matterModelMapToLorraTiaDB["LawEmail"].joins.Add("NAMES", " left JOIN law1 as NAMES on NAMES.id = LAWEMAILS.ID");
            matterModelMapToLorraTiaDB["LawEmail"].joins.Add("MATTERS", " left JOIN law3 as MATTERS on MATTERS.U_ID = LAWEMAILS.U_ID3");

            // Portal users point at their contact through U_ID1.
            matterModelMapToLorraTiaDB["UserClient"].joins.Add("NAMES", " LEFT JOIN law1 as NAMES on NAMES.U_ID = PORTALUSER.U_ID1");
            
            // LawNote's base alias is MATTNOTE, which is also one of the aliases GetTableMap maps
            // to this entry.
            matterModelMapToLorraTiaDB["LawNote"].joins.Add("NAMES", " LEFT JOIN law1 AS NAMES ON NAMES.Id = MATTNOTE.Id");
            matterModelMapToLorraTiaDB["LawNote"].joins.Add("MATTERS", " LEFT JOIN law3 AS MATTERS ON MATTERS.U_ID = MATTNOTE.U_ID3");
            // Note types come from the 'NOTETYPE' list of lawcodes.
            matterModelMapToLorraTiaDB["LawNote"].joins.Add("LAWCODE", " LEFT JOIN lawCodes AS LAWCODE ON LAWCODE.code  = MATTNOTE.Type AND LAWCODE.codetype = 'NOTETYPE'");
            matterModelMapToLorraTiaDB["LawNote"].joins.Add("LAWUSERS", " LEFT JOIN lawusers AS LAWUSERS ON LAWUSERS.OPERATOR = MATTNOTE.OPERATOR");

            // A link id holds the code type and code run together; concatenating and trimming both
            // sides lets, for example, CodeType 'WHO' with Code 'AB' match a LAWLINK.id of 'WHOAB
            // ', and only links whose App is 'BO' are joined.
            matterModelMapToLorraTiaDB["LawCode"].joins.Add("LAWLINK", " left JOIN lawlinks AS LAWLINK ON TRIM(CONCAT(LAWCODE.CodeType, LAWCODE.Code)) = TRIM(LAWLINK.id) AND LAWLINK.App = 'BO'");

            // A group's abgroup value is looked up as a 'WHO' code.
            matterModelMapToLorraTiaDB["UserGroup"].joins.Add("LAWCODE_WHO", " LEFT JOIN lawcodes as LAWCODE_WHO ON LAWGROUP.abgroup = LAWCODE_WHO.CODE AND LAWCODE_WHO.codetype = 'WHO'");



            // Both sides are upper-cased, so matter and client numbers match regardless of letter
            // case; these are inner joins, so accounting matters with no matching law3 or law1 row
            // are dropped.
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("MATTERS", " JOIN law3 MATTERS ON UPPER(MATTERSEXT.matter_number) = UPPER(MATTERS.casenum)");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("NAMES", " JOIN law1 NAMES ON UPPER(MATTERSEXT.client_number) = UPPER(NAMES.id )" );
            // BFC, BMC and BFreqC each resolve one code column of the accounting matter against
            // its own code table.
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("BFC", " LEFT JOIN billing_format_codes BFC ON MATTERSEXT.billing_format_code = BFC.Code");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("BMC", " LEFT JOIN billing_mode_codes BMC ON MATTERSEXT.billing_mode = BMC.CODE");
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("BFreqC", " LEFT JOIN billing_frequency_codes BFreqC ON MATTERSEXT.billing_frequency = BFreqC.Code");
            // The timekeepers table is joined twice, once for the originating and once for the
            // assigned timekeeper, under separate aliases.
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("TIMEKEEPER_ORIG", " LEFT JOIN timekeepers TIMEKEEPER_ORIG ON MATTERSEXT.originating_timekeeper = TIMEKEEPER_ORIG.timekeepers_initials" );
            matterModelMapToLorraTiaDB["MatterExt"].joins.Add("TIMEKEEPER_ASSG", " LEFT JOIN timekeepers TIMEKEEPER_ASSG ON MATTERSEXT.assigned_timekeeper = TIMEKEEPER_ASSG.timekeepers_initials");

        }

        /// <summary>
        /// Returns the shared entry for a model name, falling back to a fixed set of table names
        /// and aliases when the name is not a key. Example: "Matter" is returned directly; "law3"
        /// misses the dictionary, upper-cases to "LAW3" and resolves to the Matter entry. A null
        /// key makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static TableProperties GetTableMap(String key)
        {
            if(matterModelMapToLorraTiaDB.ContainsKey(key))
            {
                return (matterModelMapToLorraTiaDB[key]);
            }

            else
            {
                // Stays empty when no alias matches, and since no entry is registered under that
                // name the final lookup then throws KeyNotFoundException rather than returning
                // null.
                string modelName = "";

                // Only these spellings are recognised, compared after ToUpper so any letter case
                // works; a model name that differs from a key only by case, such as "contact", is
                // not in this list and fails.
                if(key.ToUpper() == "NAMES" || key.ToUpper() == "LAW1")
                    modelName = "Contact";
          
                else  if(key.ToUpper() == "EVENTS" || key.ToUpper() == "LAW2")
                    modelName = "Event";

                else if(key.ToUpper() == "MATTERS" || key.ToUpper() == "LAW3")
                    modelName = "Matter";
               
                else  if(key.ToUpper() == "XREF" || key.ToUpper() == "LAW9")
                    modelName = "MatterToContactxRef";

                else if (key.ToUpper() == "NAMENOTE" || key.ToUpper() == "LAWNOTES" || key.ToUpper() == "MATTNOTE")
                    modelName = "LawNote";

                else if(key.ToUpper() == "DOCS" || key.ToUpper() == "LAWDOCS")
                    modelName = "Document";

                else if(key.ToUpper() == "EMAIL" || key.ToUpper() == "LAWEMAIL")
                    modelName = "LawEmail";

                else if(key.ToUpper() == "COURTS" || key.ToUpper() == "LAWCOURT")
                    modelName = "LawCourt";
        
                // The returned object is the very instance stored in the map, so a caller that
                // edits its joins or sort fields changes them for every later lookup.
                return (matterModelMapToLorraTiaDB[modelName]);
            }
            
        }

        /// <summary>
        /// Builds a new TableProperties for an existing model under a different alias, for example
        /// "Matter" copied as "MATTERS2" so the same table can be joined a second time. The key
        /// must be an exact model name: there is no alias fallback here, and an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        public static TableProperties CopyTableMap(string key,string newKey, string prefix = "")
        {
            TableProperties temp = matterModelMapToLorraTiaDB[key];
            TableProperties newTable = new TableProperties();
            newTable.DBTableAlias = newKey;
            newTable.DBTableName = temp.DBTableName;
            newTable.defaultSortField = temp.defaultSortField;
            newTable.defaultSortOrder = temp.defaultSortOrder;
            // Assigns the same dictionary instance, so a join added to the copy also appears on
            // the original; the fragments still name the original alias, not newKey.
            newTable.joins = temp.joins;
            // Copies are the only entries given a fieldPrefix; applyEthicalWall and
            // canHaveSisterTables are not copied and keep the default false.
            newTable.fieldPrefix = prefix;
            return newTable;
        }

    }

    /// <summary>
    /// Describes how one model maps onto one table; a plain mutable holder with no validation of
    /// its values.
    /// </summary>
    public class TableProperties
    {
        /// <summary>
        /// Table name as written in SQL, for example "law3" for Matter.
        /// </summary>
        public string DBTableName { get; set; }

        /// <summary>
        /// Alias the table carries in SQL; join fragments and WhereGenerate qualify columns with
        /// it, for example [MATTERS].[casenum].
        /// </summary>
        public string DBTableAlias { get; set; }

        /// <summary>
        /// Maps the alias a join introduces to the raw SQL text of that join; the text is used as
        /// written, so it must reference this table by DBTableAlias.
        /// </summary>
        public Dictionary<string, string > joins { get; set; }

        /// <summary>
        /// Column used for ordering by default, paired with defaultSortOrder, which is "ASC" or
        /// "DESC" in every map entry.
        /// </summary>
        public string defaultSortField { get; set; }

        public string defaultSortOrder { get; set; }

        /// <summary>
        /// In the code shown, set only by CopyTableMap; map entries leave it null.
        /// </summary>
        public string fieldPrefix { get; set; }

        /// <summary>
        /// True for seven models: Event, Matter, TimeTicket, ActivityCode, LawNote, Document and
        /// LawEmail; copies made by CopyTableMap leave it false.
        /// </summary>
        public bool applyEthicalWall { get; set; } 

        /// <summary>
        /// True only for Matter among the map entries.
        /// </summary>
        public bool canHaveSisterTables { get; set;}

    }
}
