/*
 * Turns model changes into parameterized UPDATE statements. mapUpdate compares a new model with
 * the stored one by reflection and sets only the mapped properties that changed. mapPatchUpdate
 * sets every non-null mapped key of a key/value patch, and filters by table schema when the table
 * allows companion tables. mapPatchUpdate_SisterTables asks SchemaTools for companion tables,
 * gives each one the patch keys that are its columns plus its foreign key, and runs mapPatchUpdate
 * for each with that key as the match column. All paths use modelMap to turn property names into
 * column names, and GetSQL on the returned UpdateStmt renders the text.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LorraTia.DataAccessLayer.Common
{
    public class UpdateGenerate
    {
        public static UpdateStmt mapUpdate<model>(model vm, model origVm, Dictionary<string, string> modelMap, TableProperties currentTable, object uidValue, string uidFieldName = "uid")
        {


            var updateS = new UpdateStmt();
            var sets = "";
            // modelMap must contain uidFieldName, or the Dictionary indexer throws
            // KeyNotFoundException before any other check runs.
            string uid = modelMap[uidFieldName];

            if (origVm == null)
            {
                throw new ArgumentException("No Record found with the supplied ID.");
            }

            // Unless the model type overrides Equals, this is reference equality, so only the same
            // instance passed twice is caught here.
            if (vm.Equals(origVm) == true)
            {
                throw new ArgumentException("No Changes were found to update.");
            }

            updateS.Update = currentTable.DBTableName;


            foreach (var prop in vm.GetType().GetProperties())
            {
                var otherProp = origVm.GetType().GetProperty(prop.Name);
                // A property is skipped when both values are null, or when the new value is
                // non-null and equal to the original. A new null over an old non-null value still
                // gets written.
                if (prop.GetValue(vm, null) == null && otherProp.GetValue(origVm, null) == null)
                {
                    continue; //Value is same already, skip it.
                }

                if (prop.GetValue(vm, null) != null && prop.GetValue(vm, null).Equals(otherProp.GetValue(origVm, null)))
                {
                    continue; //Value is same already, skip it.
                }


                // A changed "pk" property is never written, even when modelMap contains it.
                if (prop.Name == "pk")
                {
                    continue;
                }

                if (modelMap.ContainsKey(prop.Name))
                {
                    // A string-typed property that became null is sent as an empty string, while
                    // other types stay null. For example, Name going from "a" to null becomes "",
                    // and an int? going from 5 to null becomes null.
                    var fieldValue = (prop.PropertyType.ToString().Contains("String") || prop.GetValue(vm, null) != null) ? prop.GetValue(vm, null) ?? string.Empty : null;
                    updateS.paramList.Add(new SqlParams() { paramName = ":" + prop.Name, paramValue = fieldValue, dbFieldName = modelMap[prop.Name] });
                    sets += $"{modelMap[prop.Name]} = :{prop.Name}, ";
                }
            }

            // Removes the trailing separator: "a = :a, b = :b, " becomes "a = :a, b = :b".
            sets = sets.TrimEnd();
            sets = sets.TrimEnd(',');

            if (String.IsNullOrWhiteSpace(sets))
            {
                throw new ArgumentException("No Changes were found to update.");
            }

            updateS.Set = sets;

            // The parameter name drops spaces from the mapped uid column. A column "client id"
            // gives parameter ":clientid" and Where "[client id] = :clientid ".
            updateS.paramList.Add(new SqlParams() { paramName = ":" + uid.Replace(" ", ""), paramValue = uidValue });
            updateS.Where = $"[{uid}] = :{uid.Replace(" ", "")} ";
            return updateS;
        }

        /// <summary>
        /// Returns an empty list unless canHaveSisterTables is true. vm must enumerate as items
        /// with Key and Value. Each companion statement targets the rows whose foreign key equals
        /// uidValue.
        /// </summary>
        public static List<UpdateStmt_wSisterTables> mapPatchUpdate_SisterTables(dynamic vm, Dictionary<string, string> modelMap, TableProperties currentTable, ConnectionInfo connectionInfo, object uidValue = null, string uidFieldName = "uid")
        {
            var stacked = new List<UpdateStmt_wSisterTables>();

            List<Models.SisterTableSchema> sisterTables = null;
            var sister_tables = new List<(string table_name, string fk_fieldname, string pk_fieldname)>(); 

            if (currentTable.canHaveSisterTables == true)
            {
                var schemaTools = new SchemaTools();
                sisterTables = schemaTools.CheckForSisterTables(connectionInfo, currentTable.DBTableName);
                // Distinct keeps one entry per repeated (table, fk, pk) triple from the schema
                // lookup.
                sister_tables = sisterTables.Select(x => (table_name: x.table_name, fk_fieldname: x.fk_fieldname, pk_fieldname: x.pk_fieldname)).Distinct().ToList();

                foreach (var sister_table in sister_tables)
                {
                    var tableScheme = schemaTools.GetSchema(connectionInfo, sister_table.table_name);

                    var modS_new = new Dictionary<string, object>();

                    foreach (var fld in vm)
                    {
                        // This match is exact and case-sensitive, while the column filter inside
                        // mapPatchUpdate ignores case and surrounding spaces.
                        var matching_fld = tableScheme.Where(z => z.column_name == fld.Key);

                        if (matching_fld != null && matching_fld.Count() > 0)
                        {
                            modS_new.Add(fld.Key, fld.Value);
                        }
                    }
                    // The foreign key is always set to uidValue, replacing any value the patch
                    // supplied for it.
                    if (!modS_new.ContainsKey(sister_table.fk_fieldname))
                        modS_new.Add(sister_table.fk_fieldname, uidValue);
                    else
                        modS_new[sister_table.fk_fieldname] = uidValue;

                    // The fk and pk are added to the caller's modelMap, when missing, only while the
                    // nested call runs and are removed after it, so the map comes back as it was.
                    bool addedFk = !modelMap.ContainsKey(sister_table.fk_fieldname);
                    if (addedFk) modelMap.Add(sister_table.fk_fieldname, sister_table.fk_fieldname);
                    bool addedPk = !modelMap.ContainsKey(sister_table.pk_fieldname);
                    if (addedPk) modelMap.Add(sister_table.pk_fieldname, sister_table.pk_fieldname);

                    var stackedTable = new TableProperties();
                    stackedTable.DBTableAlias = sister_table.table_name;
                    stackedTable.DBTableName = sister_table.table_name;
                    stackedTable.applyEthicalWall = false;
                    // Setting canHaveSisterTables to true makes mapPatchUpdate load this table's
                    // schema and keep only its own columns.
                    stackedTable.canHaveSisterTables = true;

                    // A count of 1 means only the fk, so there is nothing to set. This table's fk
                    // and pk are removed from modelMap and the next companion table is processed.
                    if (modS_new.Count() <= 1)
                    {
                        if (addedFk) modelMap.Remove(sister_table.fk_fieldname);
                        if (addedPk) modelMap.Remove(sister_table.pk_fieldname);
                        continue;
                    }


                    // The nested call needs modelMap[fk], which was added above. It skips the fk
                    // key as a SET field, so fk appears only in the WHERE clause, and it drops
                    // keys that modelMap lacks.
                    UpdateStmt stackedUpdateS = mapPatchUpdate(modS_new, modelMap, stackedTable, connectionInfo, uidValue, sister_table.fk_fieldname);

                    UpdateStmt_wSisterTables NewUpdatestmt_wSisterTables = new UpdateStmt_wSisterTables();
                    NewUpdatestmt_wSisterTables.tableProperties = stackedTable;
                    NewUpdatestmt_wSisterTables.updateStmt = stackedUpdateS;
                    NewUpdatestmt_wSisterTables.FkName = sister_table.fk_fieldname;
                    NewUpdatestmt_wSisterTables.PkName = sister_table.pk_fieldname;
                    NewUpdatestmt_wSisterTables.IsMain = false;

                    stacked.Add(NewUpdatestmt_wSisterTables);

                    if (addedFk) modelMap.Remove(sister_table.fk_fieldname);
                    if (addedPk) modelMap.Remove(sister_table.pk_fieldname);
                }
            }

            return stacked;
        }

        /// <summary>
        /// vm must enumerate as KeyValuePair&lt;string, object&gt;. Null values are skipped, so
        /// this path cannot set a column to null. The key equal to uidFieldName is excluded from
        /// SET and used only for the WHERE clause.
        /// </summary>
        public static UpdateStmt mapPatchUpdate(dynamic vm, Dictionary<string, string> modelMap, TableProperties currentTable, ConnectionInfo connectionInfo, object uidValue, string uidFieldName = "uid")
        {
            var updateS = new UpdateStmt();
            var sets = "";
            string uid = modelMap[uidFieldName];

            var schemaTools = new SchemaTools();
            var tableScheme = new List<TableSchema>();
            if (currentTable.canHaveSisterTables == true)
            {
                tableScheme = schemaTools.GetSchema(connectionInfo, currentTable.DBTableName);
            }

            updateS.Update = currentTable.DBTableName;

            foreach (KeyValuePair<string, object> field in vm)
            {
                string fldName = field.Key;
                object fldVal = field.Value;

                if (fldVal == null)
                {
                    continue;
                }

                if (fldName == uidFieldName)
                {
                    continue;
                }

                if (modelMap.ContainsKey(fldName))
                {
                    if (currentTable.canHaveSisterTables == true)
                    {
                        // Column and table names are compared lowercased and trimmed. Keys whose
                        // mapped column is not in this table are skipped, which lets one patch be
                        // split across tables.
                        var matching_fld = tableScheme.Where(y => (y.column_name.ToLower().Trim() == modelMap[fldName].ToLower().Trim()) && (currentTable.DBTableName.ToLower().Trim() == y.table_name.ToLower().Trim()));
                        if (matching_fld.Count() == 0)
                        {
                            continue;
                        }
                    }

                    var fieldValue = fldVal;
                    // The parameter is named after the patch key, not the column.
                    updateS.paramList.Add(new SqlParams() { paramName = ":" + fldName, paramValue = fieldValue, dbFieldName = modelMap[fldName] });
                    sets += $"{modelMap[fldName]} = :{fldName}, ";
                }
            }

            sets = sets.TrimEnd();
            sets = sets.TrimEnd(',');

            // Thrown when every key was null, the uid, unmapped or filtered out.
            if (String.IsNullOrWhiteSpace(sets))
            {
                throw new ArgumentException("No Changes were found to update.");
            }

            updateS.Set = sets;

            updateS.paramList.Add(new SqlParams() { paramName = ":" + uid.Replace(" ", ""), paramValue = uidValue });
            updateS.Where = $"[{uid}] = :{uid.Replace(" ", "")} ";

            return updateS;
        }
    }

    /// <summary>
    /// Holds the target table, SET list and WHERE clause of one UPDATE, plus its parameters. With
    /// Update "t", Set "a = :a" and Where "[uid] = :uid ", GetSQL gives "Update t Set a = :a WHERE
    /// uid = :uid ".
    /// </summary>
    public class UpdateStmt
    {
        public string Update { get; set; } = "";
        public string Set { get; set; } = "";
        public string Where { get; set; } = "";
        public List<SqlParams> paramList = new List<SqlParams>();

        public UpdateStmt()
        {
        }

        public string GetSQL()
        {
            var statement = "Update " + Update;


            if (!String.IsNullOrWhiteSpace(Set))
            {
                statement += " Set " + Set;
            }

            if (!String.IsNullOrWhiteSpace(Where))
            {
                // Where is rewritten in place without semicolons, and brackets are then removed
                // from the whole statement.
                Where = Where.Replace(";","");
                statement += " WHERE " + Where;
            }

            statement = statement.Replace("[", "").Replace("]", "");

            return statement;
        }
    }

    /// <summary>
    /// Pairs an UpdateStmt with the table it targets and that table's fk and pk names. IsMain false
    /// marks a companion-table statement. The constructor creates empty table and statement
    /// objects, so neither property starts null.
    /// </summary>
    public class UpdateStmt_wSisterTables
    {
        public string PkName { get; set; } = "";
        public string FkName { get; set; } = "";
        public TableProperties tableProperties { get; set; }
        public UpdateStmt updateStmt { get; set; }
        public bool IsMain { get; set; } = false;
        

        public UpdateStmt_wSisterTables()
        {
            this.tableProperties = new TableProperties();
            this.updateStmt = new UpdateStmt();
        }
    }
}
