/*
 * Builds labelled input controls at runtime from QueryControlModel rows and later reads their
 * values back. AddDynamicControl picks a control type from SqC_TypeID, names it "dynamicControlID"
 * plus SqC_ID, and can prefill it by running SqC_DefaultValueQuery through DBContext. It then
 * stacks a caption and the control in a StackPanel added to the given WrapPanel. The Get* readers
 * take that same name, find the control with the depth-first FindControlChild search and convert
 * its value. The name format is therefore the contract between building and reading, and a reader
 * works only once the panel sits under the parent it searches.
 */
using MahApps.Metro.Controls;
using IxleRel.DB;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxleRel.DB.Models;

namespace IxleRel.Helpers
{
    /// <summary>
    /// Contains Miscellaneous helper for GUI controls
    /// </summary>
    public class GUIHelper
    {
        /// <summary>
        /// The caption TextBlock is always created, but it is attached only together with a
        /// control, so an unknown type ID adds nothing at all to parent.
        /// </summary>
        public static void AddDynamicControl(WrapPanel parent, QueryControlModel controlItem)
        {
            StackPanel spanel = new StackPanel()
            {
                Margin = new Thickness(3, 0, 3, 0),
                Width = 250
            };

            UIElement textBlock = new TextBlock()
            {
                Text = controlItem.SqC_DisplayText,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 10
            };

            UIElement control = null;

            // IDs 1 to 7 map to textbox, checkbox, integer spinner, decimal spinner, date picker,
            // date-time picker and combobox; any other value leaves control null.
            switch (controlItem.SqC_TypeID)
            {
                case 1: //Textbox
                    // The name must match what the Get* readers are later given; for example
                    // SqC_ID 12 yields "dynamicControlID12".
                    control = new TextBox() { Name = "dynamicControlID" + controlItem.SqC_ID.ToString() };
                    // Every default-value block swallows all exceptions, so a failing query or
                    // conversion leaves the control empty instead of aborting the form.
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(controlItem.SqC_DefaultValueQuery))
                        {
                            (control as TextBox).Text = DBContext.GetString(controlItem.SqC_DefaultValueQuery);
                        }
                    }
                    catch { }
                    break;
                case 2: //Checkbox
                    control = new System.Windows.Controls.CheckBox() { Name = "dynamicControlID" + controlItem.SqC_ID.ToString() };
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(controlItem.SqC_DefaultValueQuery))
                        {
                            (control as CheckBox).IsChecked = DBContext.GetBool(controlItem.SqC_DefaultValueQuery);
                        }
                    }
                    catch { }
                    break;
                case 3: //NumericUpDown - Int
                    // The Integer number style makes the spinner parse typed input as whole
                    // numbers only.
                    control = new NumericUpDown()
                    {
                        Name = "dynamicControlID" + controlItem.SqC_ID.ToString(),
                        ParsingNumberStyle = NumberStyles.Integer
                    };
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(controlItem.SqC_DefaultValueQuery))
                        {
                            (control as NumericUpDown).Value = DBContext.GetInt(controlItem.SqC_DefaultValueQuery);
                        }
                    }
                    catch { }
                    break;
                case 4: //NumericUpDown - Decimal
                    // The pl-PL culture makes the spinner format and parse with a comma as the
                    // decimal separator; its Value is a nullable double, hence the cast from the
                    // queried decimal.
                    control = new NumericUpDown()
                    {
                        Name = "dynamicControlID" + controlItem.SqC_ID.ToString(),
                        Culture = new CultureInfo("pl-PL", false)
                    };
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(controlItem.SqC_DefaultValueQuery))
                        {
                            (control as NumericUpDown).Value = (double)DBContext.GetDecimal(controlItem.SqC_DefaultValueQuery);
                        }
                    }
                    catch { }
                    break;
                case 5: //DatePicker
                    control = new DatePicker() { Name = "dynamicControlID" + controlItem.SqC_ID.ToString() };
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(controlItem.SqC_DefaultValueQuery))
                        {
                            (control as DatePicker).SelectedDate = DBContext.GetDateTime(controlItem.SqC_DefaultValueQuery);
                        }
                    }
                    catch { }
                    break;
                case 6: //DateTimePicker
                    // The date-time picker also uses pl-PL, so dates and times are shown and
                    // parsed in that culture's format.
                    control = new DateTimePicker() { Name = "dynamicControlID" + controlItem.SqC_ID.ToString(), Culture = new CultureInfo("pl-PL", false) };
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(controlItem.SqC_DefaultValueQuery))
                        {
                            (control as DateTimePicker).SelectedDateTime = DBContext.GetDateTime(controlItem.SqC_DefaultValueQuery);
                        }
                    }
                    catch { }
                    break;
                case 7: //Nested Combobox
                    // ItemsSource is filled outside the try block, so an exception from
                    // SqC_InitQuery reaches the caller. The default query's integer picks the item
                    // whose ID matches, via SelectedValuePath.
                    control = new ComboBox()
                    {
                        Name = "dynamicControlID" + controlItem.SqC_ID.ToString(),
                        DisplayMemberPath = "Name",
                        SelectedValuePath = "ID",
                        ItemsSource = DBContext.GetComboboxValues(controlItem.SqC_InitQuery)
                    };
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(controlItem.SqC_DefaultValueQuery))
                        {
                            (control as ComboBox).SelectedValue = DBContext.GetInt(controlItem.SqC_DefaultValueQuery);
                        }
                    }
                    catch { }
                    break;
            }
            if (control != null)
            {
                spanel.Children.Add(textBlock);
                spanel.Children.Add(control);
                parent.Children.Add(spanel);
            }
        }

        /// <summary>
        /// The named TextBox must exist under parent; otherwise FindControlChild returns null and
        /// reading Text throws.
        /// </summary>
        public static string GetTextboxString(string controlName, UIElement parent)
        {
            TextBox tb = FindControlChild<TextBox>(parent, controlName);
            return tb.Text;
        }

        public static bool GetCheckboxBool(string controlName, UIElement parent)
        {
            CheckBox cb = FindControlChild<CheckBox>(parent, controlName);
            // Both unchecked and indeterminate (null IsChecked) give false; only a ticked box
            // gives true.
            return cb.IsChecked == true ? true : false;
        }

        /// <summary>
        /// An empty spinner gives null; otherwise the double is truncated toward zero, so 3.7
        /// becomes 3 and -3.7 becomes -3.
        /// </summary>
        public static int? GetNumericUpDownNullableInt(string controlName, UIElement parent)
        {
            int? retvalue = null;
            NumericUpDown tb = FindControlChild<NumericUpDown>(parent, controlName);
            if (tb.Value != null)
            {
                retvalue = (int)tb.Value;
                return retvalue;
            }
            return retvalue;

        }

        /// <summary>
        /// An empty spinner gives null; otherwise the double is converted to decimal, so 12.5
        /// becomes 12.5m.
        /// </summary>
        public static decimal? GetNumericUpDownNullableDecimal(string controlName, UIElement parent)
        {
            decimal? retvalue = null;

            NumericUpDown tb = FindControlChild<NumericUpDown>(parent, controlName);
            if (tb.Value != null)
            {
                retvalue = (decimal)tb.Value;
                return retvalue;
            }
            return retvalue;
        }

        /// <summary>
        /// Returns the picked date unchanged, or null when nothing is picked.
        /// </summary>
        public static DateTime? GetDatePickerNullableDateTime(string controlName, UIElement parent)
        {
            DatePicker tb = FindControlChild<DatePicker>(parent, controlName);
            return tb.SelectedDate;
        }

        /// <summary>
        /// Returns the picked date and time unchanged, or null when nothing is picked.
        /// </summary>
        public static DateTime? GetDateTimePickerNullableDateTime(string controlName, UIElement parent)
        {
            DateTimePicker tb = FindControlChild<DateTimePicker>(parent, controlName);
            return tb.SelectedDateTime;
        }

        /// <summary>
        /// Null when nothing is selected; otherwise the selected item must be a ComboboxItemsModel,
        /// and its Name (the displayed text) is returned.
        /// </summary>
        public static string GetComboboxNullableStringTEXT(string controlName, UIElement parent)
        {
            string retValue = null;

            ComboBox cb = FindControlChild<ComboBox>(parent, controlName);

            if (cb.SelectedItem == null)
            {
                retValue = null;
            }
            else
            {
                retValue = (cb.SelectedItem as ComboboxItemsModel).Name;
            }
            return retValue;
        }

        /// <summary>
        /// Same lookup as the text reader, but returns the item's ID, which is also what
        /// AddDynamicControl uses as SelectedValuePath.
        /// </summary>
        public static int? GetComboboxNullableIntID(string controlName, UIElement parent)
        {
            int? retValue = null;

            ComboBox cb = FindControlChild<ComboBox>(parent, controlName);

            if (cb.SelectedItem == null)
            {
                retValue = null;
            }
            else
            {
                retValue = (cb.SelectedItem as ComboboxItemsModel).ID;
            }
            return retValue;
        }

        //https://stackoverflow.com/questions/636383/how-can-i-find-wpf-controls-by-name-or-type
        /// <summary>
        /// method searches the visual tree for a dependency object of the given type and name and returns it
        /// </summary>
        /// <typeparam name="T">type of object</typeparam>
        /// <param name="parent">object within which we can search</param>
        /// <param name="childName">name of the sought object</param>
        /// <returns></returns>
        public static T FindControlChild<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null) return null;

            T foundChild = null;

            // Children are visited in index order, depth first; null is returned when parent is
            // null or no match exists anywhere below it.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // Only children that are not of type T are searched beneath; a T whose name
                // differs is skipped together with its whole subtree.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindControlChild<T>(child, childName);
                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // Only a FrameworkElement carries a Name, so a T that is not one can never
                    // match a non-empty name.
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    // With a null or empty childName the first T met in depth-first order is
                    // returned.
                    break;
                }
            }

            return foundChild;
        }
    }
}
