/*
 * Defines a serializable product entry with a name and one sprite per brand, and a component that
 * only holds a serialized Image reference.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class MTXProductSprite {
	public string Name;
	public Sprite RalreliaSprite;
	public Sprite CalvirelSprite;
}
namespace Widgets {
	public class ImageReference : UnityEngine.EventSystems.UIBehaviour {
		public Image Image {
			get { return this._image; }
			set { this._image = value; }
		}
		
		[SerializeField]
		private Image _image;
	}
}
