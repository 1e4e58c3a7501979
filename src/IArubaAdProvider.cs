/*
 * Defines providers that build ads of one type from a payload and hand them back asynchronously.
 */
using System.Collections;
using System;

public interface IArubaAdProvider
{
    string AdType { get; }

    void CreateAd(Hashtable Payload, Action<IArubaAd> CreateAdCallback);
}
