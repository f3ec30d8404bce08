using System;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     A tile of a <see cref="TilesListBox"/>, known by its <see cref="Id"/>.
    /// </summary>
    public class ListBoxTile : ContentControl
    {
        public ListBoxTile() : this(Guid.NewGuid())
        {
        }

        public ListBoxTile(Guid id)
        {
            this.Id = id;
        }

        public Guid Id { get; }
    }
}
