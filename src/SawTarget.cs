/*
 * Zone the saw must be dropped on. Awake registers it as the static instance and on its parent
 * PuzzlePiece, then deactivates it until Activate is called. When the saw reaches its halfway
 * mark, SetDone activates the linked anchor, swaps sprites pairwise, hides one image and
 * deactivates the target. Show, Hide and the highlight methods only change the indicator image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SawTarget : MonoBehaviour, IActivateable
{
    public int id;
    public StageAnchor anchorToActivate;
    public List<Image> imagesToSwap;
    public List<Sprite> spritesToSwapTo;
    public Image imageToDeactivate;

    public Image indicator;
    public Sprite highlightSprite;
    public Sprite normalSprite;
    public static SawTarget sawtarget;

    public void Activate()
    {
        gameObject.SetActive(true);
        Hide();
    }
    public int GetID()
    {
        return id;
    }

    private void Awake()
    {
        sawtarget = this;
        // A PuzzlePiece must exist on this object or a parent, or Awake throws.
        GetComponentInParent<PuzzlePiece>().sawtarget = this;
        gameObject.SetActive(false);
    }

    public void SetDone()
    {
        anchorToActivate.Activate();

        // Sprites are swapped by index, so spritesToSwapTo needs at least as many entries as
        // imagesToSwap.
        for (int i = 0; i < imagesToSwap.Count; i++)
        {
            imagesToSwap[i].sprite = spritesToSwapTo[i];
        }
        imageToDeactivate.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    public void Show()
    {
        indicator.gameObject.SetActive(true);
    }
    public void Hide()
    {
        indicator.gameObject.SetActive(false);
    }

    public void Highlight()
    {
        indicator.sprite = highlightSprite;
    }

    public void StopHighlight()
    {
        indicator.sprite = normalSprite;
    }
}
