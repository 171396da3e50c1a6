/*
 * Connection point on a puzzle piece. Awake registers it in the parent PuzzlePiece's anchors, as
 * the piece's pivot if flagged, and hides it. 2D trigger contacts with other anchors fill
 * hitAnchors and highlight them: screws pair only with screw anchors, and ordinary anchors only
 * with ordinary ones. HitCorrectAnchor, GetAngleBetweenAnchors and GetHitAnchorPosition read that
 * list to judge a placement. SetDone deactivates the anchor and its connected partner, activates
 * dependent objects, and for a pivot anchor marks the piece done, which the win check relies on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageAnchor : MonoBehaviour, IActivateable
{
    [HideInInspector]
    public bool done;
    [HideInInspector]
    [SerializeField]
    public int id;
    [HideInInspector]
    public StageAnchor expectedAnchor;
    [HideInInspector]
    [SerializeField]
    public StageAnchor connectedAnchor;
    [HideInInspector]
    [SerializeField]
    public int expectedAnchorId;
    [SerializeField]
    public bool isPivotAnchor;
    [HideInInspector]
    public StageAnchor lastHitAnchor;
    public bool isRotationAnchor;
    public bool isScrewAnchor;
    [HideInInspector]
    public int expectedScrewType;
    public bool isScrew;
    public bool isScrewWirbel;
    [HideInInspector]
    public int screwType;
    [SerializeField]
    public bool needsActivation;
    [HideInInspector]
    public List<IActivateable> m_ConditionalAnchors = new List<IActivateable>();
    public List<int> m_ConditionalAnchorsIDs;
    /// <summary>
    /// Starts true. SetDone clears it for a pivot anchor, so IsFirstTimeDone never returns true for
    /// such an anchor.
    /// </summary>
    private bool m_firstTimeDone = true;
    public bool expectsCategory;
    public int expectedCategory;
    public int category;
    [HideInInspector]
    public bool isActive;
    private bool m_IsShowingRotationSource;
    private bool hidden;
    [HideInInspector]
    public List<StageAnchor> hitAnchors;
    private Image image;

    [HideInInspector]
    public Vector2 anchoredPosition;
    [HideInInspector]
    public PuzzlePiece puzzlepiece;
    private Image otherImage;

    public void SetPivotAnchor()
    {
        if (isPivotAnchor)
        {
            // If several pivot anchors sit on one piece, the last one to wake becomes the pivot.
            GetComponentInParent<PuzzlePiece>().pivotAnchor = this;
        }
    }

    private void Awake()
    {
        hitAnchors = new List<StageAnchor>();
        image = GetComponent<Image>();
        // Rotation anchors start inactive and ignore contacts until activated; all other anchors
        // start active.
        isActive = !isRotationAnchor;
        StopHighlight();
        puzzlepiece = GetComponentInParent<PuzzlePiece>();
        // A PuzzlePiece must exist on this object or a parent, and its anchors list must already
        // exist.
        puzzlepiece.anchors.Add(this);
        SetPivotAnchor();
        anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
        Hide();
        // An anchor that needs activation stays disabled and inactive until Activate is called.
        if (needsActivation)
        {
            gameObject.SetActive(false);
            isActive = false;
        }
        if(isScrew)
        {
            // Screw anchors need a ScrewIDHolder on the same object.
            screwType = GetComponent<ScrewIDHolder>().screwId;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        var actualAnchor = collision.GetComponent<StageAnchor>();

        if (actualAnchor == null) return;
        
        // Hidden anchors are neither highlighted nor recorded as hits.
        if (actualAnchor.hidden) return; // if the other anchor is currently hidden, the mesh will not be visible so highlighting is stupid

        // Both anchors must be active for a contact to count.
        if (!actualAnchor.isActive || !this.isActive) return;

        // A screw records only screw anchors, and a screw anchor records only screws; anything
        // else is handled by the check below.
        if(isScrew)
        {
            if (actualAnchor.isScrewAnchor)
            {
                actualAnchor.Highlight();
                hitAnchors.Add(actualAnchor);
            }
            return;
        }

        if(isScrewAnchor)
        {
            if(actualAnchor.isScrew)
            {
                actualAnchor.Highlight();
                hitAnchors.Add(actualAnchor);
            }
            return;
        }

        if(!actualAnchor.isScrew && !actualAnchor.isScrewAnchor)
        {
            actualAnchor.Highlight();
            hitAnchors.Add(actualAnchor);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        var actualAnchor = collision.GetComponent<StageAnchor>();

        if (actualAnchor == null) return;

        if (actualAnchor.hidden) return; // if the other anchor is currently hidden, the mesh will not be visible so highlighting is stupid

        // Exit applies the same filters as enter. A contact recorded while both anchors were
        // active therefore stays in hitAnchors if one becomes hidden or inactive before the exit.
        if (!actualAnchor.isActive || !this.isActive) return;

        if (isScrew)
        {
            if (actualAnchor.isScrewAnchor)
            {
                actualAnchor.StopHighlight();
                hitAnchors.Remove(actualAnchor);
            }
            return;
        }

        if (isScrewAnchor)
        {
            if (actualAnchor.isScrew)
            {
                actualAnchor.StopHighlight();
                hitAnchors.Remove(actualAnchor);
            }
            return;
        }

        if (!actualAnchor.isScrew && !actualAnchor.isScrewAnchor)
        {
            actualAnchor.StopHighlight();
            hitAnchors.Remove(actualAnchor);
        }
    }
    public void Highlight()
    {
        // A hidden anchor keeps its current colour; StopHighlight, by contrast, always applies 70
        // percent alpha.
        if(!hidden) image.color = Color.white;
    }

    public void StopHighlight()
    {
        var tempColor = Color.white;
        tempColor.a = 0.7f;
        image.color = tempColor;
    }

    /// <summary>
    /// The base image is switched off and replaced by a child Image that is created once and reused
    /// for both rotation displays.
    /// </summary>
    private void SpawnOtherImage()
    {
        image.enabled = false;
        if(otherImage == null)
        {
            GameObject go = new GameObject();
            go.transform.parent = image.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            otherImage = go.AddComponent<Image>();
        }

    }

    public void ShowAsRotationSource()
    {
        Show();
        SpawnOtherImage();
        // The static rotation sprite is shown; ShowRotationSource below is the spinning variant.
        m_IsShowingRotationSource = false;
        otherImage.sprite = ReferenceHolder.Instance.m_RotationAnchorSprite;
        otherImage.SetNativeSize();
    }

    public void ShowRotationSource()
    {
        Show();
        SpawnOtherImage();
        m_IsShowingRotationSource = true;
        otherImage.sprite = ReferenceHolder.Instance.m_RotationOverlayAnchorSprite;
        otherImage.SetNativeSize();
    }

    private void Update()
    {
        if (m_IsShowingRotationSource)
        {
            // The overlay turns clockwise at 70 degrees per second.
            otherImage.transform.Rotate(new Vector3(0, 0, -70 * Time.deltaTime));
        }
    }
    public bool HitCorrectAnchor()
    {
        // Matches are checked in priority order: screw type, then category, then the expected
        // anchor. Within each check, the first matching entry in hitAnchors wins.
        if (isScrew)
        {
            foreach (var item in hitAnchors)
            {
                if (item.isScrewAnchor && item.expectedScrewType == screwType)
                {
                    lastHitAnchor = item;
                    return true;
                }
            }
        }

        if(expectsCategory)
        {
            foreach (var item in hitAnchors)
            {
                if(item.expectsCategory && item.expectedCategory == category)
                {
                    lastHitAnchor = item;
                    return true;
                }
            }
        }
        
        // If the expected anchor was not hit, lastHitAnchor keeps its previous value.
        lastHitAnchor = (hitAnchors.Contains(expectedAnchor)) ? expectedAnchor : lastHitAnchor;

        return (hitAnchors.Contains(expectedAnchor));
    }

    public float GetAngleBetweenAnchors()
    {
      
        if (done)
        {
            // Screw and category matches use lastHitAnchor, because the matched anchor need not be
            // the expected one.
            StageAnchor sa = (isScrew || expectsCategory) ? lastHitAnchor : expectedAnchor;
            // Measures from this anchor's down direction to the other's up, so anchors facing each
            // other give 0. If this anchor's up is (0,1) and the other's is (1,0),
            // SignedAngle((0,-1),(1,0)) is 90.
            return Vector2.SignedAngle(new Vector2(-transform.up.x, -transform.up.y), new Vector2(sa.gameObject.transform.up.x, sa.gameObject.transform.up.y));
        }
        else if (hitAnchors.Count > 0)
        {
            // Before the anchor is done, the expected anchor is preferred, otherwise the first
            // recorded hit is used.
            StageAnchor sa = (hitAnchors.Contains(expectedAnchor)) ? expectedAnchor : hitAnchors[0];

            return Vector2.SignedAngle(new Vector2(-transform.up.x, -transform.up.y), new Vector2(sa.gameObject.transform.up.x, sa.gameObject.transform.up.y));
        }
        // With no contact there is no rotation to apply.
        return 0.0f;
    }

    public bool HitAnyAnchor()
    {
        return hitAnchors.Count > 0;
    }

    public bool IsDone()
    {
        // An anchor with a connected partner counts as done only when the partner is done too.
        return done && (connectedAnchor == null || connectedAnchor.done);
    }

    public Vector3 GetHitAnchorPosition()
    {
        // Callers need HitAnyAnchor to be true, because an empty list makes hitAnchors[0] throw.
        if (hitAnchors.Contains(expectedAnchor))
        {
            return expectedAnchor.gameObject.transform.position;
        }
        else
            return hitAnchors[0].gameObject.transform.position;
    }

    public void Hide()
    {
        // If the overlay is spinning, Show re-enables the base image and SpawnOtherImage disables
        // it again. The overlay stays visible while the anchor is flagged hidden.
        if (m_IsShowingRotationSource)
        {
            ShowRotationSource();
        } else
        {
            image.enabled = false;
        }
        hidden = true;
    }

    public void Show()
    {
        image.overrideSprite = null;
        image.SetNativeSize();
        image.enabled = true;
        hidden = false;
    }

    public void ResetHits()
    {
        // The null check covers anchors whose Awake has not run yet, since the list is created
        // there.
        if (hitAnchors != null) hitAnchors.Clear();
    }

    public void SetDone()
    {
        this.gameObject.SetActive(false);
        isActive = false;
        foreach (var item in m_ConditionalAnchors)
        {
            item.Activate();
        }
        if (isPivotAnchor)
        {
            // Marking the piece done is what lets PuzzleWinController.OnDrop remove it from the
            // remaining pieces.
            GetComponentInParent<PuzzlePiece>().isDone = true;
            m_firstTimeDone = false;
        }
        if (connectedAnchor != null)
        {
            connectedAnchor.gameObject.SetActive(false);
            connectedAnchor.isActive = false;
        }
        done = true;
    }
    public bool IsFirstTimeDone()
    {
        bool firsttime = IsDone() && m_firstTimeDone;
        // Returns true at most once per anchor, on the first call after it is done.
        if (firsttime) m_firstTimeDone = false;
        return firsttime;
    }
    public int GetID()
    {
        return id;
    }

    public void Activate()
    {
        isActive = true;
        gameObject.SetActive(true);
    }

    internal bool isShowing()
    {
        return !hidden;
    }
}
