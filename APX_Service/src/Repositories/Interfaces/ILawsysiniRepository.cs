namespace APX_Service.Repository.Interfaces
{
    /// <summary>
    /// The service's own settings rows in lawsysini (section "APXService"), read and written by key.
    /// </summary>
    public interface ILawsysiniRepository
    {
        T GetValue<T>(string key);
        bool Update(string key, string value);
        bool Upsert(string key, string value);
    }
}
