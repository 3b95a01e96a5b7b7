/*
 * Holds an account's Guid identifier, its name and its account type as settable properties.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class Account
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string AccountType { get; set; }
    }
}
