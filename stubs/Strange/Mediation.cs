// Part of the working replacement for the StrangeIoC library used by the game, written from the game's calls.
// The game imports these two namespaces but uses nothing from them; each holds one plain type so the
// imports resolve.
using UnityEngine;

namespace strange.extensions.mediation.api
{
	public interface IView { }
}

namespace strange.extensions.mediation.impl
{
	public class View : MonoBehaviour, strange.extensions.mediation.api.IView { }
}
