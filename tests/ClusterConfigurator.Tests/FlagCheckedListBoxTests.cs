/*
 * Checks that FlagCheckedListBox turns a LogMethod flag value into checked items, and rebuilds the
 * value from the checks after they change.
 */
using Neurotec.ClusterConfigurator.Design;
using Neurotec.ClusterConfigurator.Model;
using Xunit;

namespace Neurotec.ClusterConfigurator.Tests
{
	public class FlagCheckedListBoxTests
	{
		[Fact]
		public void GivesBackTheCheckedCombination()
		{
			using (FlagCheckedListBox list = new FlagCheckedListBox())
			{
				list.EnumValue = LogMethod.Stdout | LogMethod.file;
				Assert.Equal(5, list.Items.Count);
				Assert.Equal(2, list.CheckedItems.Count);
				Assert.Equal(LogMethod.Stdout | LogMethod.file, list.EnumValue);

				// The expected result shows the item order: index 0 is Stdout and index 1 is
				// stderr.
				list.SetItemChecked(0, false);
				list.SetItemChecked(1, true);
				Assert.Equal(LogMethod.stderr | LogMethod.file, list.EnumValue);
			}
		}
	}
}
