/*
 * Non-cancelable three-button alert that reports the pressed button to a callback: 0 for positive,
 * 1 for negative, 2 for neutral. InvokeCallback clears the callback after its first call, so
 * OnDestroy after a press does nothing. Destruction without a press reports 2. An instance rebuilt
 * through the parameterless constructor has no texts or callback and dismisses itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AppCompatAlertDialog = Android.Support.V7.App.AlertDialog;

namespace WorkingHours
{
    public class SyncDialog : Android.Support.V4.App.DialogFragment
    {
        bool recreated;
        private Action<int> callback;
        private int content, positiveBtn, negativeBtn, neutralBtn;

        /// <summary>
        /// content and the three button arguments are string resource ids.
        /// </summary>
        public SyncDialog(int content, int positiveBtn, int negativeBtn, int neutralBtn, Action<int> callback)
        {
            this.callback = callback;
            this.content = content;
            this.positiveBtn = positiveBtn;
            this.negativeBtn = negativeBtn;
            this.neutralBtn = neutralBtn;
        }

        /// <summary>
        /// Used when the framework recreates the fragment; the flag makes it close at once.
        /// </summary>
        public SyncDialog() 
        {
            recreated = true;
        }

        public override void SetupDialog(Dialog dialog, int style)
        {
            base.SetupDialog(dialog, style);
            // Its OnDestroy then reaches a null callback, which is skipped.
            if(recreated)
                DismissAllowingStateLoss();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            InvokeCallback(2);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (recreated)
                return base.OnCreateDialog(savedInstanceState);

            // display the alert dialog with buttons
            Cancelable = false;
            // Turning off Cancelable keeps back presses and outside taps from closing it, so a
            // result comes only from a button or from destruction.
            return new AppCompatAlertDialog.Builder(Activity)
                .SetTitle(Resource.String.settings_sync)
                .SetMessage(content)
                .SetPositiveButton(positiveBtn, (s, e) => InvokeCallback(0))
                .SetNegativeButton(negativeBtn, (s, e) => InvokeCallback(1))
                .SetNeutralButton(neutralBtn, (s, e) => InvokeCallback(2))
                .Create();
        }

        /// <summary>
        /// Clearing the callback makes the result arrive at most once.
        /// </summary>
        private void InvokeCallback(int result)
        {
            callback?.Invoke(result);
            callback = null;
        }
    }
}
