/*
 * Builds ViewSql descriptions of the tables and fields used for a contact list and a contact
 * detail view. Each builder starts an empty table list and adds the Contact table as the main
 * table. Its fields come from DomainCommon.CreateField, given a name list, an empty ContactModel
 * and the contact field mapping. The detail builder then adds two LawCode tables, one for the
 * class code and one for the attorney code. Both builders end by passing the finished object to
 * GetFilterMap, which only sees tables already added, so it must stay the last step.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.User.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static LorraTia.DataAccessLayer.Models.ViewSql;

namespace LorraTia.Domain.Contact.Model
{
    public static class ContactClientPortalViewModelMapV3
    {
        /// <summary>
        /// Produces a map with only the Contact table and 21 fields. vendorRec, dear and referredBy
        /// are left to the detail map.
        /// </summary>
        public static ViewSql GetModelMap_ForListV3(UserViewModel uvm)
        {
            // Create the root ViewSql object
            var viewSql = new ViewSql();
            viewSql.Tables = new List<Table>();

            // Main Table
            var contactModel = new ContactModel();
            var fieldMapping = ContactModelMap.ContactModelMapToLorraTiaDB;
            var tableName = "Contact";
            var currentTable = TableMap.GetTableMap(tableName);
            var mainTable = new ViewSql.Table
            {
                TableRefName = tableName,
                CurrentTable = currentTable,
                isMainTable = true,
                Fields = new List<Table.Field>()
            };
            mainTable.Fields.AddRange(DomainCommon.CreateField(new string[] 
            { 
                "uid",
                "contactNum",
                "lastname",
                "firstname",
                "contactClass",
                "dayphone",
                "evephone",
                "faxphone",
                "cellphone",
                "attorney",
                "email",
                "active",
                "timeStamp",
                "addrLabel1",
                "addrLabel2",
                "addrLabel3",
                "addrLabel4",
                "city",
                "state",
                "zip",
                "open",
            }, contactModel, fieldMapping));
            // As the only table, this is the sole source of fields that GetFilterMap can flag in
            // the list map.
            viewSql.Tables.Add(mainTable);

            // Call GetFilterMap
            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Follows the same main-table pattern as the list map with a longer field list that
        /// includes vendorRec, dear and referredBy. It then appends one LawCode table per coded
        /// Contact column.
        /// </summary>
        public static ViewSql GetModelMap_ForDetailV3()
        {
            // Create the root ViewSql object
            var viewSql = new ViewSql();
            viewSql.Tables = new List<Table>();

            // Main Table 
            var contactModel = new ContactModel();
            var fieldMapping = ContactModelMap.ContactModelMapToLorraTiaDB;
            var mTableName = "Contact";
            var currentMTable = TableMap.GetTableMap(mTableName);
            var mainTable = new ViewSql.Table
            {
                TableRefName = mTableName,
                CurrentTable = currentMTable,
                isMainTable = true,
                Fields = new List<Table.Field>()
            };
            mainTable.Fields.AddRange(DomainCommon.CreateField(new string[]
            {
                "uid",
                "contactNum",
                "lastname",
                "firstname",
                "contactClass",
                "dayphone",
                "evephone",
                "faxphone",
                "cellphone",
                "attorney",
                "email",
                "vendorRec",
                "timeStamp",
                "active",
                "open",
                "dear",
                "referredBy",
                "addrLabel1",
                "addrLabel2",
                "addrLabel3",
                "addrLabel4",
                "city",
                "state",
                "zip",
                "open",
            }, contactModel, fieldMapping));
            viewSql.Tables.Add(mainTable);

            // Contact Class => Law code
            var lawCodeModel = new LawCodeModel();
            var fieldMapping_C = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            // Each LawCode table gets its own copy from CopyTableMap under a distinct second name,
            // so the class and attorney tables stay separate although both read LawCode. The third
            // argument is the Contact field each copy is paired with.
            var currentTable_C = TableMap.CopyTableMap("LawCode", "LAWCODE_CLASS", "contactClass");
            // Unlike the main table, no TableRefName is set on either LawCode table.
            var classTable = new ViewSql.Table
            {
                CurrentTable = currentTable_C,
                isMainTable = false,
                Fields = new List<Table.Field>()
            };
            // Requests the same three LawCode fields as the attorney table, sharing the single
            // lawCodeModel and fieldMapping_C instances with it.
            classTable.Fields.AddRange(DomainCommon.CreateField(new string[]
            {
                "description",
                "codeType",
                "color",
            }, lawCodeModel, fieldMapping_C));
            viewSql.Tables.Add(classTable);

            // Attorney => Law code
            var currentTable_A = TableMap.CopyTableMap("LawCode", "LAWCODE_WHO", "attorney");
            var attorneyTable = new ViewSql.Table
            {
                CurrentTable = currentTable_A,
                isMainTable = false,
                Fields = new List<Table.Field>()
            };
            attorneyTable.Fields.AddRange(DomainCommon.CreateField(new string[]
            {
                "description",
                "codeType",
                "color",
            }, lawCodeModel, fieldMapping_C));
            viewSql.Tables.Add(attorneyTable);

            // Call GetFilterMap
            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// Walks every field of every table and sets isSimpleFilterable when FieldName equals one
        /// of the six names. Enumerable.Contains on a string array compares ordinally, so letter
        /// case must match. The flag is only ever set, never cleared. In the detail map, if
        /// FieldName carries the names given to CreateField, then description, codeType and color
        /// match nothing and only Contact fields are flagged.
        /// </summary>
        static void GetFilterMap(ViewSql viewSql)
        {
            var filterColumns = new string[]
            {
                "lastname",
                "firstname",
                "contactNum",
                "contactClass",
                "attorney",
                "email",
            };
            foreach (var t in viewSql.Tables)
            {
                foreach (var f in t.Fields)
                {
                    if (filterColumns.Contains(f.FieldName))
                        f.isSimpleFilterable = true;
                }
            }
        }
    }
    /*
     * This view model helps to display a basic list
     */
    public class ContactDisplayViewModel
    {
        public string contactNum { get; set; }
        public string lastname { get; set; }
        public string firstname { get; set; }
        public string contactClass { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string email { get; set; }
        public string dayphone { get; set; }
        public string evephone { get; set; }
        public string faxphone { get; set; }
        public string cellphone { get; set; }
        public string attorney { get; set; }
        public string dear { get; set; }
        public string referredBy { get; set; }
        public string addrLabel1 { get; set; }
        public string addrLabel2 { get; set; }
        public string addrLabel3 { get; set; }
        public string addrLabel4 { get; set; }
        public string access { get; set; }
        public bool? privateAccess { get; set; }
        public bool? active { get; set; }

        public ContactDisplayViewModel()
        {

        }
        /// <summary>
        /// Copies 22 editable fields from the model. open, and every field declared only on
        /// ContactModel such as uid and timeStamp, are not carried over. A null argument throws
        /// NullReferenceException at the first read.
        /// </summary>
        public ContactDisplayViewModel(ContactModel contactModel)
        {
            contactNum = contactModel.contactNum;
            lastname = contactModel.lastname;
            firstname = contactModel.firstname;
            contactClass = contactModel.contactClass;
            city = contactModel.city;
            state = contactModel.state;
            zip = contactModel.zip;
            email = contactModel.email;
            dayphone = contactModel.dayphone;
            evephone = contactModel.evephone;
            faxphone = contactModel.faxphone;
            cellphone = contactModel.cellphone;
            attorney = contactModel.attorney;
            dear = contactModel.dear;
            referredBy = contactModel.referredBy;
            addrLabel1 = contactModel.addrLabel1;
            addrLabel2 = contactModel.addrLabel2;
            addrLabel3 = contactModel.addrLabel3;
            addrLabel4 = contactModel.addrLabel4;
            access = contactModel.access;
            privateAccess = contactModel.privateAccess;
            active = contactModel.active;
        }
    }
    /*
     * Use this Model to pass to front end edit form
     */
    public class ContactViewModel
    {
        /// <summary>
        /// A default-built instance starts with an empty ContactModel here rather than null, so
        /// form code can set its fields directly. As a public field, callers can still replace it
        /// or set it to null.
        /// </summary>
        public ContactModel contact;

        public ContactViewModel()
        {
            contact = new ContactModel();
        }
    }
}
