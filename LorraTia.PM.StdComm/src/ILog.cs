/*
 * Defines a logging contract for writing a message, optionally with an accompanying object.
 */
namespace LorraTia.PM.StdComm
{
  public interface ILog
  {
    void Write ( string message ) ;

    void Write ( string message, object obj ) ;
  }
}
