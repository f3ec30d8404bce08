using System;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     One choice of a <see cref="CommandDialog"/>: a title, an explanation and what choosing it does.
    /// </summary>
    public class CommandButton
    {
        public string Header { get; set; }

        public string Description { get; set; }

        /// <summary>
        ///     Run when the user chooses this button.
        /// </summary>
        public Action Command { get; set; }
    }
}
