/*
 * A property-grid drop-down editor for flag enums, which edits the value in a checked list box.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using Neurotec.ClusterConfigurator.Design;

namespace Neurotec.ClusterConfigurator
{
	public class FlagEnumUIEditor : UITypeEditor
	{
		/// <summary>
		/// One list box is created per editor and reused for every edit.
		/// </summary>
		FlagCheckedListBox flagEnumCB;

		public FlagEnumUIEditor()
		{
			flagEnumCB = new FlagCheckedListBox();
			flagEnumCB.BorderStyle = BorderStyle.None;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
		{
			if ((context != null) && (context.Instance != null) && (provider != null))
			{
				IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

				if (edSvc != null)
				{
					// Converts the boxed value to the property's own enum type before loading it
					// into the list.
					Enum currentValue = (Enum)Convert.ChangeType(value, context.PropertyDescriptor.PropertyType);

					flagEnumCB.EnumValue = currentValue;
					// DropDownControl blocks until the drop-down closes, so the value read next is
					// the user's edited result.
					edSvc.DropDownControl(flagEnumCB);

					return flagEnumCB.EnumValue;
				}
			}
			// Without a context, an instance, a provider or the editor service, null is returned.
			return null;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}
	}
}
