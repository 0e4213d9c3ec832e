using System;

namespace GARRINIX.Multispaceinvaders.Graphics
{
    /// <summary>
    /// An entry of a menu, raising its events when the user acts on it.
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// The label shown for this entry.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A disabled entry is shown but never selected.
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Raised when the entry is chosen.
        /// </summary>
        public event EventHandler Activate;

        /// <summary>
        /// Raised when the user asks for the option on the left of this entry.
        /// </summary>
        public event EventHandler LeftOption;

        /// <summary>
        /// Raised when the user asks for the option on the right of this entry.
        /// </summary>
        public event EventHandler RightOption;

        public MenuItem(string name)
        {
            Name = name;
        }

        public void DoActivate()
        {
            Raise(Activate);
        }

        public void SelectLeftOption()
        {
            Raise(LeftOption);
        }

        public void SelectRightOption()
        {
            Raise(RightOption);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
