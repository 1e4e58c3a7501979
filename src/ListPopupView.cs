/*
 * Debug list dialog that shows one row per string and hands the chosen row's full string to a
 * callback. Create shows the popup, sets the caption and rows, then stores the callback; selecting
 * a row invokes it with that row's link and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using cyteria.bellevo.framework;
using UnityEngine;

internal class ListPopupView : ResizablePopupView
{
  public Action<String> OnSelectAction;

  public override string PrefabName { get { return "DebugMenu/ListDialog"; } }

  ListPopupHandler Handler { get { return ViewHandler as ListPopupHandler; } }

  public void OnSelect(ListItemHandler text)
  {
    if (OnSelectAction != null)
    {
      OnSelectAction.Invoke(text.Link);
    }
    Close();
  }

  void SetText(GameObject item, String text)
  {
    var i = item.GetComponent<ListItemHandler>();
    if (i != null)
    {
      // The caption is the file name without .json and with underscores turned into spaces, so
      // Levels/big_board.json shows as big board, while Link keeps the full string.
      i.Caption.text = Path.GetFileName(text).Replace(".json", String.Empty).Replace('_', ' ');
      i.Link = text;
    }
  }

  public void SetList(List<String> list)
  {
    if (Handler.ListElement != null)
    {
      if (list.Empty())
      {
        Handler.ListElement.SetActive(false);
      }
      else
      {
        // The prefab's own row is reused for list[0], and clones for the remaining entries are
        // parented under the scroll content; when list.Empty() is true that row is hidden instead.
        for (int i = 1; i < list.Count; i++)
        {
          var go = GameObject.Instantiate(Handler.ListElement);
          go.transform.SetParent(Handler.ResizableScrollArea.content, false);
          SetText(go, list[i]);
        }
        SetText(Handler.ListElement, list[0]);
      }
    }
  }

  void SetCaption(string caption)
  {
    Handler.Caption.text = caption;
  }

  public static ListPopupView Create(String caption, List<String> list, Action<String> onSelect)
  {
    var view = PopupView.ShowPopup<ListPopupView>();
    view.SetCaption(caption);
    view.SetList(list);
    view.OnSelectAction = onSelect;
    return view;
  }
}
