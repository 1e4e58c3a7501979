/*
 * Forwards a show-product request through platform invoke to the native NimbleCInterface library,
 * taking no arguments and returning nothing.
 */
using System.Runtime.InteropServices;

namespace Nimble.Aruba
{
    public class NimbleBridge_ArubaAppStoreView
    {
        #pragma warning disable 626
        [DllImport("NimbleCInterface")]
        public static extern void NimbleBridge_ArubaAppStoreView_ShowProduct();

        public static void showProduct()
        {
            NimbleBridge_ArubaAppStoreView_ShowProduct();
        }
    }
}
