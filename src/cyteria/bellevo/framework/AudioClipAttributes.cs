/*
 * Flags whether an audio clip is a music track; the flag can be changed later.
 */
namespace cyteria.bellevo.framework
{
	public class AudioClipAttributes
	{
		public AudioClipAttributes(bool isMusicTrack)
		{
			IsMusic = isMusicTrack;
		}

		public bool IsMusic { set; get; }
	}
}
