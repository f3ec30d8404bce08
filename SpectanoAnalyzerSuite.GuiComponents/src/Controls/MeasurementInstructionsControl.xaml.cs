/*
 * Shows measurement instructions by inserting either the Dsh100 or the general instruction list
 * after the header, depending on the test cell.
 */
using SpectanoAnalyzerSuite.Common.Interfaces;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    public partial class MeasurementInstructionsControl
    {

        public MeasurementInstructionsControl(ISpectanoApp spectanoApp) : base(spectanoApp)
        {
            InitializeComponent();
            // Runs after InitializeComponent, because it uses the named blocks that the XAML
            // creates.
            SetupInstructionList();
        }

        protected override void SetupInstructionList()
        {
            base.SetupInstructionList();
            InstructionFlowDocument.Blocks.InsertAfter(InstructionHeader, IsDsh100TestCell ? InstructionListDsh100 : InstructionListGeneral);
        }

        protected override void InitializeInstructionList()
        {
            // Both lists are removed, so each later setup leaves only one of them in the document.
            InstructionFlowDocument.Blocks.Remove(InstructionListGeneral);
            InstructionFlowDocument.Blocks.Remove(InstructionListDsh100);
        }

    }
}
