/*
 * Spins its transform every frame by _speed degrees per second on each local Euler axis.
 */
using UnityEngine;

public class AnimatorRotate : MonoBehaviour {

    [SerializeField]
    private Vector3 _speed;

    private Transform _transform;

    void Awake()
    {
        _transform = this.transform;
    }

	// Update is called once per frame
	void Update () {
        _transform.localEulerAngles += _speed * Time.deltaTime;
    }
}
