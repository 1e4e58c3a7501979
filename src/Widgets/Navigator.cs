/*
 * A Selectable that keeps its navigation but turns off its visual state transition on Awake.
 */
using cyteria.bellevo.framework;

using UnityEngine.UI;
using UnityEngine;

namespace Widgets
{
    public class Navigator : Selectable
    {
        protected override void Awake ()
        {
            base.Awake ();
            // defaults
            this.transition = Transition.None;
        }
    }
}
