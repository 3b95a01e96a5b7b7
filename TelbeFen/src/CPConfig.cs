/// <summary>
/// Holds one connection string as a public, settable field for configuration.
/// </summary>
public class CPConfig {
   public string connstring;
}
