/*
 * Catalogues PostgreSQL column types for building schemas. PGFieldType names each type, and
 * GetFieldType maps every name to a PGFieldTypeMetaData holding its SQL type text, a description,
 * the NpgsqlDbType to bind with, and NOT NULL and DEFAULT clause text. The enum's tail adds sized
 * or constrained variants, plus alias names that share values with existing members, so a lookup
 * under an alias lands on the same entry. Nothing is cached; each call returns a newly built
 * dictionary.
 */
using System;
using System.Collections.Generic;
using NpgsqlTypes;

namespace LorraTia.PostgresProvider
{
    /// <summary>
    /// Members without an initializer take consecutive values from zero in declaration order,
    /// BIGINT being 0 and INTEGER_UNIQUE 47, so inserting a member before the end renumbers every
    /// member after it. The aliases are explicit and do not move the sequence. Because an alias
    /// equals its target, Enum.ToString on such a value may return either name.
    /// </summary>
    public enum PGFieldType
    {
        /// <summary>
        /// Maps to bigint bound as NpgsqlDbType.Bigint, created NOT NULL with DEFAULT 0.
        /// </summary>
        BIGINT,
        /// <summary>
        /// bigserial is bound as Bigint, like BIGINT; its null and default clauses are empty, since
        /// PostgreSQL fills serial columns from a sequence.
        /// </summary>
        BIGSERIAL,
        /// <summary>
        /// DataType holds the form 'bit [ (n) ]', with the optional length in brackets, rather than
        /// a fixed length.
        /// </summary>
        BIT,
        /// <summary>
        /// Shares NpgsqlDbType.Bit with BIT; only the DataType text 'bit varying [ (n) ]' tells the
        /// two apart.
        /// </summary>
        BIT_VARYING,
        /// <summary>
        /// boolean, NOT NULL with DEFAULT false; it is the only entry whose default is neither 0
        /// nor the quoted character token.
        /// </summary>
        BOOLEAN,
        /// <summary>
        /// Geometric box with empty NullSupport and NullDefault, so the entry adds no NOT NULL and
        /// no default.
        /// </summary>
        BOX,
        /// <summary>
        /// bytea bound as Bytea, with no null or default clause.
        /// </summary>
        BYTEA,
        /// <summary>
        /// Fixed-length text bound as NpgsqlDbType.Char, NOT NULL; its NullDefault holds the quoted
        /// '[nnn]' token shared by every character entry.
        /// </summary>
        CHARACTER,
        /// <summary>
        /// Same NOT NULL and default text as CHARACTER, but bound as Varchar.
        /// </summary>
        CHARACTER_VARYING,
        /// <summary>
        /// cidr bound as Cidr, with empty clauses.
        /// </summary>
        CIDR,
        /// <summary>
        /// circle bound as Circle, with empty clauses.
        /// </summary>
        CIRCLE,
        /// <summary>
        /// date bound as Date; unlike the numeric entries it has empty clauses, so it sets no NOT
        /// NULL or default.
        /// </summary>
        DATE,
        /// <summary>
        /// double precision bound as Double, NOT NULL with DEFAULT 0.
        /// </summary>
        DOUBLE_PRECISION,
        /// <summary>
        /// inet bound as Inet, with empty clauses.
        /// </summary>
        INET,
        /// <summary>
        /// integer bound as Integer, NOT NULL with DEFAULT 0; INTEGER_UNIQUE repeats this entry
        /// with UNIQUE added.
        /// </summary>
        INTEGER,
        INTERVAL,
        /// <summary>
        /// json bound as Json, with empty clauses.
        /// </summary>
        JSON,
        /// <summary>
        /// jsonb bound as Jsonb, kept separate from JSON because the two bind differently.
        /// </summary>
        JSONB,
        /// <summary>
        /// line bound as Line, with empty clauses.
        /// </summary>
        LINE,
        /// <summary>
        /// lseg bound as LSeg, with empty clauses.
        /// </summary>
        LSEG,
        /// <summary>
        /// macaddr bound as MacAddr, with empty clauses.
        /// </summary>
        MACADDR,
        /// <summary>
        /// money bound as NpgsqlDbType.Money, NOT NULL with DEFAULT 0; NUMERIC_CUSTOMMONEY is a
        /// separate numeric (12,2) entry, not this one.
        /// </summary>
        MONEY,
        NUMERIC,
        /// <summary>
        /// path bound as Path, with empty clauses.
        /// </summary>
        PATH,
        PG_LSN,
        /// <summary>
        /// point bound as Point, with empty clauses.
        /// </summary>
        POINT,
        /// <summary>
        /// polygon bound as Polygon, with empty clauses.
        /// </summary>
        POLYGON,
        /// <summary>
        /// real bound as Real, NOT NULL with DEFAULT 0.
        /// </summary>
        REAL,
        /// <summary>
        /// smallint bound as Smallint, NOT NULL with DEFAULT 0; SHORT is an alias of this value.
        /// </summary>
        SMALLINT,
        /// <summary>
        /// smallserial bound as Smallint, with empty clauses, like the other serial entries.
        /// </summary>
        SMALLSERIAL,
        /// <summary>
        /// serial bound as Integer, with empty clauses; AUTOINC is an alias of this value.
        /// </summary>
        SERIAL,
        /// <summary>
        /// text bound as Text; unlike CHARACTER and CHARACTER_VARYING it has empty clauses, so it
        /// sets no NOT NULL or default.
        /// </summary>
        TEXT,
        /// <summary>
        /// Bound as Time, with empty clauses; the TIME alias resolves here.
        /// </summary>
        TIME_WITHOUT_TIME_ZONE,
        /// <summary>
        /// Bound as TimeTz, the time-zone-aware counterpart of the entry above.
        /// </summary>
        TIME_WITH_TIME_ZONE,
        /// <summary>
        /// Bound as Timestamp, with empty clauses; the TIMESTAMP alias resolves here.
        /// </summary>
        TIMESTAMP_WITHOUT_TIME_ZONE,
        /// <summary>
        /// Bound as TimestampTz, with empty clauses.
        /// </summary>
        TIMESTAMP_WITH_TIME_ZONE,
        /// <summary>
        /// tsquery bound as TsQuery.
        /// </summary>
        TSQUERY,
        /// <summary>
        /// tsvector bound as TsVector.
        /// </summary>
        TSVECTOR,
        /// <summary>
        /// txid_snapshot is bound as NpgsqlDbType.Xid.
        /// </summary>
        TXID_SNAPSHOT,
        /// <summary>
        /// uuid bound as Uuid, with empty clauses.
        /// </summary>
        UUID,
        /// <summary>
        /// xml bound as Xml, with empty clauses; it is the last of the general types, value 40.
        /// </summary>
        XML,

        /// <summary>
        /// numeric (12,2) allows up to 12 digits, 2 of them after the point, so its largest value
        /// is 9999999999.99; NOT NULL with DEFAULT 0.
        /// </summary>
        NUMERIC_CUSTOMMONEY,
        /// <summary>
        /// numeric (12,0) holds whole numbers of up to 12 digits, at most 999999999999, which is
        /// beyond INTEGER's limit of 2147483647.
        /// </summary>
        NUMERIC_TRANSACTIONID,
        /// <summary>
        /// character (65), NOT NULL with the character default token; shorter values are
        /// space-padded to 65, and the dictionary Query trims that padding on read.
        /// </summary>
        CHAR_PWD,
        /// <summary>
        /// character (250), NOT NULL with the character default token.
        /// </summary>
        CHAR_REMARKS,
        /// <summary>
        /// character (75), NOT NULL with the character default token.
        /// </summary>
        CHAR_DESCRIPTION,
        /// <summary>
        /// character (40), NOT NULL with the character default token.
        /// </summary>
        CHAR_ACCESS,
        /// <summary>
        /// Same integer type and Integer binding as INTEGER, but NullSupport 'NOT NULL UNIQUE' adds
        /// a uniqueness constraint while DEFAULT 0 stays, so only one row can hold the default.
        /// </summary>
        INTEGER_UNIQUE,

        // The names the migration type map (012) uses for the same catalogue entries.
        AUTOINC = SERIAL,
        /// <summary>
        /// An alias takes its target's value, so PGFieldType.CHAR == PGFieldType.CHARACTER and both
        /// index the same dictionary entry.
        /// </summary>
        CHAR = CHARACTER,
        /// <summary>
        /// Resolves to the character varying entry, bound as Varchar.
        /// </summary>
        VARCHAR = CHARACTER_VARYING,
        /// <summary>
        /// Resolves to double precision, bound as Double.
        /// </summary>
        DOUBLE = DOUBLE_PRECISION,
        /// <summary>
        /// Resolves to integer, bound as Integer, not to INTEGER_UNIQUE.
        /// </summary>
        INT = INTEGER,
        /// <summary>
        /// Resolves to smallint, bound as Smallint.
        /// </summary>
        SHORT = SMALLINT,
        /// <summary>
        /// Resolves to time without time zone.
        /// </summary>
        TIME = TIME_WITHOUT_TIME_ZONE,
        /// <summary>
        /// Resolves to timestamp without time zone.
        /// </summary>
        TIMESTAMP = TIMESTAMP_WITHOUT_TIME_ZONE,
        /// <summary>
        /// Resolves to the fixed numeric (12,2) entry, not to the open-precision NUMERIC.
        /// </summary>
        DECIMAL = NUMERIC_CUSTOMMONEY,
        /// <summary>
        /// Resolves to the numeric (12,0) entry.
        /// </summary>
        TRANSACTIONID = NUMERIC_TRANSACTIONID,
        /// <summary>
        /// Resolves to CHAR_PWD, whose DataType is character (65).
        /// </summary>
        STRING15 = CHAR_PWD,
        /// <summary>
        /// Resolves to CHAR_ACCESS, whose DataType is character (40).
        /// </summary>
        STRING2000 = CHAR_ACCESS,
        /// <summary>
        /// Resolves to CHAR_DESCRIPTION, whose DataType is character (75).
        /// </summary>
        STRING4000 = CHAR_DESCRIPTION,
        /// <summary>
        /// Resolves to CHAR_REMARKS, whose DataType is character (250).
        /// </summary>
        STRING5000 = CHAR_REMARKS,
        /// <summary>
        /// Resolves to INTEGER_UNIQUE, so a column of this kind gets NOT NULL UNIQUE with DEFAULT
        /// 0.
        /// </summary>
        FOREIGNKEY = INTEGER_UNIQUE,
    }

    /// <summary>
    /// Static and stateless; its one method rebuilds the catalogue on every call.
    /// </summary>
    public static class PostgresFieldTypes
    {
        /// <summary>
        /// The collection initializer calls Add for each entry, so adding an entry keyed by an
        /// alias of an existing member throws ArgumentException at call time, because the keys are
        /// equal. Each call allocates fresh metadata objects, so a caller may edit its copy without
        /// affecting others. A lookup by any PGFieldType value, aliases included, succeeds, since
        /// all 48 distinct values have an entry.
        /// </summary>
        public static Dictionary<PGFieldType, PGFieldTypeMetaData> GetFieldType()
        {
            //The "NullDefault" property is only relavant for table_columns.  For lawcontroltables attributes,
            //its empty.

            var pgFieldTypeDictionary = new Dictionary<PGFieldType, PGFieldTypeMetaData>()
            {
                {
                    PGFieldType.BIGINT,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "bigint",
                        Description = "signed eight-byte integer",
                        SystemDbType = NpgsqlDbType.Bigint,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.BIGSERIAL,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "bigserial",
                        Description = "autoincrementing eight-byte integer",
                        SystemDbType = NpgsqlDbType.Bigint,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.BIT,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "bit [ (n) ]",
                        Description = "fixed-length bit string",
                        SystemDbType = NpgsqlDbType.Bit,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.BIT_VARYING,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "bit varying [ (n) ]",
                        Description = "variable-length bit string",
                        SystemDbType = NpgsqlDbType.Bit,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.BOOLEAN,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "boolean",
                        Description = "logical Boolean (true/false)",
                        SystemDbType = NpgsqlDbType.Boolean,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT false"
                    }
                },

                {
                    PGFieldType.BOX,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "box",
                        Description = "rectangular box on a plane",
                        SystemDbType = NpgsqlDbType.Box,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.BYTEA,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "bytea",
                        Description = "binary data (byte array)",
                        SystemDbType = NpgsqlDbType.Bytea,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.CHARACTER,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "character [ (n) ]",
                        Description = "fixed-length character string",
                        SystemDbType = NpgsqlDbType.Char,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT '[nnn]'"
                    }
                },

                {
                    PGFieldType.CHARACTER_VARYING,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "character varying [ (n) ]",
                        Description = "variable-length character string",
                        SystemDbType = NpgsqlDbType.Varchar,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT '[nnn]'"
                    }
                },

                {
                    PGFieldType.CIDR,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "cidr",
                        Description = "IPv4 or IPv6 network address",
                        SystemDbType = NpgsqlDbType.Cidr,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.CIRCLE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "circle",
                        Description = "circle on a plane",
                        SystemDbType = NpgsqlDbType.Circle,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.DATE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "date",
                        Description = "calendar date (year, month, day)",
                        SystemDbType = NpgsqlDbType.Date,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.DOUBLE_PRECISION,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "double precision",
                        Description = "double precision floating-point number (8 bytes)",
                        SystemDbType = NpgsqlDbType.Double,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.INET,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "inet",
                        Description = "IPv4 or IPv6 host address",
                        SystemDbType = NpgsqlDbType.Inet,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.INTEGER,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "integer",
                        Description = "signed four-byte integer",
                        SystemDbType = NpgsqlDbType.Integer,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.INTERVAL,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "interval [\u00A0fields\u00A0] [ (p) ]",
                        Description = "time span",
                        SystemDbType = NpgsqlDbType.Interval,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.JSON,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "json",
                        Description = "textual JSON data",
                        SystemDbType = NpgsqlDbType.Json,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.JSONB,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "jsonb",
                        Description = "binary JSON data, decomposed",
                        SystemDbType = NpgsqlDbType.Jsonb,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.LINE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "line",
                        Description = "infinite line on a plane",
                        SystemDbType = NpgsqlDbType.Line,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.LSEG,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "lseg",
                        Description = "line segment on a plane",
                        SystemDbType = NpgsqlDbType.LSeg,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.MACADDR,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "macaddr",
                        Description = "MAC (Media Access Control) address",
                        SystemDbType = NpgsqlDbType.MacAddr,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.MONEY,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "money",
                        Description = "currency amount",
                        SystemDbType = NpgsqlDbType.Money,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.NUMERIC,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "numeric [ (p,\u00A0s) ]",
                        Description = "exact numeric of selectable precision",
                        SystemDbType = NpgsqlDbType.Numeric,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.PATH,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "path",
                        Description = "geometric path on a plane",
                        SystemDbType = NpgsqlDbType.Path,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.PG_LSN,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "pg_lsn",
                        Description = "PostgreSQL\u00A0Log Sequence Number",
                        SystemDbType = NpgsqlDbType.Unknown,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.POINT,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "point",
                        Description = "geometric point on a plane",
                        SystemDbType = NpgsqlDbType.Point,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.POLYGON,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "polygon",
                        Description = "closed geometric path on a plane",
                        SystemDbType = NpgsqlDbType.Polygon,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.REAL,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "real",
                        Description = "single precision floating-point number (4 bytes)",
                        SystemDbType = NpgsqlDbType.Real,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.SMALLINT,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "smallint",
                        Description = "signed two-byte integer",
                        SystemDbType = NpgsqlDbType.Smallint,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.SMALLSERIAL,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "smallserial",
                        Description = "autoincrementing two-byte integer",
                        SystemDbType = NpgsqlDbType.Smallint,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },
                {
                    PGFieldType.SERIAL,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "serial",
                        Description = "autoincrementing four-byte integer",
                        SystemDbType = NpgsqlDbType.Integer,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TEXT,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "text",
                        Description = "variable-length character string",
                        SystemDbType = NpgsqlDbType.Text,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TIME_WITHOUT_TIME_ZONE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "time [ (p) ] [ without time zone ]",
                        Description = "time of day (no time zone)",
                        SystemDbType = NpgsqlDbType.Time,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TIME_WITH_TIME_ZONE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "time [ (p) ] with time zone",
                        Description = "time of day, including time zone",
                        SystemDbType = NpgsqlDbType.TimeTz,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TIMESTAMP_WITHOUT_TIME_ZONE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "timestamp [ (p) ] [ without time zone ]",
                        Description = "date and time (no time zone)",
                        SystemDbType = NpgsqlDbType.Timestamp,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TIMESTAMP_WITH_TIME_ZONE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "timestamp [ (p) ] with time zone",
                        Description = "date and time, including time zone",
                        SystemDbType = NpgsqlDbType.TimestampTz,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TSQUERY,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "tsquery",
                        Description = "text search query",
                        SystemDbType = NpgsqlDbType.TsQuery,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TSVECTOR,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "tsvector",
                        Description = "text search document",
                        SystemDbType = NpgsqlDbType.TsVector,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.TXID_SNAPSHOT,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "txid_snapshot",
                        Description = "user-level transaction ID snapshot",
                        SystemDbType = NpgsqlDbType.Xid,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.UUID,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "uuid",
                        Description = "universally unique identifier",
                        SystemDbType = NpgsqlDbType.Uuid,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.XML,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "xml",
                        Description = "XML data",
                        SystemDbType = NpgsqlDbType.Xml,
                        NullSupport = "",
                        NullDefault = ""
                    }
                },

                {
                    PGFieldType.NUMERIC_CUSTOMMONEY,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "numeric (12,2)",
                        Description = "exact numeric of exact precision. LorraTia custom field for how Dana wants to handle money!",
                        SystemDbType = NpgsqlDbType.Numeric,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },

                {
                    PGFieldType.NUMERIC_TRANSACTIONID,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "numeric (12,0)",
                        Description = "exact numeric of exact precision. LorraTia custom field for how Dana wants to handle TransactionId!",
                        SystemDbType = NpgsqlDbType.Numeric,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT 0"
                    }
                },
                {
                    PGFieldType.CHAR_PWD,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "character (65)",
                        Description = "Need more length in pwd field to accomodate new password enc",
                        SystemDbType = NpgsqlDbType.Char,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT '[nnn]'"
                    }
                },
                {
                    PGFieldType.CHAR_REMARKS,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "character (250)",
                        Description = "Size of deleted_matters.remarks needs to match matters.remarks",
                        SystemDbType = NpgsqlDbType.Char,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT '[nnn]'"
                    }
                },
                {
                    PGFieldType.CHAR_DESCRIPTION,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "character (75)",
                        Description = "Size of deleted_matters.description needs to match law3.matter",
                        SystemDbType = NpgsqlDbType.Char,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT '[nnn]'"
                    }
                },
                {
                    PGFieldType.CHAR_ACCESS,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "character (40)",
                        Description = "Size of lawportalusers.access to accomodate hex",
                        SystemDbType = NpgsqlDbType.Char,
                        NullSupport = "NOT NULL",
                        NullDefault = "DEFAULT '[nnn]'"
                    }
                },
                {
                    PGFieldType.INTEGER_UNIQUE,
                    new PGFieldTypeMetaData()
                    {
                        DataType = "integer",
                        Description = "signed four-byte integer",
                        SystemDbType = NpgsqlDbType.Integer,
                        NullSupport = "NOT NULL UNIQUE",
                        NullDefault = "DEFAULT 0"
                    }
                },
            };//dictionary<PGFieldType, PGFieldTypeMetaData>

            // The caller receives its own mutable dictionary.
            return pgFieldTypeDictionary;
        }//GetFieldType
    }//class

    /// <summary>
    /// Plain holder filled by GetFieldType; NullSupport and NullDefault hold SQL clause text, or an
    /// empty string where the entry sets none.
    /// </summary>
    public class PGFieldTypeMetaData
    {
        //Example values
        //DataType":  "bigint",
        //Description":  "signed eight-byte integer",
        //SystemDbType":  1,
        //"NullSupport":  "NOT NULL",
        //"NullDefault":  "DEFAULT 0"

        public string DataType { get; set; }
        /// <summary>
        /// Free text; TEXT and CHARACTER_VARYING share the wording 'variable-length character
        /// string', so it cannot identify a type.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Npgsql type to bind values of this column type with, the same enum that
        /// Parameter.parameterDbType uses; entries share values, e.g. Integer for INTEGER, SERIAL
        /// and INTEGER_UNIQUE.
        /// </summary>
        public NpgsqlDbType SystemDbType { get; set; }
        /// <summary>
        /// One of 'NOT NULL', 'NOT NULL UNIQUE' or empty.
        /// </summary>
        public string NullSupport { get; set; }
        /// <summary>
        /// One of 'DEFAULT 0', 'DEFAULT false', the quoted character token, or empty; every
        /// non-empty value is paired with a non-empty NullSupport.
        /// </summary>
        public string NullDefault { get; set; }
    }
}
