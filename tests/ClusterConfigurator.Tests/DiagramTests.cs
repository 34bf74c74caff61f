/*
 * Checks that the cluster diagram control disposes the buttons it created for one model when a
 * different model is assigned. It captures those buttons before the swap and inspects them
 * afterwards.
 */
using System.Linq;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Controls;
using Neurotec.ClusterConfigurator.Model;
using Xunit;

namespace Neurotec.ClusterConfigurator.Tests
{
	public class DiagramTests
	{
		[Fact]
		public void DiagramDisposesTheRemoveButtonsItReplaces()
		{
			ModelView model = new ModelView();
			model.AddNewAccelerator();
			model.AddAdditionalAccelerator();
			using (ClusterViewControl view = new ClusterViewControl())
			{
				view.ModelView = model;
				Button[] buttons = view.Controls.OfType<Button>().ToArray();
				Assert.NotEmpty(buttons);
				// A fresh, empty model replaces the diagram contents, so each button captured
				// above is expected to be disposed by now.
				view.ModelView = new ModelView();
				Assert.All(buttons, x => Assert.True(x.IsDisposed));
			}
		}
	}
}
