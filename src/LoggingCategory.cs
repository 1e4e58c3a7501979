/*
 * Bit-flag logging categories combinable with |; Obligatory and DEFAULT are 0, no bits set.
 */
using System;

[Flags]
public enum LoggingCategory : int
{
    Obligatory      = 0,
    DEFAULT         = Obligatory,
    Nimble          = 1 << 0,
    Ads             = 1 << 1,
    MTX             = 1 << 2,
    MayhemClientsAndUsers = 1 << 3,
    Requests        = 1 << 4,
    Network         = 1 << 5,
    NetworkPlay     = 1 << 6
}
