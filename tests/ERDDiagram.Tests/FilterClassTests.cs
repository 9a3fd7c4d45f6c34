/*
 * Tests FilterClass. Setting SelectedAttribute to an AttributeClass built from metadata should
 * refill FilterOperators, reset FilterOperator and fill AttributeValues from the attribute's type.
 * Setting FilterAction to a command should change IsSelected, swap the offered actions, or raise
 * DeleteFilterEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ERDDiagram.CrmSdk;
using ERDDiagram.ViewModel;
using Xunit;

namespace ERDDiagram.Tests
{
    public class FilterClassTests
    {
        /// <summary>
        /// Option labels are read from the user-localized label, so options are built with only
        /// that part set.
        /// </summary>
        static Label Text(string text) { return new Label { UserLocalizedLabel = new LocalizedLabel { Label = text } }; }

        [Fact]
        public void Operators_and_values_follow_the_attribute_type()
        {
            var filter = new FilterClass();
            filter.SelectedAttribute = new AttributeClass(new StringAttributeMetadata { AttributeType = AttributeTypeCode.String }, Guid.Empty);
            // A string attribute offers ten operators, two more than the eight shown for money,
            // including "Begins With".
            Assert.Equal(10, filter.FilterOperators.Count);
            Assert.Contains("Begins With", filter.FilterOperators);

            filter.SelectedAttribute = new AttributeClass(new AttributeMetadata { AttributeType = AttributeTypeCode.Money }, Guid.Empty);
            Assert.Equal(new[] { "Equals", "Does Not Equal", "Is Greater Than", "Is Greater That or Equal To", "Is Less Than", "Is Less Than or Equal To", "Contains Data", "Does Not Contain Data" }, filter.FilterOperators);
            // Changing the attribute resets the chosen operator to the first of the new list.
            Assert.Equal("Equals", filter.FilterOperator);

            var options = new ObservableCollection<OptionMetadata> { new OptionMetadata { Value = 1, Label = Text("Hot") }, new OptionMetadata { Value = 2, Label = Text("Cold") } };
            filter.SelectedAttribute = new AttributeClass(new PicklistAttributeMetadata { AttributeType = AttributeTypeCode.Picklist, OptionSet = new OptionSetMetadata { Options = options } }, Guid.Empty);
            // Picklist options become value and text pairs in the order the option set lists them.
            Assert.Equal(new[] { "1:Hot", "2:Cold" }, filter.AttributeValues.Select(v => v.Value + ":" + v.Text));
        }

        [Fact]
        public void Actions_select_deselect_and_raise_delete()
        {
            var filter = new FilterClass();
            bool deleted = false;
            filter.DeleteFilterEvent += (s, e) => deleted = true;

            Assert.Equal(new[] { "Select", "Delete" }, filter.FilterActions);
            filter.FilterAction = "Select";
            Assert.True(filter.IsSelected);
            // Once "Select" has run, the filter offers "Deselect" in its place.
            Assert.Equal(new[] { "Deselect", "Delete" }, filter.FilterActions);
            filter.FilterAction = "Delete";
            Assert.True(deleted);

            // A filter with a group operator set offers no actions at all, null rather than an
            // empty list.
            filter.GroupLogicalOperator = "OR";
            Assert.Null(filter.FilterActions);
        }
    }
}
