using LorraTia.DataAccessLayer.Commands;
using System;
using System.Collections.Generic;


namespace LorraTia.DataAccessLayer.Common
{
  /// <summary>
  /// Holds the pieces of one parameterized insert; values travel in paramList, and Values holds
  /// only the placeholders.
  /// </summary>
  public class InsertStmt
  {
    public string Insert { get; set; } = "";      //the table name in the insert db stored procedure
    public string Fields { get; set; } = "";      //the fields in the insert db stored procedure
    public string Values { get; set; } = "";      //the values in the insert db stored procedure
    public List<SqlParams> paramList = new List<SqlParams> { };

    public InsertStmt()
    {
    }
  
    public string GetSQL()
    {
      var insertStmt = "INSERT INTO " + this.Insert ;

      if (!String.IsNullOrWhiteSpace(this.Fields)) {
        insertStmt = insertStmt + " ( " + this.Fields + " ) ";
      }

      if (!String.IsNullOrWhiteSpace(this.Values)) {
        // Semicolons are stripped from the placeholder list only, and the stored Values is changed
        // as well.
        this.Values = this.Values.Replace(";", "");
        insertStmt = insertStmt + " VALUES ( " + this.Values + " ) ";
      }
      // Brackets are removed from the whole statement, e.g. "[name]" becomes "name".
      insertStmt = insertStmt.Replace("[", "");
      insertStmt = insertStmt.Replace("]", "");

      return insertStmt;
    }
  }
}
