/*
 * A drill target that registers itself in a static list, which Drill uses to show, hide and
 * highlight every hole during drags. The list is created on first use and entries are only ever
 * added, so Drill null-checks them. The indicator starts hidden, and BohrerPosition gives the
 * point and axis the drill snaps to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Drillhole : MonoBehaviour
{
    [SerializeField] public Image m_DrillholeIndicator;
    [SerializeField] private Sprite m_NormalDrillHoleIndicator = null;
    [SerializeField] private Sprite m_HighlightedDrillHoleIndicator = null;

    public static List<Drillhole> drillholes;

    [SerializeField] public Transform BohrerPosition;


    private void Start()
    {
        if(drillholes == null)
		{
            drillholes = new List<Drillhole>();
        }
        drillholes.Add(this);
        m_DrillholeIndicator.enabled = false;
    }

    public void ShowSpot()
    {
        m_DrillholeIndicator.enabled = true;
    }

    public void HideSpot()
    {
        m_DrillholeIndicator.enabled = false;
    }

    public void Highlight()
    {
        m_DrillholeIndicator.sprite = m_HighlightedDrillHoleIndicator;
    }

    public void StopHighlight()
    {
        m_DrillholeIndicator.sprite = m_NormalDrillHoleIndicator;
    }
}
