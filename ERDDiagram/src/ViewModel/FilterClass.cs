/*
 * View-model state for one filter row in a query-builder style UI. Choosing an attribute rebuilds
 * the operator list for that attribute's type, clears the entered value, resets the operator to
 * "Equals" and refreshes every dependent binding. The visibility properties return
 * "Visible"/"Collapsed" strings worked out from the selected attribute, the current operator and
 * the available actions, so the view shows only the editors that fit. The write-only style
 * FilterAction property works as a command sink: Select/Deselect toggles IsSelected locally, while
 * Ungroup and Delete are passed to the owner through events. Setting GroupLogicalOperator marks
 * the row as grouped, which changes which actions and editors appear.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using ERDDiagram.CrmSdk;
using MEFedMVVM.Common;

namespace ERDDiagram.ViewModel
{
    public class FilterClass : NotifyPropertyChangedBase
    {
        /// <summary>
        /// All three events are raised with this row as sender and null event args, so handlers
        /// must use the sender to find the row.
        /// </summary>
        public event EventHandler FilterAttributeSelectedEvent;
        public event EventHandler DeleteFilterEvent;
        public event EventHandler UnGroupFiltersEvent;
        /// <summary>
        /// Null or empty means the row is not inside a group; FilterActions reads this field
        /// directly to decide whether Select/Deselect is offered.
        /// </summary>
        public string _groupLogicalOperator;
        /// <summary>
        /// Value raises no notification of its own; it is cleared when the attribute changes and
        /// re-announced from the value-editor visibility getters.
        /// </summary>
        public string Value { get; set; }
        public string LogicalOperator { get; set; }
        public string[] LogicalOperators { get; set; }
        /// <summary>
        /// Changes made through FilterAction raise notifications for this property and RowColour; a
        /// direct assignment does not.
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// When true, FilterActions offers Ungroup and Delete whatever the group operator is.
        /// </summary>
        public bool IsPrimaryGroupAttribute { get; set; }
        public bool IsFinalGroupAttribute { get; set; }

        private AttributeClass _attributeSelected;
        private ObservableCollection<AttributeTextValue> _attributeValues;
        private ObservableCollection<string> _filterOperators;
        /// <summary>
        /// Private auto-property used only as the backing store for FilterOperator.
        /// </summary>
        private string _filterOperator { get; set; }
        private string[] _filterActions;
        private AttributeClass[] _attributes;

        /// <summary>
        /// Plain pass-through with no change notification, so replacing the array does not refresh
        /// bindings.
        /// </summary>
        public AttributeClass[] Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }
            

        /// <summary>
        /// A new row starts joined with "AND", and the UI can switch it to "OR".
        /// </summary>
        public FilterClass()
        {
            LogicalOperator = "AND";
            LogicalOperators = new[] { "AND", "OR" };
        }

        public AttributeClass SelectedAttribute
        {
            get { return _attributeSelected; }
            // Nothing happens when the same attribute is assigned again, so Value and the operator
            // are only reset on a real change.
            set
            {
                if (_attributeSelected != value)
                {
                    _attributeSelected = value;
                    Value = "";
                    if (_attributeSelected != null)
                    {
                        // A new collection is built rather than clearing the old one, so the
                        // FilterOperators setter sees a different reference and notifies.
                        FilterOperators = new ObservableCollection<string>();
                        FilterOperators.Add("Equals");
                        FilterOperators.Add("Does Not Equal");

                        // Each type adds its operators between the two common ones at the top and
                        // the two data-presence ones at the end. For example, an Integer attribute
                        // yields eight entries: Equals, Does Not Equal, four comparisons, Contains
                        // Data, Does Not Contain Data. Types not listed, such as Boolean or
                        // Picklist, get only the four common entries.
                        switch (_attributeSelected.AttributeType)
                        {
                            case AttributeTypeCode.String:
                            case AttributeTypeCode.Memo:
                                FilterOperators.Add("Contains");
                                FilterOperators.Add("Does Not Contain");
                                FilterOperators.Add("Begins With");
                                FilterOperators.Add("Does Not Begin With");
                                FilterOperators.Add("Ends With");
                                FilterOperators.Add("Does Not End With");
                                break;
                            case AttributeTypeCode.Money:
                            case AttributeTypeCode.Integer:
                            case AttributeTypeCode.Decimal:
                            case AttributeTypeCode.Double:
                                FilterOperators.Add("Is Greater Than");
                                FilterOperators.Add("Is Greater That or Equal To");
                                FilterOperators.Add("Is Less Than");
                                FilterOperators.Add("Is Less Than or Equal To");
                                break;
                            case AttributeTypeCode.DateTime:
                                FilterOperators.Add("On Or After");
                                FilterOperators.Add("On Or Before");
                                break;
                        }

                        FilterOperators.Add("Contains Data");
                        FilterOperators.Add("Does Not Contain Data");

                        // The event fires after the operator list is built but before the operator
                        // reset and notifications below, and only for a non-null attribute.
                        if (FilterAttributeSelectedEvent != null) FilterAttributeSelectedEvent(this, null);
                    }

                    // This runs even when the attribute was set to null; the earlier operator list
                    // then stays in place.
                    FilterOperator = "Equals";
                    OnPropertyChanged(() => SelectedAttribute);
                    OnPropertyChanged(() => FilterOperators);
                    OnPropertyChanged(() => FilterOperator);
                    OnPropertyChanged(() => LogicalOperators);
                    OnPropertyChanged(() => LogicalOperator);
                    OnPropertyChanged(() => AttributeListVisibilityLevel);
                    OnPropertyChanged(() => SelectFilterVisibilityLevel);
                    OnPropertyChanged(() => TextValueVisibilityLevel);
                    OnPropertyChanged(() => OptionSetValueVisibilityLevel);
                }
            }
        }


        /// <summary>
        /// The list is rebuilt on every read from the attribute's metadata. Metadata must match the
        /// attribute type, or the cast fails. Each option needs a UserLocalizedLabel. With no
        /// attribute selected, the last built list (or null) is returned unchanged.
        /// </summary>
        public ObservableCollection<AttributeTextValue> AttributeValues
        {
            get
            {
                if (_attributeSelected != null)
                {
                    // The same instance is reused and cleared so a bound list keeps its reference
                    // and sees the change through collection events.
                    if (_attributeValues == null) _attributeValues = new ObservableCollection<AttributeTextValue>();
                    else _attributeValues.Clear();

                    switch (_attributeSelected.AttributeType)
                    {
                        case AttributeTypeCode.Boolean:
                            var booleanAttributeMetadata = (BooleanAttributeMetadata)_attributeSelected.Metadata;

                            // Boolean choices use the text keys "false" and "true", shown with the
                            // option set's localized labels.
                            _attributeValues.Add(new AttributeTextValue("false", booleanAttributeMetadata.OptionSet.FalseOption.Label.UserLocalizedLabel.Label));
                            _attributeValues.Add(new AttributeTextValue("true", booleanAttributeMetadata.OptionSet.TrueOption.Label.UserLocalizedLabel.Label));
                            break;
                        case AttributeTypeCode.Picklist:
                            var picklistAttributeMetadata = (PicklistAttributeMetadata)_attributeSelected.Metadata;

                            foreach (var option in picklistAttributeMetadata.OptionSet.Options)
                            {
                                // The numeric option value, as text, becomes the key and the
                                // localized label the display text.
                                _attributeValues.Add(new AttributeTextValue(option.Value.ToString(), option.Label.UserLocalizedLabel.Label));
                            }
                            break;
                        case AttributeTypeCode.State:
                            var stateAttributeMetadata = (StateAttributeMetadata)_attributeSelected.Metadata;

                            foreach (var option in stateAttributeMetadata.OptionSet.Options)
                            {
                                _attributeValues.Add(new AttributeTextValue(option.Value.ToString(), option.Label.UserLocalizedLabel.Label));
                            }
                            break;
                        case AttributeTypeCode.Status:
                            var statusAttributeMetadata = (StatusAttributeMetadata)_attributeSelected.Metadata;

                            foreach (var option in statusAttributeMetadata.OptionSet.Options)
                            {
                                _attributeValues.Add(new AttributeTextValue(option.Value.ToString(), option.Label.UserLocalizedLabel.Label));
                            }
                            break;
                    }
                }

                // For types with no option set, the collection is left empty after Clear.
                return _attributeValues;
            }
        }

        public ObservableCollection<string> FilterOperators
        {
            get { return _filterOperators; }
            set
            {
                // Notifying FilterOperator as well lets the operator selector re-match its
                // selection against the new list.
                if (_filterOperators != value)
                {
                    _filterOperators = value;
                    OnPropertyChanged(() => FilterOperators);
                    OnPropertyChanged(() => FilterOperator);
                }
            }
        }

        public string FilterOperator
        {
            get { return _filterOperator; }
            set
            {
                // No equality check: every assignment re-evaluates both value-editor visibilities,
                // which in turn re-announce Value and AttributeValues.
                _filterOperator = value;
                OnPropertyChanged(() => TextValueVisibilityLevel);
                OnPropertyChanged(() => OptionSetValueVisibilityLevel);
            }
        }

        /// <summary>
        /// Shows the attribute picker only until an attribute is chosen;
        /// SelectFilterVisibilityLevel is its exact opposite.
        /// </summary>
        public string AttributeListVisibilityLevel
        {
            get
            {
                var result = "Collapsed";
                if (SelectedAttribute == null) result = "Visible";
                return result;
            }
        }

        public string SelectFilterVisibilityLevel
        {
            get
            {
                var result = "Collapsed";
                if (SelectedAttribute != null) result = "Visible";
                return result;
            }
        }

        /// <summary>
        /// FilterActions is null only for a grouped, non-primary row. In that case the action menu
        /// hides and the logical-operator selector from the next property shows instead.
        /// </summary>
        public string FilterActionsVisibilityLevel
        {
            get
            {
                var result = "Collapsed";
                if (FilterActions != null) result = "Visible";
                return result;
            }
        }

        public string LogicalOperatorVisibilityLevel
        {
            get
            {
                var result = "Collapsed";
                if (FilterActions == null) result = "Visible";
                return result;
            }
        }       

        /// <summary>
        /// Raising AttributeValues and Value from inside this getter makes the bound option list
        /// re-query and rebuild whenever visibility is evaluated. A null operator is not one of the
        /// two data-presence operators, so it counts as needing a value.
        /// </summary>
        public string OptionSetValueVisibilityLevel
        {
            get
            {
                var result = "Collapsed";

                if (_filterOperator != "Contains Data" && _filterOperator != "Does Not Contain Data")
                {
                    if (_attributeSelected != null)
                    {
                        switch (_attributeSelected.AttributeType)
                        {
                            // Boolean, Picklist, State and Status appear only here and not in
                            // TextValueVisibilityLevel, so at most one value editor is visible for
                            // a row.
                            case AttributeTypeCode.Boolean:
                            case AttributeTypeCode.Picklist:
                            case AttributeTypeCode.State:
                            case AttributeTypeCode.Status:
                                result = "Visible";
                                OnPropertyChanged(() => AttributeValues);
                                OnPropertyChanged(() => Value);
                                break;
                        }
                    }
                }

                return result;
            }
        }

        public string TextValueVisibilityLevel
        {
            get
            {
                var result = "Collapsed";

                // The data-presence operators need no operand, so both value editors collapse for
                // them.
                if (_filterOperator != "Contains Data" && _filterOperator != "Does Not Contain Data")
                {
                    if (_attributeSelected != null)
                    {
                        // Attribute types in neither list, such as Boolean here, get no text
                        // editor.
                        switch (_attributeSelected.AttributeType)
                        {
                            case AttributeTypeCode.String:
                            case AttributeTypeCode.Memo:
                            case AttributeTypeCode.Customer:
                            case AttributeTypeCode.Integer:
                            case AttributeTypeCode.Money:
                            case AttributeTypeCode.Decimal:
                            case AttributeTypeCode.Double:
                            case AttributeTypeCode.Owner:
                            case AttributeTypeCode.Uniqueidentifier:
                            case AttributeTypeCode.Lookup:
                            case AttributeTypeCode.DateTime:
                            case AttributeTypeCode.CalendarRules:
                            case AttributeTypeCode.Virtual:
                            case AttributeTypeCode.BigInt:
                            case AttributeTypeCode.ManagedProperty:
                            case AttributeTypeCode.EntityName:
                            case AttributeTypeCode.PartyList:
                                result = "Visible";
                                OnPropertyChanged(() => Value);
                                break;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Recomputed on every read. For example, a primary row gives {Ungroup, Delete}. An
        /// ungrouped, unselected row gives {Select, Delete}, and a selected one gives {Deselect,
        /// Delete}. A grouped, non-primary row gives null.
        /// </summary>
        public string[] FilterActions
        {
            get
            {
                if (IsPrimaryGroupAttribute)
                {
                    _filterActions = new[] { "Ungroup", "Delete" };
                }
                else
                {
                    if (string.IsNullOrEmpty(_groupLogicalOperator))
                    {
                        _filterActions = new[] { (IsSelected) ? "Deselect" : "Select", "Delete" };
                    }
                    else
                    {
                        _filterActions = null;
                    }
                }
                return _filterActions;
            }
        }

        public string FilterAction
        {
            set
            {
                // The getter always returns null, so any non-null action passes this check and the
                // same action can be chosen again.
                if ((value != null) &&
                    (FilterAction != value))
                {
                    switch (value)
                    {
                        case "Select":
                            IsSelected = true;
                            OnPropertyChanged(() => IsSelected);
                            OnPropertyChanged(() => RowColour);
                            break;
                        case "Deselect":
                            IsSelected = false;
                            OnPropertyChanged(() => IsSelected);
                            OnPropertyChanged(() => RowColour);
                            break;
                        case "Ungroup":
                            if (UnGroupFiltersEvent != null) UnGroupFiltersEvent(this, null);
                            break;
                        case "Delete":
                            if (DeleteFilterEvent != null) DeleteFilterEvent(this, null);
                            break;
                    }

                    // Re-announcing FilterAction resets the bound selector to null. Re-announcing
                    // FilterActions flips the Select/Deselect label.
                    OnPropertyChanged(() => FilterAction);
                    OnPropertyChanged(() => FilterActions);
                }
            }
            get { return null; }
        }

        /// <summary>
        /// Assigning a non-empty operator moves the row into a group. This removes Select/Deselect
        /// for non-primary rows and swaps the action menu for the logical-operator selector, so the
        /// getters of every affected binding are re-announced.
        /// </summary>
        public string GroupLogicalOperator
        {
            set
            {
                if (_groupLogicalOperator != value)
                {
                    _groupLogicalOperator = value;
                    OnPropertyChanged(() => RowColour);
                    OnPropertyChanged(() => FilterActions);
                    OnPropertyChanged(() => FilterAction);

                    OnPropertyChanged(() => SelectedAttribute);
                    OnPropertyChanged(() => FilterOperators);
                    OnPropertyChanged(() => FilterOperator);
                    OnPropertyChanged(() => AttributeListVisibilityLevel);
                    OnPropertyChanged(() => SelectFilterVisibilityLevel);
                    OnPropertyChanged(() => FilterActionsVisibilityLevel);
                    OnPropertyChanged(() => LogicalOperatorVisibilityLevel);
                    OnPropertyChanged(() => GroupLogicalOperator);
                }
            }
            get { return _groupLogicalOperator; }
        }

        /// <summary>
        /// Selected rows get the fixed colour string; all others are "White". The colour is
        /// refreshed by FilterAction and GroupLogicalOperator.
        /// </summary>
        public string RowColour
        {
            get
            {
                var result = "White";
                if (IsSelected) result = "#FFBADDE9";
                return result;
            }
        }
    }
}
