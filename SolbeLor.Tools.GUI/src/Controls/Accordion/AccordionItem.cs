/*
 * A plain accordion entry with header and content. Each instance gets its own Guid, which can be
 * compared to decide which entry is expanded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;

namespace SolbeLor.Tools.GUI.Controls.Accordion
{
    [ContentProperty(nameof(Content))]
    [ExcludeFromCodeCoverage]
    public class AccordionItem
    {        
        public Guid Id { get; private set; }
        public object Header { get; set; }
        public object Content{ get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccordionItem"/> class.
        /// </summary>
        public AccordionItem()
        {
            // A fresh Guid per instance means two items with equal headers still have distinct
            // identities.
            this.Id = System.Guid.NewGuid();
        }       
    }
}
