// Stands in for nothing of its own: lets the game assembly build the bridge handles it wraps
// native pointers in (their IntPtr constructors are internal, as in the SDK).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game")]
