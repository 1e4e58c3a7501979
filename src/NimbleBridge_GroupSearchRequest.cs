using System;
using System.Collections.Generic;
using System.Globalization;

/// @brief Holds parameters for a basic search query
/// @ingroup GroupsBridge
/// @note Call AddAttributeFilter to set/add attribute filter values
public class NimbleBridge_GroupSearchRequest
{
    /// @brief Values for searching modes
    public enum SearchMode
    {
        SHOW_ALL, ///< Searches all and includes obsolete groups
        FREE_TO_JOIN_ONLY, ///< Filters groups that has defined the group type to be freemium, with a type of free membership or accepting join requests.
        INTERACTABLE ///< Filters groups where the user has not been banned or is a member - Banned users can see the group but not rejoin nor join-request for the group before they got unbanned
    }

    ///@brief Search mode - default is search all
    public SearchMode mode;
    ///@brief groupTypeId
    public string typeId;
    ///@brief Partial name for LIKE search
    public string partialName;
    ///@brief Whether to exclude groups with reached capacity
    public bool excludeFull;
    ///@brief How to sort the result
    public string sortByAttributeName;
    ///@brief Ascending or descending sort order
    public bool sortAscending;
    ///@brief Set attribute filters
    public AttributeFilters attributeFilters = new AttributeFilters();

    public class AttributeFilters {
        /// <summary>
        /// Each entry is one query parameter; an open range keeps the colon, e.g. minValue 5 only
        /// gives "level=5:", maxValue 10 only gives "level=:10".
        /// </summary>
        private List<string> queryParamValues = new List<string>(); // e.g. name=value, name=minValue:maxValue, name=minValue, or name=:maxValue

        public AttributeFilters() {}

        /// @brief Add a filter for querying groups
        public bool AddFilter(string attributeName, int value)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            // Only the name is validated; the value is appended as formatted.
            queryParamValues.Add(attributeName+"="+value);
            return true;
        }
        /// @brief Add a filter for querying groups
        public bool AddFilter(string attributeName, int minValue, int maxValue)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            // Equal bounds are rejected, so for a single exact value use the one-value overload
            // instead.
            if (minValue >= maxValue) {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            queryParamValues.Add(attributeName+"="+minValue+":"+maxValue);
            return true;
        }
        /// @brief Add a filter for querying groups
        public bool AddFilter(string attributeName, bool hasMinValue, int minValue, bool hasMaxValue, int maxValue)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            // The order check applies only when both bounds are given; one-sided ranges skip it.
            if (hasMinValue && hasMaxValue && minValue >= maxValue) {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            if (!hasMinValue && !hasMaxValue) {
                NimbleBridge_Log.LOGES("Groups", "Attribute range filter must contain either minValue or maxValue.");
                return false;
            }
            string queryParamValue = attributeName+"=";
            if (hasMinValue) {
                queryParamValue += minValue;
            }
            // The colon is always written, so a one-sided filter stays a range and is never read
            // as an exact match.
            queryParamValue += ":";
            if (hasMaxValue) {
                queryParamValue += maxValue;
            }
            queryParamValues.Add(queryParamValue);
            return true;
        }
        /// @brief Add a filter for querying groups
        public bool AddFilter(string attributeName, double value)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            // The double is formatted with the invariant culture, so the decimal separator is
            // always a period, e.g. "rating=2.5".
            queryParamValues.Add(attributeName+"="+value.ToString(CultureInfo.InvariantCulture));
            return true;
        }
        /// @brief Add a filter for querying groups
        public bool AddFilter(string attributeName, double minValue, double maxValue)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            if (minValue >= maxValue) {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            // Both bounds use invariant formatting, as in the single-value double
            // overload.
            queryParamValues.Add(attributeName+"="+minValue.ToString(CultureInfo.InvariantCulture)+":"+maxValue.ToString(CultureInfo.InvariantCulture));
            return true;
        }
        /// @brief Add a filter for querying groups
        public bool AddFilter(string attributeName, bool hasMinValue, double minValue, bool hasMaxValue, double maxValue)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            if (hasMinValue && hasMaxValue && minValue >= maxValue) {
                NimbleBridge_Log.LOGES("Groups", "Attribute minValue must be less than maxValue.");
                return false;
            }
            if (!hasMinValue && !hasMaxValue) {
                NimbleBridge_Log.LOGES("Groups", "Attribute range filter must contain either minValue or maxValue.");
                return false;
            }
            string queryParamValue = attributeName+"=";
            if (hasMinValue) {
                queryParamValue += minValue.ToString(CultureInfo.InvariantCulture);
            }
            queryParamValue += ":";
            if (hasMaxValue) {
                queryParamValue += maxValue.ToString(CultureInfo.InvariantCulture);
            }
            queryParamValues.Add(queryParamValue);
            return true;
        }
        /// @brief Add a filter for querying groups
        public bool AddFilter(string attributeName, string value)
        {
            if (string.IsNullOrEmpty(attributeName)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            // A null or empty value is accepted and produces "name=".
            queryParamValues.Add(attributeName + "=" + value);
            return true;
        }
        /// @brief Add a filter for querying groups using raw param (e.g. name=value, name=minValue:maxValue, name=minValue, name=:maxValue)
        public bool AddFilter(string queryParamValue)
        {
            // The raw string is added without checking its format; only emptiness is rejected.
            if (string.IsNullOrEmpty(queryParamValue)) {
                NimbleBridge_Log.LOGES("Groups", "Attribute name cannot be empty.");
                return false;
            }
            queryParamValues.Add(queryParamValue);
            return true;
        }
        /// <summary>
        /// Returns the live list, so internal callers see, and could change, every filter added.
        /// </summary>
        internal List<string> QueryParamValues {
            get { return queryParamValues; }
        }
    }
}
