/*
 * Flow chart control whose hosted controls are cleared before disposal and which takes the arrow
 * keys as its own input.
 */
using System.Windows.Forms;
using MindFusion.FlowChartX;

namespace IRPresentation.UserControls
{
	public class MyFlowChart : FlowChart
	{
		public MyFlowChart() : base()
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.ControlHosts.Clear();
			base.Dispose (disposing);
		}

        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            // Returning true keeps Windows Forms from using arrow keys for focus moves, so they
            // reach the chart's key handling.
            bool isInputKey = true;
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    break;
                default:
                    isInputKey = base.IsInputKey(keyData);
                    break;
            }

            return isInputKey;
        }

	}
}
