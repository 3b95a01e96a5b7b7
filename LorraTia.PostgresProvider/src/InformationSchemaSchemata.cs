/*
 * Row holder whose property names match the information_schema.schemata columns, so Query<T> can
 * fill it by name.
 */
namespace LorraTia.PostgresProvider
{
    public class InformationSchemaSchemata
    {
        public string catalog_name { get; set; }
        public string schema_name { get; set; }
        public string schema_owner { get; set; }
    }
}
