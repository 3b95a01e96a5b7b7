/*
 * Pairs one column description from each provider namespace in a plain record with settable
 * properties.
 */
using LorraTia.AdvantageProvider;
using LorraTia.PostgresProvider;

namespace LorraTia.DBMigration.BL
{
    public class MapOfFields
    {
        public InformationSchemaColumns PGColumnData
        {
            get;
            set;
        }

        /// <summary>
        /// Both properties stay null until set, and nothing checks that they describe the same
        /// field.
        /// </summary>
        public SystemColumns ADSColumnData
        {
            get;
            set;
        }
    }
}
