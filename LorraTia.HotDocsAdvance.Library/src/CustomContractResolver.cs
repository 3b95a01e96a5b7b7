/*
 * Renames JSON property names for Json.NET using a per-type table chosen once in the constructor.
 * Each listed DTO type maps the CLR property Id to its own JSON name, and any other type keeps Id
 * as Id. Names that are not in the table fall through to the base class's default resolution.
 * PagingAndFiltering asks an instance to translate an OrderBy field name.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json.Serialization;

namespace LorraTia.HotDocsAdvance.Library
{
    public class CustomContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Keyed by CLR property name with the default case-sensitive comparer, so only the exact
        /// name "Id" is renamed and "id" is not.
        /// </summary>
        private Dictionary<string, string> PropertyMappings { get; set; }

        public CustomContractResolver(Type type)
        {
            // Types are compared exactly, so a subclass of one of these DTOs falls through to the
            // final branch.
            if (type == typeof(UserDto))
            {
                PropertyMappings = new Dictionary<string, string>
                {
                    {"Id", "UserId"}
                };
            }
            else if (type == typeof(UserNameDto))
            {
                PropertyMappings = new Dictionary<string, string>
                {
                    {"Id", "UserId"}
                };
            }
            else if (type == typeof(WorkgroupDto))
            {
                PropertyMappings = new Dictionary<string, string>
                {
                    {"Id", "WorkGroupId"}
                };
            }
            else if (type == typeof(WorkItemDto))
            {
                PropertyMappings = new Dictionary<string, string>
                {
                    {"Id", "WorkItemId"}
                };
            }
            else if (type == typeof(WorkItemDetailDto))
            {
                PropertyMappings = new Dictionary<string, string>
                {
                    {"Id", "WorkItemId"}
                };
            }
            else if (type == typeof(TemplatePackageDto))
            {
                PropertyMappings = new Dictionary<string, string>
                {
                    {"Id", "TemplatePackageId"}
                };
            }
            else if (type == typeof(TemplatePackageVersionDto))
            {
                PropertyMappings = new Dictionary<string, string>
                {
                    {"Id", "TemplatePackageVersionId"}
                };
            }
            else
            {
                PropertyMappings = new Dictionary<string, string>
                    {
                        {"Id", "Id"}
                    };
            }


        }

        protected override string ResolvePropertyName(string propertyName)
        {
            string newCase = null;
            // Example with WorkgroupDto: "Id" resolves to "WorkGroupId", while "Name" misses the
            // table and gets the base class's naming.
            if (!PropertyMappings.TryGetValue(propertyName, out newCase))
                return base.ResolvePropertyName(propertyName);

            return newCase;
        }


    }
}
