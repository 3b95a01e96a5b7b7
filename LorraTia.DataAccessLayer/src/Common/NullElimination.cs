/*
 * Holds a helper that builds an unfiltered select-all query from a table name, plus an enum of
 * column type codes.
 */
using LorraTia.DataAccessLayer.Commands;
using LorraTia.DataAccessLayer.Models;
using Newtonsoft.Json.Linq;
using Npgsql;
using System.Reflection.Emit;
namespace LorraTia.DataAccessLayer.Common
{
  public static class NullElimination

	{
    /// <summary>
    /// For "orders" this returns " Select * FROM orders"; the name goes in exactly as given, with
    /// no alias, filter or parameters.
    /// </summary>
    public static string GetAllRecords(string table)
    {
      return $" Select * FROM { table}";
    }

    /// <summary>
    /// Each member has an explicit value from 0 to 28, so casting an integer code yields its member
    /// and 0 maps to ADS_UNKNOWN.
    /// </summary>
    public enum ADSFields
    {
      ADS_UNKNOWN = 0,
      ADS_LOGICAL = 1,
      ADS_NUMERIC = 2,
      ADS_DATE = 3,
      ADS_STRING = 4,
      ADS_MEMO = 5,
      ADS_BINARY = 6,
      ADS_IMAGE = 7,
      ADS_VARCHAR = 8,
      ADS_COMPACTDATE = 9,
      ADS_DOUBLE = 10,
      ADS_INTEGER = 11,
      ADS_SHORTINT = 12,
      ADS_TIME = 13,
      ADS_TIMESTAMP = 14,
      ADS_AUTOINC = 15,
      ADS_RAW = 16,
      ADS_CURDOUBLE = 17,
      ADS_MONEY = 18,
      ADS_LONGLONG = 19,
      ADS_CISTRING = 20,
      ADS_ROWVERSION = 21,
      ADS_MODTIME = 22,
      ADS_VARCHARFOX = 23,
      ADS_VARBINARYFOX = 24,
      ADS_SYSTEMFIELD = 25,
      ADS_NCHAR = 26,
      ADS_NVARCHAR = 27,
      ADS_NMEMO = 28
    }
  }

}
