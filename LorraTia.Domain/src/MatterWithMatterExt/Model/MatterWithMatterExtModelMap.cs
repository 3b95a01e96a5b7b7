using System;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Common;

namespace LorraTia.Domain.MatterWithMatterExt.Model {

    /// <summary>
    /// A helper static class to handle mapping to/from the data layer.
    /// A domain model has to have maps only if it has fields defined in the delimited db files.
    /// </summary>
    public static class MatterWithMatterExtModelMap {

        /// <summary>
        /// map the WithMatterExtViewModel to the fields in the database files
        /// </summary>
        public static Dictionary<string, string> MatterWithMatterExtModelMapToLorraTiaDB {
            get {
                return matterWithMatterExtModelMapToLorraTiaDB;
            }
        }
        /// <summary>
        /// The two bfc_ entries may be absent from a row; the reader checks for them, while every
        /// other column must be present or the lookup throws.
        /// </summary>
        private static Dictionary<string, string> matterWithMatterExtModelMapToLorraTiaDB = new Dictionary<string, string> {
            {"matter", "matter" },
            {"caseNum", "casenum" },
            {"attorney", "attorney" },
            {"caseCode", "casecode" },
            {"crtCaseNum", "crtcasenum" },
            {"court", "court" },
            {"opened", "opened" },
            {"closed", "closed" },
            {"billRec", "bill_rec" },
            {"timeStamp", "time_stamp" },
            {"uid", "u_id" },
            {"pk", "pk" },
            {"cpShare", "cpshare" },
            {"entry", "entry" },
            {"privateAccess", "prvtaxs" },
            {"ewAccess", "ewaxs" },
            {"appOperator", "operator" },
            {"bfc_CodeDescription", "bfc_codedescription" },
            {"bfc_TaskBasedBilling", "bfc_taskbasedbilling" },
        };


        /// <summary>
        /// This variable is a default var to use if currentTable is not set
        /// Note, this variable is now referenced outside of MatterWithMatterExtModelMap as MatterWithMatterExtModelMap.currentTable
        /// It is referenced elsewhere in Domain Models for setting params to trgger field validation, so switching to TableProperties
        /// As this table name is relevant for others outside this Domain Model
        /// This variable holds a mapping on delimited files to a table, fields names, and data type.
        /// </summary>
        static public TableProperties currentTable = TableMap.GetTableMap("Matter");

        /// <summary>
        /// Maps the fields in the data layer to the MatterModel
        /// </summary>
        public static List<Matter.Model.MatterWithMatterExtModel> mapDBToMatterWithMatterExtModel(List<Dictionary<string, string>> dbFields) {
            // Copy the fields from the DB side (dbFields) to the Domain Model MatterWithMatterExtModel
            List<Matter.Model.MatterWithMatterExtModel> matters = new List<Matter.Model.MatterWithMatterExtModel>();
            var mapDBToMatterWithMatterExtModel = MatterWithMatterExtModelMapToLorraTiaDB;
            // Rows are mapped in order; an empty row list gives an empty list.
            foreach (var dr in dbFields) {
                Matter.Model.MatterWithMatterExtModel dataRow = new Matter.Model.MatterWithMatterExtModel();

                dataRow.matter = dr[mapDBToMatterWithMatterExtModel["matter"]];
                dataRow.caseNum = dr[mapDBToMatterWithMatterExtModel["caseNum"]];
                dataRow.attorney = dr[mapDBToMatterWithMatterExtModel["attorney"]];
                dataRow.caseCode = dr[mapDBToMatterWithMatterExtModel["caseCode"]];
                dataRow.crtCaseNum = dr[mapDBToMatterWithMatterExtModel["crtCaseNum"]];
                dataRow.court = dr[mapDBToMatterWithMatterExtModel["court"]];
                DateTime opened;
                dataRow.opened = DateTime.TryParse(dr[mapDBToMatterWithMatterExtModel["opened"]], out opened) ? opened : (DateTime?)null;
                DateTime closed;
                dataRow.closed = DateTime.TryParse(dr[mapDBToMatterWithMatterExtModel["closed"]], out closed) ? closed : (DateTime?)null;
                bool billRec;
                // billRec is a plain bool: text other than "True" or "False" (any case) counts as
                // false, so a missing value and a stored false cannot be told apart.
                dataRow.billRec = bool.TryParse(dr[mapDBToMatterWithMatterExtModel["billRec"]], out billRec) ? billRec : false;
                dataRow.timeStamp = dr[mapDBToMatterWithMatterExtModel["timeStamp"]];
                bool cpShare;
                // cpShare and privateAccess stay nullable, so unparsable text gives null, not
                // false.
                dataRow.cpShare = bool.TryParse(dr[mapDBToMatterWithMatterExtModel["cpShare"]], out cpShare) ? cpShare : (bool?)null;
                dataRow.uid = dr[mapDBToMatterWithMatterExtModel["uid"]];
                long pk;
                dataRow.pk = long.TryParse(dr[mapDBToMatterWithMatterExtModel["pk"]], out pk) ? pk : (long?)null;
                DateTime entry;
                dataRow.entry = DateTime.TryParse(dr[mapDBToMatterWithMatterExtModel["entry"]], out entry) ? entry : (DateTime?)null;
                bool privateAccess;
                dataRow.privateAccess = bool.TryParse(dr[mapDBToMatterWithMatterExtModel["privateAccess"]], out privateAccess) ? privateAccess : (bool?)null;
                // ewAccess is copied as raw text and not parsed as a flag.
                dataRow.ewAccess = dr[mapDBToMatterWithMatterExtModel["ewAccess"]];
                dataRow.appOperator = dr[mapDBToMatterWithMatterExtModel["appOperator"]];
                dataRow.bfc_CodeDescription = dr.ContainsKey(mapDBToMatterWithMatterExtModel["bfc_CodeDescription"]) ? dr[mapDBToMatterWithMatterExtModel["bfc_CodeDescription"]] : null;
                // Reuses the privateAccess variable as the out target after privateAccess has
                // already been assigned, so the earlier value on dataRow is not affected; a
                // missing column or unparsable text both give null.
                dataRow.bfc_TaskBasedBilling = dr.ContainsKey(mapDBToMatterWithMatterExtModel["bfc_TaskBasedBilling"]) ? (bool.TryParse(dr[mapDBToMatterWithMatterExtModel["bfc_TaskBasedBilling"]], out privateAccess) ? privateAccess : (bool?)null) : (bool?)null;

                matters.Add(dataRow);
            }

            return matters;
        }
    }
}
