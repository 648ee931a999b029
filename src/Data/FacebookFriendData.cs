/*
 * Plain holder for a Facebook friend's id, name, picture URL and silhouette flag; URL defaults to
 * null and the flag to true when omitted.
 */
namespace Obbenor.Game.Data
{
    public class FacebookFriendData
    {
        public string Id;
        public string Name;
        public string Url;
        public bool Silhouette;

        public FacebookFriendData(string id, string name, string url = null, bool silhouette = true)
        {
            this.Id = id;
            this.Name = name;
            this.Url = url;
            this.Silhouette = silhouette;
        }
    }
}
