/*
 * Shows or hides an optional separator image; with none assigned it reads as hidden and ignores
 * writes.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using UnityEngine.EventSystems;


public class PlayerCardSeparatorHandler : UIBehaviour
{
    public GameObject Image;

    public bool ImageVisible
    {
        get { return Image != null ? Image.gameObject.activeSelf : false; }
        set
        {
            if (Image != null)
                Image.gameObject.SetActive (value);
        }
    }

}
