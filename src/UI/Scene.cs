namespace Obbenor.Game.UI
{
    /// <summary>
    /// The game's scenes; each name is the scene name that SceneManager loads. None is the state
    /// before the first scene change.
    /// </summary>
    public enum Scene
    {
        None,
        Loading,
        Intro,
        Intro_Narrative,
        Home,
        Mission,
        Visit
    }
}
