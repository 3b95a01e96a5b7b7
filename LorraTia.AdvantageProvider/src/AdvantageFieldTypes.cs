/*
 * Defines the numeric field-type codes of the local schema table as one enum. It holds one ADS_
 * name for each code from 0 through 28, plus alias names that reuse those same codes.
 * SystemColumns.Field_Type is typed with this enum.
 */
namespace LorraTia.AdvantageProvider
{
    public static class AdvantageFieldTypes
    {
        // Local Schema Information field types
        #region enum ADSFieldType

        /// <summary>
        /// Enumeration outlining the field types supported in the local schema table.  This
        /// is the field type column in the (SchemaName).adt schema table.
        /// </summary>
        public enum ADSFieldType
        {
            /// <summary>
            /// Zero is the enum default, so a SystemColumns created with new and never filled
            /// reports ADS_UNKNOWN.
            /// </summary>
            ADS_UNKNOWN = 0,
            ADS_LOGICAL = 1,
            ADS_NUMERIC = 2,
            ADS_DATE = 3,
            ADS_STRING = 4,
            ADS_MEMO = 5,
            ADS_BINARY = 6,
            ADS_IMAGE = 7,
            ADS_VARCHAR = 8,
            ADS_COMPACTDATE = 9,
            ADS_DOUBLE = 10,
            ADS_INTEGER = 11,
            ADS_SHORTINT = 12,
            ADS_TIME = 13,
            ADS_TIMESTAMP = 14,
            ADS_AUTOINC = 15,
            ADS_RAW = 16,
            ADS_CURDOUBLE = 17,
            ADS_MONEY = 18,
            ADS_LONGLONG = 19,
            ADS_CISTRING = 20,
            ADS_ROWVERSION = 21,
            ADS_MODTIME = 22,
            ADS_VARCHARFOX = 23,
            ADS_VARBINARYFOX = 24,
            ADS_SYSTEMFIELD = 25,
            ADS_NCHAR = 26,
            ADS_NVARCHAR = 27,
            ADS_NMEMO = 28,

            // The names the migration type map (012) uses for the same codes.
            bitType = ADS_LOGICAL,
            numericType = ADS_NUMERIC,
            dateType = ADS_DATE,
            stringType = ADS_STRING,
            memoType = ADS_MEMO,
            binaryType = ADS_BINARY,
            varCharType = ADS_VARCHAR,
            doubleType = ADS_DOUBLE,
            integerType = ADS_INTEGER,
            /// <summary>
            /// Aliases add names, not codes: Integer, integerType and ADS_INTEGER are all 11, so
            /// value comparisons match, but ToString on 11 may return any of the three names and
            /// string forms should not be compared.
            /// </summary>
            Integer = ADS_INTEGER,
            shortType = ADS_SHORTINT,
            time = ADS_TIME,
            timestampType = ADS_TIMESTAMP,
            autoIncType = ADS_AUTOINC,
            AutoInc = ADS_AUTOINC,
            /// <summary>
            /// AutoInc and autoinc differ only in case, and Enum.Parse without ignoreCase matches
            /// exactly one of them.
            /// </summary>
            autoinc = ADS_AUTOINC,
            curDoubleType = ADS_CURDOUBLE,
            moneyType = ADS_MONEY,
            bigIntType = ADS_LONGLONG,
            ciStringType = ADS_CISTRING,
            unicodeStringType = ADS_NCHAR,
            unicodeVarCharType = ADS_NVARCHAR,
            unicodeMemoType = ADS_NMEMO
        }
        #endregion
    }
}
