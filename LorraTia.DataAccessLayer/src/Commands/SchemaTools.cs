/*
 * Reads column metadata for a table in the connection's schema from PostgreSQL's
 * information_schema and turns it into typed records. FieldList runs the query and returns raw
 * string rows, GetSchema maps each row onto a TableSchema by property name, and
 * CheckForSisterTables repeats GetSchema over numbered companion tables to collect their columns
 * with key field names.
 */
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;

namespace LorraTia.DataAccessLayer.Commands
{
    public class SchemaTools
    {

        public List<TableSchema> GetSchema(ConnectionInfo connectionInfo, string tableName)
        {
            try
            {
                List<TableSchema> retSchema = new List<TableSchema>();

                List<Dictionary<string, string>> schemavalues = FieldList(connectionInfo, tableName);

                foreach (Dictionary<string, string> row in schemavalues)
                {
                    // A blank length, as for non-character columns, is set to "-1" so the
                    // conversion below gets a number rather than empty text.
                    if (String.IsNullOrWhiteSpace(row["character_maximum_length"]))
                    {
                        row["character_maximum_length"] = "-1";
                    }

                    TableSchema sch = new TableSchema();

                    // Each public property of TableSchema needs a same-named column in the row, or
                    // the lookup throws KeyNotFoundException; the string is converted to the
                    // property's type.
                    foreach (PropertyInfo prop in sch.GetType().GetProperties())
                    {
                        prop.SetValue(sch, Convert.ChangeType(row[prop.Name], prop.PropertyType), null);
                    }

                    retSchema.Add(sch);
                }

                return retSchema;
            }
            catch
            {
                throw;
            }
        }

        public List<Dictionary<string, string>> FieldList(ConnectionInfo connectionInfo, string tableName)
        {
            // Square brackets are stripped, so "[orders]" is looked up as "orders".
            tableName = tableName.Replace("[", "").Replace("]", "");

            SelectStmt stmt = new SelectStmt();
            stmt.Select = " table_schema, table_catalog, table_name, column_name, ordinal_position, data_type, character_maximum_length ";
            stmt.From = " information_schema.columns ";
            stmt.Where = " table_name = :tableName and table_schema=:schemaName";
            stmt.paramList = new List<SqlParams>();
            // The colon-prefixed names match the :tableName and :schemaName placeholders in the
            // Where text.
            stmt.paramList.Add(new SqlParams() { paramName = ":tableName", paramValue = tableName });
            stmt.paramList.Add(new SqlParams() { paramName = ":schemaName", paramValue = connectionInfo.connectionSchema });

            return new RunSQLQuery().GetAll(stmt, connectionInfo, stmt.paramList);
        }

        /// <summary>
        /// Probes tableName_ab1, tableName_ab2 and so on up to _ab999, stopping at the first with
        /// no columns in the schema, so a numbering gap ends the search. For "orders", the columns
        /// of orders_ab1 get pk_ab1 and fk_ab1 as key names.
        /// </summary>
        internal List<SisterTableSchema> CheckForSisterTables(ConnectionInfo connectionInfo, string tableName)
        {

            List<SisterTableSchema> sisterSchemaList = new List<SisterTableSchema>();

            for (int ab_num = 1; ab_num < 1000; ab_num++)
            {
                List<TableSchema> retSchema = GetSchema(connectionInfo, tableName + String.Format("_ab{0}", ab_num));

                if(retSchema == null || retSchema.Count() == 0)
                {
                    break;
                }

                foreach (TableSchema sch in retSchema)
                {
                        // The JSON round trip copies the TableSchema properties into a
                        // SisterTableSchema with matching names.
                        string seriSchStr = JsonConvert.SerializeObject(sch);
                        SisterTableSchema sisSch = JsonConvert.DeserializeObject<SisterTableSchema>(seriSchStr);
                        sisSch.pk_fieldname = String.Format("pk_ab{0}", ab_num);
                        sisSch.fk_fieldname = String.Format("fk_ab{0}", ab_num);

                    sisterSchemaList.Add(sisSch);
                }
            }

            return sisterSchemaList;

        }
    }

}
