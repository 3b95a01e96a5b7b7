/*
 * Turns paging and filter objects into a query string and fills in per-DTO paging defaults. The
 * Assemble methods collect name=value pairs (filter first, then OrderBy, Direction, Number and
 * Size). AssembleUrlParams joins these pairs after "?" with "&" and returns an empty string when
 * nothing is set. CheckPagingDefault takes the default size and ordering from the DtoProperty
 * found for a DTO type, and translates a caller's OrderBy name through CustomContractResolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.HotDocsAdvance.Library.Util
{
    internal static class PagingAndFiltering
    {
        internal static string AssembleFilterPage(PagingFilter pagingFilter)
        {
            if (pagingFilter == null)
            {
                return "";
            }


            List<string> queryParamsPagingFilter = GetQueryParamsPagingFilter(pagingFilter);
            List<string> queryParamsPaging = GetQueryParamsPaging(pagingFilter);

            // A PagingFilter is passed where a Paging is expected, so it also carries OrderBy,
            // Direction, Number and Size.
            return AssembleUrlParams(queryParamsPagingFilter.Concat(queryParamsPaging).ToList());
        }

        internal static string AssemblePage(Paging paging)
        {
            if (paging == null)
            {
                return "";
            }

            if (string.IsNullOrWhiteSpace(paging.OrderBy) && paging.Direction == null && paging.Number == null && paging.Size == null)
            {
                return "";
            }


            return AssembleUrlParams(GetQueryParamsPaging(paging));

        }

        private static List<string> GetQueryParamsPagingFilter(PagingFilter pagingFilter)
        {
            List<string> result = new List<string>();

            if (!string.IsNullOrWhiteSpace(pagingFilter.filter))
            {
                result.Add($"filter={pagingFilter.filter}");
            }

            return result;
        }

        private static List<string> GetQueryParamsPaging(Paging pagingFilter)
        {
            List<string> result = new List<string>();

            if (!string.IsNullOrWhiteSpace(pagingFilter.OrderBy))
            {
                result.Add($"OrderBy={pagingFilter.OrderBy}");
            }
            if (pagingFilter.Direction != null)
            {
                // Interpolation renders the enum member's name, for example
                // "Direction=Descending".
                result.Add($"Direction={pagingFilter.Direction}");
            }
            if (pagingFilter.Number != null)
            {
                result.Add($"Number={pagingFilter.Number}");
            };
            if (pagingFilter.Size != null)
            {
                result.Add($"Size={pagingFilter.Size}");
            };

            return result;
        }

        private static string AssembleUrlParams(List<string> resultParams)
        {

            if (resultParams == null)
            {
                return "";
            }
            if (resultParams.Count == 0)
            {
                return "";
            }

            // Example: ["OrderBy=Name", "Size=10"] builds "?OrderBy=Name&Size=10&", and the
            // trailing "&" is then trimmed.
            string urlOut = "?";
            foreach (string s in resultParams)
            {
                urlOut = urlOut + s + "&";
            }

            return urlOut.TrimEnd(new char[] { '&' });

        }





        /// <summary>
        /// Mutates and returns the instance passed in. When there is no DtoProperty for the type,
        /// the input is returned untouched, even if it is null. Otherwise a null input becomes a
        /// new PagingFilter, and Size gets its default before any ordering branch runs.
        /// </summary>
        internal static PagingFilter CheckPagingDefault(PagingFilter pagingFilter, Type typeDto)
        {


            //Get Default paging values from DtoProperty on a Dto
            DTOMapper dtoMapper = new DTOMapper();

            DtoProperty dtoProperty = dtoMapper.GetDtoProperty(typeDto);

            if (dtoProperty == null)
            {
                return pagingFilter;
            }

            if (pagingFilter == null)
            {
                pagingFilter = new PagingFilter();
            }

            // Translates a caller-facing OrderBy such as "Id" into the JSON name for the type, for
            // example "WorkGroupId" for WorkgroupDto.
            var resolver = new CustomContractResolver(typeDto);


            if (pagingFilter.Size == null)
            {
                pagingFilter.Size = dtoProperty.DefaultSize;
            }

            if (!string.IsNullOrWhiteSpace(pagingFilter.OrderBy) && (pagingFilter.Direction == Enums.OrderByDirection.Ascending || pagingFilter.Direction == Enums.OrderByDirection.Descending))
            {
                //One more check for good data                         
                string newKey = resolver.GetResolvedPropertyName(pagingFilter.OrderBy);
                pagingFilter.OrderBy = newKey;

                return pagingFilter;
            }
            //One more check for good data
            if (!string.IsNullOrWhiteSpace(pagingFilter.OrderBy) && pagingFilter.Direction != Enums.OrderByDirection.Ascending && pagingFilter.Direction != Enums.OrderByDirection.Descending)
            {
                // Reached when OrderBy is set but Direction is null or is neither Ascending nor
                // Descending. The name is translated and the default direction is supplied.
                string newKey = resolver.GetResolvedPropertyName(pagingFilter.OrderBy);
                pagingFilter.OrderBy = newKey;

                //provide a the direction.
                pagingFilter.Direction = dtoProperty.DefaultOrderByDirection;
                return pagingFilter;
            }



            // Reached only when there is no OrderBy. The default field is used as it is, without
            // passing through the resolver.
            if (string.IsNullOrWhiteSpace(pagingFilter.OrderBy))
            {
                pagingFilter.OrderBy = dtoProperty.DefaultOrderByField;
                pagingFilter.Direction = dtoProperty.DefaultOrderByDirection;
            };


            return pagingFilter;
        }

        internal static Paging CheckPagingDefault(Paging paging, Type typeDto)
        {
            // Round-trips through JSON into a new PagingFilter, so the caller's Paging is left
            // unchanged. A null paging serializes to "null", deserializes back to null, and is
            // then handled as a null filter.
            return CheckPagingDefault((Newtonsoft.Json.JsonConvert.DeserializeObject<PagingFilter>(Newtonsoft.Json.JsonConvert.SerializeObject(paging))), typeDto);
        }

    }



}
