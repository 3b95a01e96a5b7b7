/*
 * Keeps dependent views in step with the views of the region this behaviour is attached to. It
 * handles only Add and Remove changes to the region's Views; other kinds of change leave the
 * dependents as they are. The cache links each host view instance to the dependents created for
 * it. If a view is added again before being removed, its existing dependents are reused rather
 * than created anew.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Prism.Regions;

namespace NavigationApp.Infrastructure
{
    /// <summary>
    /// When a view marked [DependentView(type, targetRegion)] is added to a region, the dependent view is
    /// created, given the same DataContext (ISupportDataContext) and added to the target region; it is
    /// removed again with the view.
    /// </summary>
    public class DependentViewRegionBehavior : RegionBehavior
    {
        /// <summary>
        /// Keyed by view instance. An entry lasts from the view's first Add until its Remove.
        /// </summary>
        private readonly Dictionary<object, List<DependentViewInfo>> _dependentViewCache = new Dictionary<object, List<DependentViewInfo>>();

        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += Views_CollectionChanged;
        }

        private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newView in e.NewItems)
                {
                    var dependentViews = new List<DependentViewInfo>();

                    if (_dependentViewCache.ContainsKey(newView))
                    {
                        dependentViews = _dependentViewCache[newView];
                    }
                    else
                    {
                        foreach (var atr in GetCustomAttributes<DependentViewAttribute>(newView.GetType()))
                        {
                            // Activator.CreateInstance needs a public parameterless constructor on
                            // the attribute's type.
                            var info = new DependentViewInfo { TargetRegionName = atr.TargetRegionName, View = Activator.CreateInstance(atr.Type) };

                            // The DataContext is copied once, when the dependent is created, and
                            // only if both views implement ISupportDataContext. A later change to
                            // the host's DataContext is not passed on.
                            if (newView is ISupportDataContext && info.View is ISupportDataContext)
                            {
                                ((ISupportDataContext)info.View).DataContext = ((ISupportDataContext)newView).DataContext;
                            }

                            dependentViews.Add(info);
                        }

                        _dependentViewCache.Add(newView, dependentViews);
                    }

                    // Each TargetRegionName must already be registered with the region manager.
                    dependentViews.ForEach(item => Region.RegionManager.Regions[item.TargetRegionName].Add(item.View));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var oldView in e.OldItems)
                {
                    if (_dependentViewCache.ContainsKey(oldView))
                    {
                        _dependentViewCache[oldView].ForEach(x => Region.RegionManager.Regions[x.TargetRegionName].Remove(x.View));
                        // Dropping the entry means that adding the view again later creates new
                        // dependents.
                        _dependentViewCache.Remove(oldView);
                    }
                }
            }
        }

        private static IEnumerable<T> GetCustomAttributes<T>(Type type)
        {
            // Passing inherit true also picks up attributes declared on base classes.
            return type.GetCustomAttributes(typeof(T), true).OfType<T>();
        }
    }
}
