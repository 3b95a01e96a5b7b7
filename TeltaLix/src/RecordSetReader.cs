/*
 * Reads a table forward in batches of up to 100 rows and exposes one current row at a time through
 * a cursor. Paging is by keyset: the sort column plus pk, not offsets. The constructor calls
 * Read(0), which runs InitReader once to load the first batch and build a lower-cased field map
 * from the first row's keys. Each Read moves one row within the cached batch. Past the batch's end
 * it calls ReadNextBatch, which asks for rows after the last one seen and resets the cursor. Field
 * accessors read the current row's dictionary and fall back to a default value when a field is
 * unknown or its value cannot be cast.
 */
using Npgsql;
using System;
using System.Linq;
using System.Collections.Generic;

namespace TeltaLix
{
    public class RecordSetReader
    {
        /// <summary>
        /// The constructor replaces TableName, WhereClause, OrderColumn and SqlParams. WhereClause
        /// and OrderColumn are written into the SQL text as given, not passed as parameters.
        /// </summary>
        private string TableName = "law1";
        private string OrderColumn = "time_stamp";
        private string WhereClause = "";
        private string ColumnList = "*";
        /// <summary>
        /// CurRecord is the index of the current row in Records, and -1 means before the batch's
        /// first row. MaxRecord is the last valid index, so an empty batch gives -1.
        /// </summary>
        private int CurRecord = -1;
        private int MaxRecord = -1;
        /// <summary>
        /// Set when a batch query returns no rows; from then on Read returns false without querying
        /// again.
        /// </summary>
        private bool Eof = false;
        /// <summary>
        /// True until InitReader has loaded the first batch and built the field map; Columns
        /// accepts a value only while it is true.
        /// </summary>
        private bool Init = true;
        /// <summary>
        /// Keyset position of the last row in the latest batch: its pk and, when an order column is
        /// given, its value in that column. The next query starts strictly after this pair.
        /// </summary>
        private int lastPK = 0;
        private object lastSortedValue = null;

        /// <summary>
        /// Built from the first row only, mapping each lower-cased field name to its position in
        /// key order. Both collections stay null if the first batch is empty.
        /// </summary>
        private Dictionary<string, int> _fieldPos = null;
        private List<string> _fieldNames = null;

        private List<Dictionary<string,object>> Records;
        private List<NpgsqlParameter> SqlParams = null;
        private PostgresDML _postgresDML;

        public RecordSetReader(PostgresDML postgresDML, string tableName, string filterBy = "", string orderBy = "", List<NpgsqlParameter> sqlParams = null)
        {
            TableName = tableName.ToLower();
            WhereClause = filterBy;
            OrderColumn = orderBy;
            SqlParams = sqlParams;
            _postgresDML = postgresDML;

            ColumnList = "*";

            Records = null;
            CurRecord = -1;
            MaxRecord = -1;
            Eof = false;
            Init = true;

            // Read(0) runs InitReader, which loads the first batch and clears Init, but does not
            // advance. The cursor stays at -1, so the first Read() lands on row 0.
            Read(0);
        }

        public void Close() { }

        public string Columns
        {
            get { return ColumnList; }
            set 
            { 
                if (Init)
                {
                    ColumnList = value;
                }
                else
                    throw new Exception("Column list can't be set after initialization.");
            }
        }


        private void InitReader()
        {
            if (Init)
            {
                // With Init still true, ReadNextBatch adds no keyset condition, so this fetches
                // the first page of the filtered, sorted table.
                ReadNextBatch();

                if (Records.Count > 0)
                {
                    _fieldPos = new Dictionary<string, int>();
                    _fieldNames = new List<string>();
                    // Keys are lower-cased so FieldPos and FieldGet match names regardless of
                    // case. Positions follow the key order of the first row's dictionary.
                    foreach (string key in Records[0].Keys.ToList())
                    {
                        var lower = key.ToLower();
                        _fieldPos.Add(lower, _fieldPos.Count);
                        _fieldNames.Add(lower);
                    }
                }

                Init = false;
            }

            CurRecord = -1;
        }

        private bool ReadNextBatch()
        {
            string sqlCommand;
            bool lRetValue = false;
            string strWhere = "";


            sqlCommand = $@"select * from {this.TableName} ";

            if (!String.IsNullOrWhiteSpace(this.WhereClause))
            {
                // The caller's filter is wrapped in parentheses so an OR inside it cannot combine
                // with the keyset condition appended below.
                strWhere = $"({this.WhereClause})";
            }

            Parameters parameters = new Parameters();

            if (this.SqlParams != null)
            {
                // Caller parameters are copied under their own names, so the filter text must
                // refer to those names.
                foreach (var param in this.SqlParams)
                {
                    parameters.parameter.Add(new Parameters.Parameter() { parameterName = param.ParameterName, parameterValue = param.Value });
                }
            }


            // Only batches after the first add a keyset condition; the first query applies just
            // the caller's filter.
            if (!Init)
            {
                if (strWhere.Length > 0) strWhere += " and ";

                if (String.IsNullOrWhiteSpace(this.OrderColumn))
                {
                    // Without an order column, rows come back in pk order, so pk alone marks the
                    // position: a batch ending at pk 250 is followed by rows from pk 251.
                    strWhere += $"( pk > {lastPK} )";
                } else
                {
                    // Rows sharing the last sort value are told apart by pk, so ties split across
                    // a batch boundary are neither repeated nor skipped. Example: if a batch ended
                    // at (5, pk 40), the next one takes value 5 with pk 41 and up, then every row
                    // above 5.
                    // Ascending order puts NULLs last, so after a NULL only NULL rows with a higher
                    // pk remain, and after a value the NULL rows still follow.
                    if (lastSortedValue == null || lastSortedValue is DBNull)
                    {
                        strWhere += $@"( {this.OrderColumn} is null and pk > {lastPK} )";
                    }
                    else
                    {
                        strWhere += $@"( ({this.OrderColumn} = :lastBatchValue and pk > {lastPK}) or ({this.OrderColumn} > :lastBatchValue) or ({this.OrderColumn} is null) )";
                        parameters.parameter.Add(new Parameters.Parameter() { parameterName = "lastBatchValue", parameterValue = lastSortedValue });
                    }
                }
            }
            //Where strWhere
            if (strWhere.Length > 0) sqlCommand += " where " + strWhere;
            //Order By OrderColumn, pk
            sqlCommand += " order by "
              + (String.IsNullOrWhiteSpace(this.OrderColumn) ? "" : this.OrderColumn + ", ")
              + " pk asc ";
            //Limit 100
            sqlCommand += " limit 100";

            // The query ends with order by [column,] pk asc limit 100. Having pk as the last sort
            // key makes the order total, which the tie-break in the keyset condition relies on.
            Records = _postgresDML.Query(sqlCommand, parameters);

            // MaxRecord becomes this batch's last index, or -1 when it is empty. CurRecord is
            // reset so the next Read starts at row 0.
            MaxRecord = Records.Count() - 1;

            CurRecord = -1;

            // An empty batch marks the end; lastPK and lastSortedValue then keep the values from
            // the previous batch.
            Eof = Records.Count() == 0;
            if (!Eof)
            {
                var lastrecord = Records.Last();
                // The last row's pk and sort value become the starting point of the next query.
                // The pk value must be a boxed int for this cast to succeed.
                lastPK = (int)lastrecord["pk"];
                if (!String.IsNullOrWhiteSpace(this.OrderColumn))
                    lastSortedValue = lastrecord[this.OrderColumn];
            }

            lRetValue = (!Eof);
            return lRetValue;
        }


        public bool HasRows
        {
            get
            {
                // Counts only the batch held in memory, so it turns false once a final fetch comes
                // back empty.
                return Records.Count > 0;
            }
        }

        public bool _HasRows()
        {
            return false;
        }

        public string GetName(int i)
        {
            string lRetValue = "";
            // A position outside the field-name list returns an empty string.
            if (i >= 0 && i < _fieldNames.Count())
            {
                lRetValue = _fieldNames[i];
            }

            return lRetValue;
        }

        private bool IsRecordValid(int next = 0)
        {
            // With next = 1 this asks whether one more row exists in the batch. A full batch has
            // MaxRecord 99, so at CurRecord 99 the sum is 100 and the check fails, sending Read to
            // fetch the next batch.
            return (!this.Eof && (this.CurRecord + next >= 0 && (this.CurRecord + next <= this.MaxRecord)));
        }

        public bool Read(int nSkip = 1)
        {
            bool lRetValue = false;

            if (this.Init)
            {
                this.InitReader();
            }

            if (!this.Eof)
            {
                // Any nonzero nSkip advances exactly one row; nSkip = 0 only makes sure the reader
                // is initialized.
                if (nSkip != 0)
                {
                    if (this.IsRecordValid(1))
                    {
                        this.CurRecord++;
                        lRetValue = true;
                    }
                    else
                    {
                        // ReadNextBatch resets CurRecord to -1, so the check below asks whether
                        // the new batch has a row 0.
                        if (this.ReadNextBatch())
                        {
                            if (this.IsRecordValid(1))
                            {
                                this.CurRecord++;
                                lRetValue = true;
                            }
                            else
                            {
                                lRetValue = false;
                            }
                        }
                        else
                        {
                            lRetValue = false;
                        }
                    }
                }
            }

            return lRetValue;
        }

        public int FieldPos(string fieldname)
        {
            int lRetValue = -1;

            if (Init) { InitReader(); };

            // Returns -1 for an unknown or blank name, and when the first batch had no rows.
            fieldname = fieldname.ToLower();

            if ((_fieldPos != null) && (!String.IsNullOrWhiteSpace(fieldname)))
            {
                if (_fieldPos.ContainsKey(fieldname))
                {
                    lRetValue = _fieldPos[fieldname];
                }
            }

            return lRetValue;
        }





        public Object this[string name]
        {
            get
            {
                // The lowered name is looked up directly in the current row, so it matches only
                // keys stored in lower case. A Read that returned true must come first, since
                // CurRecord is -1 before it.
                name = name.ToLower();
                return Records[CurRecord][name];
            }
        }



        /// <summary>
        /// Strings default to an empty string rather than null; every other type gets default(T),
        /// such as 0 or null.
        /// </summary>
        static T Default<T>() // Default value for a field.
        {
            T result;
            if (typeof(T) == typeof(string))
            {
                result = (T)(object)"";
            }
            else
            {
                result = default(T);
            }
            return result;
        }

        static T Convert<T>(Object value)
        {
            T result;
            if (value == null)
            {
                result = Default<T>();
            }
            else
            {
                try
                {
                    // This is a cast, not a conversion. A boxed long read as int, or DBNull read
                    // as string, throws here and falls back to Default, giving 0 or an empty
                    // string.
                    result = (T)value;
                }
                catch (Exception)
                {
                    result = Default<T>();
                }
            }
            return result;
        }

        public T FieldGet<T>(string fieldName)
        {
            fieldName = fieldName.ToLower();
            T lRetValue = Default<T>();

            // A name missing from the field map yields Default<T>() instead of throwing.
            if (_fieldPos.ContainsKey(fieldName))
            {
                lRetValue = Convert<T>(Records[CurRecord][fieldName]);
            }

            return lRetValue;
        }
        /// <summary>True when the field holds something other than blanks.</summary>
        public bool FieldIsNBlank(string fieldName)
        {
            // The value is read as a string, so a non-string value fails the cast, becomes an
            // empty string and counts as blank.
            return !string.IsNullOrWhiteSpace(FieldGet<string>(fieldName));
        }
        public T FieldGet<T>(int fieldpos)
        {
            T lRetValue;
            if (typeof(T) == typeof(string))
            {
                lRetValue = (T)(object)"";
            }
            else
            {
                lRetValue = default(T);
            }

            // The position is turned into a name through _fieldNames, which keeps the first row's
            // key order. A position outside that list throws.
            lRetValue = Convert<T>(Records[CurRecord][_fieldNames[fieldpos]]);

            return lRetValue;
        }





    }
}
