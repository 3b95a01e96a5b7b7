/*
 * Generic result wrapper holding a model, a success flag and a message.
 */
namespace LorraTia.DBMigration.BL
{
    public class ResponseObject<T>
    {
        public T Model { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
    }
}
