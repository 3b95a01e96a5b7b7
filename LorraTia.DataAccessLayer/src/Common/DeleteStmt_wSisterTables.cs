/*
 * Pairs a DeleteStmt with its target table, primary and foreign key names and a main-table flag;
 * the constructor creates both objects so neither starts null.
 */
using LorraTia.DataAccessLayer.Models;

namespace LorraTia.DataAccessLayer.Common
{
  public class DeleteStmt_wSisterTables
  {
    public TableProperties tableProperties { get; set; }
    public DeleteStmt deleteStmt { get; set; }
    public string PkName { get; set; } = "";
    public string FkName { get; set; } = "";
    public bool IsMain { get; set; } = false;

    public DeleteStmt_wSisterTables()
    {
      tableProperties = new TableProperties();
      deleteStmt = new DeleteStmt();
    }
  }

}
