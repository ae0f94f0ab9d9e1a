/*
 * Launcher splash activity in landscape that stores the display size in static ScreenWidth and
 * ScreenHeight, and applies immersive full-screen flags on every resume. On its first resume it
 * loads device, module, default-value and language tables from bundled XML assets on a pool
 * thread. Module and default-value rows are split per product id into CSysMess tables, and then
 * MainActivity is started on the main thread and the splash finishes. When launched with
 * BroughtToFront it finishes at once instead of loading.
 */
using System.Threading;
using System.Data;

using Android.App;
using Android.Content;
using Android.Content.PM;
using TouchController.activity;
using Android.Util;
using Android.Views;
using System.IO;
using Java.Lang;
using TouchController.Helper;
using DevOperate;
using System;

namespace TouchController.ui
{
    [Activity(Label = "Touch Controller"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , ScreenOrientation = ScreenOrientation.SensorLandscape
        , Theme = "@style/Theme.Splash"
        , AlwaysRetainTaskState = true
        , LaunchMode = LaunchMode.SingleTask
        , ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Keyboard)]
    public class BeginningActivity : MyActivity
    {
        /// <summary>
        /// Set in OnCreate; AutoProSeekBar divides it to size each strip, so it reads 0 before this
        /// activity has been created.
        /// </summary>
        public static int ScreenWidth { get; private set; }

        public static int ScreenHeight { get; private set; }

        private bool loading;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_start);
            DisplayMetrics dm = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(dm);
            ScreenWidth = dm.WidthPixels;
            ScreenHeight = dm.HeightPixels;
            // The metrics are recorded before this check, so they are refreshed even when the
            // instance finishes at once.
            if (Intent.Flags.HasFlag(ActivityFlags.BroughtToFront))
            {
                this.Finish();
                return;
            }
        }

        public void ResetStyle()
        {
            // Hides the status and navigation bars in sticky immersive mode; it is reapplied on
            // every resume.
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable
                    | SystemUiFlags.LayoutHideNavigation
                    | SystemUiFlags.ImmersiveSticky
                    | SystemUiFlags.HideNavigation
                    | SystemUiFlags.Fullscreen);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ResetStyle();
            // Loading runs once, on a pool thread to keep XML parsing off the UI thread; Init then
            // posts back to the main thread for navigation.
            if (loading)
                return;
            loading = true;
            ThreadPool.QueueUserWorkItem(obj =>
            {
                Init();
            });
        }
        /// <summary>
        /// Runs on the first resume of each splash, so the CSysMess tables are rebuilt each time
        /// the app starts.
        /// </summary>
        public void Init()
        {
            // All eight streams stay open until loading ends; each schema file is read before its
            // paired data file so the table has columns when rows arrive.
            using (Stream streamDt = Assets.Open("xml/DefValueDt.xml"))
            using (Stream streamDtData = Assets.Open("xml/DefValueDtData.xml"))
            using (Stream streamList = Assets.Open("xml/DevList.xml"))
            using (Stream streamListData = Assets.Open("xml/DevListData.xml"))
            using (Stream streamModuleDt = Assets.Open("xml/ModuleDt.xml"))
            using (Stream streamModuleData = Assets.Open("xml/ModuleDtData.xml"))
            using (Stream streamLanguageDt = Assets.Open("xml/LanguageDt.xml"))
            using (Stream streamLanguageData = Assets.Open("xml/LanguageDtData.xml"))
            {
                DataTable dtList = new DataTable();
                dtList.ReadXmlSchema(streamList);
                dtList.ReadXml(streamListData);
                DataTable dtModule = new DataTable();
                DataTable dtValue = new DataTable();
                DataTable dtLanguage = new DataTable();
                dtModule.ReadXmlSchema(streamModuleDt);
                dtValue.ReadXmlSchema(streamDt);
                dtLanguage.ReadXmlSchema(streamLanguageDt);
                dtModule.ReadXml(streamModuleData);
                dtValue.ReadXml(streamDtData);
                dtLanguage.ReadXml(streamLanguageData);
                AppConfig.Init(dtLanguage);

                CSysMess.DevListDt = dtList;
                foreach (DataRow row in dtList.Rows)
                {
                    // A non-numeric or negative proId throws here, the exception escapes Init, and
                    // MainActivity is never started.
                    UInt32 proId = System.Convert.ToUInt32(row["proId"].ToString());
                    // Clone copies the columns but no rows, so a product with no matching rows
                    // still gets an empty table with the full schema.
                    DataTable dtModuleTmp = dtModule.Clone();
                    DataTable dtValueTmp = dtValue.Clone();
                    // The filter compares proid with the quoted id text, for example proid='3';
                    // rows are copied through ItemArray because a DataRow belongs to only one
                    // table.
                    DataRow[] rowModules = dtModule.Select("proid='" + proId + "'");
                    DataRow[] rowValue = dtValue.Select("proid='" + proId + "'");
                    for (int i = 0; i < rowModules.Length; i++)
                    {
                        dtModuleTmp.Rows.Add(rowModules[i].ItemArray);
                    }
                    for (int i = 0; i < rowValue.Length; i++)
                    {
                        dtValueTmp.Rows.Add(rowValue[i].ItemArray);
                    }
                    CSysMess.ModuleDt[proId] = dtModuleTmp;
                    CSysMess.DefValueDt[proId] = dtValueTmp;
                }
            }
            // The activity switch is posted to the main thread; finishing afterwards removes the
            // splash from the back stack.
            ExtHelper.PostToMainThread(this, () =>
            {

                Intent intent = new Intent(this, typeof(MainActivity));
                StartActivity(intent);
                Finish();
            });
        }
    }
}
