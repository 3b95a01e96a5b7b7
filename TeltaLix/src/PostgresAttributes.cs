namespace TeltaLix
{
    /// <summary>
    /// Database field names used by name in the sync code; with the underscores removed each is a
    /// law1 column (A_Key0 is akey0).
    /// </summary>
    public static class PostgresAttributes
    {
        public static class Attributes
        {
            public enum DBFields
            {
                A_Key0,
                A_Key1,
                A_Key2
            }
        }
    }
}
