/*
 * Holds the caption Text that WaiterWithCaptionView fills in.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using UnityEngine.UI;

public class WaiterWithCaptionHandler : cyteria.bellevo.framework.BaseViewHandler
{
  public Text Caption;
}
