// Stand-in for the UI-flow asset (namespaces Doozy.Engine, Doozy.Engine.UI, Doozy.Engine.Soundy): popups are
// prefabs the host registers by name (Host.RegisterPopup); GetPopup returns a new hidden copy; Show/Hide
// activate it / destroy it and report visibility 1 / 0. GameEventMessage stands for the graph that switches
// views: it logs the event, records it in Host.GameEvents and raises GameEventMessage.OnEventSent.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Doozy.Engine.UI;

namespace UnityStandIn
{
    public static partial class Host
    {
        internal static readonly Dictionary<string, GameObject> Popups = new Dictionary<string, GameObject>();
        /// <summary>Every GameEventMessage sent since the last Reset, in order.</summary>
        public static readonly List<string> GameEvents = new List<string>();
        /// <summary>Called by Reset to clear the component stand-ins' statics (popups, game events, analytics).</summary>
        public static readonly List<Action> ResetHooks = new List<Action> { ResetPopups };

        /// <summary>Registers a popup prefab (a GameObject with a UIPopup) under a name. It is made inactive and
        /// kept across scene loads; build it inactive so its behaviours don't start.</summary>
        public static void RegisterPopup(string name, GameObject prefab)
        {
            prefab.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefab);
            Popups[name] = prefab;
        }

        internal static void ResetPopups()
        {
            Popups.Clear();
            GameEvents.Clear();
            UIPopup.VisiblePopups.Clear();
            MatomoConnection.Instance.TrackedEvents.Clear();
        }
    }
}

namespace Doozy.Engine
{
    public static class GameEventMessage
    {
        public static event Action<string> OnEventSent;

        public static void SendEvent(string eventName)
        {
            Debug.Log("Game event: " + eventName);
            UnityStandIn.Host.GameEvents.Add(eventName);
            OnEventSent?.Invoke(eventName);
        }
    }
}

namespace Doozy.Engine.Soundy { public static class NamespaceMarker { } }

namespace Doozy.Engine.UI
{
    [Serializable] public class ProgressEvent : UnityEvent<float> { }

    [Serializable]
    public class UIPopupContentReferences
    {
        public List<GameObject> Labels = new List<GameObject>();
    }

    public class UIPopup : MonoBehaviour
    {
        /// <summary>Shown popups, oldest first.</summary>
        public static readonly List<UIPopup> VisiblePopups = new List<UIPopup>();

        public UIPopupContentReferences Data = new UIPopupContentReferences();
        /// <summary>1 when shown (next frame unless instant, as the show animation would), 0 when hidden.</summary>
        public ProgressEvent OnVisibilityChanged = new ProgressEvent();
        /// <summary>The name the popup was got by.</summary>
        [NonSerialized] public string PopupName;
        public bool IsVisible { get; private set; }
        private bool m_Hidden;

        /// <summary>A new hidden copy of the popup registered under that name; null (and an error) if none.</summary>
        public static UIPopup GetPopup(string popupName)
        {
            if (popupName == null || !UnityStandIn.Host.Popups.TryGetValue(popupName, out var prefab) || prefab == null)
            {
                Debug.LogError("UIPopup: no popup registered as " + popupName);
                return null;
            }
            var popup = Instantiate(prefab).GetComponent<UIPopup>();
            if (popup == null) { Debug.LogError("UIPopup: prefab " + popupName + " has no UIPopup"); return null; }
            popup.PopupName = popupName;
            return popup;
        }

        /// <summary>Hides every shown popup of that name.</summary>
        public static void HidePopup(string popupName, bool instantAction = false)
        {
            foreach (var p in VisiblePopups.ToArray()) if (p != null && p.PopupName == popupName) p.Hide(instantAction);
        }

        public void Show(bool instantAction = false)
        {
            if (IsVisible) return;
            IsVisible = true;
            VisiblePopups.Add(this);
            gameObject.SetActive(true);
            if (instantAction || !isActiveAndEnabled) OnVisibilityChanged.Invoke(1f);
            else StartCoroutine(ShowNextFrame());
        }

        private System.Collections.IEnumerator ShowNextFrame()
        {
            yield return null;
            if (IsVisible) OnVisibilityChanged.Invoke(1f);
        }

        public void Hide(bool instantAction = false)
        {
            if (m_Hidden) return;
            m_Hidden = true;
            IsVisible = false;
            VisiblePopups.Remove(this);
            OnVisibilityChanged.Invoke(0f);
            Destroy(gameObject);
        }

        private void OnDestroy() => VisiblePopups.Remove(this);
    }

    public static class UIPopupManager
    {
        public static UIPopup GetPopup(string popupName) => UIPopup.GetPopup(popupName);
        public static void ShowPopup(UIPopup popup, bool addToPopupQueue = false, bool instantAction = false) => popup?.Show(instantAction);
    }
}
