/*
 * A view that lists the used preset slots of the global current device (CSysMess.CurMess) in a
 * SelectBox and holds a load button. ResetIndex rebuilds the list from PresetFlag and
 * ArchiveNames, matched by slot index. Each FileItem keeps its slot number in Index, so a slot's
 * number stays the same even when the slots before it are unused.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using DevOperate;

namespace TouchController.ui
{
    /// <summary>
    /// The scene (preset) view: one FileItem per used preset slot of the current device and the
    /// load button.
    /// </summary>
    public class SceneLayout : LinearLayout
    {
        private SelectBox _lstFile;
        private Button _btnLoad;

        public SelectBox lstFile
        {
            get
            {
                if (_lstFile == null)
                {
                    _lstFile = FindViewById<SelectBox>(Resource.Id.lstFile);
                }
                return _lstFile;
            }
        }

        public Button btnLoad
        {
            get
            {
                if (_btnLoad == null)
                {
                    _btnLoad = FindViewById<Button>(Resource.Id.btnLoad);
                }
                return _btnLoad;
            }
        }

        public SceneLayout(Context context) : base(context)
        {
            Init();
        }

        public SceneLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SceneLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public SceneLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.SceneLayout, this, true);
        }

        /// <summary>
        /// Clears the pick and lists again the slots whose PresetFlag is set, each with its slot
        /// number as Index and its name from ArchiveNames.
        /// </summary>
        public void ResetIndex()
        {
            // The pick is cleared before the items are removed, so nothing stays selected that is
            // no longer listed. With no current device or no flags, the list is left empty.
            lstFile.SelectedItem = null;
            lstFile.lstBox.RemoveAllViews();
            DevMess mess = CSysMess.CurMess;
            if (mess == null || mess.PresetFlag == null)
            {
                return;
            }
            for (int i = 0; i < mess.PresetFlag.Length; i++)
            {
                // Zero marks an unused slot. Any other value counts as used.
                if (mess.PresetFlag[i] == 0)
                {
                    continue;
                }
                string name = "";
                // A name is optional for each slot: an ArchiveNames array that is missing, shorter
                // than PresetFlag, or null at that entry gives an empty name.
                if (mess.ArchiveNames != null && i < mess.ArchiveNames.Length && mess.ArchiveNames[i] != null)
                {
                    // NULs are cut from both ends of the fixed-width name first, then whitespace.
                    // For example, "Live\0\0\0\0" becomes "Live".
                    name = mess.ArchiveNames[i].Trim('\0').Trim();
                }
                FileItem item = new FileItem(Context);
                item.Index = i;
                // Slot 3 named Live shows as "3. Live", and an unnamed slot 3 shows as "3. ".
                item.Text = string.Format("{0}. {1}", i, name);
                lstFile.AddItem(item);
            }
        }
    }
}
