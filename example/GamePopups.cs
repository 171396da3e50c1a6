using UnityEngine;

public static class GamePopups
{
    public static void RegisterAll()
    {
    }
}
