/*
 * Slider switch that turns the No Ads option on or off and shows its coin price. OnNoAdsSwitched
 * refreshes the view first and then plays the on or off slider sound, and SetupView picks between
 * the price, the unavailable text and the free text.
 */
using UnityEngine;
using UnityEngine.UI;
using Audio;
using cyteria.bellevo.framework;

public class UISwitchFreePaid : MonoBehaviour
{
  [SerializeField]
  Slider _slider;

  // NoAds fields
  [SerializeField]
  GameObject _coinsArea;
  [SerializeField]
  Text _coinsPrice;
  [SerializeField]
  GameObject _unavailableText;
  [SerializeField]
  GameObject _freeText;

  public bool NoAdsEnabled
  {
    get
    {
      // Hide "NO ADS" if the app is paid
      if (Game.DefineConstants.IsPaid)
        return false;

      // Any slider value above zero counts as on; a paid build always reads as off, so SetupView
      // shows the free text there.
      return _slider.value > float.Epsilon;
    }
    set
    {
      _slider.value = value ? 1 : 0;
    }
  }

  public void OnNoAdsSwitched()
  {
    SetupView();

    if (NoAdsEnabled)
      Singleton<AudioSignals>.Instance.SliderOn.Send();
    else
      Singleton<AudioSignals>.Instance.SliderOff.Send();
  }

  public void SetupView()
  {
    // When the option is on but the build is not free, nothing is changed here.
    if (NoAdsEnabled)
    {
      if (Game.DefineConstants.IsFree)
      {
        // A negative price or a negative coin balance hides the price area and shows the
        // unavailable text instead.
        if (Singleton<RemoteConstants.RemoteConstantsManager>.Instance.NoAdsNewGamePrice < 0 ||
            Singleton<MTX.MTXManager>.Instance.CoinsBalance < 0)
        {
          _coinsArea.SetActive(false);
          _unavailableText.SetActive(true);
        }
        else
        {
          _coinsPrice.text = Singleton<RemoteConstants.RemoteConstantsManager>.Instance.NoAdsNewGamePrice.ToString();
          _coinsArea.SetActive(true);
          _unavailableText.SetActive(false);
        }
        _freeText.SetActive(false);
      }
    }
    else
    {
      _freeText.SetActive(true);
      _unavailableText.SetActive(false);
      _coinsArea.SetActive(false);
    }
  }

}
