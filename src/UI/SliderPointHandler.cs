using UnityEngine.EventSystems;

namespace Obbenor.Game.UI
{
  /// <summary>
  /// Plays the general button sound on both press and release, so a single tap plays it twice.
  /// </summary>
  public class SliderPointHandler : UnityEngine.MonoBehaviour, IPointerDownHandler, IPointerUpHandler
  {
    #region Properties

    #region Private

    /// <summary>
    /// Convenient property for getting Context.
    /// </summary>
    private static Game.IOC.Context context
    {
      get
      {
        return Obbenor.Game.IOC.MainContext.Instance;
      }
    }

    /// <summary>
    /// General purpose homesite sound manager.
    /// </summary>
    private Obbenor.Game.Unity.HomeSiteAudioManager homeSiteAudioManager
    {
      get
      {
        // The audio manager is resolved from MainContext on every access rather than cached, so it
        // must be registered before the first pointer event.
        return context.GetInstance<Obbenor.Game.Unity.HomeSiteAudioManager>();
      }
    }

    #endregion Private

    #endregion Properties

    #region Unity Callbacks

    /// <summary>
    /// Play sound when user press the slider
    /// </summary>
    /// <param name="eventData">
    /// Pointer event data
    /// </param>
    public void OnPointerDown(PointerEventData eventData)
    {
      homeSiteAudioManager.PlayGeneralButtonSound();
    }

    /// <summary>
    /// Play sound when user release the slider
    /// </summary>
    /// <param name="eventData">
    /// Pointer event data
    /// </param>
    public void OnPointerUp(PointerEventData eventData)
    {
      homeSiteAudioManager.PlayGeneralButtonSound();
    }

    #endregion Unity Callbacks
  }
}
