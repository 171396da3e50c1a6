// Stand-ins for small store assets: the tween and debug namespaces (only `using` lines name them), the
// effect-demo mover CFX_Demo_Translate (only `enabled` is used), and the analytics client MatomoConnection
// (TrackEvent logs and keeps the event; nothing is sent).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening { public static class NamespaceMarker { } }
namespace DDebug { public static class NamespaceMarker { } }

public class CFX_Demo_Translate : MonoBehaviour { }

public class MatomoConnection
{
    public static MatomoConnection Instance { get; } = new MatomoConnection();
    /// <summary>Every event tracked since the last Host.Reset.</summary>
    public readonly List<string> TrackedEvents = new List<string>();

    public void TrackEvent(string eventName)
    {
        Debug.Log("Analytics event: " + eventName);
        TrackedEvents.Add(eventName);
    }
}
