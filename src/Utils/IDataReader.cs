namespace Utils
{
	/// <summary>
	/// Stateful label-based reader over nested save data. Every Begin and BeginArray must be paired
	/// with its End at the same level.
	/// </summary>
	public interface IDataReader
	{
		bool Open();
		void Close();

		/// <summary>
		/// Allow the Client Application to detect Server answers that were taken over by an intermediate cache or proxy service
		/// (Companies like LimeLight provides package like this)
		/// </summary>
		bool IsItArrayInSquareBrackets();

		/// <summary>
		/// Allow the Client Application to detect Server answers that were taken over by an intermediate cache or proxy service
		/// (Companies like LimeLight provides package like this)
		/// </summary>
		bool IsEmptyContent();

		/// <summary>
		/// Pair this with exactly one End at the same level; the stack notes on End describe what
		/// breaks otherwise.
		/// </summary>
		bool Begin(string label);

		/// Warning on how SGDataReader works (older version):
		/// It includes a "Parent" stack, and BeginArray through EndArray push / pop it accordingly
		/// However, when a Begin can be computed with a "Label" that goes deeper in hierarchy
		/// Then there is no other Begin/End pair for this level,
		/// and it really is missing in the stack => The EndArray will try to pop an additionnal item, leading to data corruption
		void End();

		/// Warning on how SGDataReader works (older version):
		/// BeginArray through EndArray push / pop it accordingly in a (internal) stack
		/// However, when a Begin can be computed with a "Label" that goes deeper in hierarchy
		/// Then there is no other Begin/End pair for this level,
		/// and it really is missing in the stack => The EndArray will try to pop an additionnal item, leading to data corruption
		int BeginArray(string label, string arrayElementLabel);

		/// Warning on how SGDataReader works (older version):
		/// BeginArray through EndArray push / pop it accordingly in a (internal) stack
		/// However, when a Begin can be computed with a "Label" that goes deeper in hierarchy
		/// Then there is no other Begin/End pair for this level,
		/// and it really is missing in the stack => The EndArray will try to pop an additionnal item, leading to data corruption
		void EndArray();
		void GoToNextArrayElement();
		/// <summary>
		/// value is passed by ref, so if the reader does not assign it, the caller's prior value
		/// remains. Preset defaults before calling.
		/// </summary>
		bool Read(string label, ref int value);
		bool Read(string label, ref long value);
		bool Read(string label, ref bool value);
		bool Read(string label, ref string value);
		/// <summary>
		/// Unlike Read, this returns nothing, so callers cannot tell a missing node from the return
		/// value.
		/// </summary>
		void ReadNode(string label, ref string value);
	}
}
