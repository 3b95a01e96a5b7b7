using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LorraTia.Domain.QueryRestriction.Model;
using ModuleB.Models;

namespace ModuleB.ZalsaLix
{
    /// <summary>
    /// The query restrictions offered in the form's three combos, split by the table they restrict.
    /// </summary>
    public static class ManageLawQuery
    {
        public enum LQDomains { EVENTS, MATTERS, NAMES }

        public static void PopLawQueryListsByDomain(List<QueryRestrictionModel> lawQueryList, ObservableCollection<ILawQueryModel> events,
                                                    ObservableCollection<ILawQueryModel> matters, ObservableCollection<ILawQueryModel> names)
        {
            events.Clear();
            matters.Clear();
            names.Clear();
            foreach (var lq in lawQueryList ?? new List<QueryRestrictionModel>())
            {
                var item = new ILawQueryModel { uid = lq.uid, id = lq.id, description = lq.description };
                switch (lq.tableAlias)
                {
                    case nameof(LQDomains.EVENTS): events.Add(item); break;
                    case nameof(LQDomains.MATTERS): matters.Add(item); break;
                    case nameof(LQDomains.NAMES): names.Add(item); break;
                }
            }
        }

        /// <summary>
        /// The item of the domain's list whose id is the one saved in the settings (lq_events, lq_matters,
        /// lq_names), or null.
        /// </summary>
        public static ILawQueryModel GetSelectedAndSavedLawQuery(LQDomains domain, ObservableCollection<ILawQueryModel> list, IRestApiSettingsModel settings)
        {
            string saved = domain == LQDomains.EVENTS ? settings?.lq_events : domain == LQDomains.MATTERS ? settings?.lq_matters : settings?.lq_names;
            if (string.IsNullOrWhiteSpace(saved)) return null;
            return list.FirstOrDefault(l => l.id == saved);
        }
    }
}
