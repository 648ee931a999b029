using System;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// Each Localise flag applies only to the string field declared just before it. ButtonText
    /// matters only when ShowButton is set.
    /// </summary>
    [Serializable]
    public class NewsItemData
    {
        /// <summary>
        /// Pointer to image containing news headline
        /// </summary>
        public string NewsImageUrl;

        /// <summary>
        /// Whether news image url is to be localised
        /// </summary>
        public bool LocaliseImageUrl;

        /// <summary>
        /// The URL that will be opened when the news bar is clicked
        /// </summary>
        public string NewsClickUrl;

        /// <summary>
        /// Whether news click url is to be localised
        /// </summary>
        public bool LocaliseClickUrl;

        /// <summary>
        /// Whether to show a button associated with this news item
        /// </summary>
        public bool ShowButton;

        /// <summary>
        /// If a button is to be shown then the text of the button
        /// </summary>
        public string ButtonText;

        /// <summary>
        /// Whether button text is to be localised
        /// </summary>
        public bool LocaliseButtonText;
    }
}
