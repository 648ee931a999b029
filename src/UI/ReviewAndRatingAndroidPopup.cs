/*
 * Shows a native Android AlertDialog through JNI. CreateReviewAndRatingPopup fetches the current
 * activity and posts the dialog's construction to its UI thread. There the accept, cancel and
 * later buttons are bound to ButtonListener proxies, which call OnOpenStore, OnCancel or
 * OnRemindLater on the Unity object named objectName. The name passed to the constructor must
 * match a live GameObject that handles those messages, or the taps reach no receiver.
 */
using UnityEngine;

namespace Obbenor.Game.UI {
    /// <summary>
    /// Android rating prompt built through JNI. Its buttons run on the Android UI thread, so they
    /// reach the prompt's component through UnitySendMessage, by the component's object name.
    /// </summary>
    public class ReviewAndRatingAndroidPopup : ReviewAndRatingPopup {
        private const string StoreUrl = "market://details?id=com.obbenor.apo";

        private string objectName;

        private class ButtonListener : AndroidJavaProxy {
            private string objectName;
            private string methodName;

            /// <summary>
            /// Proxies the Java click-listener interface, so onClick keeps Java's lowercase name
            /// and its signature for Java to find it.
            /// </summary>
            public ButtonListener(string objectName, string methodName) : base("android.content.DialogInterface$OnClickListener") {
                this.objectName = objectName;
                this.methodName = methodName;
            }

            public void onClick(AndroidJavaObject obj, int value) {
                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                // UnitySendMessage takes a string argument, so an empty string is passed when no
                // data is needed.
                unityPlayer.CallStatic("UnitySendMessage", objectName, methodName, string.Empty);
            }
        }

        public ReviewAndRatingAndroidPopup(string objectName) : base() {
            this.objectName = objectName;
        }

        public override bool CreateReviewAndRatingPopup(string title, string description, string acceptText, string cancelText, string laterText) {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            if (unityPlayer != null) {
                AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                // Android views must be built on the UI thread. The lambda runs there later, so
                // returning true only means the work was posted, not that the dialog appeared.
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                    AndroidJavaObject alertDialog = new AndroidJavaObject("android/app/AlertDialog$Builder", activity);

                    alertDialog.Call<AndroidJavaObject>("setTitle", title);
                    alertDialog.Call<AndroidJavaObject>("setMessage", description);
                    alertDialog.Call<AndroidJavaObject>("setPositiveButton", acceptText, new ButtonListener(objectName, "OnOpenStore"));
                    alertDialog.Call<AndroidJavaObject>("setNegativeButton", cancelText, new ButtonListener(objectName, "OnCancel"));
                    alertDialog.Call<AndroidJavaObject>("setNeutralButton", laterText, new ButtonListener(objectName, "OnRemindLater"));
                    AndroidJavaObject dialog = alertDialog.Call<AndroidJavaObject>("create");
                    dialog.Call("show");
                    // A tap outside the dialog does not dismiss it, so it cannot be closed that
                    // way without one of the button callbacks running.
                    dialog.Call("setCanceledOnTouchOutside", false);
                }));

                return true;
            }

            return false;
        }

        public override void OpenStore() {
            Application.OpenURL(StoreUrl);
        }
    }
}
