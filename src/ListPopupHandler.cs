/*
 * Exposes the list dialog's caption and row template to ListPopupView and forwards a row's
 * selection to it.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class ListPopupHandler : BasePopupHandler
	{
  public Text Caption;
  public GameObject ListElement;

  public void OnSelect(ListItemHandler item)
  {
    (View as ListPopupView).OnSelect(item);
  }
}
