using LorraTia.DataAccessLayer.Common;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.DataAccessLayer.Models
{
    public class ViewSql
    {
        /// <summary>
        /// A single table taking part in a view query, together with the fields drawn from it.
        /// </summary>
        public class Table
        {

            public TableProperties CurrentTable { get; set; }

            /// <summary>
            /// Main table is the one with the last name.  Only
            /// tables with isMainTable = true will have ethicalwall
            /// code added to queries.
            /// Should be only 1 main table per query.
            /// </summary>
            public bool isMainTable { get; set; }

            /// <summary>
            /// Has no initializer and stays null until assigned, as does Tables below.
            /// </summary>
            public List<Field> Fields { get; set; }

            /// <summary>
            /// Pairs the name sent to the web models with the database name, plus its type and
            /// filter flags.
            /// </summary>
            public class Field
            {
                /// <summary>
                /// These are the names that get sent to the web
                /// Models
                /// </summary>
                public string FieldName { get; set; }

                /// <summary>
                /// These are the names the web portal 'knows', but
                /// that the Advantage DB knows also as DBFieldName
                /// 
                /// This is a composit Key.   Up until Nov 2020 I had to extract 
                /// the substring AFTER the pipe '|'.  So:    ModelField|AbacusField
                /// 
                /// </summary>
                public string DBFieldName { get; set; }

                public System.Data.DbType FieldType { get; set; }

                /// <summary>
                /// Set separately from isCalculated, so a computed field can still be marked
                /// filterable.
                /// </summary>
                public bool isSimpleFilterable { get; set; }


                /// <summary>
                /// In ZalsaLix 'computed' fields start with Z. That is, 
                /// they are not on the disk; rather they are computed on the fly.
                /// since the web wants to use them as sort or filter criteria, we
                /// need to know which ones are filterable and that decision is part of 
                /// the JSON ViewDef.
                /// </summary>
                public bool isCalculated { get; set; }
            }

            public string TableRefName { get; set; }
        }




        public List<Table> Tables { get; set; }
    }
}
