/*
 * Holds the serialized opponent row views that TilesLeftPopupView fills in order.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class TilesLeftPopupHandler : BasePopupHandler
{
  [SerializeField]
  TilesLeftPopupPlayer[] _players;

  public TilesLeftPopupPlayer[] PlayerViews
  {
    get { return _players; }
  }

}
