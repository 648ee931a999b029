using System;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>
    /// Opens the device's mail program with a message ready to send.
    /// </summary>
    public static class EmailUtil
    {
        public static void SendEmail(string address, string subject, string body)
        {
            // Spaces are escaped as %20, since mail programs show a '+' as it is.
            Application.OpenURL("mailto:" + address + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
        }
    }
}
