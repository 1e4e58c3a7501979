/*
 * Holds the caption Text and the full string for one row of ListPopupView's list.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListItemHandler :  UIBehaviour
{
  public Text Caption;
  public string Link;
}
