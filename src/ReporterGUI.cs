/*
 * Draws the Reporter on the same GameObject, cached in Awake, during each OnGUI pass.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour
{
	private Reporter reporter;

	private void Awake()
	{
		reporter = gameObject.GetComponent<Reporter>();
	}

	private void OnGUI()
	{
		reporter.OnGUIDraw();
	}
}
