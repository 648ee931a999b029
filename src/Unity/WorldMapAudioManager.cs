/*
 * Stops world-map background music by asking the context's AudioManager to stop the audio of the
 * BGM type.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.Unity
{
    public class WorldMapAudioManager : SceneAudioManager
    {
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private AudioManager audioManager
        {
            get { return context.GetInstance<AudioManager>(); }
        }

        public void StopWorldMapBGM()
        {
            audioManager.StopByType(CustomAudioSource.Type.BGM);
        }
    }
}
