/*
 * Contract for checking paging input against a view's SQL description, reporting problems on a
 * generic JSResponse.
 */
using LorraTia.Domain.User.Model;
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.Domain.Common.Validate
{
    public interface IValidatePaging
    {
        bool ValidatePagingInput<T>(UserViewModel uvm, ViewSql viewSql, LorraTia.Common.Models.Paging paging,
            LorraTia.Common.Models.JSResponse<T> jsResponse);

    }
}
