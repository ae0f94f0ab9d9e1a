/*
 * Queues an action on the activity's Handler, so it runs on the thread that handler belongs to.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using DevOperate;
using System;
using TouchController.activity;

namespace TouchController.Helper
{
    public static class ExtHelper
    {
        public static void PostToMainThread(this MyActivity main, Action action)
        {
            main.Handler.Post(action);
        }
    }
}
