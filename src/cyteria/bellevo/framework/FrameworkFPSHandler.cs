/*
 * Each frame, sends the frame time to the attached FrameworkFPSView and shows or hides the counter
 * when Tab is pressed.
 */
using UnityEngine;

namespace cyteria.bellevo.framework {
	public class FrameworkFPSHandler : BaseViewHandler
	{
		public void Update()
		{
            if(this.View != null)
            {
                (this.View as FrameworkFPSView).UpdateFPS(Time.deltaTime);

                // only for desktop, toggles the FPS display
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    (this.View as FrameworkFPSView).ToggleFPS();
                }
            }
		}
	}
}
