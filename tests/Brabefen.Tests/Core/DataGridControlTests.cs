/*
 * Tests the data grid's find dialog and the comparisons of FilterExpression against a small
 * in-memory list of people. PeopleList gives the grid its columns through ITypedList and filters
 * by removing rows from itself, while m_all keeps the full set that ClearFilterSort restores. The
 * find test shows a form, opens the dialog through grid.Find and drives its private text box and
 * buttons through reflection, checking CurrentRow after each click. The filter test calls Evaluate
 * directly without a grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Brabefen.Data;
using Brabefen.Widgets;
using Xunit;

namespace Brabefen.Tests.Core
{
    public class DataGridControlTests
    {
        public class Person
        {
            public Person(string name, int age) { Name = name; Age = age; }
            public string Name { get; set; }
            public int Age { get; set; }
        }

        /// <summary>A list of people that the grid can show, filter and search.</summary>
        private class PeopleList : ArrayList, ITypedList, IFilterableList
        {
            /// <summary>
            /// Unfiltered copy of all people; IsFiltered compares counts, so a filter that removes
            /// nothing reports the list as unfiltered.
            /// </summary>
            private readonly ArrayList m_all = new ArrayList();

            public PeopleList(params Person[] people) { m_all.AddRange(people); AddRange(people); }

            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
            {
                return TypeDescriptor.GetProperties(typeof(Person));
            }

            public string GetListName(PropertyDescriptor[] listAccessors) { return "People"; }

            public bool IsFiltered { get { return Count != m_all.Count; } }

            public void AddFilter(FilterExpression filter)
            {
                // Loops over a ToArray snapshot because removing from the ArrayList while
                // enumerating it would throw. Filters stack: each call removes from the rows
                // already left.
                foreach (object item in ToArray())
                    if (!filter.Evaluate(item)) Remove(item);
            }

            public void UpdateFilters(FilterExpression filter) { AddFilter(filter); }

            /// <summary>
            /// removeBaseFilters is ignored; every clear restores the full list.
            /// </summary>
            public void ClearFilters(bool removeBaseFilters) { ClearFilterSort(); }

            public void ClearFilterSort() { Clear(); AddRange(m_all); }

            /// <summary>
            /// Returns the first row at or after startRow that matches, or -1, including when
            /// startRow is past the end. When searching all properties, a row matches if the filter
            /// holds for any one column.
            /// </summary>
            public int Find(FilterExpression filter, int startRow, bool searchAllProperties)
            {
                for (int i = startRow; i < Count; i++)
                {
                    if (!searchAllProperties)
                    {
                        if (filter.Evaluate(this[i])) return i;
                        continue;
                    }
                    foreach (PropertyDescriptor property in GetItemProperties(null))
                        if (filter.Evaluate(this[i], property)) return i;
                }
                return -1;
            }
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField returns null for a missing name, so a wrong field name fails here with a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void FindDialogMovesToTheFirstAndNextMatchingRows()
        {
            // Rows are Ann 0, Bob 1, Abby 2, Rob 3. "OB" matches Bob first and then, searching on
            // from the next row, Rob, so the search ignores case; "27" matches Abby through the
            // text of Age.
            PeopleList people = new PeopleList(new Person("Ann", 31), new Person("Bob", 42), new Person("Abby", 27), new Person("Rob", 42));
            using (Form form = new Form())
            {
                DataGridControl grid = new DataGridControl();
                form.Controls.Add(grid);
                form.Show();
                grid.DataSource = people;

                grid.Find();
                // Find creates the dialog and stores it in this private field, which the test
                // reads to reach its controls.
                DataGridFindDialog dialog = Field<DataGridFindDialog>(grid, "w_findDialog");
                Assert.True(dialog.Visible);
                Assert.True(dialog.SearchAllProperties);

                Field<TextBox>(dialog, "w_txtFindValue").Text = "OB";
                Field<Button>(dialog, "w_btnFind").PerformClick();
                Assert.Equal(1, grid.CurrentRow);
                Field<Button>(dialog, "w_btnFindNext").PerformClick();
                Assert.Equal(3, grid.CurrentRow);

                // a number column is found by its text
                Field<TextBox>(dialog, "w_txtFindValue").Text = "27";
                Field<Button>(dialog, "w_btnFind").PerformClick();
                Assert.Equal(2, grid.CurrentRow);
                dialog.Close();
            }
        }

        [Fact]
        public void FilterOperandsCompareTheShownTextOfTheProperty()
        {
            PropertyDescriptor name = TypeDescriptor.GetProperties(typeof(Person))["Name"];
            PropertyDescriptor age = TypeDescriptor.GetProperties(typeof(Person))["Age"];
            Person bob = new Person("Bob", 42);
            Person nobody = new Person(null, 7);

            // The last argument is match-case: "b" is found in "Bob" without it, while "B" with it
            // is not found in "Rob".
            Assert.True(new FilterExpression(name, "b", FilterOperand.Contains, "", false).Evaluate(bob));
            Assert.False(new FilterExpression(name, "B", FilterOperand.Contains, "", true).Evaluate(new Person("Rob", 1)));
            Assert.False(new FilterExpression(name, "B", FilterOperand.NotContains, "", false).Evaluate(bob));
            Assert.True(new FilterExpression(name, "bob", FilterOperand.Equals, "", false).Evaluate(bob));
            Assert.False(new FilterExpression(name, "bob", FilterOperand.Equals, "", true).Evaluate(bob));
            Assert.True(new FilterExpression(name, "Bo", FilterOperand.NotEquals, "", true).Evaluate(bob));
            Assert.True(new FilterExpression(name, "ob", FilterOperand.EndsWith, "", false).Evaluate(bob));
            // ContainedBy turns the test around: the property text must occur inside the given
            // value, and "Bob" lies inside "Bobby".
            Assert.True(new FilterExpression(name, "Bobby", FilterOperand.ContainedBy, "", false).Evaluate(bob));
            Assert.True(new FilterExpression(name, "^b.b$", FilterOperand.RegularExpression, "", false).Evaluate(bob));
            // an empty value compares as the null text the grid shows
            Assert.True(new FilterExpression(name, "(none)", FilterOperand.Equals, "(none)", false).Evaluate(nobody));
            // a formattable value is compared in the column's format
            FilterExpression formatted = new FilterExpression(age, "042", FilterOperand.Equals, "", false);
            // With format "000", Age 42 becomes "042" before comparing, so the string equality
            // holds.
            formatted.Format = "000";
            Assert.True(formatted.Evaluate(bob));
        }
    }
}
