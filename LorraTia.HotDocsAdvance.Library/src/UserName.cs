/*
 * Pairs a user's Guid id with the user's full name.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class UserName
    {
        public Guid UserId { get; set; }
        public string FullName { get; set; }
    }
}
