// Part of the Nimble SDK bridge stand-ins: lets the game assembly build the bridge handles it wraps
// native pointers in (their IntPtr constructors are internal, as the game's bridge files expect).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game")]
