/*
 * Reference measurement instructions: after the XAML loads, one of two instruction lists is
 * inserted right after the header of the flow document. The IsDsh100TestCell flag from the base
 * class picks between InstructionListDsh100 and InstructionListGeneral.
 */
using SpectanoAnalyzerSuite.Common.Interfaces;
using System.Windows;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    /// Interaction logic for ReferenceMeasurementInstructionsControl.xaml
    /// </summary>
    public partial class ReferenceMeasurementInstructionsControl : BaseInstructionsControl
    {
        public ReferenceMeasurementInstructionsControl(ISpectanoApp spectanoApp) : base(spectanoApp)
        {
            InitializeComponent();
            // This must follow InitializeComponent, because it uses the named blocks that loading
            // the XAML creates.
            SetupInstructionList();
        }

        protected override void SetupInstructionList()
        {
            base.SetupInstructionList();
            InstructionFlowDocument.Blocks.InsertAfter(InstructionHeader, IsDsh100TestCell ? InstructionListDsh100 : InstructionListGeneral);
        }
        /// <summary>
        /// Takes both lists out of the document; removing a block that is not in the collection
        /// does nothing.
        /// </summary>
        protected override void InitializeInstructionList()
        {
            InstructionFlowDocument.Blocks.Remove(InstructionListGeneral);
            InstructionFlowDocument.Blocks.Remove(InstructionListDsh100);
        }


    }
}
