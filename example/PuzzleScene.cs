using UnityEngine;

public static class PuzzleScene
{
    public static void Build()
    {
        Kit.Activate();
    }

    public static void RegisterPopups()
    {
    }
}
