using UnityEngine;

public static class Popups
{
    public static void RegisterAll()
    {
    }
}
