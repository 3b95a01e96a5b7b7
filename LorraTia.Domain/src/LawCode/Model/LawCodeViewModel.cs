/*
 * Holds a law code together with its law link for views, and builds the client portal view
 * description of law codes. GetModelMap describes a main LawCode table with its fields and a
 * secondary LawLink table contributing the link field, then marks filterable fields by name. As in
 * the model map, the timeStamp field is left out when the law system version check returns "LT" or
 * an empty string.
 */
using LorraTia.Common;
using LorraTia.Domain.Common;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.LawLink.Model;
using LorraTia.Domain.Setting.Service;
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.LawCode.Model
{
    public class LawCodeViewModel
    {
        public LawCodeModel lawCode;
        public LawLinkViewModel lawLinkViewModel;

        /// <summary>
        /// Both members start as new empty objects, so a freshly built view model holds no null
        /// parts.
        /// </summary>
        public LawCodeViewModel()
        {
            lawCode = new LawCodeModel();
            lawLinkViewModel = new LawLinkViewModel();
        }
    }
    public static class LawCodeClientPortalViewModelMap
    {
        public static ViewSql GetModelMap(UserViewModel uvm)
        {
            ViewSql viewSql = new ViewSql();
            viewSql.Tables = new List<ViewSql.Table>();

            LawCodeModel models = new LawCodeModel();
            Dictionary<string, string> lawCodeModelMap = LawCodeModelMap.LawCodeModelMapToLorraTiaDB;
            string modelAlias = "LawCode";
            TableProperties currentTable = TableMap.GetTableMap(modelAlias);

            ViewSql.Table table = new ViewSql.Table
            {
                TableRefName = modelAlias,
                CurrentTable = currentTable,
                isMainTable = true,
                Fields = new List<ViewSql.Table.Field>()
            };

            // These are model property keys looked up through the law code map; timeStamp is
            // removed for versions that lack it before the fields are created.
            string[] fieldsToAdd = { "uid", "code", "description", "codeType", "color", "timeStamp" };
            table.Fields.AddRange(DomainCommon.CreateField(RemoverVersionSpecificFields(uvm, fieldsToAdd), models, lawCodeModelMap));

            viewSql.Tables.Add(table);

            LawLinkModel modelsLawLink = new LawLinkModel();
            Dictionary<string, string> lawLinkModelMap = LawLinkModelMap.LawLinkModelMapToLorraTiaDB;
            TableProperties currentTableLawLink = TableMap.GetTableMap("LawLink");

            // The LawLink table is added as a non-main table and, unlike the main table, is given
            // no TableRefName.
            ViewSql.Table tableLawLink = new ViewSql.Table
            {
                CurrentTable = currentTableLawLink,
                isMainTable = false,
                Fields = new List<ViewSql.Table.Field>()
            };

            string[] fieldsToAddLawLink = { "link" };
            tableLawLink.Fields.AddRange(DomainCommon.CreateField(fieldsToAddLawLink, modelsLawLink, lawLinkModelMap));

            viewSql.Tables.Add(tableLawLink);

            GetFilterMap(viewSql);

            return viewSql;
        }

        /// <summary>
        /// For "LT" or empty version results, removes timeStamp from a copy of the names and leaves
        /// the caller's array untouched; otherwise the same array is returned.
        /// </summary>
        private static string[] RemoverVersionSpecificFields(UserViewModel uvm, string[] mapToLorraTiaDB)
        {
            IManageLawSys manageLawSys = new ManageLawSys();

            List<string> vsMapToLorraTiaDB = ObjectUtils.DeepCopy<List<string>>(mapToLorraTiaDB.ToList());

            string version = manageLawSys.CheckVersion(uvm, uvm.userCompany.ALVersion, "23.30");

            if (version == "LT" || version == "")
            {
                vsMapToLorraTiaDB.Remove("timeStamp");

                return vsMapToLorraTiaDB.ToArray();
            }

            return mapToLorraTiaDB;
        }

        /// <summary>
        /// Sets isSimpleFilterable on every field, in any table, whose FieldName appears in
        /// fieldList; fields not listed keep their current setting.
        /// </summary>
        private static void GetFilterMap(ViewSql viewSql)
        {
            string[] fieldList = { "lawCode" }; //Fields that will be Filterable. 

            foreach (ViewSql.Table table in viewSql.Tables)
            {
                foreach (ViewSql.Table.Field field in table.Fields)
                {
                    if (fieldList.Contains(field.FieldName))
                    {
                        field.isSimpleFilterable = true;
                    }
                }
            }
        }
    }
}
