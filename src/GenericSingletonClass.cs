using UnityEngine;

/// <summary>
/// Like <see cref="Singleton{T}"/>, but Instance never creates one: it is null when the scene has
/// none.
/// </summary>
public class GenericSingletonClass<T> : Singleton<T> where T : MonoBehaviour
{
    public static T Instance { get { return Find(); } }
}
