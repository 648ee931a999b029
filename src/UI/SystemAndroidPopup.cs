/*
 * Shows a native Android alert dialog with one button, built on the Android UI thread. Unless the
 * active scene is the loading scene, it first restarts the game. A static flag records that a
 * dialog is up, and while it is set, further calls return true without building another. The
 * button's listener clears the flag, then runs onFirstButton.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI {
    public class SystemAndroidPopup : SystemPopup {
        /// <summary>
        /// Static, so every instance shares it. It is set inside the UI-thread runnable, not when
        /// CreateConfirmPopup returns.
        /// </summary>
        private static bool isRestart = false;
        
        private AndroidJavaObject currentActivity;

        /// <summary>
        /// AndroidJavaProxy forwards the Java interface's onClick calls to the C# method of the
        /// same name.
        /// </summary>
        private class FirstButtonListner : AndroidJavaProxy {
            private SystemAndroidPopup androidPopup;

            public FirstButtonListner(SystemAndroidPopup popup) : base("android.content.DialogInterface$OnClickListener") {
                androidPopup = popup;
            }

            public void onClick(AndroidJavaObject obj, int value) {
                isRestart = false;

                // onFirstButton is read at click time, so a callback assigned after
                // CreateConfirmPopup returns is still invoked.
                if (androidPopup.onFirstButton != null) {
                    androidPopup.onFirstButton();
                }
            }
        }

        public SystemAndroidPopup() : base() {
        }

        public override bool CreateConfirmPopup(string title, string description, string buttonText, bool destroyPopup) {
            if (SceneManager.GetActiveScene().name != Scene.Loading.ToString()) {
                Debug.Log("System Android Popup Restart");
                GlobalManager.Instance.RestartGame();
            }

            if (isRestart == true) {
                return true;
            }

            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            if (unityPlayer != null) {
                AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                // An AlertDialog has to be built on the Android UI thread, so this work runs later
                // in the runnable, and the method has already returned true by the time the dialog
                // exists.
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                    AndroidJavaObject alertDialog = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);

                    alertDialog.Call<AndroidJavaObject>("setTitle", title);
                    alertDialog.Call<AndroidJavaObject>("setMessage", description);
                    alertDialog.Call<AndroidJavaObject>("setPositiveButton", buttonText, new FirstButtonListner(this));
                    AndroidJavaObject dialog = alertDialog.Call<AndroidJavaObject>("create");
                    dialog.Call("show");
                    // Neither the back key nor tapping outside the dialog closes it, so only the
                    // button clears the flag.
                    dialog.Call("setCancelable", false);
                    dialog.Call("setCanceledOnTouchOutside", false);

                    isRestart = true;
                }));

                return true;
            }

            return false;
        }
    }
}
