using System.Windows;            
using System.Windows.Controls;    
using System.Windows.Controls.Primitives; 
using System.Windows.Data;        

namespace MKB2.src.gui
{
    /// <summary>
    /// Toggle button whose checked state mirrors whether its DropDown menu is open, so closing the
    /// menu anywhere unchecks the button.
    /// </summary>
    public class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty DropDownProperty = DependencyProperty.Register(
            "DropDown", typeof(ContextMenu), typeof(DropDownButton), new UIPropertyMetadata(null));
        public DropDownButton()
        {
            // Create a binding between the ToggleButton.IsChecked property
            // and the ContextMenu.IsOpen property.

            // When the toggle button is clicked, the HANDLER sets the IsOpen
            // property of the context menu rather than opening the context
            // menu through the normal MouseRightButtonUp route.
            Binding b = new Binding("DropDown.IsOpen");
            // Source is this control, so the path follows whatever menu DropDown holds; a null
            // DropDown leaves IsChecked unset.
            b.Source = this;
            this.SetBinding(ToggleButton.IsCheckedProperty, b);
        }
        public ContextMenu DropDown
        {
            get { return (ContextMenu)GetValue(DropDownProperty); }
            set { SetValue(DropDownProperty, value); }
        }
        /// <summary>
        /// Replaces the toggle's own flip of IsChecked; the check mark follows the menu only
        /// through the binding. With no DropDown a click does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (DropDown != null)
            {
                // Placement is set before IsOpen so the menu opens directly below the button.
                DropDown.PlacementTarget = this;
                DropDown.Placement = PlacementMode.Bottom;

                DropDown.IsOpen = true;
            }
        }
    }
}
