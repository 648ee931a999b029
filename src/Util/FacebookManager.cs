// Stands in for the Facebook SDK glue (sign-in and the game's page), which is absent: no one is
// ever logged in, and opening the page opens its address.
using System;
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class FacebookManager
    {
        private const string FacebookPageUrl = "https://www.facebook.com/obbenor";

        private static FacebookManager instance;

        public static FacebookManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FacebookManager();
                }
                return instance;
            }
        }

        public static bool IsLoggedIn()
        {
            return false;
        }

        /// <summary>
        /// The login fails at once; the callback gets the result.
        /// </summary>
        public void Login(Action<bool> onResult)
        {
            if (onResult != null)
            {
                onResult(false);
            }
        }

        public void Logout()
        {
        }

        public void OpenFacebookPage()
        {
            Application.OpenURL(FacebookPageUrl);
        }
    }
}
