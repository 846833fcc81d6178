using System;

namespace Hive
{
    public class Button
    {
        public string Text { get; set; }  // Main text for the button
        public Action SelectedAction { get; set; } // Action when clicked
    }

}
