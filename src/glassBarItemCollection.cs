/*
 * Holds the bar's items in order. Adding an item, or replacing one through the indexer, first
 * makes the bar its Owner, which sizes the item from the renderer and lets it repaint the bar.
 * Every add, replace or remove then invalidates the whole bar, so the layout is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace dwmGlassBar
{
    [Serializable]
    public class glassBarItemCollection : CollectionBase
    {
        public glassBar _owner;
        
        public glassBarItemCollection(glassBar owner)
        {
            _owner = owner;
        }
        
        public glassBarItem this[int index]
        {
            get
            {
                // An empty collection returns null for any index. A non-empty one throws for an
                // out-of-range index, as the inner list does.
                if (this.List.Count > 0)
                    return (glassBarItem)this.List[index];
                else
                    return null;
            }
            set
            {
                if (this.List[index] != value)
                {
                    // Like Add, the new item takes the bar as owner before it is stored.
                    value.Owner = this._owner;
                    this.List[index] = value;
                    this.AlertChanged();
                }
            }
        }
        
        public int Add(glassBarItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Owner is set before the item is stored, so its size is already known when the bar
            // next paints.
            item.Owner = this._owner;

            int num = base.List.Add(item);
            
            this.OnAddItem(num, item);

            return num;
        }
        
        public void Remove(glassBarItem item)
        {   
            base.List.Remove(item);
            this.AlertChanged();
        }
        
        private void AlertChanged()
        {
            if (this._owner != null)
                _owner.Invalidate();
        }

        private void OnAddItem(int index, object value)
        {
            base.OnInsertComplete(index, value);
            this.AlertChanged();
        }

        private void OnRemoveItem(int index, object value)
        {
            base.OnRemoveComplete(index, value);
            this.AlertChanged();
        }
    }
}
