/*
 * Declares shared WPF routed commands, each created once in a static field and exposed through a
 * get-only property, so every window and XAML reference uses the same instance. The five Set*
 * commands carry keyboard gestures; the query, execution, permission, preview and export commands
 * have none and fire only from elements whose Command property points at them or from an explicit
 * Execute call. A routed command does nothing by itself: a CommandBinding on the focused element
 * or one of its ancestors must handle Executed, and CanExecute decides whether bound buttons and
 * the gesture are enabled.
 */
using System.Windows.Input;

namespace IxleRel.Models.GUI.Commands
{
    public static class ValdavanCommands
    {
        /// <summary>
        /// Arguments are the display text, the command name, the owner type and the gestures;
        /// Ctrl+S raises SetString wherever focus sits inside an element that binds this command.
        /// </summary>
        private static RoutedUICommand setString = new RoutedUICommand(
             "Set String",
             "SetString",
             typeof(ValdavanCommands),
             new InputGestureCollection()
             {
                        new KeyGesture(Key.S, ModifierKeys.Control, "Ctrl + S")
             });
        public static RoutedUICommand SetString
        {
            get { return setString; }
        }

        /// <summary>
        /// Ctrl+B raises SetBool under the same binding rules.
        /// </summary>
        private static RoutedUICommand setBool = new RoutedUICommand(
            "Set Bool",
            "SetBool",
            typeof(ValdavanCommands),
            new InputGestureCollection()
            {
                        new KeyGesture(Key.B, ModifierKeys.Control, "Ctrl + B")
            });
        public static RoutedUICommand SetBool
        {
            get { return setBool; }
        }

        private static RoutedUICommand setInt = new RoutedUICommand(
            "Set Int",
            "SetInt",
            typeof(ValdavanCommands),
            new InputGestureCollection()
            {
                        new KeyGesture(Key.I, ModifierKeys.Control, "Ctrl + I")
            });
        public static RoutedUICommand SetInt
        {
            get { return setInt; }
        }

        /// <summary>
        /// SetDecimal uses Ctrl+R, since Ctrl+D already belongs to SetDate below.
        /// </summary>
        private static RoutedUICommand setDecimal = new RoutedUICommand(
            "Set Decimal",
            "SetDecimal",
            typeof(ValdavanCommands),
            new InputGestureCollection()
            {
                        new KeyGesture(Key.R, ModifierKeys.Control, "Ctrl + R")
            });
        public static RoutedUICommand SetDecimal
        {
            get { return setDecimal; }
        }

        /// <summary>
        /// Ctrl+D raises SetDate.
        /// </summary>
        private static RoutedUICommand setDate = new RoutedUICommand(
            "Set Date",
            "SetDate",
            typeof(ValdavanCommands),
            new InputGestureCollection()
            {
                        new KeyGesture(Key.D, ModifierKeys.Control, "Ctrl + D")
            });
        public static RoutedUICommand SetDate
        {
            get { return setDate; }
        }

        /// <summary>
        /// Built without a gesture collection, so no key combination triggers it.
        /// </summary>
        private static RoutedUICommand addNewQuery = new RoutedUICommand(
            "Add New Query",
            "AddNewQuery",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand AddNewQuery
        {
            get { return addNewQuery; }
        }

        private static RoutedUICommand editQuery = new RoutedUICommand(
            "Edit Query",
            "EditQuery",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand EditQuery
        {
            get { return editQuery; }
        }

        private static RoutedUICommand copyQuery = new RoutedUICommand(
            "Copy Query",
            "CopyQuery",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand CopyQuery
        {
            get { return copyQuery; }
        }

        /// <summary>
        /// The name passed here is "Delete Query" with a space, unlike the text-free names of the
        /// other commands, so code matching commands by Name must use that exact string.
        /// </summary>
        private static RoutedUICommand deleteQuery = new RoutedUICommand(
            "Delete Query",
            "Delete Query",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand DeleteQuery
        {
            get { return deleteQuery; }
        }

        /// <summary>
        /// Text and name are both "ExecuteSelected" without a space, so a menu item that takes its
        /// header from the command shows it that way.
        /// </summary>
        private static RoutedUICommand executeSelected = new RoutedUICommand(
            "ExecuteSelected",
            "ExecuteSelected",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand ExecuteSelected
        {
            get { return executeSelected; }
        }

        private static RoutedUICommand executeAll = new RoutedUICommand(
            "ExecuteAll",
            "ExecuteAll",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand ExecuteAll
        {
            get { return executeAll; }
        }

        private static RoutedUICommand addPermissions = new RoutedUICommand(
            "AddPermissions",
            "AddPermissions",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand AddPermissions
        {
            get { return addPermissions; }
        }

        private static RoutedUICommand previewERPDocument = new RoutedUICommand(
            "PreviewERPDocument",
            "PreviewERPDocument",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand PreviewERPDocument
        {
            get { return previewERPDocument; }
        }

        /// <summary>
        /// No gesture is attached; Ctrl+S is already taken by SetString.
        /// </summary>
        private static RoutedUICommand saveResultToExcel = new RoutedUICommand(
            "SaveResultToExcel",
            "SaveResultToExcel",
            typeof(ValdavanCommands)
            );

        public static RoutedUICommand SaveResultToExcel
        {
            get { return saveResultToExcel; }
        }
    }
}
