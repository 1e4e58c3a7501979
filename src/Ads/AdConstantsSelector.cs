/*
 * Serves ad settings from the shared RemoteConstantsManager singleton, and reports whether its
 * remote constants have been received.
 */
using cyteria.bellevo.framework;
using RemoteConstants;

namespace Ads
{
    public static class AdConstantsSelector
    {
        public static IAdConstants AdConstants
        {
            get { return Singleton<RemoteConstantsManager>.Instance; }
        }

        public static bool AreRequiredConstantsLoaded
        {
            // Reads the same singleton as AdConstants, so both properties reflect one manager.
            get { return Singleton<RemoteConstantsManager>.Instance.RemoteConstantsReceived; }
        }
    }
}
