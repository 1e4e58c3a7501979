using System;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Specifies whether the game is the free or the paid version.
	/// </summary>
	public enum GameVersion
	{
		Free = 0,
		Paid = 1
	}

	/// <summary>
	/// Indicates each of the flag icons states.
	/// </summary>
	public enum FlagFrames 
	{
		/// <summary>
		/// Invalid (-1) lies outside the 0..6 range of the real flags.
		/// </summary>
		Invalid = -1,
		American = 0,
		French = 1,
		Spanish = 2,
		Italian = 3,
		German = 4,
		British = 5,
		Brazil = 6,
		/// <summary>
		/// The flags of the English word lists: the US lists show the American flag and the
		/// international (Collins) list the British one.
		/// </summary>
		English = American,
		InternationalEnglish = British
	}

	/// <summary>
	/// Indicates the backend environment resources are retrieved from.
	/// </summary>
    public enum Environment
	{
		/// <summary>
		/// Values are explicit; an unset Environment reads as Dev.
		/// </summary>
		Dev = 0,
		DevLocal = 1,
		Stage = 2,
		Live = 3
	}

	/// <summary>
	/// Indicates the app store in use to know which SDK to call
	/// when a purchase is made.
	/// Google Play is default for Android - Apple Store default for iOS (when no value provided).
	/// </summary>
	public enum AppStore
	{
		/// <summary>
		/// GooglePlay is 0 and so is the value of an unset AppStore.
		/// </summary>
		GooglePlay = 0,
		Amazon = 1,
		NotApplicable = 2
	}

	public enum BuildType
	{
		Universal = 0,
		Phone,
		Tablet
	}

    public enum Brand
    {
        Ralrelia, Calvirel
    }

	public enum Platform
	{
		iOS, Android
	}
}
