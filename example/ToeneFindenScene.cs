using UnityEngine;

public static class ToeneFindenScene
{
    public static void Build()
    {
        Kit.Activate();
    }
}
