using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handle coins balance display outside the Mall.
/// </summary>
public class UICoinsBalance : MonoBehaviour
{
  [SerializeField]
  Text _label;

  public void Setup(int amount)
  {
    // A negative amount blanks the label, so it can stand for an unknown balance.
    _label.text = amount >= 0 ? amount.ToString() : string.Empty;
  }
}
