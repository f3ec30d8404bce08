/*
 * A grid column whose header shows the title of an associated IColumn and which carries an
 * arbitrary tag. Setting either value raises PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using SolbeLor.Tools.CursorGrid.Interfaces;

namespace SolbeLor.Tools.CursorGrid.Helper
{
    public class TaggedGridViewColumn : GridViewColumn
    {
        /// <summary>
        /// Created once in the constructor and used as the Header; the BaseColumn setter later
        /// writes its text.
        /// </summary>
        private readonly TextBlock headerBlock;

        private IColumn baseColumn;

        /// <summary>
        /// Associated IColumn column.
        /// </summary>
        public IColumn BaseColumn
        {
            get => baseColumn;
            // ReSharper disable once UnusedMember.Global
            set
            {
                // The same instance returns early, with no notification and no header update.
                if (ReferenceEquals(baseColumn, value))
                    return;
                baseColumn = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BaseColumn)));
                // update text
                headerBlock.Text = baseColumn?.Title;
            }
        }

        private object tag;

        /// <summary>
        /// Tag value
        /// </summary>
        [CanBeNull]
        public object Tag
        {
            get => tag;
            set
            {
                // Equals compares by value, so assigning a new box holding the same int 3 raises
                // no notification.
                if (Equals(tag, value))
                    return;
                tag = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Tag)));
            }
        }

        public TaggedGridViewColumn()
        {
            // prepare content
            headerBlock = new TextBlock {Margin = new Thickness(5, 0, 5, 0)};
            Header = headerBlock;
        }
    }
}
