/*
 * Stores arbitrary extra matter fields: dynamic member reads and writes on this model go to one
 * case-insensitive dictionary, exposed as Extra, and ContainsExtra records whether any dynamic
 * write has happened.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace LorraTia.Domain.Matter.Model
{
    [Serializable]
    public class MatterCustomFieldModel : MatterModel
    {
        /// <summary>
        /// Keys ignore case, so setting "Foo" and then "foo" overwrites one entry.
        /// </summary>
        private Dictionary<string, object> fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public bool ContainsExtra { get; private set; }

        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, object> Extra
        {
            get { return fields; }
        }

        /// <summary>
        /// Reports only "Extra", not the dictionary keys.
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            yield return "Extra";
        }

        public override bool TryGetMember(GetMemberBinder binder, out object value)
        {
            // An unknown name returns false, so the dynamic read fails.
            return fields.TryGetValue(binder.Name, out value);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Set by any dynamic write, even of null, and never cleared.
            ContainsExtra = true;
            fields[binder.Name] = value;
            return true;
        }
    }
}
