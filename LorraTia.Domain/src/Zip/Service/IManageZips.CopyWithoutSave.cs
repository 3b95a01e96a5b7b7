/*
 * Declares zip lookups for a UserViewModel: all zips, zips by code, or one zip by a primary key
 * typed object. It also declares a default-model factory and a delete by that same key.
 */
using System.Collections.Generic;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Zip.Model;

namespace LorraTia.Domain.Zip.Service
{
    public interface IManageZips
    {
        List<ZipModel> GetZips(UserViewModel uvm);
        List<ZipModel> GetZipsByCode(UserViewModel uvm, string zipCode);
        ZipModel GetZipByPK(UserViewModel uvm, object pk);
        ZipModel CreateDefaultZip(UserViewModel uvm);
        bool DeleteZip(UserViewModel uvm, object pk);
    }
}
