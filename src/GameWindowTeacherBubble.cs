using UnityEngine;

/// <summary>
/// The teacher's speech bubble on the game screen; GameWindowHandler holds it for the prefab.
/// </summary>
public class GameWindowTeacherBubble : MonoBehaviour
{
}
