/*
 * Holds the data folder, client number and a connection string that BuildConnectionString builds
 * from a name.
 */
namespace APX_Service.DAL.Interfaces
{
    public interface IConnectionInfo
    {
        string DataDir { get; set; }
        string ClientNumber { get; set; }
        string ConnectionString { get; }
        void BuildConnectionString(string name);
    }
}
