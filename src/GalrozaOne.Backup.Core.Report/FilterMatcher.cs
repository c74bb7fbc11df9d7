/*
 * Tests a cell's text against an EPPlus custom autofilter column, combining the column's items
 * with AND or OR and evaluating each item's operator.
 */
using OfficeOpenXml.Filter;
using System;
using System.Linq;

internal static class FilterMatcher
{
    extension(ExcelCustomFilterColumn column)
    {
        public bool MatchesColumn(string valueToTest)
        {
            // All items must match under And, so an empty list passes; otherwise one match
            // suffices, so an empty list fails.
            if (column.And)
            {
                return column.Filters.All(f => f.MatchesItem(valueToTest));
            }
            return column.Filters.Any(f => f.MatchesItem(valueToTest));
        }
    }

    extension(ExcelFilterCustomItem customItem)
    {
        public bool MatchesItem(string valueToTest)
        {
            // Ordering operators compare nullable doubles, and a null on either side makes the
            // comparison false, so "abc" GreaterThan "5" is null > 5.0, which is false.
            return customItem.Operator switch
            {
                null => true,
                eFilterOperator.Equal => customItem.Value == valueToTest,
                eFilterOperator.GreaterThan => valueToTest.ToDouble() > customItem.Value.ToDouble(),
                eFilterOperator.GreaterThanOrEqual => valueToTest.ToDouble() >= customItem.Value.ToDouble(),
                eFilterOperator.LessThan => valueToTest.ToDouble() < customItem.Value.ToDouble(),
                eFilterOperator.LessThanOrEqual => valueToTest.ToDouble() <= customItem.Value.ToDouble(),
                eFilterOperator.NotEqual => customItem.Value != valueToTest,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }

    extension(string value)
    {
        private double? ToDouble()
        {
            // Parses with the current culture, and a failed parse gives null rather than zero.
            if (double.TryParse(value, out var doubleValue))
                return doubleValue;
            return null;
        }
    }
}
