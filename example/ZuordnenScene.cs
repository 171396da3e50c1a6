using UnityEngine;

public static class ZuordnenScene
{
    public static void Build()
    {
        Kit.Activate();
    }
}
