using UnityEngine;

public static class MainMenuScene
{
    public static void Build()
    {
        Kit.Activate();
    }

    public static void RegisterPopups()
    {
    }
}
