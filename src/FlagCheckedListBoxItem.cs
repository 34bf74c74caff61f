/*
 * A list-box entry pairing an integer flag value with a caption, with bit tests used to tell
 * single flags from composite values.
 */
namespace Neurotec.ClusterConfigurator
{
	public class FlagCheckedListBoxItem
	{
		public int value;

		public string caption;

		public FlagCheckedListBoxItem(int value, string caption)
		{
			this.value = value;
			this.caption = caption;
		}

		public override string ToString()
		{
			return this.caption;
		}

		public bool IsFlag
		{
			get
			{
				// Checks for a single bit: 4 & 3 = 0 is a flag, but 6 & 5 = 4 is not. A value of 0
				// also passes.
				return (this.value & this.value - 1) == 0;
			}
		}

		public bool IsMemberFlag(FlagCheckedListBoxItem composite)
		{
			// For example, an item of 2 is a member of composite 6, because 2 & 6 = 2.
			return this.IsFlag && (this.value & composite.value) == this.value;
		}
	}
}
