/*
 * Combines any number of predicates into one Filter delegate that passes an object only if every
 * predicate accepts it, stopping at the first rejection; with no predicates everything passes.
 */
using System;
using System.Collections.Generic;

namespace AP_Tool.Views
{
    public class GroupFilter
    {
        private List<Predicate<object>> _filters;

        public Predicate<object> Filter { get; private set; }

        public GroupFilter()
        { 
            _filters = new List<Predicate<object>>();
            // Filter is bound once to InternalFilter, so later AddFilter and RemoveFilter calls
            // take effect without reassigning it.
            this.Filter = new Predicate<object>(InternalFilter);
        }

        private bool InternalFilter(object o)
        {
            foreach (Predicate<object> _filter in _filters)
            {
                if (!_filter(o)) return false;
            }
            return true;
        }

        public void AddFilter(Predicate<object> filter)
        {
            _filters.Add(filter);
        }

        public void RemoveFilter(Predicate<object> filter)
        {
            if (_filters.Contains(filter))
            {
                _filters.Remove(filter);
            }
        }
    }
}
