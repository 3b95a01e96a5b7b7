using LorraTia.Common;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.MatterToContactxRef.Model;
using LorraTia.Domain.User.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LorraTia.Domain.Matter.Model
{

    public static class MatterModelMapV3
    {
        /// <summary>
        /// Keys are MatterModel property names and values are database column names. Every key must
        /// exist in each row passed to mapDBToMatterModel and must be unique.
        /// </summary>
        private static Dictionary<string, string> matterModelMapToLorraTiaDB = new Dictionary<string, string>()
        {
            {"matter", "matter"},
            {"caseNum", "casenum"},
            {"attorney", "attorney"},
            {"caseCode", "casecode"},
            {"crtCaseNum", "crtcasenum"},
            {"court", "court"},
            {"opened", "opened"},
            {"closed", "closed"},
            {"billRec", "bill_rec"},
            {"timeStamp", "time_stamp"},
            {"uid", "u_id"},
            {"pk", "pk"},
            {"cpShare", "cpshare"},
            {"entry", "entry"},
            {"privateAccess", "prvtaxs"},
            {"access", "axs"},
            {"ewAccess", "ewaxs"},
            {"appOperator", "operator"},
            {"userCharacter1", "uc1"},
            {"userCharacter2", "uc2"},
            {"userCharacter3", "uc3"},
            {"userDate1", "ud1"}
        };


        public static Dictionary<string, string> MatterModelMapToLorraTiaDB
        {
            get { return matterModelMapToLorraTiaDB; }
        }


        public static TableProperties currentTable = TableMap.GetTableMap("Matter");

        /// <summary>
        /// Static field initializers run in textual order, so this must stay below
        /// matterModelMapToLorraTiaDB. Otherwise the dictionary is still null and type
        /// initialization throws.
        /// </summary>
        private static string defaultSortField = matterModelMapToLorraTiaDB["matter"];


        public static List<MatterModel> mapDBToMatterModel(List<Dictionary<string, string>> dbFields)
        {
            List<MatterModel> modelList = new List<MatterModel>();
            Dictionary<string, string> lclMatterModelMapToLorraTiaDB = MatterModelMapToLorraTiaDB;


            foreach (Dictionary<string, string> item in dbFields)
            {
                MatterModel matterModel = new MatterModel();

                // The indexer throws KeyNotFoundException if a row lacks any mapped column, so
                // every row must carry all of them.
                matterModel.matter = item[lclMatterModelMapToLorraTiaDB["matter"]];
                matterModel.caseNum = item[lclMatterModelMapToLorraTiaDB["caseNum"]];
                matterModel.attorney = item[lclMatterModelMapToLorraTiaDB["attorney"]];
                matterModel.caseCode = item[lclMatterModelMapToLorraTiaDB["caseCode"]];
                matterModel.crtCaseNum = item[lclMatterModelMapToLorraTiaDB["crtCaseNum"]];
                matterModel.court = item[lclMatterModelMapToLorraTiaDB["court"]];
                // Empty or unparseable dates become null rather than failing the whole row. The
                // same holds for cpShare, privateAccess, pk and userDate1.
                matterModel.opened = (DateTime.TryParse(item[lclMatterModelMapToLorraTiaDB["opened"]], out DateTime outDateVar) ? (DateTime?)outDateVar : null);
                matterModel.closed = (DateTime.TryParse(item[lclMatterModelMapToLorraTiaDB["closed"]], out outDateVar) ? (DateTime?)outDateVar : null);
                // billRec never ends up null: unparseable text maps to false.
                matterModel.billRec = Convert.ToBoolean(bool.TryParse(item[lclMatterModelMapToLorraTiaDB["billRec"]], out bool outBoolVar) ? outBoolVar : false);
                matterModel.timeStamp = item[lclMatterModelMapToLorraTiaDB["timeStamp"]];
                matterModel.cpShare = (bool.TryParse(item[lclMatterModelMapToLorraTiaDB["cpShare"]], out outBoolVar) ? (bool?)outBoolVar : null);
                matterModel.uid = item[lclMatterModelMapToLorraTiaDB["uid"]];
                matterModel.pk = (long.TryParse(item[lclMatterModelMapToLorraTiaDB["pk"]], out long outLongVar) ? (long?)outLongVar : null);
                matterModel.entry = (DateTime.TryParse(item[lclMatterModelMapToLorraTiaDB["entry"]], out outDateVar) ? (DateTime?)outDateVar : null);
                matterModel.privateAccess = (bool.TryParse(item[lclMatterModelMapToLorraTiaDB["privateAccess"]], out outBoolVar) ? (bool?)outBoolVar : null);
                matterModel.access = item[lclMatterModelMapToLorraTiaDB["access"]];
                matterModel.ewAccess = item[lclMatterModelMapToLorraTiaDB["ewAccess"]];
                matterModel.appOperator = item[lclMatterModelMapToLorraTiaDB["appOperator"]];
                matterModel.userCharacter1 = item[lclMatterModelMapToLorraTiaDB["userCharacter1"]];
                matterModel.userCharacter2 = item[lclMatterModelMapToLorraTiaDB["userCharacter2"]];
                matterModel.userCharacter3 = item[lclMatterModelMapToLorraTiaDB["userCharacter3"]];
                matterModel.userDate1 = (DateTime.TryParse(item[lclMatterModelMapToLorraTiaDB["userDate1"]], out outDateVar) ? (DateTime?)outDateVar : null);

                modelList.Add(matterModel);
            }

            return modelList;
        }


        /*******************************************************************************/
        /*                  BEGIN BEST PRACTICES SECTION                               */
        /*******************************************************************************/

        //map the Model to DB fields
        public static SelectStmt mapMatterModelToDB(List<SqlParams> sqlParams = null, string where = "")
        {
            // The caller's condition is parenthesized so any OR inside it cannot escape the AND
            // with the generated filter.
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " (" + where + ") ";
            }

            if (sqlParams != null)
            {
                string whereFilter = WhereGenerate.mapGenerateWhereClause(sqlParams, currentTable);

                // AND is added only when both parts are non-blank, so either one alone is used
                // as-is and both blank leaves where empty.
                if (!string.IsNullOrWhiteSpace(whereFilter) && !string.IsNullOrWhiteSpace(where))
                    where += " AND ";

                if (!string.IsNullOrWhiteSpace(whereFilter))
                    where += " (" + whereFilter + ") ";
            }

            return SelectGenerate.mapSelect(MatterModelMapToLorraTiaDB, currentTable, where, sqlParams);
        }


        /// <summary>
        /// Only these five text fields are offered for simple filtering, all typed as AnsiString.
        /// </summary>
        public static SimpleFilter GetSimpleFilterFieldList()
        {
            SimpleFilter SQLParamList = new SimpleFilter();

            SQLParamList.fieldNameList = new List<SimpleFilter.FilterFields>();
            SQLParamList.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "matter", FieldType = DbType.AnsiString });
            SQLParamList.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "caseNum", FieldType = DbType.AnsiString });
            SQLParamList.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "attorney", FieldType = DbType.AnsiString });
            SQLParamList.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "caseCode", FieldType = DbType.AnsiString });
            SQLParamList.fieldNameList.Add(new SimpleFilter.FilterFields() { FieldName = "crtCaseNum", FieldType = DbType.AnsiString });

            return SQLParamList;
        }

        /// <summary>
        /// Since we're inserting a new record, prepopulate the model with values (like time stamp, creator, etc...)
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="vm"></param>
        public static void MapMatterDefaults(UserViewModel uvm, MatterModel vm)
        {
            //Set Attribute Defaults
            vm.uid = String.IsNullOrWhiteSpace(vm.uid) ? "" : vm.uid;
            // The time stamp is refreshed on every insert and acts as the record's version, taken
            // in database time via the company offset.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);
            // Defaults use the server's local date with no time part.
            vm.opened = vm.opened == null ? DateTime.Now.Date : vm.opened;
            vm.entry = vm.entry == null ? DateTime.Now.Date : vm.entry;
            // cpShare is always recalculated from the user type and ignores any value sent in the
            // model.
            vm.cpShare = (uvm.user.calcUserType == "UserClient"); // if they're a client, the client portal will show up to this client
            vm.privateAccess = vm.privateAccess == null ? false : vm.privateAccess;
            vm.billRec = vm.billRec == null ? false : vm.billRec;
            // "<>" is the fallback access value when none is given.
            vm.ewAccess = vm.ewAccess == null ? "<>" : vm.ewAccess;
            vm.appOperator = uvm.user.appOperator;
        }

        /// <summary>
        /// Set default for certain properties during Matter PUT or Patch
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="vm"></param>
        /// <param name="old"></param>
        public static void MapMatterDefaults(UserViewModel uvm, MatterModel vm, MatterModel old, bool isPatch)
        {
            // The time stamp is refreshed for both PUT and PATCH. For PATCH nothing else is
            // defaulted, so unsent fields stay null.
            vm.timeStamp = DateUtils.GetCurrentTimestamp_DBTime(uvm.userCompany.TimeZoneOffset_DbToUTC, 3);

            // if its a put , set the values to existing ones if the request did not have them
            if (!isPatch)
            {
                // On PUT, values missing from the request fall back to the stored record.
                // privateAccess and billRec fall back further to false, and ewAccess to "<>".
                vm.privateAccess = vm.privateAccess == null ? old.privateAccess ?? false : vm.privateAccess;
                // As on insert, cpShare is recomputed from the user type rather than carried over.
                vm.cpShare = (uvm.user.calcUserType == "UserClient"); // if they're a client, the client portal will show up to this client
                vm.entry = vm.entry == null ? old.entry : vm.entry;
                vm.ewAccess = vm.ewAccess == null ? old.ewAccess == null ? "<>" : old.ewAccess : vm.ewAccess;
                vm.opened = vm.opened == null ? old.opened : vm.opened;
                vm.billRec = vm.billRec == null ? old.billRec ?? false : vm.billRec;
                vm.appOperator = uvm.user.appOperator;
            }
        }


        public static UpdateStmt mapUpdate(MatterModel vm, MatterModel origVm)
        {
            // uid identifies the row to update. Its property name is passed so the generator can
            // locate the key in the map.
            return UpdateGenerate.mapUpdate(vm, origVm, MatterModelMapToLorraTiaDB, currentTable, vm.uid, nameof(vm.uid));
        }



        public static InsertStmt mapInsert(MatterModel vm)
        {
            return InsertGenerate.mapInsert(vm, MatterModelMapToLorraTiaDB, currentTable, vm.uid, nameof(vm.uid));
        }


        public static DeleteStmt mapDelete(string uid)
        {
            // "uid" is the map key whose column is used to pick the row to delete.
            return DeleteGenerate.mapDelete(MatterModelMapToLorraTiaDB, currentTable, uid, "uid");
        }

        /*******************************************************************************/
        /*                  END BEST PRACTICES SECTION                                 */
        /*******************************************************************************/


        /*******************************************************************************/
        /*                  BEGIN CONTROLLER TO DATA CONTROLLER SECTION                */
        /*******************************************************************************/


        public static UpdateStmt mapUpdate(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, dynamic> customFields = null)
        {
            // A deep copy is used so adding custom fields never changes the shared static map used
            // by other calls.
            Dictionary<string, string> ColumnList = ObjectUtils.DeepCopy(MatterModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, dynamic> item in customFields)
                {
                    // A custom field uses its own name as both property and column. Dictionary.Add
                    // throws ArgumentException if the name already exists in the map.
                    ColumnList.Add(item.Key, item.Key);
                }
            }

            // vm is dynamic, so vm.uid is resolved at run time and throws if the object has no uid
            // member.
            return UpdateGenerate.mapPatchUpdate(vm, ColumnList, currentTable, connectionInfo, vm.uid, "uid");
        }


        public static InsertStmt mapInsert(dynamic vm, ConnectionInfo connectionInfo, Dictionary<string, dynamic> customFields = null)
        {
            Dictionary<string, string> ColumnList = ObjectUtils.DeepCopy(MatterModelMapToLorraTiaDB);

            if (customFields != null && customFields.Count() > 0)
            {
                foreach (KeyValuePair<string, dynamic> item in customFields)
                {
                    ColumnList.Add(item.Key, item.Key);
                }
            }

            return InsertGenerate.mapPatchInsert(vm, ColumnList, currentTable, connectionInfo, vm.uid, "uid");
        }


        /// <summary>
        /// Formats any paging filters that are calculated fields
        /// </summary>
        /// <param name="uvm"></param>
        /// <param name="paging"></param>
        /// <param name="SQL"></param>
        public static void processFiltersOnCalcFields(UserViewModel uvm, Paging paging, SelectStmtV3 SQL)
        {
            // With no paging or no complex filters this returns without touching SQL.Where_CFF.
            if (paging == null || paging.complexFilters == null)
                return;

            string calcFilter = "";
            string alias = currentTable.DBTableAlias;

            List<complexFilter> filterPurge = new List<complexFilter>();

            foreach (complexFilter cf in paging.complexFilters)
            {
                // Only filters on calcTimeStampUTC are handled here, matched without regard to
                // case. Every other complex filter is left in paging.complexFilters for the normal
                // filter path.
                if (cf.fieldName.ToUpper() == nameof(MatterModel.calcTimeStampUTC).ToUpper())
                {
                    if (pagingHelperUtils.ValidComplexFilterOperations(cf.operation))
                    {
                        int UTC = uvm.userCompany.TimeZoneOffset_DbToUTC;
                        if (!MatterModelMapToLorraTiaDB.ContainsKey(nameof(MatterModel.timeStamp)))
                        {
                            throw new ArgumentException("Time Stamp not found in Entity. ");
                        }

                        string timestampDB = MatterModelMapToLorraTiaDB[nameof(MatterModel.timeStamp)];
                        // Parameter names come from the filter's field name and position, e.g.
                        // ":filter_calcTimeStampUTC_0" and ":filter_calcTimeStampUTC_0_2" for the upper
                        // bound of BETWEEN.
                        string paramName = ":filter_" + cf.fieldName + "_" + filterPurge.Count;
                        string paramName2 = paramName + "_2";
                        object fieldValue = cf.filterValue, fieldValue2 = cf.filterValue2;
                        DateTime dt1, dt2;

                        bool isDateVar = DateTime.TryParse(fieldValue.ToString(), out dt1);
                        if (!isDateVar)
                        {
                            // When the text is not a date, a comparison of two different string
                            // literals is ANDed onto the condition, carrying the message in the
                            // query text. dt1 is then left at DateTime.MinValue.
                            calcFilter += " 'Error' = 'First Filter field could not be converted to a valid date' AND ";
                        }

                        // The filter value arrives in UTC and is shifted back by the company's
                        // DB-to-UTC offset in minutes to get database time. With an offset of 300,
                        // 15:00 UTC becomes 10:00, and that value is then turned into the
                        // seconds-based time stamp format stored in the column.
                        if (isDateVar)
                            dt1 = dt1.AddMinutes(0 - UTC);
                        cf.filterValue = DateUtils.GetTimestampSec(dt1);

                        switch (cf.operation.ToUpper())
                        {
                            case "BETWEEN":
                                bool isDateVar2 = DateTime.TryParse(fieldValue2.ToString(), out dt2);
                                if (!isDateVar2)
                                {
                                    calcFilter += " 'Error' = 'Second Filter field could not be converted to a valid date' AND ";
                                }

                                if (isDateVar2)
                                    dt2 = dt2.AddMinutes(0 - UTC);
                                cf.filterValue2 = DateUtils.GetTimestampSec(dt2);

                                // Only the alias and the mapped column name go into the text. Both
                                // bounds are bound as parameters and compared inclusively.
                                calcFilter += $"{alias}.[{timestampDB}] >= {paramName} AND {alias}.[{timestampDB}] <= {paramName2}";
                                SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = cf.filterValue });
                                SQL.paramList.Add(new SqlParams { paramName = paramName2, paramValue = cf.filterValue2 });
                                filterPurge.Add(cf);
                                break;

                            case "LIKE":
                                // LIKE matches the converted time stamp anywhere in the column, so
                                // it is wrapped in % on both sides and uppercased to match the
                                // UPPER() on the column.
                                fieldValue = "%" + cf.filterValue.ToString().ToUpper() + "%";

                                calcFilter += $"UPPER({alias}.[{timestampDB}]) {cf.operation} {paramName}";
                                SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = fieldValue });
                                filterPurge.Add(cf);
                                break;

                            default:
                                // The compared value is cf.filterValue, which already holds the
                                // converted time stamp rather than the caller's original text.
                                fieldValue = cf.filterValue.ToString().ToUpper();
                                calcFilter += $"UPPER({alias}.[{timestampDB}]) {cf.operation} {paramName}";
                                SQL.paramList.Add(new SqlParams { paramName = paramName, paramValue = fieldValue });
                                filterPurge.Add(cf);
                                break;
                        }

                        string connector = cf.connector == null ? "" : cf.connector.Trim();
                        // The connector is pasted into the SQL text rather than passed as a
                        // parameter, so only empty, AND or OR (any case) are accepted.
                        if (connector.Length > 0
                            && !connector.Equals("AND", StringComparison.OrdinalIgnoreCase)
                            && !connector.Equals("OR", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ArgumentException("Invalid filter connector. ");
                        }

                        // Each handled filter's connector is appended after its condition, so the
                        // text joins to whatever condition follows.
                        if (!string.IsNullOrWhiteSpace(calcFilter) && calcFilter != "  AND ")
                            calcFilter += " " + connector + " ";
                    }
                }
            }

            // Handled filters are removed after the loop, not inside it, because removing from a
            // List during its own foreach throws InvalidOperationException. Removing them keeps
            // the generic path from trying to map calcTimeStampUTC, which has no column.
            foreach (complexFilter item in filterPurge)
            {
                paging.complexFilters.Remove(item);
            }

            string trimmedFilter = calcFilter.TrimEnd();
            if (trimmedFilter.EndsWith(" AND", StringComparison.OrdinalIgnoreCase))
                calcFilter = trimmedFilter.Substring(0, trimmedFilter.Length - 4);
            else if (trimmedFilter.EndsWith(" OR", StringComparison.OrdinalIgnoreCase))
                calcFilter = trimmedFilter.Substring(0, trimmedFilter.Length - 3);

            // The combined text is wrapped in parentheses so its ANDs and ORs stay grouped when
            // SQL joins it with the rest of the WHERE.
            if (!string.IsNullOrEmpty(calcFilter))
                calcFilter = $" ({calcFilter}) ";

            SQL.Where_CFF = calcFilter;

        }




    }


    /// <summary>
    /// The constructor creates empty members so callers can fill them without null checks.
    /// </summary>
    public class MatterWithMatterExtViewModel
    {
        public MatterWithMatterExtModel matter;
        public List<MatterContact> matterContacts;

        public MatterWithMatterExtViewModel()
        {
            matter = new MatterWithMatterExtModel();
            matterContacts = new List<MatterContact>();
        }
    }



    public class MatterWithMatterExtModel
    {
        //The matter table part
        public bool? privateAccess { get; set; }
        public string ewAccess { get; set; }

        //The matter table part
        public string matter { get; set; }                          //! The file/folder name                          PK
        public string caseNum { get; set; }                         //! Case number of the litigation
        public string attorney { get; set; }                        //! Name of attorney 
        public string caseCode { get; set; }                        //! Code for case
        public string crtCaseNum { get; set; }                      //! Case number is the court
        public string court { get; set; }                           //! Court in which the case is filed
        public DateTime? opened { get; set; }                       //! Date that the matter was opened           
        public DateTime? closed { get; set; }			            //! Date that the matter was closed
        public bool? billRec { get; set; }			                //! A boolean flag.  

        public string timeStamp { get; set; }			            //! Version control of the record		
        public bool? cpShare { get; set; }			                //! Client Portal Sharing            		
        public string uid { get; set; }                             //! Unique ID - primary key
        public long? pk { get; set; }			                    //! Another Type of Unique ID			
        public DateTime? entry { get; set; }			            //! Date Matter Created			
        public string appOperator { get; set; }			            //! Operator used to create matter
        public DateTime? calcTimeStampLocal { get; set; }
        public DateTime? calcTimeStampUTC { get; set; }



        // Calculated fields:
        //  A Property with and Calc Prop prefix - is not mapped to the DB Table - it's only used to map potentially
        //  Fields that bind / pull from the view
        //  The View SQL must have any/all calc loaded to be pulled into the model
        //  If The View (VM) doesn't have it then the MODEL wont have it

        public string bfc_CodeDescription { get; set; }                             //! PostIT Code Description
        public bool? bfc_TaskBasedBilling { get; set; }                             //! Allow Task Based Billing


    }



    /// <summary>
    /// matter and matterContacts start non-null, and an empty contact list means the matter has no
    /// linked contacts.
    /// </summary>
    public class MatterViewModel
    {
        public MatterModel matter;
        public List<MatterContact> matterContacts;

        public MatterViewModel()
        {
            matter = new MatterModel();
            matterContacts = new List<MatterContact>();
        }
    }


    /// <summary>
    /// Both parts start as empty objects so a contact and its link record can be set field by
    /// field.
    /// </summary>
    public class MatterContact
    {
        /// <summary>
        /// The Contact information, but ideally would be limited to information that is
        /// used for association.  I.e. the view version of the contact table that doesn't
        /// include span extras
        /// </summary>
        public ContactModel contact { get; set; }
        /// <summary>
        /// The "join", but ideally would have the foreign keys (contact uid, matter uid), and optionally
        /// any meta that comes with the join from matter to user.
        /// </summary>
        public MatterToContactxRefModel xref { get; set; }

        public MatterContact()
        {
            contact = new ContactModel();
            xref = new MatterToContactxRefModel();
        }
    }


}
