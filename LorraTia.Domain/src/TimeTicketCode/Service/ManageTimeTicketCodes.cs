/*
 * Reads time ticket codes from the database tied to a user. Both methods get the connection from
 * the user view model, build a select from the model map, run it with RunSQLQuery.GetAll and map
 * the rows back to models. The lookup by uid loads every code and filters the list in memory
 * instead of in SQL. The only state the class holds is the user view model helper.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Common;
using LorraTia.DataAccessLayer.Models;
using LorraTia.DataAccessLayer.Query;
using LorraTia.Domain.TimeTicketCode.Model;
using LorraTia.Domain.User.Model;
using LorraTia.Domain.User.Service;
using System.Collections.Generic;
using System.Linq;

namespace LorraTia.Domain.TimeTicketCode.Service
{
  public class ManageTimeTicketCodes : IManageTimeTicketCodes
  {
    IManageUserViewModels manageUserViewModels = new ManageUserViewModels();

    #region CRUD

    public List<TimeTicketCodeModel> GetTimeTicketCodes(UserViewModel uvm)
    {
      var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

      var clientToDBPropList = TimeTicketCodeModelMap.mapTimeTicketCodeModelToDB();

      var runSQLQuery = new RunSQLQuery();

      var entityVMDBList = runSQLQuery.GetAll(clientToDBPropList, connectionInfo);

      var vmList = TimeTicketCodeModelMap.mapDBToTimeTicketCodeModel(entityVMDBList);

      // The projection copies the mapped list into a new list in the order the query returned it,
      // without reordering.
      var sortedList = vmList.Select(e => e).ToList();
 				    
      return sortedList;
    }

    public TimeTicketCodeModel GetTimeTicketCodeByUid(UserViewModel uvm, string uid)
    {
      var connectionInfo = manageUserViewModels.getUserConnectionInfo(uvm);

      var clientToDBPropList = TimeTicketCodeModelMap.mapTimeTicketCodeModelToDB();

      var runSQLQuery = new RunSQLQuery();

      var entityVMDBList = runSQLQuery.GetAll(clientToDBPropList, connectionInfo);

      var vmList = TimeTicketCodeModelMap.mapDBToTimeTicketCodeModel(entityVMDBList);

			// The match is an exact, case-sensitive string comparison. FirstOrDefault gives the
			// first match when codes repeat and null when none match.
			var tmtc = vmList.Where(e => e.timeTicketCode == uid).FirstOrDefault();

      return tmtc;
    }
		#endregion
	}
}
