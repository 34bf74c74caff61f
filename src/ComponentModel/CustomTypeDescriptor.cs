/*
 * Supplies a base class for ICustomTypeDescriptor in which every member hands the request back to
 * the static TypeDescriptor methods for this instance. The true argument in each call makes
 * TypeDescriptor skip this object's own descriptor, so the calls do not recurse into these
 * overrides. Subclasses override only the members they need to change.
 */
using System;
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.ComponentModel
{
	public abstract class CustomTypeDescriptor : ICustomTypeDescriptor
	{
		public virtual AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public virtual string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public virtual string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public virtual TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public virtual EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public virtual PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		public virtual object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public virtual EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public virtual EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		/// <summary>
		/// Routes through the attribute overload, so a subclass that overrides
		/// GetProperties(Attribute[]) also changes this parameterless call.
		/// </summary>
		public virtual PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(null);
		}

		/// <summary>
		/// Returns the descriptor itself as the owner of every property.
		/// </summary>
		public virtual object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		public virtual PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return TypeDescriptor.GetProperties(this, attributes, true);
		}
	}
}
