/*
 * Records, once per view, which categories, worksets and view filters hide things, then flags each
 * element with every reason it is hidden there. The constructor fills all three caches and
 * Evaluate only reads them, so the cached state reflects the view when the instance was built.
 * Failed API calls are swallowed, so a failing lookup leaves its reason unflagged.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModelInspector.Model;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace ModelInspector.Services
{
    /// <summary>
    /// Evaluates "hidden in view" reasons for one inspector pass. Repeated view API calls per
    /// element (IsHidden plus GetCategoryHidden) add up on large models, so we cache per-view state.
    /// </summary>
    internal sealed class ViewVisibilityContext
    {
        private readonly View _view;
        /// <summary>
        /// Categories that do not allow visibility control in this view are never added.
        /// </summary>
        private readonly HashSet<long> _hiddenCategoryIds = new();
        /// <summary>
        /// Maps a filter id to its visibility in the view; only entries with false can hide
        /// elements.
        /// </summary>
        private readonly Dictionary<long, bool> _filterVisibility = new();
        private readonly HashSet<int> _hiddenWorksetIds = new();
        /// <summary>
        /// False when the view has no filters or reading them failed, letting Evaluate skip filter
        /// checks entirely.
        /// </summary>
        private readonly bool _hasFilters;

        public ViewVisibilityContext(Document doc, View view)
        {
            _view = view;
            CacheHiddenCategories(doc, view);
            _hasFilters = CacheFilters(view);
            CacheWorksets(doc, view);
        }

        private void CacheHiddenCategories(Document doc, View view)
        {
            foreach (Category category in doc.Settings.Categories)
            {
                // Each category is tried on its own, so one that throws is left out and the rest
                // are still cached.
                try
                {
                    if (!category.get_AllowsVisibilityControl(view))
                    {
                        continue;
                    }
                    if (view.GetCategoryHidden(category.Id))
                    {
                        _hiddenCategoryIds.Add(category.Id.Value);
                    }
                }
                catch (ApplicationException)
                {
                }
            }
        }

        private bool CacheFilters(View view)
        {
            try
            {
                ICollection<ElementId> filterIds = view.GetFilters();
                if (filterIds.Count == 0)
                {
                    return false;
                }
                foreach (ElementId filterId in filterIds)
                {
                    // If a call throws partway, stored entries stay but the false return keeps
                    // them unused.
                    _filterVisibility[filterId.Value] = view.GetFilterVisibility(filterId);
                }
                return true;
            }
            catch (ApplicationException)
            {
                return false;
            }
        }

        private void CacheWorksets(Document doc, View view)
        {
            if (!doc.IsWorkshared)
            {
                return;
            }
            try
            {
                foreach (Workset workset in new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset))
                {
                    // Only an explicit Hidden counts; any other workset setting is not treated as
                    // hidden.
                    if (view.GetWorksetVisibility(workset.Id) == WorksetVisibility.Hidden)
                    {
                        _hiddenWorksetIds.Add(workset.Id.IntegerValue);
                    }
                }
            }
            catch (ApplicationException)
            {
            }
        }

        /// <summary>
        /// Independent reasons are ORed together, so an element in a hidden category on a hidden
        /// workset returns CategoryHiddenInView | HiddenByWorkset. The category must be non-null
        /// since its Id is read.
        /// </summary>
        public ElementFlags Evaluate(Element element, Category category)
        {
            ElementFlags flags = ElementFlags.None;

            try
            {
                // IsHidden is queried live per element, not cached; a throw leaves HiddenInView
                // unset.
                if (element.IsHidden(_view))
                {
                    flags |= ElementFlags.HiddenInView;
                }
            }
            catch (ApplicationException)
            {
            }

            if (_hiddenCategoryIds.Contains(category.Id.Value))
            {
                flags |= ElementFlags.CategoryHiddenInView;
            }

            if (_hiddenWorksetIds.Count > 0 && _hiddenWorksetIds.Contains(element.WorksetId.IntegerValue))
            {
                flags |= ElementFlags.HiddenByWorkset;
            }

            if (_hasFilters && IsHiddenByFilter(element))
            {
                flags |= ElementFlags.HiddenByViewFilter;
            }

            return flags;
        }

        /// <summary>
        /// Returns true at the first filter set to hide whose element filter accepts the element;
        /// filter elements are fetched from the document on every call.
        /// </summary>
        private bool IsHiddenByFilter(Element element)
        {
            Document doc = element.Document;
            foreach (KeyValuePair<long, bool> kvp in _filterVisibility)
            {
                if (kvp.Value)
                {
                    continue; // filter keeps its elements visible - not hiding anything
                }
                try
                {
                    // Ids that do not resolve to a ParameterFilterElement are skipped.
                    if (doc.GetElement(new ElementId(kvp.Key)) is not ParameterFilterElement filter)
                    {
                        continue;
                    }
                    ElementFilter elementFilter = filter.GetElementFilter();
                    if (elementFilter != null && elementFilter.PassesFilter(element))
                    {
                        return true;
                    }
                }
                catch (ApplicationException)
                {
                }
            }
            return false;
        }
    }
}
