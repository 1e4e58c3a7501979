/*
 * Modal-layer view whose back-key handler always reports the key unhandled.
 */
namespace cyteria.bellevo.framework {
	public class ModalView : BaseView {

		public override CanvasLayer CanvasLayer
		{
			get { return CanvasLayer.ModalViewLayer; }
		}

		public override bool OnBackKey()
		{
            return false;
		}
	}
}
