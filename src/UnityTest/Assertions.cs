/*
 * Runs assertion checks. Whether they gather AssertionComponents from the scene, from one
 * component or from one GameObject, each overload passes an array to the last one. That overload
 * counts the check, evaluates each component's action, and marks and reports every failure.
 */
using UnityEngine;

namespace UnityTest
{
    public static class Assertions
    {
        public static void CheckAssertions()
        {
            var objs = Object.FindObjectsOfType(typeof(AssertionComponent)) as AssertionComponent[];
            CheckAssertions(objs);
        }

        public static void CheckAssertions(AssertionComponent assertion)
        {
            CheckAssertions(new[] { assertion });
        }

        public static void CheckAssertions(GameObject gameObject)
        {
            CheckAssertions(gameObject.GetComponents<AssertionComponent>());
        }

        public static void CheckAssertions(AssertionComponent[] assertions)
        {
            // Outside debug builds nothing is evaluated, and the check counters stay unchanged.
            if (!Debug.isDebugBuild) return;
            foreach (var comp in assertions)
            {
                comp.checksPerformed++;
                var isOk = comp.Action.Compare();
                if (!isOk)
                {
                    comp.hasFailed = true;
                    comp.Action.Fail(comp);
                }
            }
        }
    }
}
