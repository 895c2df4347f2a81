// Stand-in for the two MahApps.Metro controls GUIHelper uses; NuGet does not serve the package
// here. Plain WPF controls with only the members GUIHelper sets and reads: no template, no
// behaviour. WPF doesn't run under Mono, so this only has to build.
using System;
using System.Globalization;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class NumericUpDown : Control
    {
        public NumberStyles ParsingNumberStyle { get; set; }
        public CultureInfo Culture { get; set; }
        public double? Value { get; set; }
    }

    public class DateTimePicker : Control
    {
        public CultureInfo Culture { get; set; }
        public DateTime? SelectedDateTime { get; set; }
    }
}
