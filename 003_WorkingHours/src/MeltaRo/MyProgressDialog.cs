using Google.Android.Material.Dialog;
using Google.Android.Material.ProgressIndicator;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace MeltaRo.Dialogs
{
    /// <summary>
    /// Which button of a dialog is shown as destructive.
    /// </summary>
    public enum DialogDestructive { None, Ok, Cancel }
}

namespace MeltaRo
{
    /// <summary>
    /// A message with a running progress bar that the user cannot dismiss; one at a time.
    /// </summary>
    internal sealed class MyProgressDialog : DialogFragment
    {
        static MyProgressDialog? current;

        public static void Show(FragmentManager manager, string message)
        {
            DismissDialog();
            current = new MyProgressDialog { Cancelable = false, Arguments = new Bundle(1).WithString("message", message) };
            current.ShowAllowStateLoss(manager, "progress");
        }

        public static void DismissDialog()
        {
            current?.DismissAllowingStateLoss();
            current = null;
        }

        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
            => new MaterialAlertDialogBuilder(Activity!).SetMessage(Arguments!.GetString("message"))!
                .SetView(new LinearProgressIndicator(Activity!) { Indeterminate = true })!.Create()!;
    }
}
