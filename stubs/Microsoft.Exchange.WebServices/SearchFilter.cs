// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a condition on the properties of items: a comparison with a value, or a collection of filters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class SearchFilter
    {
        /// <summary>
        /// These filters are tested in this process against each item's stored values; in the EWS
        /// Managed API a filter is sent with the FindItem request and the Exchange server evaluates
        /// it.
        /// </summary>
        internal abstract bool Matches(Item item);

        public abstract class RelationalFilter : SearchFilter
        {
            private readonly PropertyDefinitionBase property;
            private readonly object value;

            protected RelationalFilter(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            /// <summary>
            /// Text compares without case, as Exchange does; an item without the property matches nothing.
            /// </summary>
            internal override bool Matches(Item item)
            {
                var actual = item[property.Name];
                if (actual == null || value == null)
                {
                    return false;
                }

                var comparison = actual is string
                    ? string.Compare((string)actual, value.ToString(), StringComparison.OrdinalIgnoreCase)
                    : Comparer.Default.Compare(actual, Convert.ChangeType(value, actual.GetType()));
                return Holds(comparison);
            }

            protected abstract bool Holds(int comparison);
        }

        public sealed class IsEqualTo : RelationalFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value)
            {
            }

            protected override bool Holds(int comparison)
            {
                return comparison == 0;
            }
        }

        public sealed class IsGreaterThanOrEqualTo : RelationalFilter
        {
            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value)
            {
            }

            protected override bool Holds(int comparison)
            {
                return comparison >= 0;
            }
        }

        public sealed class IsLessThanOrEqualTo : RelationalFilter
        {
            public IsLessThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value)
            {
            }

            protected override bool Holds(int comparison)
            {
                return comparison <= 0;
            }
        }

        public sealed class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator logicalOperator;
            private readonly List<SearchFilter> filters = new List<SearchFilter>();

            public SearchFilterCollection(LogicalOperator logicalOperator)
            {
                this.logicalOperator = logicalOperator;
            }

            public void Add(SearchFilter searchFilter)
            {
                filters.Add(searchFilter);
            }

            internal override bool Matches(Item item)
            {
                return logicalOperator == LogicalOperator.And ? filters.All(f => f.Matches(item)) : filters.Any(f => f.Matches(item));
            }
        }
    }
}
