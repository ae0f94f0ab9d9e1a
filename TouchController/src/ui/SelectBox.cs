/*
 * Keeps at most one FileItem checked among those in the inflated list container, much like a radio
 * group. AddItem moves items into that container and hooks their check events. The handler then
 * keeps a single selection by unchecking the previous item or re-checking the selected one. The
 * SelectedItem setter raises SelectedItemChanged whenever a non-null item becomes selected.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace TouchController.ui
{
    public class SelectBox : LinearLayout
    {
        private LinearLayout _lstBox;
        private FileItem _selectedItem;

        public LinearLayout lstBox
        {
            get
            {
                // Looked up lazily because this child exists only after Init has inflated the
                // layout into this view.
                if(_lstBox == null)
                {
                    _lstBox = (LinearLayout)FindViewById(Resource.Id.lstBox);
                }
                return _lstBox;
            }
        }
        public FileItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if(value == null && _selectedItem != null)
                {
                    _selectedItem.Checked = false;
                }
                _selectedItem = value;

                // No event is raised when the selection is cleared, only when an item is assigned.
                if(SelectedItemChanged != null && SelectedItem != null)
                {
                    SelectedItemChanged(SelectedItem,null);
                }
            }
        }

        public event EventHandler SelectedItemChanged;

        public SelectBox(Context context) : base(context)
        {
            Init();
        }

        public SelectBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SelectBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public SelectBox(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.item_selectBox, this);
        }
        public void AddItem(FileItem item)
        {
            // An item already in the list is not added again; an item held by another parent is
            // detached first, because an Android view can have only one parent.
            if(item.Parent != lstBox)
            {
                if(item.Parent != null)
                {
                    ((ViewGroup)item.Parent).RemoveView(item);
                }

                lstBox.AddView(item);
            }

            item.CheckedChange += Btn_CheckedChange;
        }

        private void Btn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            FileItem btn = sender as FileItem;
            if (!btn.Checked)
            {
                if(SelectedItem != null)
                {
                    // Unchecking the item that is currently selected is undone, so tapping it
                    // again cannot clear the selection.
                    if (SelectedItem.Index == btn.Index)
                    {
                        btn.Checked = true;
                        return;
                    }
                }

                SelectedItem = null;
            }
            else
            {
                // A different item became checked, so the previous selection is cleared and
                // unchecked before the new item is stored.
                if (SelectedItem != null && btn.Index != SelectedItem.Index)
                {
                    var tmp = SelectedItem;
                    SelectedItem = null;
                    tmp.Checked = false;
                }

                // This assignment raises SelectedItemChanged with the new item as the sender.
                SelectedItem = btn;
            }
        }
    }
}
