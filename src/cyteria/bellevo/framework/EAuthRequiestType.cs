/*
 * An internal enum that lists two authentication request kinds: login and logout.
 */
using UnityEngine;

namespace cyteria.bellevo.framework
{
	internal enum EAuthRequiestType{
		Login,
		Logout
	}
}
