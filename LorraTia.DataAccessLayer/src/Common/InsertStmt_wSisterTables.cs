/*
 * Pairs an InsertStmt with its target table, key names and a main flag;
 * mapPatchInsert_SisterTables fills one per sister table with IsMain false.
 */
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.DataAccessLayer.Common
{
  public class InsertStmt_wSisterTables
  {
    public TableProperties tableProperties { get; set; }
    public InsertStmt insertStmt { get; set; }
    public string PkName { get; set; } = "";
    public string FkName { get; set; } = "";
    public bool IsMain { get; set; } = false;

    public InsertStmt_wSisterTables()
    {
      tableProperties = new TableProperties();
      insertStmt = new InsertStmt();
    }
  }

}
