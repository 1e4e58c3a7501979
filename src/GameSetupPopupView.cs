/*
 * Exposes three match-setup choices as properties backed directly by child controls of the popup
 * prefab: a combo box named "GameTypeComboBox" holds the mode, and two slider switches are told
 * apart by their parent group's name. Every get and set searches the prefab hierarchy again rather
 * than caching, so renaming any of these objects breaks the lookup.
 */
using UnityEngine;
using System.Linq;
using cyteria.bellevo.framework;
using Game;
using Engine;
using System;
using UnityEngine.UI;

public class GameSetupPopupView : ResizablePopupView
{
	public Utils.MatchSetupMode SetupModeUI
	{
		get 
		{
			var modeSelector = PrefabObject.transform.GetComponentsInChildren<SimpleComboBox>().FirstOrDefault(t=>t.name=="GameTypeComboBox");
			// Indexes outside 0–4 are reset to 0 before the cast, so reading can also rewrite the
			// control; for example, an index of -1 returns mode 0 and leaves the combo box showing
			// entry 0.
			if (modeSelector.SelectedIndex <0 || modeSelector.SelectedIndex>=5)
			{
				modeSelector.SelectedIndex = 0;
			}
			return (Utils.MatchSetupMode)(modeSelector.SelectedIndex);
		}
		set
		{
			var modeSelector = PrefabObject.transform.GetComponentsInChildren<SimpleComboBox>().FirstOrDefault(t=>t.name=="GameTypeComboBox");
			if(modeSelector != null)
				modeSelector.SelectedIndex = (int)value;
		}
	}
	public bool IsTeacherEnabledUI
	{
		get {
			var slider = PrefabObject.transform.GetComponentsInChildren<Slider>().FirstOrDefault(t=>t.transform.parent.name=="TeacherGroup" && t.name=="Switch");
			// The slider value is a float, so any nonzero value reads as true; the setter writes 1
			// for true and 0 for false.
			return	Convert.ToBoolean(slider.value);
		}
		set {
			var slider = PrefabObject.transform.GetComponentsInChildren<Slider>().FirstOrDefault(t=>t.transform.parent.name=="TeacherGroup" && t.name=="Switch");
			slider.value = Convert.ToSingle(value);
		}
	}

	public bool IsBestWordEnabledUI
	{
		get {
			var slider = PrefabObject.transform.GetComponentsInChildren<Slider>().FirstOrDefault(t=>t.transform.parent.name=="BestWordGroup" && t.name=="Switch");
			// If no BestWord switch exists, reads return false and writes are ignored.
			return slider != null ?  Convert.ToBoolean(slider.value) : false;
		}
		set {
			var slider = PrefabObject.transform.GetComponentsInChildren<Slider>().FirstOrDefault(t=>t.transform.parent.name=="BestWordGroup" && t.name=="Switch");
			if(slider != null)
				slider.value = Convert.ToSingle(value);
		}
	}
}
