// Stand-in for the practice program's native library class AbacusLibrary (the "LorraTia DLL" the
// heartbeat looks for), which can't be had here. Written from its one caller, ManageHeartBeat:
// made with the data dictionary path and a key, DB_IsDataEncrypted answers True or False. Here it
// opens the data dictionary through the Advantage provider (its stand-in in stubs/) and answers
// False, as the stand-in's databases are never encrypted; a dictionary that can't be opened throws.
// The setting debugcodes=NoLorraTiaDLL skips this check, as the heartbeat's own code provides.
using Advantage.Data.Provider;
using Newtonsoft.Json.Linq;

// Its namespace is not known from the caller, which names it without a using: the global one.
public class AbacusLibrary
{
    private readonly string dataDictionaryPath;
    private readonly string key;

    public AbacusLibrary(string dataDictionaryPath, string key)
    {
        this.dataDictionaryPath = dataDictionaryPath;
        this.key = key;
    }

    public JToken DB_IsDataEncrypted()
    {
        using (var connection = new AdsConnection("Data Source=" + dataDictionaryPath + ";ServerType=REMOTE;"))
        {
            connection.Open();
        }
        return new JValue(false);
    }
}
