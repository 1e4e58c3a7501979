/*
 * Supplies mediation extras for the Google Mobile Ads plugin: starts with an empty key-value map,
 * and its overrides give the native builder class names for Android and iOS.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api.Mediation;
using GoogleMobileAds.Api;

namespace Ads {
    public class MediationExtrasScrabble : MediationExtras
    {
        public MediationExtrasScrabble() {
            Extras = new Dictionary<string, string>();
        }
        public override string AndroidMediationExtraBuilderClassName {
            get { return "com.ea.scrabble.NexageBuilderAdapter"; }
        }
        public override string IOSMediationExtraBuilderClassName {
            get { return "NexageBuilderAdapter"; }
        }
    }
}
