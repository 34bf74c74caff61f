/*
 * Holds one advisor message: its text, a MessageType, the model items it concerns and an optional
 * property name. The constructor overloads funnel into the array constructor, and Equals compares
 * messages by value rather than by reference.
 */
namespace Neurotec.ClusterConfigurator.Model
{
	public class AdvisorMessage
	{
		/// <summary>
		/// Starts with an empty RelatedObjects array, leaving Message and TargetProperty null.
		/// </summary>
		public AdvisorMessage()
		{
			RelatedObjects = new ModelItem[0];
		}

		public AdvisorMessage(MessageType type, string message, ModelItem[] relatedObjects)
		{
			TargetProperty = null;
			Type = type;
			Message = message;
			// The caller's array is stored as given, and null is accepted; Equals treats two null
			// arrays as equal.
			RelatedObjects = relatedObjects;
		}

		public AdvisorMessage(MessageType type, string message)
			: this(type, message, new ModelItem[] { })
		{
		}

		public AdvisorMessage(MessageType type, string message, ModelItem info)
			: this(type, message, new ModelItem[] { info })
		{
		}

		public AdvisorMessage(MessageType type, string message, ModelItem info, string targetProperty)
			: this(type, message, info)
		{
			TargetProperty = targetProperty;
		}

		public AdvisorMessage(MessageType type, string message, ModelItem info1, ModelItem info2)
			: this(type, message, new ModelItem[] { info1, info2 })
		{
		}

		public AdvisorMessage(MessageType type, string message, ModelItem info1, ModelItem info2, string targetProperty)
			: this(type, message, new ModelItem[] { info1, info2 })
		{
			TargetProperty = targetProperty;
		}

		public ModelItem[] RelatedObjects { get; set; }

		public string Message { get; set; }

		public MessageType Type { get; set; }

		public string TargetProperty { get; set; }

		public override bool Equals(object obj)
		{
			var o = obj as AdvisorMessage;
			if (o != null)
			{
				if (Message != o.Message)
				{
					return false;
				}
				if (Type != o.Type)
				{
					return false;
				}
				if (TargetProperty != o.TargetProperty)
				{
					return false;
				}
				// Related items are compared pairwise in order with !=, so the same items in
				// another order make the messages unequal; if either array is null, both must be.
				if (RelatedObjects != null && o.RelatedObjects != null)
				{
					if (RelatedObjects.Length != o.RelatedObjects.Length)
					{
						return false;
					}
					for (int i = 0; i < RelatedObjects.Length; i++)
					{
						if (RelatedObjects[i] != o.RelatedObjects[i])
						{
							return false;
						}
					}
				}
				else
				{
					return RelatedObjects == o.RelatedObjects;
				}
				return true;
			}

			// Any object that is not an AdvisorMessage falls back to reference equality, which is
			// false.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Hashing uses only Message, so equal messages get equal hashes; Message must be
			// non-null here.
			return Message.GetHashCode();
		}
	}
}
