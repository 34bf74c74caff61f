using System;
using System.Windows.Forms;

namespace Neurotec.ClusterConfigurator.Design
{
	/// <summary>
	/// Checked list of the single flags of a flags enum: EnumValue checks the flags a value holds and
	/// gives back the combination that is checked.
	/// </summary>
	public class FlagCheckedListBox : CheckedListBox
	{
		private Type _enumType;

		public FlagCheckedListBox()
		{
			CheckOnClick = true;
		}

		public Enum EnumValue
		{
			get
			{
				if (_enumType == null)
				{
					return null;
				}
				int value = 0;
				foreach (FlagCheckedListBoxItem item in CheckedItems)
				{
					value |= item.value;
				}
				return (Enum)Enum.ToObject(_enumType, value);
			}
			set
			{
				_enumType = value.GetType();
				FlagCheckedListBoxItem composite = new FlagCheckedListBoxItem(Convert.ToInt32(value), value.ToString());
				Items.Clear();
				// Zero and composite members are left out: unchecking every flag gives zero.
				foreach (object member in Enum.GetValues(_enumType))
				{
					FlagCheckedListBoxItem item = new FlagCheckedListBoxItem(Convert.ToInt32(member), Enum.GetName(_enumType, member));
					if (item.value != 0 && item.IsFlag)
					{
						Items.Add(item, item.IsMemberFlag(composite));
					}
				}
			}
		}
	}
}
