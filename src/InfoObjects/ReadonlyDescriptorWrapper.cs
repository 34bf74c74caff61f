/*
 * A PropertyDescriptor that forwards every member to the wrapped descriptor except IsReadOnly,
 * which reports the flag given at construction. The base(pd) call takes the name and attributes
 * from the wrapped descriptor, and SetValue still forwards whatever the flag says.
 */
using System;
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.ComponentModel
{
	public class ReadonlyDescriptorWrapper : PropertyDescriptor
	{
		bool _readonly;
		PropertyDescriptor _pd;

		public ReadonlyDescriptorWrapper(PropertyDescriptor pd, bool readOnly) : base(pd)
		{
			_readonly = readOnly;
			_pd = pd;
		}

		public override Type ComponentType
		{
			get { return _pd.ComponentType; }
		}

		public override bool IsReadOnly
		{
			get { return _readonly; }
		}

		public override Type PropertyType
		{
			get { return _pd.PropertyType; }
		}

		public override bool CanResetValue(object component)
		{
			return _pd.CanResetValue(component);
		}

		public override object GetValue(object component)
		{
			return _pd.GetValue(component);
		}

		public override void ResetValue(object component)
		{
			_pd.ResetValue(component);
		}

		public override void SetValue(object component, object value)
		{
			_pd.SetValue(component, value);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return _pd.ShouldSerializeValue(component);
		}
	}
}
