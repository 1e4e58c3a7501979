/*
 * Holds version data. ServerVersion is a plain container with integer major and minor parts and a
 * text revision. ClientVersion parses a dotted string into three integers and supports equality,
 * hashing and ordering. Comparisons walk major, then minor, then revision, and the first part that
 * differs decides.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
	public sealed class ServerVersion
	{
		public int Major;
		public int Minor;
		public string Revison;
	}
} // Utils

namespace Utils
{
	/*
	 * Class representing the client Versioning
	 * 
	 * Major, Minor, Revison(BugFix)
	 * i.e. : 4.2.xx
	 */
	
	public sealed class ClientVersion : IEquatable<ClientVersion>
	{
		#region Enums

		private enum VersionId
		{
			majorId = 0,
			minorId = 1,
			revisionId = 2,
			count = 3,
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Always exactly three zero-filled entries, so comparisons can index both sides with the
		/// same count.
		/// </summary>
		private List<int> _versionHolder = new List<int>(new int[(int)VersionId.count]);

		#endregion

		#region Constructors, Destructors

		public ClientVersion(string clientVersionStr)
		{
			var components = clientVersionStr.Split('.');
			for(int i = 0; i < components.Length && i < _versionHolder.Count; ++i)
			{
				int result = 0;
				if(int.TryParse(components[i], out result) == true)
				{
					_versionHolder[i] = result;
				}
			}
		}
		#endregion

		#region Virtual
		/// <summary>
		/// XOR of the three parts. Equal versions hash alike, and different ones can share a hash:
		/// 1.2.0 and 2.1.0 both give 3.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = _versionHolder[0];
			for(int i = 1; i < _versionHolder.Count; ++i)
			{
				hashCode ^= _versionHolder[i];
			}
			return hashCode;
		}
		#endregion

		#region IEquatable
		public bool Equals(ClientVersion other)
		{
			if (other == null)
			{
				return false;
			}

			for(int i = 0; i < _versionHolder.Count; ++i)
			{
				if(_versionHolder[i] != other._versionHolder[i])
				{
					return false;
				}
			}
			return true;
		}
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			return Equals(obj as ClientVersion);
		}
		#endregion

		#region Operators
		public static bool operator >(ClientVersion lhd, ClientVersion rhd)
		{
			if(lhd != null && rhd != null)
			{
				for(int i = 0; i < lhd._versionHolder.Count; ++i)
				{
					if(lhd._versionHolder[i] > rhd._versionHolder[i])
					{
						return true;
					}
					else if(lhd._versionHolder[i] < rhd._versionHolder[i])
					{
						return false;
					}
					else
					{
						continue;
					}
				}
			}
			return false;
		}

		public static bool operator <(ClientVersion lhd, ClientVersion rhd)
		{
			if(lhd != null && rhd != null)
			{
				for(int i = 0; i < lhd._versionHolder.Count; ++i)
				{
					if(lhd._versionHolder[i] < rhd._versionHolder[i])
					{
						return true;
					}
					else if(lhd._versionHolder[i] > rhd._versionHolder[i])
					{
						return false;
					}
					else
					{
						continue;
					}
				}
			}
			return false;
		}

		public static bool operator ==(ClientVersion lhd, ClientVersion rhd)
		{
			if (ReferenceEquals(lhd, rhd))
			{
				return true;
			}

			// The object casts compare references, so these null checks do not call this operator
			// again. The != null tests in the other operators route here.
			if ((object)lhd == null || (object)rhd == null)
			{
				return false;
			}
			
			for(int i = 0; i < lhd._versionHolder.Count; ++i)
			{
				if(lhd._versionHolder[i] != rhd._versionHolder[i])
				{
					return false;
				}
			}

			return true;
		}


		public static bool operator <=(ClientVersion lhd, ClientVersion rhd)
		{
			// With either side null, <= and >= return false, while == returns true when both sides
			// are null.
			if(lhd != null && rhd != null)
			{
				return !(lhd > rhd);
			}
			return false;
		}

		public static bool operator >=(ClientVersion lhd, ClientVersion rhd)
		{
			if(lhd != null && rhd != null)
			{
				return !(lhd < rhd);
			}
			return false;
		}

		public static bool operator !=(ClientVersion lhd, ClientVersion rhd)
		{
			return !(lhd == rhd);
		}
		#endregion
	}
} // Utils
