using LorraTia.DataAccessLayer.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using LorraTia.DataAccessLayer.Commands;

namespace LorraTia.DataAccessLayer.Common
{
  /// <summary>
  /// Builds select statements whose columns come from the values of the model map.
  /// </summary>
  public class SelectGenerate
  {
    /// <summary>
    /// Map Select uses the following p[arameters] to create a Select SQL Statement that is compliant with the CRUD stored procedures
    /// </summary>
    /// <param name="modelMap">is the key value pair colleciton containing the viewModel field name and the db model field name</param>
    /// <param name="currentTable">the TableProperties of the table being selected from</param>
    /// <param name="where">the where statement used to filter the records</param>
    /// <returns>the SQL stament</returns>
    public static SelectStmt mapSelect(Dictionary<string, string> modelMap, TableProperties currentTable, string where = "", List<SqlParams> sqlParams = null)
    {
      var fields = "";           //the fields in the select statement

      SelectStmt tmp = new SelectStmt();
      foreach (KeyValuePair<string, string> kv in modelMap)
      {
        // Columns are written as alias.[column]; brackets are left here, so stripping them is up
        // to whatever renders the statement.
        fields = fields + currentTable.DBTableAlias + ".[" + kv.Value + "], ";   //this is where the Map comes into play
      }
      fields = fields.TrimEnd();
      fields = fields.TrimEnd(',');

      tmp.Select = fields;  //seperate the from as we need knowledge of what is the DBAlias in the join
      tmp.From = currentTable.DBTableName + " as " + currentTable.DBTableAlias;

      // A join is added only when its key appears as a substring of the where text, so a key that
      // happens to be contained in other text still pulls in that join.
      foreach (KeyValuePair<string, string> join in currentTable.joins) {
        if (where.Contains(join.Key)) {
          tmp.From = tmp.From + currentTable.joins[join.Key];
        }
      }

      tmp.Where = where;
      // The caller's list is stored as given and is null when no parameters are passed.
      tmp.paramList = sqlParams;

      if (!string.IsNullOrWhiteSpace(currentTable.defaultSortField)) {
        var targetSortField = " " + currentTable.DBTableAlias + ".[" + currentTable.defaultSortField + "] ";
        // With no sort order given, ASC is used.
        var sortOrder = string.IsNullOrWhiteSpace(currentTable.defaultSortOrder) ? " ASC " : " " + currentTable.defaultSortOrder + " ";

        tmp.OrderBy = targetSortField + sortOrder;
      }

      return tmp;
    }
   
  }
}
