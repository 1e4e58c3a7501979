/*
 * Returns a new read-only copy of the user list with local players first; OrderByDescending is
 * stable, so the other players keep their relative order.
 */
using Game;
using System.Linq;

namespace Game.Extensions
{
    public static class ScrableUserListExtensions
    {
        public static System.Collections.ObjectModel.ReadOnlyCollection<ScrabbleUser> AsLocalPlayerFirstReadOnlyList(this System.Collections.ObjectModel.ReadOnlyCollection<ScrabbleUser> list)
        {
            return list.OrderByDescending(user => user.IsLocal).ToList().AsReadOnly();
        }
    }
}
