/*
 * Keeps the world-space camera zoomed so every visible puzzle image stays in view. UpdatePieceList
 * gathers the images under the pieces parent, and UpdatePieces turns the active ones into points
 * for the zoomer, rescaling only when some point lies out of bounds. On Start it registers itself
 * in ReferenceHolder, so Drill and Glue can call UpdatePieces after each drop. Update also
 * rechecks the bounds once a second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleGameCameraController : MonoBehaviour
{
    public WorldSpaceCameraZoomer cameraZoomer
    {
        get { return m_Camera; }
    }
    /// <summary>
    /// Filled only by UpdatePieceList; UpdatePieces works on whatever that call last gathered.
    /// </summary>
    private List<Image> m_ImagesList = new List<Image>();

    [SerializeField]
    private Transform m_PiecesParent = null, m_BackgroundIgnore = null;
    [SerializeField]
    private WorldSpaceCameraZoomer m_Camera = null;

    private float timer = 0;

    //Call whenever we do a change
    public void UpdatePieceList(Transform parentOverride = null)
    {
        m_ImagesList.Clear();
        // Iterates only direct children, each with its descendant images, and skips the background
        // child.
        foreach (Transform piece in parentOverride == null ? m_PiecesParent : parentOverride)
        {
            if (piece == m_BackgroundIgnore) continue;
            Image[] childImages = piece.GetComponentsInChildren<Image>();
            foreach (Image img in childImages)
            {
                m_ImagesList.Add(img);
            }
        }
        if (parentOverride != null)
        {
            // With an override, the override's own image is added as well, since only its children
            // were scanned.
            if (parentOverride.gameObject.GetComponent<Image>() != null)
            {
                m_ImagesList.Add(parentOverride.gameObject.GetComponent<Image>());
            }
        }
    }

    public void UpdateInstant()
    {
        UpdatePieces();
        m_Camera.UpdateCameraScale(true);
    }

    public void UpdatePieces()
    {
        m_Camera.ClearVisiblePoints();
        foreach (Image image in m_ImagesList)
        {
            // Hidden, inactive and non-raycast images don't count toward what must stay on screen.
            if (image == null || !image.raycastTarget || !image.IsActive() || !image.gameObject.activeInHierarchy) continue;
            PolygonCollider2D collider = image.gameObject.GetComponent<PolygonCollider2D>();
            // Without a PolygonCollider2D the image's four world corners are used; with one, its
            // outline points are transformed from the image's local space.
            if (collider == null)
            {
                Vector3[] corners = new Vector3[4];
                image.rectTransform.GetWorldCorners(corners);

                foreach (Vector3 point in corners)
                {
                    m_Camera.AddVisiblePoint(point);
                }
            }
            else
            {
                foreach (Vector2 point in collider.points)
                {
                    m_Camera.AddVisiblePoint(image.transform.TransformPoint(point));
                }
            }
        }

        if (!m_Camera.CheckIfAllInBounds())
        {
            m_Camera.UpdateCameraScale(false);
        }
    }

    private void Start()
    {
        ReferenceHolder.Instance.m_CameraControl = this;
        UpdateInstant();
    }
    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        m_Camera.UpdateFrame();

        // Bounds are rechecked only once a second, while UpdateFrame still runs every frame.
        if (timer > 1f)
        {
            timer = 0;
            if (!m_Camera.CheckIfAllInBounds())
            {
                m_Camera.UpdateCameraScale(false);
            }
        }
    }
}
