namespace cyteria.bellevo.framework
{
	/// <summary>
	/// IBootLauncher
	/// </summary>
	public interface IBootLauncher
	{
		/// <summary>
		/// This interface force to implement Launch() method.
		/// At this method, the boot class should collect all bootstrappers and execite it.
		/// </summary>
		void Launch();
	}
}
