/*
 * Reports the font size a Text label actually uses under best fit, capped at its best-fit maximum,
 * and can switch the label to a fixed size or mark it for rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

public class EqualLabelSizeItem : MonoBehaviour
{
  int _savedFitSize = 0;
  Text textLabel
  {
    get { return GetComponent<Text>(); }
  }

  public int GetSize()
  {
    // Only a nonzero result is cached, so a size of 0 is computed again on the next call.
    if(_savedFitSize == 0)
    {
      if(textLabel == null)
        return -1;

      int toCompare = textLabel.resizeTextMaxSize;
      int bestFitSize = (int)(textLabel.cachedTextGenerator.fontSizeUsedForBestFit / textLabel.pixelsPerUnit);

      if(toCompare > bestFitSize)
        toCompare = bestFitSize;

      _savedFitSize = toCompare;
    }

    return _savedFitSize;
  }

  public void SetFontMinimumFontSize(int size)
  {
    if(textLabel == null || size < 0)
      return;

    textLabel.resizeTextForBestFit = false;
    textLabel.fontSize = size;
  }
  
  public void SetDirty()
  {
    if(textLabel != null)
    {
      textLabel.SetAllDirty();
    }
  }

}
