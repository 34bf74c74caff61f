/*
 * A list of Info items that hooks each added item's PropertyChanged and forwards it to
 * ConfigurationInfo.Instance, unhooking on Clear, Remove and RemoveAt. These methods hide rather
 * than override List<T>, so the hooking happens only for calls made through an
 * InfoCollection-typed reference.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Neurotec.ClusterConfigurator.InfoObjects
{
	public class InfoCollection<T> : System.Collections.Generic.List<T> where T : Info
	{
		public void Add(T info)
		{
			info.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
			base.Add(info);
		}

		private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ConfigurationInfo.Instance.NotifyModelItemPropertyChanged(sender, e);
		}

		new public void Clear()
		{
			foreach (T item in this)
			{
				item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
			}
			base.Clear();
		}

		new public void Remove(T info)
		{
			info.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
			base.Remove(info);
		}

        new public void RemoveAt(int index)
        {
            T info = base[index];
            info.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            base.RemoveAt(index);
        }


	}
}
