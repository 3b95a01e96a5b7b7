using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using Newtonsoft.Json.Linq;
using Npgsql;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LorraTia.DataAccessLayer.Common
{
  /// <summary>
  /// Builds insert statements from a view model or a field dictionary; every value travels as a
  /// named parameter, so only column names and placeholders go into the SQL text.
  /// </summary>
  public class InsertGenerate
  {
    /// <summary>
    /// Map Insert uses the following p[arameters] to create a Insert SQL Statement that is compliant with the CRUD stored procedures
    /// </summary>
    /// <typeparam name="model">model the suggested and known ViewModel class for the table that is used to map the db column with a User friendly name</typeparam>
    /// <param name="uidValue">uidValue identity value assigned to this UID </param>
    /// <param name="uidFieldName">uidFieldName is the name of the Unique Key Identity field in the database</param>
    /// <returns>the SQL stament</returns>
    public static InsertStmt mapInsert<model>(model vm, Dictionary<string, string> modelMap, TableProperties currentTable, object uidValue = null, string uidFieldName = "uid")
    {
      var Fields = "";           //the fields in the insert db stored procedure
      var Values = "";    //the values in the insert db stored procedure

      InsertStmt tmp = new InsertStmt();
      foreach (PropertyInfo prop in vm.GetType().GetProperties())
      {
        if (modelMap.ContainsKey(prop.Name))  //make sure the field is in the db table model field list
        {
          // Both branches yield the same value, so val is just the property value and may be null.
          var val = prop.GetValue(vm, null) == null ? null : prop.GetValue(vm, null);
          // The uid field is kept only when an explicit uidValue is passed; otherwise the database
          // is left to assign it.
          if (prop.Name != uidFieldName || uidValue != null)  //exclude the uid as we do not want to update that
          {

            // Null properties are skipped, so a model with every mapped property null gives empty
            // Fields and Values, and GetSQL then emits just "INSERT INTO table".
            if (val?.ToString() != null)
            {
              //the value does exist in the viewModel do try to write it to the SQL update
              Fields += modelMap[prop.Name] + ", ";
              // The placeholder uses the view-model property name while the column uses the mapped
              // db name; paramName must match this placeholder exactly.
              Values += ":" + prop.Name + ", ";
              tmp.paramList.Add(new SqlParams { paramName = ":" + prop.Name, paramValue = val, dbFieldName = modelMap[prop.Name] });

            }
          }
        }
      }
      //now write the insert SQL transact 
      Fields = Fields.TrimEnd();
      // Strips the trailing ", " left by the loop, e.g. "a, b, " becomes "a, b".
      Fields = Fields.TrimEnd(',');

      Values = Values.TrimEnd();
      Values = Values.TrimEnd(',');


      tmp.Insert = currentTable.DBTableName;
      tmp.Fields = Fields;
      tmp.Values = Values;

      return tmp;
    }

    /// <summary>
    /// Returns one insert per distinct sister table found for the current table; the list is empty
    /// when the table cannot have sister tables.
    /// </summary>
    public static List<InsertStmt_wSisterTables> mapPatchInsert_SisterTables(object vm, Dictionary<string, string> modelMap, TableProperties currentTable, ConnectionInfo connectionInfo, object uidValue = null, string uidFieldName = "uid")
    {
      List<InsertStmt_wSisterTables> result = new List<InsertStmt_wSisterTables>();
     
      List<SisterTableSchema> customFields = null;
      IEnumerable<(string tableName, string fk_fieldName, string pk_fieldName)> tables = new List<(string tableName, string fk_fieldName, string pk_fieldName)>();

      if (currentTable.canHaveSisterTables)
      {
        SchemaTools st = new SchemaTools();
        customFields = st.CheckForSisterTables(connectionInfo, currentTable.DBTableName);
        // Distinct is needed because the schema rows repeat the same table and key triple once per
        // column.
        tables = customFields.Select(x => (x.table_name, x.fk_fieldname, x.pk_fieldname)).Distinct();
        foreach ((string tableName, string fk_fieldName, string pk_fieldName) t in tables)
        {
          //get schema for this table
          var SisterTableSchema = st.GetSchema(connectionInfo, t.tableName);
          //restructure model to include the sister table columns
          Dictionary<string, object> modelMap_embedded = new Dictionary<string, object>();
          foreach (var fld in vm as dynamic)
          {
            // Keeps only the incoming keys that match a column of this sister table, compared by
            // exact case.
            var check = SisterTableSchema.Where(z => z.column_name == fld.Key);
            if (check != null && check.Count() > 0)
            {
              //this key exists in the sisterTable so grab it for again embedding in the new model
              modelMap_embedded.Add(fld.Key, fld.Value);
            }
          }

          //add fk to this object. value = currentTable.uid.
          if (!modelMap_embedded.ContainsKey(t.fk_fieldName))
            modelMap_embedded.Add(t.fk_fieldName, uidValue);
          else
            modelMap_embedded[t.fk_fieldName] = uidValue;


          //add new model to modelMap...key, value
          bool fkAdded = !modelMap.ContainsKey(t.fk_fieldName);
          if (!modelMap.ContainsKey(t.fk_fieldName))
            modelMap.Add(t.fk_fieldName, t.fk_fieldName);
          // The fk and pk names are added to modelMap for the inner call when missing and removed
          // again below, so the caller's map ends as it began.
          bool pkAdded = !modelMap.ContainsKey(t.pk_fieldName);
          if (!modelMap.ContainsKey(t.pk_fieldName))
            modelMap.Add(t.pk_fieldName, t.pk_fieldName);

          TableProperties sisterTables = new TableProperties();
          sisterTables.DBTableAlias = t.tableName;
          sisterTables.DBTableName = t.tableName;
          sisterTables.applyEthicalWall = false;
          // Setting this makes the inner mapPatchInsert filter fields against the sister table's
          // own schema.
          sisterTables.canHaveSisterTables = true; //lets assume sisterTables can also have sisterTables

          // Passing pk_fieldName as uidFieldName, together with a non-null uidValue, keeps the pk
          // column in the insert.
          var innerInsert = InsertGenerate.mapPatchInsert(modelMap_embedded, modelMap, sisterTables, connectionInfo, uidValue, t.pk_fieldName);
          InsertStmt_wSisterTables res = new InsertStmt_wSisterTables();
          res.tableProperties = sisterTables;
          res.insertStmt = innerInsert;
          res.FkName = t.fk_fieldName;
          res.PkName = t.pk_fieldName;
          res.IsMain = false;
          result.Add(res);
          if (fkAdded && modelMap.ContainsKey(t.fk_fieldName))
            modelMap.Remove(t.fk_fieldName);
          if (pkAdded && modelMap.ContainsKey(t.pk_fieldName))
            modelMap.Remove(t.pk_fieldName);
        }
      }
      return result;
    }

    /// <summary>
    /// MapPatchInsert uses the following p[arameters] to create a Insert SQL Statement that is compliant with the CRUD stored procedures
    /// PatchInsert uses a dictionary collection rather than a Dynamic model. Ths method will only insert the values from the dictionary.
    /// </summary>
    /// <param name="vm">a Dictionary structure defining what fields should be inserted.</param>
    /// <param name="modelMap">a lookup collection that indicates whether the columns defined in the jsonbody are valid for the specific controller path being helmed</param>
    /// <param name="currentTable">the object used for storing the meta informatation regarding the DBTable</param>
    public static InsertStmt mapPatchInsert(object vm, Dictionary<string, string> modelMap, TableProperties currentTable, ConnectionInfo connectionInfo, object uidValue = null, string uidFieldName = "uid")
    {
      var Fields = "";           //the fields in the insert db stored procedure
      var Values = "";           //the values in the insert db stored procedure

      InsertStmt tmp = new InsertStmt();

      SchemaTools st = new SchemaTools();
      List<TableSchema> tableSchema = new List<TableSchema>();
      if (currentTable.canHaveSisterTables)
      {
        tableSchema = st.GetSchema(connectionInfo, currentTable.DBTableName);
      }

      // vm must enumerate as key/value pairs, such as a Dictionary or JObject; each item is cast
      // to KeyValuePair below.
      foreach (dynamic fld in (vm is JObject jo ? (object)jo.ToObject<Dictionary<string, object>>() : vm) as dynamic)
      {
        KeyValuePair<string, dynamic> f = fld;
        string fldName = f.Key;
        object fldValue = f.Value;

        // Because null values are skipped here, the "" fallback below never applies.
        if (fldValue == null) continue; //ignore when value is explicitly set to null.

        if (modelMap.ContainsKey(fldName))  //make sure the field is in the db table model field list
        {

          #region check if fldName, not in primary table or is from sisterTables then continue loop... not found... which identified that field
          // When sister tables are possible, a field that is not a column of this very table is
          // left out, since it belongs to a sister table. Names are compared case-insensitively
          // after trimming.
          if (currentTable.canHaveSisterTables)
          {
            var tsTmp = tableSchema.Where(y => y.column_name.ToLower().Trim() == modelMap[fldName].ToLower().Trim() && currentTable.DBTableName.ToLower().Trim() == y.table_name.ToLower().Trim());
            if (tsTmp.Count() == 0)
              continue;
          }

          #endregion

          var val = fldValue == null ? "" : fldValue;
          // The uid field is kept only when an explicit uidValue is passed.
          if ((fldName != uidFieldName) || uidValue != null)  //exclude the uid as we do not want to update that
          {
            //the value does exist in the viewModel do try to write it to the SQL update
            Fields += modelMap[fldName] + ", ";
            Values += ":" + fldName + ", ";
            tmp.paramList.Add(new SqlParams { paramName = ":" + fldName, paramValue = val, dbFieldName = modelMap[fldName] });
          }
        }

      }
      //now write the insert SQL transact 
      Fields = Fields.TrimEnd();
      Fields = Fields.TrimEnd(',');

      Values = Values.TrimEnd();
      Values = Values.TrimEnd(',');


      tmp.Insert = currentTable.DBTableName;
      tmp.Fields = Fields;
      tmp.Values = Values;

      return tmp;
    }
  }


}
