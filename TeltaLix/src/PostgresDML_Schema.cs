/*
 * Loads column metadata for five fixed tables of the configured PostgreSQL schema when
 * constructed, then answers field length and column lookups from that cached list. Lookups taking
 * a System.Type get the table name from the type's DBTableAttribute and match names after trimming
 * and upper-casing. UpdateFieldsToDefaults combines the cache with a live read of one row to
 * replace its NULL columns with type-based defaults. The random helpers share one generator to
 * produce strings, digits, phone numbers, near-future dates and durations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix
{
    public class PostgresDML_Schema
    {
        /// <summary>
        /// Supplies the schema name for GetSchema and the connection passed to postgresDML.
        /// </summary>
        ConnectionInfo connectionInfo;
		public PostgresDML postgresDML;

		/// <summary>
		/// Shared by every random helper here, static or not, and by RandomAddressLabel through
		/// RandomString.
		/// </summary>
		private static Random random = new Random();



		/// <summary>
		/// Filled by GetSchema, which the constructor calls, so every lookup below relies on
		/// construction having succeeded.
		/// </summary>
		private List<TableSchema> _tableSchema;

        public List<TableSchema> TableSchema {
            get { return _tableSchema; }
            set { _tableSchema = value; }
        }

        public PostgresDML_Schema(ConnectionInfo connectionInfo)
        {
            this.connectionInfo = connectionInfo;
            postgresDML = new PostgresDML(this.connectionInfo);
            GetSchema();

        }

        /// <summary>
        /// Matches both names after trimming and upper-casing, so "LAW1 " equals "law1"; with no
        /// match FirstOrDefault yields 0.
        /// </summary>
        public int GetDBFieldDataLength(string tableName, string fieldName)
        {
            int result = TableSchema.Where(x => x.table_name.ToUpper().Trim() == tableName.ToUpper().Trim() 
                                       && x.column_name.ToUpper().Trim() == fieldName.ToUpper().Trim())
                                       .Select(x => x.character_maximum_length).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Returns 0 when t carries no DBTableAttribute or the column is not in the cache.
        /// </summary>
        public int GetDBFieldDataLength(System.Type t, string fieldName)
        {
            Attribute[] attrs = Attribute.GetCustomAttributes(t);
            foreach (Attribute attr in attrs)
            {
                if (attr is DBTableAttribute)
                {
                    DBTableAttribute dBTableAttribute = (DBTableAttribute)attr;
                    int result = TableSchema.Where(x => x.table_name.ToUpper().Trim() == dBTableAttribute.GetDBTableName().ToUpper().Trim()
                                                     && x.column_name.ToUpper().Trim() == fieldName.ToUpper().Trim())
                                                     .Select(x => x.character_maximum_length).FirstOrDefault();
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the whole cached column row, or null when t has no DBTableAttribute or the
        /// column is absent.
        /// </summary>
        public TableSchema GetDBFieldProperties(System.Type t, string fieldName)
        {
            Attribute[] attrs = Attribute.GetCustomAttributes(t);
            foreach (Attribute attr in attrs)
            {
                if (attr is DBTableAttribute)
                {
                    DBTableAttribute dBTableAttribute = (DBTableAttribute)attr;
                    TableSchema result = TableSchema.Where(x => x.table_name.ToUpper().Trim() == dBTableAttribute.GetDBTableName().ToUpper().Trim()
                                                     && x.column_name.ToUpper().Trim() == fieldName.ToUpper().Trim()).FirstOrDefault();
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads row pk, gathers every column whose value is DBNull and sets them all in one UPDATE
        /// to literals from GetFieldDefaultValue. Returns true when no column is NULL or the update
        /// reports a positive result. Returns false for a missing row, a zero result or any
        /// exception.
        /// </summary>
        public bool UpdateFieldsToDefaults(System.Type t, Int64 pk)
        {
            string query = "";
            string tableName = "";
            string fields = "";
            string values = "";
            Parameters parameterCollection;
            try
            {
                Attribute[] attrs = Attribute.GetCustomAttributes(t);
                foreach (Attribute attr in attrs)
                {
                    if (attr is DBTableAttribute)
                    {
                        DBTableAttribute dBTableAttribute = (DBTableAttribute)attr;
                        var ts = TableSchema.Where(x => x.table_name.ToUpper().Trim() == dBTableAttribute.GetDBTableName().ToUpper().Trim())
                            .Select(x => new { column_name = x.column_name, character_maximum_length = x.character_maximum_length, data_type = x.data_type });

                        tableName = dBTableAttribute.GetDBTableName();

                        parameterCollection = new Parameters();
                        parameterCollection.parameter.Add(new Parameters.Parameter { parameterName = "pk", parameterValue = pk });

                        query = "select * from " + tableName + " where pk = @pk";
                        var fieldResults = postgresDML.Query(query, parameterCollection).FirstOrDefault();
                        if (fieldResults == null)
                            return false;

                        foreach (KeyValuePair<string, object> fld in fieldResults)
                        {
                            // fields and values grow in step, e.g. two NULL columns give "name,
                            // flag, " and "' ', False, ".
                            if (fld.Value is DBNull)
                            {
                                var f = ts.Where(x => x.column_name.ToUpper().Trim() == fld.Key.ToUpper().Trim()).FirstOrDefault();
                                fields = fields + f.column_name + ", ";
                                values = values + GetFieldDefaultValue(f.data_type, f.character_maximum_length) + ", ";
                            }
                        }
                    }
                }


                if (fields == "")
                    return true;

                // Cutting at the last comma drops the trailing ", ", so "name, flag, " becomes
                // "name, flag".
                fields = fields.Substring(0, fields.LastIndexOf(','));
                values = values.Substring(0, values.LastIndexOf(','));

                // UPDATE table SET (columnY) = ROW('') WHERE columnX = 123
                parameterCollection = new Parameters();
                parameterCollection.parameter.Add(new Parameters.Parameter { parameterName = "pk", parameterValue = pk });

                // Uses the row-constructor form, e.g. SET (name, flag) = ROW(' ', False). The values
                // are inlined as literals in the SQL text.
                query = "Update " + tableName + " SET (" + fields + ") = ROW(" + values + ") where pk = @pk";
                var updateres = postgresDML.ExecuteNonQuery(query, parameterCollection);
                if (updateres > 0)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The result is inlined into SQL through ToString. A character column of length 3 gives "'
        /// '", while varchar and text give one quoted space. Boolean, integer and numeric print as
        /// False, 0 and 0, and date or any other type becomes null.
        /// </summary>
        private object GetFieldDefaultValue(string data_type, int character_maximum_length)
        {
            switch (data_type)
            {
                case "character":
                    return "'" + new string(' ', character_maximum_length) + "'";
                case "character varying":
                    return "' '";
                case "text":
                    return "' '";
                case "boolean":
                    return false;
                case "date":
                    return "null";
                case "integer":
                    return 0;
                case "numeric":
                    return 0m;
                default:
                    return "null";
            }
        }


        /// <summary>
        /// Each of length characters is drawn from uppercase letters and digits; length 0 gives an
        /// empty string.
        /// </summary>
        public static string RandomAlphaNumString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Appends one digit from 0 to 9 per pass, so leading zeros stay, e.g. length 3 can give
        /// "047".
        /// </summary>
        public static string RandomDigits(int length)
        {
            string s = string.Empty;
            for (int i = 0; i < length; i++)
                s = string.Concat(s, random.Next(10).ToString());
            return s;
        }

        /// <summary>
        /// A blank or null area code is replaced by three random digits. The result is "(" area ")"
        /// three digits "-" four digits, 13 characters for a three-digit area code.
        /// </summary>
        public static string RandomPhoneNum(string areacode = "")
        {
            if(string.IsNullOrWhiteSpace(areacode))
                areacode = RandomDigits(3);            

            return "(" + areacode  + ")" + RandomDigits(3) + "-" + RandomDigits(4);
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so the offset is 2 to limit-1 days from local now.
        /// A limit below 2 becomes 3, which always gives exactly 2 days.
        /// </summary>
        public DateTime RandomDateTimeInNearFuture(int upperLimitOfDaysInFuture)
        {
            if (upperLimitOfDaysInFuture < 2)
                upperLimitOfDaysInFuture = 3;

            DateTime tempDateTime = DateTime.Now;

            return tempDateTime.AddDays(random.Next(2, upperLimitOfDaysInFuture));
        }

        /// <summary>
        /// Picks 1 to max-1 intervals because the upper bound is exclusive, e.g. max 4 gives 15, 30
        /// or 45 minutes; max 1 or less always gives 15.
        /// </summary>
        public decimal RandomDuration(int maxNumOf15minIntervals)
        {
            if (maxNumOf15minIntervals < 1)
                maxNumOf15minIntervals = 1;

            int numOf15minIntervals = random.Next(1, maxNumOf15minIntervals);
            int numOfMinutes = numOf15minIntervals * 15;

            return numOfMinutes;
        }


        /// <summary>
        /// The table list is fixed in the SQL and only the schema name is a parameter. Rows come
        /// back in column order for each table and replace the cache.
        /// </summary>
        public List<TableSchema> GetSchema()
        {
            try
            {
                var in_schema = connectionInfo.schema;

                string query = $@"select table_schema, table_catalog, table_name, column_name, ordinal_position, data_type, character_maximum_length
                from information_schema.columns
                where table_schema = @in_schema   
                and (table_name = 'law1' or  table_name = 'law2' or  table_name = 'law3' or  table_name = 'lawnotes' or  table_name = 'lawlinks')
                order by table_schema, table_catalog, table_name, ordinal_position";

                Parameters parameterCollection = new Parameters();
                parameterCollection.parameter.Add(new Parameters.Parameter { parameterName = "in_schema", parameterValue = in_schema });

                this.TableSchema = postgresDML.Query<TableSchema>(query, parameterCollection);
                return this.TableSchema;
            }
            catch 
            {
                // Rethrowing keeps the stack trace, so a failed schema read makes the constructor
                // throw.
                throw;
            }
        }
    }
}
