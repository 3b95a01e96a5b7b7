/*
 * Builds the text of a SQL DELETE from FROM and WHERE fragments, while paramList carries the bound
 * parameter values the caller supplies alongside that text.
 */
using LorraTia.DataAccessLayer.Commands;
using System;
using System.Collections.Generic;


namespace LorraTia.DataAccessLayer.Common
{
  public class DeleteStmt
  {
    public string Delete { get; set; } = "";
    public string From { get; set; } = "";
    public string Where { get; set; } = "";
    public List<SqlParams> paramList = new List<SqlParams> { };

    public DeleteStmt()
    {
    }

    public string GetSQL()
    {
      var deleteStmt = "DELETE ";

      if (!String.IsNullOrWhiteSpace(this.From)) {
        deleteStmt = deleteStmt + " FROM " + this.From;
      }
      if (!String.IsNullOrWhiteSpace(this.Where)) {
        // The stripped text is written back, so calling GetSQL also changes Where itself.
        this.Where = this.Where.Replace(";", "");
        deleteStmt = deleteStmt + " WHERE " + this.Where;
      }

      // Brackets are removed from the whole statement, so From "[t]" with Where "a=1;" gives
      // "DELETE  FROM t WHERE a=1".
      deleteStmt = deleteStmt.Replace("[", "");
      deleteStmt = deleteStmt.Replace("]", "");

      return deleteStmt;
    }
  }
}
