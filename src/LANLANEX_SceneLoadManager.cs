using UnityEngine.SceneManagement;

/// <summary>
/// Switches scenes behind the fade to black.
/// </summary>
public class LANLANEX_SceneLoadManager : Singleton<LANLANEX_SceneLoadManager>
{
    /// <summary>
    /// Each member's name is the name of its scene.
    /// </summary>
    public enum LANLANEX_Scenes
    {
        MAIN_MENU,
        ZUORDNEN,
        TOENE_FINDEN,
        PUZZLE
    }

    public LANLANEX_Scenes curScene;

    /// <summary>
    /// Fades to black, then loads the scene and fades back in.
    /// </summary>
    public void SwitchScene(LANLANEX_Scenes scene)
    {
        Singleton<LANLANEX_FadeToBlack>.instance.ToBlack(callback: () =>
        {
            curScene = scene;
            SceneManager.LoadScene(scene.ToString());
            Singleton<LANLANEX_FadeToBlack>.instance.ToVisible();
        });
    }
}
