namespace ManagedWpfUI
{
    using System;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// A toggle button whose user clicks raise MyToggleButtonChecked or MyToggleButtonUnchecked.
    /// SilentIsChecked shows a state, or reverts a refused change, without raising them.
    /// </summary>
    public class MyToggleButton : ToggleButton
    {
        public event EventHandler MyToggleButtonChecked;

        public event EventHandler MyToggleButtonUnchecked;

        public bool SilentIsChecked
        {
            get { return this.IsChecked == true; }
            set { this.IsChecked = value; }
        }

        /// <summary>
        /// Runs only for a click, never when IsChecked is set in code.
        /// </summary>
        protected override void OnToggle()
        {
            base.OnToggle();
            var handler = this.IsChecked == true ? this.MyToggleButtonChecked : this.MyToggleButtonUnchecked;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
