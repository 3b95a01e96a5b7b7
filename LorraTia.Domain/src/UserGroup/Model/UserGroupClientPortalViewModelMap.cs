/*
 * Describes the user group membership view as a ViewSql used to generate paged SQL. The UserGroup
 * table is the main table and contributes the uid, who, group and appOperator fields. A second
 * table is built from a copy of the LawCode table map named LAWCODE_WHO, with "who" as the third
 * argument, and contributes description, codeType and uid. GetFilterMap then marks the
 * simple-filterable fields across both tables.
 */
using System.Collections.Generic;
using System.Linq;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.Domain.Common;
using LorraTia.Domain.LawCode.Model;
using LorraTia.Domain.Setting.Model;
using static LorraTia.Domain.Setting.Model.UserGroupModelMap;

namespace LorraTia.Domain.UserGroup.Model
{
    /// <summary>
    /// This model is used to populate the user group screen with a preference for user group membership.
    /// </summary>
    public static class UserGroupClientPortalViewModelMap
    {


        /// <summary>
        /// Fields ViewSql Connection
        /// </summary>
        public static ViewSql GetModelMap_GroupMembership()
        {
            var viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            // CreateField receives the field names, an empty UserGroupModel instance and the user
            // group model map, and the fields it returns are appended to the main table.
            var userGroup = new UserGroupModel();
            var userGroupModelMap = UserGroupModelMapToLorraTiaDB;
            var userGroupTableName = "UserGroup";
            var userGroupTable = TableMap.GetTableMap(userGroupTableName);
            // Only this table sets TableRefName and isMainTable true, which makes UserGroup the
            // main table of the view.
            var userGroupModel = new ViewSql.Table
            {
                TableRefName = userGroupTableName,
                CurrentTable = userGroupTable,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };
            userGroupModel.Fields.AddRange(DomainCommon.CreateField(new string[] { "uid", 
                    "who",
                        "group",
                        "appOperator"},


                userGroup, userGroupModelMap));
            viewSql.Tables.Add(userGroupModel);

            var lawCode = new LawCodeModel();
            var lawCodeModelMap = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;

            // The copied map goes under the name LAWCODE_WHO instead of the shared "LawCode"
            // entry.
            var lawCodeTable = TableMap.CopyTableMap("LawCode", "LAWCODE_WHO", "who");
            var lawCodeModel = new ViewSql.Table
            {
                CurrentTable = lawCodeTable,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };
            lawCodeModel.Fields.AddRange(DomainCommon.CreateField(new string[] { "description", 
                    "codeType",
                        "uid"},


                lawCode, lawCodeModelMap));
            viewSql.Tables.Add(lawCodeModel);

            // Must run after both tables are added, because it only walks the fields present in
            // viewSql.Tables when it is called.
            GetFilterMap(viewSql);
            return viewSql;
        }

        /// <summary>
        /// Only filter UserGroup model
        /// </summary>
        private static void GetFilterMap(ViewSql viewSql)
        {
            // The match uses exact, case-sensitive string equality on FieldName, so only a field
            // named exactly "UserGroup" is flagged.
            var simpleFilterableFields = new string[]
            {
                "UserGroup"
            };

            foreach (var table in viewSql.Tables)
            {
                foreach (var field in table.Fields)
                {
                    if (simpleFilterableFields.Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }

        }



    }


}
