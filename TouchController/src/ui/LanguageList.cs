/*
 * Builds a two-entry language picker from the LanguageList layout, checks the entry whose tag
 * equals AppConfig.Language, and writes the tag of any newly selected entry back to
 * AppConfig.Language. Every constructor runs the same Init, so the layout is inflated before the
 * lazily resolved langList property is first read.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using System.Collections.Generic;
using TouchController.Helper;

namespace TouchController.ui
{
    public class LanguageList : LinearLayout
    {
        private SelectBox _langList;
        /// <summary>
        /// Resolved by id inside the inflated layout and cached; if the lookup finds nothing the
        /// cache stays null and the next read searches again.
        /// </summary>
        public SelectBox langList
        {
            get
            {
                if (_langList == null)
                {
                    _langList = FindViewById<SelectBox>(Resource.Id.langList);
                }
                return _langList;
            }
        }

        public LanguageList(Context context) : base(context)
        {
            Init();
        }

        public LanguageList(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public LanguageList(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public LanguageList(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.LanguageList, this);

            FileItem chItem = new FileItem(Context);
            FileItem eItem = new FileItem(Context);

            chItem.Text = "简体中文";
            eItem.Text = "English";

            chItem.Index = 0;
            eItem.Index = 1;

            // The tag, not the display text, is what AppConfig.Language stores and is compared
            // with, so a saved language is matched by these strings.
            chItem.Tag = "L001";
            eItem.Tag = "L003";



            List<FileItem> list = new List<FileItem>() { chItem, eItem };
            langList.AddItem(chItem);
            langList.AddItem(eItem);
            langList.SelectedItemChanged += LangList_SelectedItemChanged;

            // Only the first item whose tag matches the saved language is checked; if none
            // matches, no entry starts checked.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Tag.ToString() == AppConfig.Language)
                {
                    list[i].Checked = true;
                    break;
                }
            }
        }

        private void LangList_SelectedItemChanged(object sender, EventArgs e)
        {
            AppConfig.Language = langList.SelectedItem.Tag.ToString();
        }
    }
}
