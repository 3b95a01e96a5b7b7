using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Contact.Model;
using LorraTia.Domain.Matter.Model;
using LorraTia.Domain.QueryRestriction.Service;
using LorraTia.Domain.User.Model;

namespace LorraTia.Domain.Common
{
    /// <summary>
    /// Shared pieces of the view maps and list queries: view fields made from model properties, and
    /// the user's matter/contact/event query restrictions and ethical wall (uvm.restrictions) added
    /// to a statement's WHERE.
    /// </summary>
    public static class DomainCommon
    {
        /// <summary>
        /// One view field per name: FieldName is the name as given, DBFieldName the column the map
        /// gives for it, FieldType taken from the model property of that name. Names are matched
        /// ignoring case; a name missing from the map throws KeyNotFoundException.
        /// </summary>
        public static List<ViewSql.Table.Field> CreateField(string[] fieldNames, object model, Dictionary<string, string> map)
        {
            var fields = new List<ViewSql.Table.Field>();
            PropertyInfo[] props = model == null ? new PropertyInfo[0] : model.GetType().GetProperties();
            foreach (string name in fieldNames)
            {
                string key = map.ContainsKey(name) ? name
                    : map.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                if (key == null)
                    throw new KeyNotFoundException("The field '" + name + "' is not in the model map.");
                PropertyInfo prop = props.FirstOrDefault(p => p.Name == name)
                    ?? props.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                fields.Add(new ViewSql.Table.Field
                {
                    FieldName = name,
                    DBFieldName = map[key],
                    FieldType = prop == null ? DbType.AnsiString : ToDbType(prop.PropertyType)
                });
            }
            return fields;
        }

        private static DbType ToDbType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(DateTime)) return DbType.DateTime;
            if (t == typeof(bool)) return DbType.Boolean;
            if (t == typeof(short)) return DbType.Int16;
            if (t == typeof(int)) return DbType.Int32;
            if (t == typeof(long)) return DbType.Int64;
            if (t == typeof(decimal)) return DbType.Decimal;
            if (t == typeof(double)) return DbType.Double;
            if (t == typeof(float)) return DbType.Single;
            return DbType.AnsiString;
        }

        /// <summary>
        /// The restriction and the ethical-wall SQL ANDed into one filter; blank parts are left out,
        /// so two blanks give "".
        /// </summary>
        public static string CombineRestrictions(UserViewModel uvm, string restrictionSQL, string ethicalWallSQL)
        {
            return And(restrictionSQL, ethicalWallSQL);
        }

        /// <summary>
        /// Limits a list to the rows of its main table the user may see: the user's query restriction
        /// for that table (matters, contacts, events, matter-contact links) and, where the table
        /// takes it, the ethical wall. The rows are chosen by key (primaryTable, "pk" by default)
        /// through a sub-select, so the joins the restriction needs don't multiply the list.
        /// </summary>
        public static void CreateRestrictions(UserViewModel uvm, ViewSql viewSql, SelectStmt selectStmt, string primaryTable = "pk")
        {
            selectStmt.Where = And(selectStmt.Where, MainTableRestriction(uvm, viewSql, primaryTable, true, true));
        }

        /// <summary>Same as CreateRestrictions.</summary>
        public static void CreateRestrictions2(UserViewModel uvm, ViewSql viewSql, SelectStmt selectStmt, string primaryTable = "pk")
        {
            CreateRestrictions(uvm, viewSql, selectStmt, primaryTable);
        }

        /// <summary>
        /// The V3 form: the query restriction goes into Where_LQ and the ethical wall into Where_EW;
        /// either can be switched off.
        /// </summary>
        public static void CreateRestrictionsAndWhereV3(UserViewModel uvm, ViewSql viewSql, SelectStmtV3 selectStmt, string primaryTable = "pk")
        {
            CreateRestrictionsAndWhereV3(uvm, viewSql, selectStmt, true, true, primaryTable);
        }

        public static void CreateRestrictionsAndWhereV3(UserViewModel uvm, ViewSql viewSql, SelectStmtV3 selectStmt, bool applyLawQuery, bool applyEthicalWall, string primaryTable = "pk")
        {
            selectStmt.Where_LQ = And(selectStmt.Where_LQ, MainTableRestriction(uvm, viewSql, primaryTable, applyLawQuery, false));
            selectStmt.Where_EW = And(selectStmt.Where_EW, MainTableRestriction(uvm, viewSql, primaryTable, false, applyEthicalWall));
        }

        /// <summary>
        /// Limits rows by the contact and matter they point at: contactField must hold a contact of
        /// the user's contact restriction, matterField a matter of the matter restriction and the
        /// ethical wall. isNumericType: the fields hold the records' u_id; otherwise the contact
        /// number and matter number. A blank field name skips its part.
        /// </summary>
        public static void CreateRestrictions_FieldLevel(UserViewModel uvm, ViewSql viewSql, SelectStmt selectStmt, string contactField, string matterField, bool isNumericType = false)
        {
            selectStmt.Where = And(selectStmt.Where, FieldLevelRestriction(uvm, contactField, matterField, isNumericType));
        }

        public static void CreateRestrictions_FieldLevelV3(UserViewModel uvm, string propertyName, SelectStmtV3 selectStmt, string propertyFieldName, string propertyFieldName2, bool isNumericType = false)
        {
            selectStmt.Where_LQ = And(selectStmt.Where_LQ, FieldLevelRestriction(uvm, propertyFieldName, propertyFieldName2, isNumericType));
        }

        private static string FieldLevelRestriction(UserViewModel uvm, string contactField, string matterField, bool isUid)
        {
            Restrictions r = uvm?.restrictions;
            if (r == null) return "";
            string result = "";
            if (!string.IsNullOrWhiteSpace(contactField))
            {
                string column = ContactModelMap.ContactModelMapToLorraTiaDB[isUid ? "uid" : "contactNum"];
                result = And(result, InSubSelect(contactField, TableMap.GetTableMap("Contact"), column, r.contactRestrictionSQL));
            }
            if (!string.IsNullOrWhiteSpace(matterField))
            {
                string column = MatterModelMap.MatterModelMapToLorraTiaDB[isUid ? "uid" : "caseNum"];
                result = And(result, InSubSelect(matterField, TableMap.GetTableMap("Matter"), column,
                    And(r.matterRestrictionSQL, r.ethicalWallMatterRestrictionSQL)));
            }
            return result;
        }

        private static string MainTableRestriction(UserViewModel uvm, ViewSql viewSql, string key, bool lawQuery, bool ethicalWall)
        {
            Restrictions r = uvm?.restrictions;
            ViewSql.Table main = viewSql?.Tables?.FirstOrDefault(t => t.isMainTable);
            if (r == null || main == null || main.CurrentTable == null) return "";
            TableProperties table = main.CurrentTable;

            string where = "";
            if (lawQuery)
            {
                where = string.Equals(table.DBTableAlias, "XREF", StringComparison.OrdinalIgnoreCase)
                    ? r.matterToContactxRefRestrictionSQL
                    : (new ManageQueryRestriction().GetConvertedSQL(uvm, table.DBTableAlias ?? "") ?? "");
            }
            if (ethicalWall && table.applyEthicalWall)
                where = And(where, r.ethicalWallMatterRestrictionSQL);
            if (string.IsNullOrWhiteSpace(key)) key = "pk";
            string keyField = key.Contains(".") ? key : table.DBTableAlias + "." + key;
            return InSubSelect(keyField, table, keyField, where);
        }

        /// <summary>
        /// "field IN (SELECT column FROM table AS alias [joins] WHERE restriction)", with the table's
        /// joins whose alias the restriction names; "" when the restriction is blank.
        /// </summary>
        private static string InSubSelect(string field, TableProperties table, string column, string restriction)
        {
            if (string.IsNullOrWhiteSpace(restriction)) return "";
            if (!column.Contains(".")) column = table.DBTableAlias + "." + column;
            string from = table.DBTableName + " AS " + table.DBTableAlias;
            if (table.joins != null)
                foreach (KeyValuePair<string, string> join in table.joins)
                    if (restriction.IndexOf(join.Key + ".", StringComparison.OrdinalIgnoreCase) >= 0 && !from.Contains(join.Value))
                        from += join.Value;
            return field + " IN (SELECT " + column + " FROM " + from + " WHERE " + restriction.Trim() + ")";
        }

        private static string And(string a, string b)
        {
            bool hasA = !string.IsNullOrWhiteSpace(a), hasB = !string.IsNullOrWhiteSpace(b);
            if (hasA && hasB) return "(" + a.Trim() + ") AND (" + b.Trim() + ")";
            return hasA ? a.Trim() : hasB ? b.Trim() : "";
        }
    }
}
