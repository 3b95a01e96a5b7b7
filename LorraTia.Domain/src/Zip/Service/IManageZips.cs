/*
 * Declares the zip operations available for a user: list all zips, find them by code or by pk,
 * create a default model, save a zip, and delete one. In ManageZips, the SaveZip overload without
 * pk inserts a new row, and the overload with pk updates an existing one.
 */
using LorraTia.Common.Models;
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.Zip.Model;
using System.Collections.Generic;

namespace LorraTia.Domain.Zip.Service
{
    public interface IManageZips
    {
        List<ZipModel> GetZips(UserViewModel uvm);

        List<ZipModel> GetZipsByCode(UserViewModel uvm, string ZipCode);

        ZipModel GetZipByPK(UserViewModel uvm, object pk);

        ZipModel CreateDefaultZip(UserViewModel uvm);

        ZipModel SaveZip(UserViewModel uvm, ZipModel model, JSResponse<ZipModel> jsr);

        ZipModel SaveZip(UserViewModel uvm, object pk, ZipModel model, JSResponse<ZipModel> jsr);

        bool DeleteZip(UserViewModel uvm, object pk);
    }
}
