/*
 * Keeps default listing options per DTO type: which field to order by, in which direction, and how
 * many rows to ask for. DTOMapper builds a fixed table keyed by Type once, in its constructor, and
 * GetDtoProperty looks up a single type.
 */
using System;
using System.Collections.Generic;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// Plain settings record; DefaultOrderByField holds a property name as produced by nameof, such
    /// as "name" or "versionNumber".
    /// </summary>
    internal class DtoProperty
    {
        internal string DefaultOrderByField { get; set; }
        internal Enums.OrderByDirection DefaultOrderByDirection { get; set; }
        internal int DefaultSize { get; set; }
    }

    internal class DTOMapper
    {
        Dictionary<Type, DtoProperty> DtoProperties { get; set; }

        internal DTOMapper()
        {
            //Constructor sets the dictionary
            DtoProperties = SetDtoProperties();
        }

        /// <summary>
        /// Gives null, not an exception, for a type that is not in the table, so callers must check
        /// before reading the defaults.
        /// </summary>
        internal DtoProperty GetDtoProperty(Type DtoType)
        {
            if (DtoProperties.ContainsKey(DtoType))
                return DtoProperties[DtoType];
            else
                return null;
        }

        internal Dictionary<Type, DtoProperty> GetDtoProperties(Type DtoType) => DtoProperties;

        private Dictionary<Type, DtoProperty> SetDtoProperties()
        {
            var dict = new Dictionary<Type, DtoProperty>();
            // Dictionary.Add throws on a repeated key, so each DTO type can be listed only once;
            // every entry asks for a size of 1000000.
            dict.Add(typeof(WorkgroupDto), new DtoProperty { DefaultOrderByField = nameof(WorkgroupDto.name), DefaultOrderByDirection = Enums.OrderByDirection.Ascending, DefaultSize = 1000000 });
            dict.Add(typeof(TemplatePackageDto), new DtoProperty { DefaultOrderByField = nameof(TemplatePackageDto.name), DefaultOrderByDirection = Enums.OrderByDirection.Ascending, DefaultSize = 1000000 });
            // Versions sort descending, so the highest versionNumber comes first; the other three
            // types sort ascending by name.
            dict.Add(typeof(TemplatePackageVersionDto), new DtoProperty { DefaultOrderByField = nameof(TemplatePackageVersionDto.versionNumber), DefaultOrderByDirection = Enums.OrderByDirection.Descending, DefaultSize = 1000000 });
            dict.Add(typeof(WorkItemDto), new DtoProperty { DefaultOrderByField = nameof(WorkItemDto.name), DefaultOrderByDirection = Enums.OrderByDirection.Ascending, DefaultSize = 1000000 });


            return dict;
        }
    }
}
