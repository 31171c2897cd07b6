/*
 * Lets a model element expose properties through getter, setter and existence delegates registered
 * per CorePropertyTag. Each delegate takes an ItemId that selects a sub-item, with 0 standing for
 * the element itself. Setting a value runs the registered setter and then raises UpdatedProperty
 * with the container id, the tag and the item id. The Id is created lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public class PropertyContainer : IElement, IPropertyContainer
	{
		public FuplaId Id
		{
			// A copy whose _id was cleared gets a new id the first time it is read.
			get { return _id ?? (_id = new FuplaId()); }
		}
		protected FuplaId _id = null;
		
		/// <summary>
		/// Shallow copy with a fresh lazy id, an empty property table and no event subscribers.
		/// Properties have to be registered again on the copy before GetPropertyValue can read
		/// them.
		/// </summary>
		protected PropertyContainer DeepCopy()
		{
			PropertyContainer copy = (PropertyContainer)MemberwiseClone();
			copy._id = null;
			copy._propertyEntries = new Dictionary<CorePropertyTag, PropertyEntry>();
			copy.UpdatedProperty = null;
			return copy;
		}

		public event UpdatedPropertyEventHandler UpdatedProperty;

		/// <summary>
		/// Registering a tag again replaces the earlier delegates. Without a hasProperty predicate,
		/// the entry reports the property only for item 0.
		/// </summary>
		public void RegisterProperty(CorePropertyTag property, Action<ItemId, object> setValue, Func<ItemId, object> getValue, Func<ItemId, bool> hasProperty = null)
		{
			// Remove any existing registered property
			_propertyEntries.Remove(property);
			
			// Creates a new entry
			PropertyEntry entry = new PropertyEntry(setValue, getValue, hasProperty ?? defaultHasProperty);
			
			//Puts it into the map
			_propertyEntries.Add(property, entry);
		}
		
		/// <summary>
		/// hasProperty default predicate, returns true if the passed ItemID is 0, else returns false. 
		/// </summary>
		private bool defaultHasProperty(ItemId itemId)
		{
			return itemId == 0;
		}

		public void SetPropertyValue(CorePropertyTag property, ItemId itemId, object value)
		{
			PropertyEntry entry;
			if (!_propertyEntries.TryGetValue(property, out entry))
				return;
			
			// Both operands are typed object, so this compares references. A boxed number equal in
			// value to the current one still counts as a change and raises the event.
			if (entry.GetValue(itemId) == value)
				return;
			
			// Update current value
			entry.SetValue(itemId, value);
			
			// Call the UpdatedProperty delegate
			if (UpdatedProperty != null)
				UpdatedProperty(Id, property, itemId);
		}

		public void SetPropertyValue(CorePropertyTag property, object value)
		{
			SetPropertyValue(property, 0, value);
		}
		
		public object GetPropertyValue(CorePropertyTag property, ItemId itemId)
		{
			PropertyEntry entry;
			// Reading a tag that was never registered throws here, whereas HasProperty returns
			// false for it.
			if (!_propertyEntries.TryGetValue(property, out entry))
                throw new InvalidEnumArgumentException("PropertyContainer::GetPropertyValue error : the target container doesn't define the property " + property);

			return entry.GetValue(itemId);
		}

		public object GetPropertyValue(CorePropertyTag property)
		{
			return GetPropertyValue(property, 0);
		}

		public bool HasProperty(CorePropertyTag property, ItemId itemId)
		{
			PropertyEntry entry;
			if (!_propertyEntries.TryGetValue(property, out entry))
				return false;

			return entry.HasProperty(itemId);
		}

		public bool HasProperty(CorePropertyTag property)
		{
			return HasProperty(property, 0);
		}

		private Dictionary<CorePropertyTag, PropertyEntry> _propertyEntries = new Dictionary<CorePropertyTag, PropertyEntry>();
		
		private class PropertyEntry
		{
			public Action<ItemId, object> SetValue { get; private set; }

			public Func<ItemId, object> GetValue { get; private set; }
			
			public Func<ItemId, bool> HasProperty { get; private set; }
			
			public PropertyEntry(Action<ItemId, object> setValueDelegate, Func<ItemId, object> getValueDelegate, Func<ItemId, bool> hasPropertyDelegate)
			{
				SetValue = setValueDelegate;
				GetValue = getValueDelegate;
				HasProperty = hasPropertyDelegate;
			}
		}
	}
}
