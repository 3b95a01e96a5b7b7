namespace APX_Service.DAL.Interfaces
{
    /// <summary>
    /// One statement from ISql: the SQL text and the values it names (@Name), passed as parameters.
    /// </summary>
    public class SqlQuery
    {
        public SqlQuery(string text, object parameters = null)
        {
            Text = text;
            Parameters = parameters;
        }

        public string Text { get; }
        public object Parameters { get; }
    }
}
