/*
 * Feature pairs a description and a Supported flag with a delegate that Enabled calls afresh on
 * every read; UnsupportedFeatureException adds nothing beyond the message it passes to Exception.
 */
using System;

namespace LorraTia.DBMigration.BL
{
    public class Feature
    {
        private Func<bool> _checkEnabled;

        public string Description { get; set; }

        public bool Supported { get; set; }


        public bool Enabled => _checkEnabled();

        public Feature(Func<bool> checkEnabled)
        {
            _checkEnabled = checkEnabled;
        }
    }

    public class UnsupportedFeatureException : Exception
    {
        public UnsupportedFeatureException(string message)
            : base(message)
        {
        }
    }
}
