/*
 * Places an animated pointer prefab under a parent and removes it again by name.
 * CreateAnimatedPointer takes an object from ViewManager.GameObjectsManager, or creates one there
 * from the Resources prefab, and returns null if the prefab can't be loaded.
 */
using UnityEngine;
using cyteria.bellevo.framework;

namespace Widgets
{
    public class AnimatedPointerScript : MonoBehaviour, ILoggable
    {
        const string _prefabName = "Prefabs/UI/Common/Widgets/AnimatedPointer";
        const string _pointerName = "AnimatedPointerForButtons";
        public Animator Animator;

        public static AnimatedPointerScript CreateAnimatedPointer(GameObject parent, Vector2 position)
        {
            GameObject pointer = ViewManager.GameObjectsManager.GetGameObject(_prefabName);
            if (pointer == null)
            {
                GameObject prefab = Resources.Load<GameObject>(_prefabName);
                if (prefab == null)
                {
                    return null;
                }
                pointer = ViewManager.GameObjectsManager.CreateGameObject(_prefabName, prefab);
            }
            // RemoveAnimatedPointer finds the pointer among the parent's children by this fixed
            // name.
            pointer.name = _pointerName;
            RectTransform rt = pointer.GetComponent<RectTransform>();
            // With false, SetParent keeps local values, so position is read in the parent's space.
            rt.SetParent(parent.transform, false);
            rt.localPosition = position;

            return pointer.GetComponent<AnimatedPointerScript>();
        }

        public static void RemoveAnimatedPointer(GameObject parent)
        {
            Transform animatedPointer = parent.transform.FindChild(_pointerName);
            if (animatedPointer != null)
            {
                Destroy(animatedPointer.gameObject);
            }
        }

        public void StartAnimation()
        {

       }

        public void OnAnimationComplete()
        {
            Destroy(gameObject);
        }
    }
}
